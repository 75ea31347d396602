using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using alvoLin;
using Xunit;

namespace alvoLin.Tests
{
    /// <summary>
    /// Remote apps, played through the libjingle stand-in's request port, reach a connected service.
    /// </summary>
    [Collection("service")]
    public class RemoteTests
    {
        const string jid = "user@mail.example/alvoLin.iphone.1";

        // a tunnel request waits until the one before it is relayed: the relay arms one at a time
        static TcpClient request(string line, TcpClient before = null)
        {
            if (before != null) read(before, 12);
            var c = new TcpClient("127.0.0.1", 15222);
            byte[] b = Encoding.ASCII.GetBytes(line + "\n");
            c.GetStream().Write(b, 0, b.Length);
            return c;
        }

        static byte[] read(TcpClient c, int count)
        {
            byte[] buffer = new byte[count];
            c.ReceiveTimeout = 10000;
            for (int got = 0; got < count; )
            {
                int n = c.GetStream().Read(buffer, got, count - got);
                if (n == 0) throw new EndOfStreamException();
                got += n;
            }
            return buffer;
        }

        static int busyWorkers()
        {
            int max, available, io;
            ThreadPool.GetMaxThreads(out max, out io);
            ThreadPool.GetAvailableThreads(out available, out io);
            return max - available;
        }

