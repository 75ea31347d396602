using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using alvoLin;
using Xunit;

namespace alvoLin.Tests
{
    [Collection("service")]
    public class FlowTests
    {
        public static void WaitForState(ServiceRun run, ConnectionState state, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (run.Connection().GetConnectionState() != state)
            {
                if (DateTime.Now > end)
                    throw new TimeoutException(state + " never came: " + run.Connection().GetConnectionState() + "; " + string.Join(" | ", run.updates));
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// What avahi lists, once it lists each awaited text (avahi-publish takes a moment to register), or after 10 s.
        /// </summary>
        public static string Published(params string[] awaited)
        {
            for (int i = 0; ; i++)
            {
                var psi = new ProcessStartInfo("avahi-browse", "-a -t -r -p -k") { UseShellExecute = false, RedirectStandardOutput = true };
                using (var p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    if (i == 50 || Array.TrueForAll(awaited, output.Contains))
                        return output;
                }
                Thread.Sleep(200);
            }
        }

        public static bool Listening(int port)
        {
            try
            {
                using (var c = new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// A server at a free port that greets each client with the text, then closes.
        /// </summary>
        public static TcpListener Server(string greeting)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.AcceptTcpClient();
                        byte[] g = Encoding.ASCII.GetBytes(greeting);
                        c.GetStream().Write(g, 0, g.Length);
                        c.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static int Port(TcpListener l)
        {
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        public static ServiceRun Configured(string username, string password, bool runVNC, Action<midaNix.ConnectionService.SettingsServiceContract> more = null)
        {
            OptionsTests.ClearOptions();
            var run = new ServiceRun();
            run.Subscribe();
            var settings = run.Settings();
            settings.SetUsername(username);
            settings.SetPassword(password);
            settings.SetShouldRunVncServer(runVNC);
            settings.SetVNCServerEnabled(true);
            settings.SetRunPort(DiscoveryTests.FreePort());
            if (more != null) more(settings);
            return run;
        }

        [Fact]
        public void ConnectsWithTheBuiltInVNCServerThenDisconnects()
        {
            using (var run = Configured("user@mail.example", "secret", true))
            {
                var connection = run.Connection();
                connection.UserRequestedStateChange();
                WaitForState(run, ConnectionState.Connected);
                int port = run.Settings().GetRunPort();
                run.WaitFor("vnc VNC server started on port " + port);
                // one update for each of ValidatingCredentials, StartingTVNC, ServiceSearch, JingleLogin, Connected
                for (int i = 0; i < 100 && run.updates.FindAll(u => u.StartsWith("status ")).Count < 5; i++) Thread.Sleep(100);
                Assert.True(run.updates.FindAll(u => u.StartsWith("status ")).Count >= 5, string.Join(" | ", run.updates));
                Assert.True(Listening(port));
                string published = Published("_rfb._tcp", "_alvolin._tcp");
                Assert.Contains("_rfb._tcp", published);
                Assert.Contains("_alvolin._tcp", published);
                Assert.Contains("\"os=win\"", published);
                Assert.Contains("\"jid=user@mail.example/", published);

                connection.UserRequestedStateChange();
                WaitForState(run, ConnectionState.Disconnected);
                Assert.False(Listening(port));
                // the daemon drops a withdrawn service from its cache after a moment
                for (int i = 0; i < 50 && Published().Contains("_tcp"); i++) Thread.Sleep(200);
                Assert.DoesNotContain("_rfb._tcp", Published());
                Assert.DoesNotContain("_alvolin._tcp", Published());
            }
        }

        [Fact]
        public void ATakenRunPortStartsTheVNCServerElsewhereWithAWarning()
        {
            var taken = new TcpListener(IPAddress.Any, 0);
            taken.Start();
            try
            {
                using (var run = Configured("user@mail.example", "secret", true, s => s.SetRunPort(Port(taken))))
                {
                    run.Connection().UserRequestedStateChange();
                    WaitForState(run, ConnectionState.Connected);
                    run.WaitFor("warning Failed to launch VNC server on user-defined port " + Port(taken));
                    string started = run.WaitFor("vnc VNC server started on port ");
                    int port = int.Parse(started.Substring(started.LastIndexOf(' ') + 1));
                    Assert.NotEqual(Port(taken), port);
                    Assert.True(Listening(port));
                }
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void SearchModeFindsTheVNCAndRDPServers()
        {
            using (var vnc = new Disposer(Server("RFB 003.008\n")))
            using (var rdp = new Disposer(Server("")))
            using (var run = Configured("user@mail.example", "secret", false, s =>
            {
                s.SetVncSearchPort(Port(vnc.listener));
                s.SetRDPServerEnabled(true);
                s.SetRDPSearchPort(Port(rdp.listener));
            }))
            {
                run.Connection().UserRequestedStateChange();
                WaitForState(run, ConnectionState.Connected);
                run.WaitFor("vnc Found VNC server on port " + Port(vnc.listener));
                run.WaitFor("rdp RDP server running on port " + Port(rdp.listener));
                string published = Published("_rfb._tcp", "_rdp._tcp");
                Assert.Contains("_rfb._tcp", published);
                Assert.Contains("_rdp._tcp", published);
                run.Connection().Disconnect();
                WaitForState(run, ConnectionState.Disconnected);
            }
        }

        [Fact]
        public void SearchModeFailsWhenNoVNCServerAnswers()
        {
            using (var run = Configured("user@mail.example", "secret", false, s => s.SetVncSearchPort(DiscoveryTests.FreePort())))
            {
                run.Connection().UserRequestedStateChange();
                WaitForState(run, ConnectionState.Failed);
                Assert.Equal(FailureState.VNCNotFoundError, run.Connection().GetFailureState());
            }
        }

        [Fact]
        public void LocalAccessConnectsWithoutCredentialsOrSignIn()
        {
            using (var run = Configured("", "", true, s => s.SetIsOnlyLocalAccess(true)))
            {
                run.Connection().UserRequestedStateChange();
                WaitForState(run, ConnectionState.LocalConnected);
                Assert.Contains("_rfb._tcp", Published("_rfb._tcp"));
                Assert.DoesNotContain("_alvolin._tcp", Published());
            }
        }

        [Fact]
        public void ASignInRefusedByTheRelayIsAFailureOfCredentials()
        {
            // a username of spaces passes the local check, and is sent trimmed to nothing
            using (var run = Configured("   ", "secret", true))
            {
                run.Connection().UserRequestedStateChange();
                WaitForState(run, ConnectionState.Failed);
                Assert.Equal(FailureState.JingleInvalidCredsError, run.Connection().GetFailureState());
            }
        }

        [Fact]
        public void AWakeReconnectsOnlyWhatTheSuspendDropped()
        {
            using (var run = Configured("user@mail.example", "secret", true))
            using (var listener = new alvoLinService.SystemEventListener(run.service.cm))
            {
                var power = typeof(alvoLinService.SystemEventListener).GetMethod("SystemEvents_PowerModeChanged", BindingFlags.NonPublic | BindingFlags.Instance);
                var wndProc = typeof(alvoLinService.SystemEventListener).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
                Action suspend = () => power.Invoke(listener, new object[] { null, new PowerModeChangedEventArgs(PowerModes.Suspend) });
                Action resume = () => wndProc.Invoke(listener, new object[] { Message.Create(listener.Handle, 0x218, (IntPtr)0x12, IntPtr.Zero) });
                run.Connection().UserRequestedStateChange();
                WaitForState(run, ConnectionState.Connected);
                suspend();
                WaitForState(run, ConnectionState.Disconnected);
                resume();
                WaitForState(run, ConnectionState.Connected);
                // the user disconnects: a later wake leaves it so
                run.Connection().UserRequestedStateChange();
                WaitForState(run, ConnectionState.Disconnected);
                suspend();
                resume();
                Assert.Equal(ConnectionTarget.SignedOut, run.service.cm.getConnectionTarget());
            }
        }

        public class Disposer : IDisposable
        {
            public readonly TcpListener listener;
            public Disposer(TcpListener l) { listener = l; }
            public void Dispose() { listener.Stop(); }
        }
    }
}
