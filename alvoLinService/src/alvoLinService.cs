/*
 * Runs as the Windows service that owns the options and the connection manager, exposes them to
 * desktop clients over a WCF host, and keeps a bounded in-memory log. The constructor builds the
 * manager with this service as its form and settings delegate, so events before OnStart are only
 * logged. OnStart opens a single-instance WCF host, gives it the manager, the logger and the
 * options, and then redirects the manager's delegates to it so that status events reach subscribed
 * clients. Stop, shutdown and unhandled exceptions close the clients, wait for their channels,
 * close the host and save the log beside the executable.
 */
using System;
using System.ServiceProcess;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using alvoLin;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;

namespace alvoLinService
{
    public class alvoLinService : System.ServiceProcess.ServiceBase, alvoLin.IConnectForm, alvoLin.IServerStatusDisplay, ILogger
    {
        /// <summary>
        /// Maximum number of entries kept in logBuffer; once it is reached, the oldest entry is
        /// dropped first.
        /// </summary>
        private const int MAX_LOG_SIZE = 10000;
        private System.ComponentModel.IContainer components;
        private System.Diagnostics.EventLog midaNixLog;

        public OptionsManager om;
        public ConnectionManager cm;

        private ServiceHost connectionServiceHost;
        private ConnectionServiceHost connectionService;