        static AESCTREncryptor peerCipher()
        {
            var secret = (byte[])typeof(Tunnel).GetField("secret", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return new AESCTREncryptor(secret, new byte[8]);
        }

        static ServiceRun connected(Action<midaNix.ConnectionService.SettingsServiceContract> more = null)
        {
            var run = FlowTests.Configured("user@mail.example", "secret", true, more);
            run.Connection().UserRequestedStateChange();
            FlowTests.WaitForState(run, ConnectionState.Connected);
            return run;
        }

        static string log(ServiceRun run)
        {
            string file = Path.GetTempFileName();
            run.Logger().SaveLog(file);
            return File.ReadAllText(file);
        }

        [Fact]
        public void AnEncryptedTunnelRelaysTheVNCServerThroughAESCTR()
        {
            using (var run = connected())
            {
                using (var tunnel = request("tunnel " + jid + " vnc encrypted"))
                {
                    var fromService = peerCipher();
                    var toService = peerCipher();
                    Assert.Equal("RFB 003.008\n", Encoding.ASCII.GetString(fromService.runCipher(read(tunnel, 12))));
                    byte[] hello = toService.runCipher(Encoding.ASCII.GetBytes("hello"));
                    tunnel.GetStream().Write(hello, 0, hello.Length);
                    Assert.Equal("hello", Encoding.ASCII.GetString(fromService.runCipher(read(tunnel, 5))));
                    run.WaitFor("poller start user@mail.example iphone False");
                    run.WaitFor("force " + jid);

                    run.Connection().SendAppList(new[] { new AvailableApplication("Mail", "mail.exe", "C:\\Mail") });
                    run.Connection().SendActiveAppList(new[] { new ActiveApplication { name = "Mail", processName = "mail.exe" } });
                    run.Connection().ReportCurrentApp("mail.exe", "Inbox");
                    string text = log(run);
                    Assert.Contains("app list for " + jid + ": [{\"directoryTarget\":\"C:\\\\Mail\",\"name\":\"Mail\",\"processName\":\"mail.exe\"}]", text);
                    Assert.Contains("active app list for " + jid + ": [{\"name\":\"Mail\",\"processName\":\"mail.exe\"}]", text);
                    Assert.Contains("current app for " + jid + ": mail.exe (Inbox)", text);
                }
                run.WaitFor("poller stop");
            }
        }

        [Fact]
        public void PlainTunnelsHeldOpenGreetAtOnceAndPassTheBytesAsTheyAre()
        {
            using (var run = connected())
            {
                int busy = busyWorkers();
                var held = new List<TcpClient>();
                for (int i = 0; i < 6; i++)
                    held.Add(request("tunnel " + jid + " vnc plain", held.Count > 0 ? held[held.Count - 1] : null));
                var tunnel = held[held.Count - 1];
                Assert.Equal("RFB 003.008\n", Encoding.ASCII.GetString(read(tunnel, 12)));
                // tunnels held open while they wait for bytes hold no pool thread, which others wait for
                Assert.True(busyWorkers() - busy < held.Count);
                tunnel.GetStream().Write(Encoding.ASCII.GetBytes("hi"), 0, 2);
                Assert.Equal("hi", Encoding.ASCII.GetString(read(tunnel, 2)));
                held.ForEach(t => t.Close());
                run.WaitFor("poller stop");
            }
        }

        [Fact]
        public void AnRDPTunnelReachesTheRDPServerDirectly()
        {
            var rdp = FlowTests.Server("RDP here");
            try
            {
                using (var run = connected(s => { s.SetRDPServerEnabled(true); s.SetRDPSearchPort(FlowTests.Port(rdp)); }))
                {
                    using (var tunnel = request("tunnel " + jid + " rdp plain"))
                    {
                        Assert.Equal("RDP here", Encoding.ASCII.GetString(read(tunnel, 8)));
                    }
                    run.WaitFor("poller stop");
                }
            }
            finally
            {
                rdp.Stop();
            }
        }

        [Fact]
        public void AppListsGoToEveryTunnelsJid()
        {
            const string other = "user@mail.example/alvoLin.ipad.2";
            using (var run = connected())
            {
                using (var first = request("tunnel " + jid + " vnc plain"))
                using (var second = request("tunnel " + other + " vnc plain", first))
                {
                    read(second, 12);
                    run.Connection().SendAppList(new[] { new AvailableApplication("Mail", "mail.exe", "C:\\Mail") });
                    string text = log(run);
                    Assert.Contains("app list for " + jid + ":", text);
                    Assert.Contains("app list for " + other + ":", text);
                }
                run.WaitFor("poller stop");
            }
        }

        [Fact]
        public void WakeOnLanSendsBothMagicPacketsToTheBroadcastAddress()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9)))
            using (var run = connected())
            {
                udp.Client.ReceiveTimeout = 10000;
                request("wol 01:02:03:0a:0b:0c 127.0.0.1;not-an-ip").Close();
                IPEndPoint from = null;
                byte[] plain = udp.Receive(ref from);
                byte[] withPassword = udp.Receive(ref from);
                Assert.Equal(102, plain.Length);
                Assert.Equal(108, withPassword.Length);
                for (int i = 0; i < 6; i++) Assert.Equal(0xFF, plain[i]);
                for (int i = 6; i < 102; i++) Assert.Equal(new byte[] { 1, 2, 3, 10, 11, 12 }[(i - 6) % 6], plain[i]);
                Assert.Equal(plain, new ArraySegment<byte>(withPassword, 0, 102));
                Assert.Equal(new byte[6], new ArraySegment<byte>(withPassword, 102, 6));
            }
        }

        [Fact]
        public void ARunRequestReachesTheSubscribedClient()
        {
            using (var run = connected())
            {
                request("exec notepad.exe").Close();
                run.WaitFor("run notepad.exe");
            }
        }

        [Fact]
        public void TheKeystreamCarriesAcrossCallsFromCounterZero()
        {
            byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef");
            byte[] nonce = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] data = new byte[40];
            var whole = new AESCTREncryptor(key, nonce).runCipher(data);
            var split = new AESCTREncryptor(key, nonce);
            byte[] parts = new byte[40];
            split.runCipher(new byte[7]).CopyTo(parts, 0);
            split.runCipher(new byte[0]).CopyTo(parts, 7);
            split.runCipher(new byte[33]).CopyTo(parts, 7);
            Assert.Equal(whole, parts);

            var aes = new System.Security.Cryptography.AesManaged { Key = key, Mode = System.Security.Cryptography.CipherMode.ECB, Padding = System.Security.Cryptography.PaddingMode.None };
            byte[] counter = new byte[16];
            nonce.CopyTo(counter, 0);
            byte[] block = new byte[16];
            for (int n = 0; n < 3; n++)
            {
                counter[15] = (byte)n;
                aes.CreateEncryptor().TransformBlock(counter, 0, 16, block, 0);
                for (int i = 0; i < 16 && n * 16 + i < 40; i++) Assert.Equal(block[i], whole[n * 16 + i]);
            }
            Assert.Throws<System.Security.Cryptography.CryptographicException>(() => new AESCTREncryptor(new byte[8], nonce));
        }
    }
}
