using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using alvoLin;
using Xunit;

namespace alvoLin.Tests
{
    public class DiscoveryTests : IServiceDiscoveryDelegate, ILogger, IVNCClientDelegate
    {
        List<Service> found;
        int startedPort = -1;
        readonly AutoResetEvent answered = new AutoResetEvent(false);

        public void discoveredServices(List<Service> list) { found = list; answered.Set(); }
        public void Log(string message) { }
        public void LogInternal(string message) { }
        public void SaveLog(string filename) { }
        public void startSucceeded(int port) { startedPort = port; }
        public void startFailedMutex() { }
        public void startFailedError() { }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        List<Service> discover(params Service[] services)
        {
            var sda = new ServiceDiscoveryAgent();
            sda.setDelegate(this);
            sda.discoverServices(new List<Service>(services));
            Assert.True(answered.WaitOne(10000));
            return found;
        }

        [Fact]
        public void FindsTheStartedVNCServerByItsGreetingAndMissesAClosedPort()
        {
            var tvc = new TightVNCServiceClient();
            tvc.setDelegates(this, new OptionsManager());
            int port = FreePort();
            tvc.Start(port);
            Assert.Equal(port, startedPort);
            Assert.Equal(port, tvc.GetPort());
            try
            {
                var vnc = new Service { serviceType = ServiceType.ServiceTypeVNC, port = port };
                var rdp = new Service { serviceType = ServiceType.ServiceTypeRDP, port = FreePort() };
                var result = discover(vnc, rdp);
                var only = Assert.Single(result);
                Assert.Equal(ServiceType.ServiceTypeVNC, only.serviceType);
                Assert.Equal(port, only.port);
                Assert.Equal("127.0.0.1", only.ip);
            }
            finally
            {
                tvc.Stop();
            }
            Assert.False(tvc.isStarted);
            Assert.Empty(discover(new Service { serviceType = ServiceType.ServiceTypeVNC, port = port }));
        }

        [Fact]
        public void AnRDPServerIsFoundByAnAcceptedConnectionAndAVNCProbeWantsTheGreeting()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() => { try { while (true) { var c = listener.AcceptTcpClient(); c.GetStream().Write(new byte[] { 0, 0, 0 }, 0, 3); c.Close(); } } catch { } }) { IsBackground = true }.Start();
            try
            {
                var result = discover(new Service { serviceType = ServiceType.ServiceTypeRDP, port = port });
                Assert.Equal(ServiceType.ServiceTypeRDP, Assert.Single(result).serviceType);
                Assert.Empty(discover(new Service { serviceType = ServiceType.ServiceTypeVNC, port = port }));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
