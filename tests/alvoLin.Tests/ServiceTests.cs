using System.IO;
using System.ServiceModel;
using alvoLin;
using midaNix.ConnectionService;
using Xunit;

namespace alvoLin.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        [Fact]
        public void SavedSettingsAreAnsweredByARestartedService()
        {
            OptionsTests.ClearOptions();
            using (var run = new ServiceRun())
            {
                var settings = run.Settings();
                Assert.True(settings.GetFirstRun());
                settings.SetUsername("user@mail.example");
                settings.SetPassword("secret");
                settings.SetRunPort(5977);
                settings.SetIsOnlyLocalAccess(true);
                settings.SaveOptions();
            }
            using (var run = new ServiceRun())
            {
                var settings = run.Settings();
                Assert.False(settings.GetFirstRun());
                Assert.Equal("user@mail.example", settings.GetUsername());
                Assert.Equal("secret", settings.GetPassword());
                Assert.Equal(5977, settings.GetRunPort());
                Assert.True(settings.GetIsOnlyLocalAccess());
                settings.SetIsAutoStart(true);
                Assert.True(settings.GetIsAutoStart());
                settings.SetIsAutoStart(false);
                Assert.False(settings.GetIsAutoStart());
            }
        }

        [Fact]
        public void ASubscriberSeesAStateChangeWithoutCredentialsEndDisconnected()
        {
            OptionsTests.ClearOptions();
            using (var run = new ServiceRun())
            {
                run.Subscribe();
                run.Settings().SetUsername("");
                var connection = run.Connection();
                connection.UserRequestedStateChange();
                run.WaitFor("status ");
                run.WaitFor("vnc ");
                run.WaitFor("rdp ");
                Assert.Equal(ConnectionState.Disconnected, connection.GetConnectionState());
            }
        }

        [Fact]
        public void ASubscriberGoneWithoutUnsubscribeLeavesADisconnectToTheOthers()
        {
            using (var run = FlowTests.Configured("user@mail.example", "secret", true))
            {
                var gone = new DuplexChannelFactory<FormUpdateContract>(run, new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:9033/FormUpdateService").CreateChannel();
                gone.Subscribe();
                ((ICommunicationObject)gone).Abort();
                run.Connection().UserRequestedStateChange();
                FlowTests.WaitForState(run, ConnectionState.Connected);
                run.Connection().UserRequestedStateChange();
                FlowTests.WaitForState(run, ConnectionState.Disconnected);
                run.WaitFor("status Disconnected");
            }
        }

        [Fact]
        public void SaveLogWritesTheLoggedMessages()
        {
            using (var run = new ServiceRun())
            {
                var logger = run.Logger();
                logger.LogMessage("first message");
                logger.LogInternalMessage("second message");
                string file = Path.GetTempFileName();
                logger.SaveLog(file);
                string log = File.ReadAllText(file);
                Assert.Contains("first message", log);
                Assert.Contains("second message", log);
            }
        }
    }
}