        /// <summary>
        /// Entry count of logBuffer, tracked next to the queue so LogInternal can cap it at
        /// MAX_LOG_SIZE; it only changes under the logBuffer lock.
        /// </summary>
        private int logSize;
        private Queue<string> logBuffer = new Queue<string>();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.midaNixLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.midaNixLog)).BeginInit();
            this.ServiceName = "alvoLinService";
            ((System.ComponentModel.ISupportInitialize)(this.midaNixLog)).EndInit();
        }

        public alvoLinService()
        {
            this.InitializeComponent();
            try
            {
                // If checking or creating the event source throws, midaNixLog is set to null and
                // Log writes only to the in-memory buffer.
                if (!EventLog.SourceExists("midaNix"))
                {
                    EventLog.CreateEventSource("midaNix", "midaNixLog");
                }

                midaNixLog.Source = "midaNix";
                midaNixLog.Log = "midaNixLog";
            }
            catch (Exception)
            {
                midaNixLog = null;
            }

            // Setup a global exception handler that can fire when something weird happens.
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Registered before the managers are built, so an exception on any thread still gets
            // logged and reported, and clients get disconnected.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Setup and initialize the OptionsManager, JingleClient, and ConnectionManager.
            this.om = new OptionsManager();
            this.cm = new ConnectionManager(om, new JingleClient(),
                new ServiceDiscoveryAgent(), new ServicePublisher(this),
                new TightVNCServiceClient(), this);

            // Until OnStart swaps in the WCF host, the manager's form and settings callbacks
            // arrive here and are only logged.
            this.cm.setFormDelegate(this);
            this.cm.setSettingsFormDelegate(this);
        }

        protected override void OnStart(string[] args)
        {
            // The pump gets its own thread because Application.Run blocks until Application.Exit,
            // which OnStop calls.
            new Thread(new ThreadStart(RunMessagePump)).Start();

            // Closes any host left from an earlier start before a new one replaces it.
            if (connectionServiceHost != null)
            {
                connectionServiceHost.Close();
            }
            connectionService = new ConnectionServiceHost();
            connectionServiceHost = new ServiceHost(connectionService);
            // Delegates are set before Open because the host's methods dereference the manager,
            // logger and options on the first client call.
            connectionService.setDelegates(cm, this, om);
            connectionServiceHost.Open();

            // From here on, manager events go to subscribed WCF clients instead of this service's
            // log.
            cm.setFormDelegate(connectionService);
            cm.setSettingsFormDelegate(connectionService);

            cm.setAppPollerDelegate(connectionService);
            cm.setAppListDelegate(connectionService);

            // With keep-alive on, this triggers the same state change a user request would,
            // without waiting for a client to ask.
            if (om.keepRunning)
            {
                cm.userRequestedStateChange();
            }
        }

        private void RunMessagePump()
        {
            Log("Started midaNix Message Pump");
            // Blocks this thread until Application.Exit ends the loop.
            Application.Run(new SystemEventListener(cm));
        }

        protected override void OnShutdown()
        {
            Log("Service stopped via shutdown.");
            // Splits the executable path on backslashes and drops the last part to get its folder;
            // for example, C:\svc\x.exe becomes C:\svc.
            String[] log_dir_arr = Regex.Split(Assembly.GetEntryAssembly().Location, "\\\\");
            Log("Saved shutdown log log to path: " + string.Join("\\", log_dir_arr.Take(log_dir_arr.Length - 1).ToArray()));
            SaveLog(string.Join("\\", log_dir_arr.Take(log_dir_arr.Length - 1).ToArray()) + "\\alvoLinServiceShutdownLog.log");
            // Runs the normal stop path as well, so clients are closed and a stop log is written
            // after the shutdown log.
            this.OnStop();
            base.OnShutdown();
        }

        protected override void OnStop()
        {
            if (connectionService != null)
            {
                // Sends OnServiceClose to every open client, then polls every 100 ms and keeps
                // waiting as long as any subscriber channel is still Opened.
                connectionService.closeClients();
                while (!connectionService.allClientsClosed())
                {
                    Thread.Sleep(100);
                }
            }

            if (connectionServiceHost != null)
            {
                connectionServiceHost.Close();
            }

            Log("Service stopped manually.");
            String[] log_dir_arr = Regex.Split(Assembly.GetEntryAssembly().Location, "\\\\");
            Log("Saved stoppage log to path: " + string.Join("\\", log_dir_arr.Take(log_dir_arr.Length - 1).ToArray()));
            SaveLog(string.Join("\\", log_dir_arr.Take(log_dir_arr.Length - 1).ToArray()) + "\\alvoLinServiceStopLog.log");
            // Ends the message loop started in OnStart, which lets that thread finish.
            Application.Exit();
        }

        private void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                Log("Service error. Please contact the developers with the following information:\n\n" +
                    ex.Message + "\n\n" +
                    ex.StackTrace);
                String[] log_dir_arr = Regex.Split(Assembly.GetEntryAssembly().Location, "\\\\");
                Log("Saved error log to path: " + string.Join("\\", log_dir_arr.Take(log_dir_arr.Length - 1).ToArray()));
                SaveLog(string.Join("\\", log_dir_arr.Take(log_dir_arr.Length - 1).ToArray()) + "\\alvoLinServiceErrorLog.log");

                // The report carries the saved username and the whole log buffer joined into one
                // string.
                alvoLin.ErrorReportManager.ReportError(ex, om.username, ErrorReportManager.ErrorLocations.ServiceRun, String.Join("", logBuffer.ToArray()));
            }
            finally
            {
                // Runs even if logging, saving or reporting throws, so subscribed clients are
                // still closed and the host is shut down.
                if (connectionService != null)
                {
                    connectionService.closeClients();
                    while (!connectionService.allClientsClosed())
                    {
                        Thread.Sleep(100);
                    }
                }
                

                if (connectionServiceHost != null)
                    connectionServiceHost.Close();
            }
        }


        #region Interface Implementation
        /// <summary>
        /// Called when this service has started its VNC server.
        /// </summary>
        /// <param name="port"> The port that the VNC server started on </param>
        public void startSucceeded(int port)
        {
            Log("Started VNC server on port " + port);
        }

        /// <summary>
        /// Called when this service has failed to start its VNC server.
        /// </summary>
        public void startFailed()
        {
            Log("Failed to start VNC server");
        }

        /// <summary>
        /// Called when this service's VNC server has stopped.
        /// </summary>
        public void stopped()
        {
            Log("VNC server stopped");
        }

        /// <summary>
        /// This is called when the connection state changes.
        /// </summary>
        public void connectionStateChanged()
        {
        }

        /// <summary>
        /// The service never reports itself as quitting to the manager.
        /// </summary>
        public bool formIsQuitting()
        {
            return false;
        }

        /// <summary>
        /// Logs a warning with the supplied text.
        /// </summary>
        /// <param name="message"></param>
        public void showWarning(string message)
        {
            Log("Warning: " + message);
        }

        /// <summary>
        /// Logs an error with the supplied text.
        /// </summary>
        /// <param name="message"></param>
        public void showError(string message)
        {
            Log("Error: " + message);
        }

        /// <summary>
        /// Logs an informational message with the supplied text.
        /// </summary>
        /// <param name="message"></param>
        public void showInformation(string message)
        {
            Log("Info: " + message);
        }

        /// <summary>
        /// Writes a message to the event log and the log buffer
        /// </summary>
        /// <param name="txt"></param>

        public void Log(string txt)
        {
            try
            {
                // Writing to the event log is best effort: a null log or a failed write is
                // ignored, and the text still goes to the buffer.
                if (midaNixLog != null)
                {
                    midaNixLog.WriteEntry(txt);
                }
            }
            catch (Exception)
            {
            }
            LogInternal(txt);
        }
        public void LogInternal(string txt)
        {
            string time = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            lock (logBuffer)
            {
                // Each entry gets a timestamp prefix and a CRLF, for example "[time]: Info:
                // hi\r\n"; text that contains a blank line gets one extra CRLF to keep it apart in
                // the saved file.
                logBuffer.Enqueue("[" + time + "]: " + txt + "\r\n" + (txt.Contains("\r\n\r\n") ? "\r\n" : ""));
                // When 10000 entries are held, each new entry evicts the oldest, so logSize stays
                // at 10000 instead of growing.
                if (logSize == MAX_LOG_SIZE)
                {
                    logBuffer.Dequeue();
                }
                else
                {
                    logSize++;
                }
            }
        }

        /// <summary>
        /// Saves the log buffer to the specified file
        /// </summary>
        /// <param name="filename"></param>
        public void SaveLog(string filename)
        {
            lock (logBuffer)
            {
                // Writes the entries oldest first and replaces any existing file; holding the lock
                // stops concurrent logging from changing the queue mid-copy.
                File.WriteAllText(filename, String.Join("", logBuffer.ToArray()));
            }
        }

        /// <summary>
        /// These display callbacks only log through updateVNCServerStatusLabel, while the same
        /// callbacks on the WCF host forward to clients.
        /// </summary>
        public void serverStarted(int port)
        {
            updateVNCServerStatusLabel("VNC server started on port " + port);
        }

        public void serverStopped()
        {
            updateVNCServerStatusLabel("VNC server stopped");
        }

        public void serverSearch(int port)
        {
            updateVNCServerStatusLabel("Searching for VNC server on port " + port);
        }

        public void serverFound(int port)
        {
            updateVNCServerStatusLabel("Found VNC server on port " + port);
        }

        public void serverNotFound(int port)
        {
            updateVNCServerStatusLabel("VNC server not found on port " + port);
        }

        public void updateVNCServerStatusLabel(string text)
        {
            Log("vnc: server status update: " + text);
        }

        public void updateRDPServerStatusLabel(string text)
        {
            // RDP status has no port-specific helpers here and is logged directly with its own
            // prefix.
            Log("rdp server status update: " + text);
        }
        #endregion
    }
}
