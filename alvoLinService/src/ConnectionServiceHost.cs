using System;
using System.Collections.Generic;
using System.ServiceModel;
using alvoLin;

namespace alvoLinService
{
    /// <summary>
    /// One instance serves every client session, so statusSub is shared across all calls and every
    /// access to it takes a lock on it. A ServiceHost built from an existing object, as
    /// alvoLinService builds it, requires this Single mode.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ConnectionServiceHost : ConnectionServiceContract, SettingsServiceContract, FormUpdateContract, LoggerServiceContract,
        IConnectForm, IServerStatusDisplay, IAppPoller, IApplicationListObserver
    {
        /// <summary>
        /// Holds the callback channels of subscribed clients, at most one per session. Every read
        /// and write happens under lock(statusSub), and that includes the removals done in send().
        /// </summary>
        private List<StatusUpdateCallback> statusSub;
        /// <summary>
        /// These three stay null until setDelegates runs, so a contract call that uses them before
        /// then throws NullReferenceException.
        /// </summary>
        private ConnectionManager theDelegate;
        private ILogger loggerDelegate;
        /// <summary>
        /// This is the same OptionsManager instance the ConnectionManager was built with. The
        /// setters below therefore change the running manager's view at once, before any
        /// SaveOptions call.
        /// </summary>
        private OptionsManager om;

        public ConnectionServiceHost()
        {
            this.statusSub = new List<StatusUpdateCallback>();
        }

        /// <summary>
        /// Must run before the ServiceHost is opened, so that no incoming call finds the delegates
        /// still null.
        /// </summary>
        public void setDelegates(ConnectionManager del, ILogger logger, OptionsManager optionsManager)
        {
            this.theDelegate = del;
            this.loggerDelegate = logger;
            this.om = optionsManager;
        }

        /// <summary>
        /// Tells every open subscriber that the service is closing. Open subscribers stay in the
        /// list after the call. The caller then polls allClientsClosed until their channels leave
        /// Opened.
        /// </summary>
        public void closeClients()
        {
            lock (statusSub)
            {
                // The loop walks a copy because both the loop and send() remove entries from
                // statusSub, and List.ForEach over statusSub itself would fail once an entry is
                // removed mid-walk.
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.OnServiceClose());
                    }
                    else
                    {
                        // A channel that is Faulted, Closing or Closed can no longer take calls,
                        // so it is pruned instead of called.
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        /// <summary>
        /// Makes one call to a subscriber. On Mono a client that goes without Unsubscribe leaves its channel
        /// Opened, and only the call fails: that subscriber is dropped by reference, as its proxy equals nothing.
        /// </summary>
        private void send(StatusUpdateCallback callback, Action<StatusUpdateCallback> call)
        {
            // Callers already hold lock(statusSub). Only CommunicationException and
            // ObjectDisposedException drop the subscriber. Any other exception, TimeoutException
            // included, keeps the subscriber in the list and propagates, which ends the caller's
            // loop over the remaining subscribers.
            try
            {
                call(callback);
            }
            catch (Exception e) when (e is CommunicationException || e is ObjectDisposedException)
            {
                statusSub.RemoveAll(c => ReferenceEquals(c, callback));
            }
        }

        /// <summary>
        /// Returns true for an empty list, and also once no channel is still Opened. Faulted
        /// entries count as closed here but are not removed. OnStop and the unhandled-exception
        /// handler poll this every 100 ms.
        /// </summary>
        public bool allClientsClosed()
        {
            lock (statusSub)
            {
                return statusSub.TrueForAll(callback =>
                {
                    return (((ICommunicationObject)callback).State != CommunicationState.Opened);
                });
            }
        }

        /// <summary>
        /// Writes a message to the log window
        /// </summary>
        /// <param name="message"></param>
        public void LogMessage(string message)
        {
            loggerDelegate.Log(message);
        }

        /// <summary>
        /// Writes a message to the log window
        /// </summary>
        /// <param name="message"></param>
        public void LogInternalMessage(string message)
        {
            loggerDelegate.LogInternal(message);
        }

        /// <summary>
        /// Saves the log window to the specified file
        /// </summary>
        /// <param name="filename"></param>
        public void SaveLog(string filename)
        {
            loggerDelegate.SaveLog(filename);
        }

        #region Options Manager
        /// <summary>
        /// Returns the saved username of the user.
        /// </summary>
        /// <returns></returns>
        public string GetUsername()
        {
            return om.username;
        }

        /// <summary>
        /// Sets the saved username of the user.
        /// If SaveOptions() is not called before shutdown, the username will not be saved.
        /// </summary>
        /// <param name="username"></param>
        public void SetUsername(string username)
        {
            om.username = username;
        }

        /// <summary>
        /// Returns the saved password of the user.
        /// </summary>
        /// <returns></returns>
        public string GetPassword()
        {
            return om.password;
        }

        /// <summary>
        /// Sets the saved password of the user.
        /// If getShouldRememberPassword() returns true and SaveOptions() is called before shutdown, The password will be saved so that it will not
        /// have to be entered next time.
        /// </summary>
        /// <param name="password"></param>
        public void SetPassword(string password)
        {
            om.password = password;
        }

        /// <summary>
        /// Returns whether the username and password information should be saved
        /// and automatically populated the next time the application is started.
        /// </summary>
        /// <returns></returns>
        public bool GetShouldRememberPassword()
        {
            return om.shouldRememberPassword;
        }

        /// <summary>
        /// Sets whether the username and password information should eventually be saved.
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved.
        /// </summary>
        /// <param name="shouldRememberPassword"></param>
        public void SetShouldRememberPassword(bool shouldRememberPassword)
        {
            om.shouldRememberPassword = shouldRememberPassword;
        }

        /// <summary>
        /// Returns whether the application has been run before (to tell if it has ever been setup).
        /// </summary>
        /// <returns></returns>
        public bool GetFirstRun()
        {
            return om.firstRun;
        }

        // Admin Preferences

        /// <summary>
        /// Returns whether the application should try to always stay running (The Keep Alive setting).
        /// </summary>
        /// <returns></returns>
        public bool GetKeepRunning()
        {
            return om.keepRunning;
        }

        /// <summary>
        /// Sets the value of the "Keep Alive" setting.
        /// </summary>
        /// <param name="keepRunning"></param>
        public void SetKeepRunning(bool keepRunning)
        {
            om.keepRunning = keepRunning;
        }

        /// <summary>
        /// Returns whether the application should automatically start services when it opens.
        /// </summary>
        /// <returns></returns>
        public bool GetIsAutoStart()
        {
            return om.isAutoStart;
        }

        /// <summary>
        /// Sets whether the application should automatically start services when it is opened.
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved.
        /// </summary>
        /// <param name="isAutoStart"></param>
        public void SetIsAutoStart(bool isAutoStart)
        {
            om.isAutoStart = isAutoStart;
        }

        /// <summary>
        /// Returns whether clients should be able to connect from inside the network only.
        /// </summary>
        /// <returns></returns>
        public bool GetIsOnlyLocalAccess()
        {
            return om.isOnlyLocalAccess;
        }

        /// <summary>
        /// Sets whether clients should be able to connect only from inside the network.
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved.
        /// </summary>
        /// <param name="isOnlyLocalAccess"></param>
        public void SetIsOnlyLocalAccess(bool isOnlyLocalAccess)
        {
            om.isOnlyLocalAccess = isOnlyLocalAccess;
        }

        /// <summary>
        /// Returns whether the display server is currently able to accept connections.
        /// </summary>
        /// <returns></returns>
        public bool GetIsServiceEnabled()
        {
            return om.isServiceEnabled;
        }

        /// <summary>
        /// Sets whether the display server is currently able to accept connections.
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved.
        /// </summary>
        /// <param name="isServiceEnabled"></param>
        public void SetIsServiceEnabled(bool isServiceEnabled)
        {
            om.isServiceEnabled = isServiceEnabled;
        }

        /// <summary>
        /// Returns whether updates are enabled.
        /// </summary>
        /// <returns></returns>

        public bool GetIsUpdateEnabled()
        {
            return om.isUpdateEnabled;
        }

        /// <summary>
        /// Sets whether updates are enabled.
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved.
        /// </summary>
        /// <param name="isUpdateEnabled"></param>
        public void SetIsUpdateEnabled(bool isUpdateEnabled)
        {
            om.isUpdateEnabled = isUpdateEnabled;
        }

        /// <summary>
        /// Gets whether all port searching should be skipped, in favor of always using the port specified.
        /// </summary>
        /// <returns></returns>
        public bool GetShouldSkipLocalPortSearch()
        {
            return om.shouldSkipLocalPortSearch;
        }

        /// <summary>
        /// Sets whether all port searching should be skipped.
        /// </summary>
        /// <param name="shouldSkipLocalPortSearch"></param>
        public void SetShouldSkipLocalPortSearch(bool shouldSkipLocalPortSearch)
        {
            om.shouldSkipLocalPortSearch = shouldSkipLocalPortSearch;
        }

        /// <summary>
        /// Gets whether the display server should automatically search for then run VNC servers that are not yet running.
        /// </summary>
        ///  <returns></returns>   
        public bool GetShouldRunVncServer()
        {
            return om.shouldRunVNCServer;
        }

        /// <summary>
        /// Sets whether the display server should automatically search for then run VNC servers that are not yet running.
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved.
        /// </summary>
        ///  <param name="shouldRunVncServer"></param>   
        public void SetShouldRunVncServer(bool shouldRunVncServer)
        {
            om.shouldRunVNCServer = shouldRunVncServer;
        }

        /// <summary>
        /// Gets the port that the display server will run on.
        /// </summary>
        ///  <returns></returns>   
        public int GetRunPort()
        {
            return om.runPort;
        }

        /// <summary>
        /// Sets the port that the display server should run on.
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved.
        ///  </summary>
        ///  <param name = "runPort" ></param>   
        public void SetRunPort(int runPort)
        {
            om.runPort = runPort;
        }

        /// <summary>
        /// Gets the last port that the display server searched for a VNC server.
        /// </summary>
        ///  <returns></returns>   
        public int GetVncSearchPort()
        {
            return om.vncSearchPort;
        }

        /// <summary>
        /// Sets the last port that the display server searched for a VNC server.
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved. 
        ///  </summary>
        ///  <param name = "vncSearchPort" ></param>   
        public void SetVncSearchPort(int vncSearchPort)
        {
            om.vncSearchPort = vncSearchPort;
        }

        /// <summary>
        /// Returns whether the display server should automatically manage the VNC password itself (if it can).
        /// </summary>
        /// <returns></returns>
        public bool GetAutoManageVNCPassword()
        {
            return om.autoManageVNCPassword;
        }

        /// <summary>
        /// Sets whether the display server should automatically manage the VNC password itself (if it can).
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved.
        ///  </summary>
        /// <param name="autoManageVNCPassword"> </param>
        public void SetAutoManageVNCPassword(bool autoManageVNCPassword)
        {
            om.autoManageVNCPassword = autoManageVNCPassword;
        }

        /// <summary>
        /// Returns the method used to connect clients to the display server.
        /// </summary>
        /// <returns></returns>
        public int GetGoogleConnectionMethod()
        {
            return om.googleConnectionMethod;
        }

        /// <summary>
        /// Sets the method used to connect clients to the display server.
        /// </summary>
        /// <param name="googleConnectionMethod"></param>
        public void SetGoogleConnectionMethod(int googleConnectionMethod)
        {
            om.googleConnectionMethod = googleConnectionMethod;
        }

        /// <summary>
        /// Returns the password that the display server should use to access its VNC server.
        /// </summary>
        /// <returns></returns>
        public string GetVNCPassword()
        {
            return om.vncPassword;
        }

        /// <summary>
        /// Sets the password that the display server should use to access its VNC server.
        /// If SaveOptions() is not called before shutdown, the setting set here will not be saved.
        ///  </summary>
        /// <param name="vncPassword"> </param>
        public void SetVNCPassword(string vncPassword)
        {
            om.vncPassword = vncPassword;
        }

        /// <summary>
        /// Returns whether the user has or has not enabled analytical data to be sent.
        /// </summary>
        /// <returns></returns>

        public bool? GetAnalyticsEnabled()
        {
            return om.analyticsEnabled;
        }

        /// <summary>
        /// Set whether analytical data should be sent
        /// </summary>
        /// <param name="analyticsEnabled"></param>
        public void SetAnalyticsEnabled(bool? analyticsEnabled)
        {
            // A null argument leaves the stored value as it was, so this call can never set the
            // value back to null.
            if (analyticsEnabled != null)
                om.analyticsEnabled = analyticsEnabled;
        }

        public string GetHostName()
        {
            return om.getHostName();
        }

        /// <summary>
        /// Returns the marketing id that should be sent with analytical data.
        /// </summary>
        /// <returns></returns>
        public string GetMarketingId()
        {
            return om.marketingID;
        }

        public bool GetDisplayedJingle0619Notice()
        {
            return om.displayedJingle0619Notice;
        }

        public void SetDisplayedJingle0619Notice(bool displayedJingle0619Notice)
        {
            om.displayedJingle0619Notice = displayedJingle0619Notice;
        }

        public bool GetVNCServerEnabled()
        {
            return om.vncServerEnabled;
        }

        public void SetVNCServerEnabled(bool vncServerEnabled)
        {
            om.vncServerEnabled = vncServerEnabled;
        }

        public bool GetRDPServerEnabled()
        {
            return om.rdpServerEnabled;
        }

        public void SetRDPServerEnabled(bool rdpServerEnabled)
        {
            om.rdpServerEnabled = rdpServerEnabled;
        }

        public int GetRDPSearchPort()
        {
            return om.rdpSearchPort;
        }

        public void SetRDPSearchPort(int rdpSearchPort)
        {
            om.rdpSearchPort = rdpSearchPort;
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        public void SaveOptions()
        {
            om.saveOptions();
        }
        #endregion

        #region Interface Implementation
        /// <summary>
        /// Called by an IConnectForm to subscribe to connection updates.
        /// </summary>
        /// <returns></returns>
        public bool Subscribe()
        {
            // Any failure returns false instead of throwing. One example is a call made outside a
            // WCF operation, where OperationContext.Current is null.
            try
            {
                lock (statusSub)
                {
                    StatusUpdateCallback callback = OperationContext.Current.GetCallbackChannel<StatusUpdateCallback>();
                    // Subscribers are deduplicated by SessionId because Mono proxies don't compare
                    // equal. A second Subscribe from the same session leaves the list unchanged
                    // and still returns true.
                    if (!statusSub.Exists(c => ((IContextChannel)c).SessionId == OperationContext.Current.SessionId))
                        statusSub.Add(callback);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Called by an IConnectForm to stop it from listening to events. 
        /// </summary>
        /// <returns></returns>
        public bool Unsubscribe()
        {
            try
            {
                lock (statusSub)
                {
                    // found by session: Mono's callback proxies don't compare equal, even to themselves
                    int index = statusSub.FindIndex(c => ((IContextChannel)c).SessionId == OperationContext.Current.SessionId);
                    // A session that never subscribed is not an error: nothing changes and true is
                    // returned.
                    if (index >= 0)
                    {
                        statusSub.RemoveAt(index);
                        // When the last subscriber leaves and Keep Alive is off, the connection is
                        // dropped. Disconnect runs with the lock held. Monitor locks are
                        // reentrant, so if Disconnect leads on this same thread into one of the
                        // broadcast methods below, that call does not block.
                        if (statusSub.Count == 0 && !om.keepRunning)
                        {
                            Disconnect();
                        }
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                string exText = "Unhandled Exception:\n\n"
                                + ex.Message + "\n\n"
                                + ex.GetType() + "\n\n"
                                + ex.StackTrace;
                loggerDelegate.Log("Error: " + exText);
                return false;
            }
        }

        /// <summary>
        /// Gets the Failure State
        /// </summary>
        /// <returns> The last failure state this service has reported. </returns>
        public FailureState GetFailureState()
        {
            return theDelegate.getFailureState();
        }

        /// <summary>
        /// Gets the current connection state
        /// </summary>
        /// <returns> The most recent state this service has reported. </returns>
        public ConnectionState GetConnectionState()
        {
            return theDelegate.getConnectionState();
        }

        public void UserRequestedStateChange()
        {
            theDelegate.userRequestedStateChange();
        }

        /// <summary>
        /// App lists reported by clients go straight to the ConnectionManager; this host keeps no
        /// copy.
        /// </summary>
        public void SendAppList(AvailableApplication[] appList)
        {
            theDelegate.SendAppList(appList);
        }
        public void SendActiveAppList(ActiveApplication[] activeAppList)
        {
            theDelegate.SendActiveAppList(activeAppList);
        }
        public void ReportCurrentApp(string processName, string windowTitle)
        {
            theDelegate.ReportCurrentApp(processName, windowTitle);
        }

        public void Disconnect()
        {
            theDelegate.disconnect();
        }

        /// <summary>
        /// This is called when the connection state changes, 
        /// requiring our forms to update their buttons.
        /// </summary>
        public void connectionStateChanged()
        {
            // Uses the same pattern as closeClients: walk a copy, call the open channels, prune
            // the rest. With no subscribers the status change reaches no one.
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.OnStatusUpdate());
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        /// <summary>
        /// Passes a warning to the subscribed clients.
        /// </summary>
        /// <param name="warning"></param>
        public void showWarning(string warning)
        {
            // Unlike alvoLinService.showWarning, nothing is written to the log here; the text only
            // reaches open subscribers.
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.ShowWarning(warning));
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        /// <summary>
        /// Passes an informational message to the subscribed clients.
        /// </summary>
        /// <param name="information"></param>
        public void showInformation(string information)
        {
            // As with showWarning, the text goes only to open subscribers and is not logged.
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.ShowInformation(information));
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        /// <summary>
        /// Passes an error to the subscribed clients.
        /// </summary>
        /// <param name="error"></param>
        public void showError(string error)
        {
            // As with showWarning, the text goes only to open subscribers and is not logged.
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.ShowError(error));
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        /// <summary>
        /// The host never reports itself as quitting.
        /// </summary>
        public bool formIsQuitting()
        {
            return false;
        }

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

        /// <summary>
        /// All five server status methods above funnel into this one, which reaches clients as
        /// OnVNCUpdate.
        /// </summary>
        public void updateVNCServerStatusLabel(string message)
        {
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.OnVNCUpdate(message));
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        public void updateRDPServerStatusLabel(string message)
        {
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.OnRDPUpdate(message));
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        /// <summary>
        /// This host does no polling itself. The request goes to every open subscriber, and with
        /// none subscribed Start does nothing. Results come back through SendAppList,
        /// SendActiveAppList and ReportCurrentApp.
        /// </summary>
        public void Start(string username, string clientType, bool shouldStart)
        {
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.AppPollerStart(username, clientType, shouldStart));
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        /// <summary>
        /// Only subscribers that are open right now are told to stop; a client that subscribes
        /// later receives no stop.
        /// </summary>
        public void Stop()
        {
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.AppPollerStop());
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        /// <summary>
        /// Both delegate setters discard their argument, because results reach the
        /// ConnectionManager through the Send and Report methods instead.
        /// </summary>
        public void SetDelegate(IAppPollerDelegate del) { }

        public void setDelegate(IApplicationListObserverDelegate del) { }

        /// <summary>
        /// Every open subscriber receives the request, so with several clients subscribed, each of
        /// them is asked to run the program.
        /// </summary>
        public void RunProgram(string program)
        {
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.RunProgram(program));
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        /// <summary>
        /// The jid is passed through unchanged to each open subscriber.
        /// </summary>
        public void ForceAvailableUpdate(string jid)
        {
            lock (statusSub)
            {
                new List<StatusUpdateCallback>(statusSub).ForEach(callback =>
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        send(callback, c => c.ForceAvailableUpdate(jid));
                    }
                    else
                    {
                        statusSub.Remove(callback);
                    }
                });
            }
        }

        #endregion
    }
}
