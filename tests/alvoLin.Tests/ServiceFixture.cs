using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using midaNix.ConnectionService;

namespace alvoLin.Tests
{
    /// <summary>
    /// Hosts the service as mono-service does (OnStart, OnStop) and reaches it as a client does,
    /// on midaNix.Classes' contracts at the addresses of the service's App.config.
    /// </summary>
    public class ServiceRun : IDisposable, FormUpdateContractCallback
    {
        public readonly alvoLinService.alvoLinService service = new alvoLinService.alvoLinService();
        public readonly List<string> updates = new List<string>();
        readonly List<ICommunicationObject> channels = new List<ICommunicationObject>();
        FormUpdateContract formUpdate;

        public ServiceRun()
        {
            call("OnStart", new object[] { new string[0] });
        }

        void call(string name, object[] args)
        {
            try
            {
                typeof(alvoLinService.alvoLinService).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        static NetTcpBinding binding()
        {
            return new NetTcpBinding(SecurityMode.None);
        }

        T open<T>(T channel)
        {
            channels.Add((ICommunicationObject)channel);
            return channel;
        }

        public SettingsServiceContract Settings()
        {
            return open(new ChannelFactory<SettingsServiceContract>(binding(), "net.tcp://localhost:9032/SettingsService").CreateChannel());
        }

        public ConnectionServiceContract Connection()
        {
            return open(new ChannelFactory<ConnectionServiceContract>(binding(), "net.tcp://localhost:9031/ConnectionService").CreateChannel());
        }

        public LoggerServiceContract Logger()
        {
            return open(new ChannelFactory<LoggerServiceContract>(binding(), "net.tcp://localhost:9034/LoggerService").CreateChannel());
        }

        public FormUpdateContract Subscribe()
        {
            formUpdate = open(new DuplexChannelFactory<FormUpdateContract>(this, binding(), "net.tcp://localhost:9033/FormUpdateService").CreateChannel());
            formUpdate.Subscribe();
            return formUpdate;
        }

        /// <summary>
        /// Waits until an update starting with the text has arrived.
        /// </summary>
        public string WaitFor(string start, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            do
            {
                lock (updates)
                {
                    string found = updates.Find(u => u.StartsWith(start));
                    if (found != null) return found;
                }
                Thread.Sleep(50);
            } while (DateTime.Now < end);
            lock (updates) throw new TimeoutException(start + " never came; got: " + string.Join(" | ", updates));
        }

        void add(string update)
        {
            lock (updates) updates.Add(update);
        }

        public void OnStatusUpdate() { add("status " + service.cm.getConnectionState()); }
        public void ShowWarning(string message) { add("warning " + message); }
        public void ShowInformation(string message) { add("information " + message); }
        public void ShowError(string message) { add("error " + message); }
        public void OnVNCUpdate(string message) { add("vnc " + message); }
        public void OnRDPUpdate(string message) { add("rdp " + message); }
        public void AppPollerStart(string username, string clientType, bool shouldStart) { add("poller start " + username + " " + clientType + " " + shouldStart); }
        public void AppPollerStop() { add("poller stop"); }
        public void RunProgram(string program) { add("run " + program); }
        public void ForceAvailableUpdate(string jid) { add("force " + jid); }

        // a client closes its channel when the service says it closes, which OnStop waits for
        public void OnServiceClose()
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                formUpdate.Unsubscribe();
                ((ICommunicationObject)formUpdate).Abort();
            });
        }

        public void Dispose()
        {
            // the relay signs out on a thread of its own: its news must reach the clients before they go
            if (service.cm.getConnectionState() != alvoLin.ConnectionState.Disconnected)
                service.cm.disconnect();
            for (int i = 0; i < 100 && service.cm.getConnectionState() != alvoLin.ConnectionState.Disconnected; i++)
                Thread.Sleep(100);
            foreach (var c in channels)
                if (c != formUpdate) c.Close();
            try
            {
                call("OnStop", new object[0]);
            }
            catch (NullReferenceException) when (Assembly.GetEntryAssembly() == null)
            {
                // OnStop names its log after the entry assembly, which a test host lacks
                System.Windows.Forms.Application.Exit();
            }
            foreach (var c in channels) c.Abort();
        }
    }
}
