/*
 * Drives one host's remote-access session through a state machine. A user toggle moves it from
 * Disconnected or Failed through a credential check, an optional local VNC server start on its own
 * thread, discovery of VNC and RDP services, local publishing and a Jingle sign-in, ending in
 * Connected or, for local-only access, LocalConnected. Progress arrives as callbacks from the VNC
 * client, the discovery agent and the Jingle client; each moves currentState on and calls
 * connectForm so the view refreshes. Once connected, a one-shot ten-second timer repeats discovery
 * and re-advertises services whose presence changed. Incoming Jingle tunnels reach the VNC server
 * through a TunnelServer proxy, and app lists and wake-on-LAN requests are relayed between the
 * Jingle client and local observers.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Timers;
using System.Linq;
using landeNix;

namespace alvoLin
{
    /// <summary>
    /// Implements each component's delegate interface so all their callbacks land in one object,
    /// which also acts as an ILogger by forwarding to the injected logger.
    /// </summary>
    public class ConnectionManager : IConnectionManager,
                                     IVNCClientDelegate,
                                     IServiceDiscoveryDelegate,
                                     IJingleClientDelegate,
                                     ITunnelDelegate,
                                     ILogger,
                                     IApplicationListObserverDelegate,
                                     IAppPollerDelegate
    {
        // start disconnected
        ConnectionState currentState = ConnectionState.Disconnected;
        // default intent to stay disconnected
        ConnectionTarget connectionTarget = ConnectionTarget.SignedOut;
        // initial failure state
        FailureState failureState = FailureState.None;

        // Id used to track which service port belongs to which delegate 
        // in the context of opening a tunnel
        int globalDelegateId;

        // model
        IOptionsManager om;

        // singleton delegate for views
        IConnectForm connectForm;
        /// <summary>
        /// Receives server status labels; it must be set through setSettingsFormDelegate before
        /// discovery results, a VNC start or disconnected() arrive, since those call it without a
        /// null check.
        /// </summary>
        IServerStatusDisplay settingsForm;
        ILogger logger;

        // dependent components
        ITightVNCClient tvc;
        IServiceDiscoveryAgent sda;
        IServicePublisher sp;
        IJingleClient jc;
        /// <summary>
        /// Set through setAppPollerDelegate; started when a tunnel is accepted and stopped once no
        /// tunnel remains open.
        /// </summary>
        IAppPoller appPoller;
        /// <summary>
        /// Sends one-off "login" and "connect" reports, each guarded by an option flag that is
        /// cleared and saved after the first report.
        /// </summary>
        MarketingReportManager mrm;
        /// <summary>
        /// Set through setAppListDelegate; runs programs on request and pushes app lists back
        /// through this object.
        /// </summary>
        IApplicationListObserver applicationListObserver;

        /// <summary>
        /// Remote jids currently reported active, kept free of duplicates by OnRemoteStatusChange.
        /// </summary>
        private List<string> _onlineJids;

        // results of service discovery child process
        Service currentVNCService = null;
        /// <summary>
        /// Services in use. Discovery sets them as soon as it finds them; while connected they are
        /// replaced by the latest results only when a service's presence changes. TearDownServices
        /// clears them.
        /// </summary>
        Service currentRDPService = null;

        // service search results
        Service discoveredVNCService = null;
        /// <summary>
        /// Latest discovery results, reset to null at the start of every discoveredServices call so
        /// they show only what that search found, unlike the current* fields.
        /// </summary>
        Service discoveredRDPService = null;

        // local serivce tunnel server for Jingle
        TunnelServer tunnelListener = null;

        // settings for jids
        private Dictionary<string, bool> clientSettings;

        // Timer for polling for services and for reconnect intervals
        private System.Timers.Timer serviceSearchTimer;

        // object used for locking to make this class thread safe
        object cmLock;

        // constructor
        public ConnectionManager(IOptionsManager optionsManager,
                                 IJingleClient jingleClient,
                                 IServiceDiscoveryAgent serviceDiscoveryAgent,
                                 IServicePublisher servicePublisher,
                                 ITightVNCClient tightVNCClient,
                                 ILogger log)
        {
            logger = log;
            om = optionsManager;

            // save model components
            jc = jingleClient;
            // Registering as delegate routes login-state, tunnel and app-list events from the
            // Jingle client, and discovery results from the agent, back into this object.
            jc.setDelegate(this);
            sda = serviceDiscoveryAgent;
            sda.setDelegate(this);
            sp = servicePublisher;
            tvc = tightVNCClient;
            // VNC server start results come back through startSucceeded, startFailedMutex or
            // startFailedError.
            tvc.setDelegates(this, om);
            mrm = new MarketingReportManager(om.marketingID);
            _onlineJids = new List<string>();
            // don't know any hosts to begin with
            tunnelListener = null;
            clientSettings = new Dictionary<string, bool>();
            // Every state transition locks this object. C# lock is reentrant for the same thread,
            // so transition methods can call one another while already holding it.
            cmLock = new Object();
            // Starts at zero; the first listen raises it to 1 before any port is registered under
            // it.
            globalDelegateId = 0;
        }

        /// <summary>
        /// Acts as a toggle. From Disconnected or Failed it targets SignedIn and starts the
        /// credential check. From Connected or LocalConnected it disconnects. From any in-progress
        /// state (validating, starting the server, searching, logging in, retrying, tearing down)
        /// it cancels. Disconnect and cancel both end in TearDownServices and differ only in the
        /// state shown meanwhile.
        /// </summary>
        public void userRequestedStateChange()
        {
            lock (cmLock)
            {
                switch (currentState)
                {
                    case ConnectionState.Disconnected:
                    case ConnectionState.Failed:
                        {
                            // The logged settings include the username but leave out the password.
                            logger.Log("UserRequestedStateChange with "
                                       + "username='" + om.username + "', "
                                       + "hostname='" + om.getHostName() + "', "
                                       + "gcm='" + GetGoogleConnectionMethodJingleConstant() + "', "
                                       + "automanageVNCPassword='" + om.autoManageVNCPassword + "', "
                                       + "shouldRunVNCServer='" + om.shouldRunVNCServer + "', "
                                       + "isVNCServerEnabled='" + om.vncServerEnabled + "', "
                                       + "isRDPServerEnabled='" + om.rdpServerEnabled + "'");
                            connectionTarget = ConnectionTarget.SignedIn;
                            validateCredentials();
                            break;
                        }
                    case ConnectionState.Connected:
                    case ConnectionState.LocalConnected:
                        {
                            connectionTarget = ConnectionTarget.SignedOut;
                            disconnect();
                            break;
                        }
                    default:
                        {
                            connectionTarget = ConnectionTarget.SignedOut;
                            cancelConnection();
                            break;
                        }
                }
            }
        }

        public void disconnect()
        {
            lock (cmLock)
            {
                currentState = ConnectionState.Disconnecting;
                updateForm();
                TearDownServices();
            }
        }

        #region Connection Manager Delegate

        public ConnectionState getConnectionState()
        {
            return currentState;
        }

        public ConnectionTarget getConnectionTarget()
        {
            return connectionTarget;
        }

        public FailureState getFailureState()
        {
            return failureState;
        }

        /// <summary>
        /// Must be called before any transition, because updateForm calls connectForm without a
        /// null check.
        /// </summary>
        public void setFormDelegate(IConnectForm del)
        {
            this.connectForm = del;
        }

        public void setSettingsFormDelegate(IServerStatusDisplay del)
        {
            this.settingsForm = del;
        }

        /// <summary>
        /// Also registers this object as the poller's delegate.
        /// </summary>
        public void setAppPollerDelegate(IAppPoller del)
        {
            this.appPoller = del;
            this.appPoller.SetDelegate(this);
        }

        public void setAppListDelegate(IApplicationListObserver del)
        {
            this.applicationListObserver = del;
            this.applicationListObserver.setDelegate(this);
        }
        #endregion

        #region State Transitions

        /// <summary>
        /// Called after each currentState change so the view can read getConnectionState again.
        /// </summary>
        private void updateForm()
        {
            connectForm.connectionStateChanged();
        }

        /// <summary>
        /// Unlike userRequestedStateChange, this first checks that the logger, both forms and the
        /// VNC client are present and clears failureState; if any of them is missing, it fails with
        /// MissingComponentError.
        /// </summary>
        private void connect()
        {
            lock (cmLock)
            {
                if (logger != null && connectForm != null && settingsForm != null && tvc != null)
                {
                    failureState = FailureState.None;
                    validateCredentials();
                }
                else
                {
                    fail(FailureState.MissingComponentError);
                }
            }
        }

        private void validateCredentials()
        {
            lock (cmLock)
            {
                currentState = ConnectionState.ValidatingCredentials;
                updateForm();
                // Local-only access needs no account. Otherwise the username and password must
                // both be non-empty; if not, the attempt ends in Disconnected without setting a
                // failure reason.
                if (om.isOnlyLocalAccess || (om.username.Length > 0 && om.password.Length > 0))
                {
                    // A local server is started only when the options ask both to run it and to
                    // use VNC; otherwise discovery looks for a server already running at the
                    // configured search ports.
                    if (om.shouldRunVNCServer && om.vncServerEnabled)
                    {
                        startVNCServer();
                    }
                    else
                    {
                        serviceSearch();
                    }
                }
                else
                {
                    disconnected();
                }
            }
        }

        private void startVNCServer()
        {
            lock (cmLock)
            {
                currentState = ConnectionState.StartingTVNC;
                updateForm();

                // start new thread for vnc server
                ThreadStart start = delegate
                {
                    tvc.Start(GetFreePort());
                };
                Thread serverThread = new Thread(start);
                serverThread.Start();
            }
        }

        private void serviceSearch()
        {
            lock (cmLock)
            {
                // Only these states go on, so a late timer tick or a callback that arrives after
                // teardown or failure does nothing. Connected and Retrying come from the periodic
                // timer; ValidatingCredentials and StartingTVNC come from the startup path.
                if (currentState != ConnectionState.Connected &&
                    currentState != ConnectionState.ValidatingCredentials &&
                    currentState != ConnectionState.StartingTVNC &&
                    currentState != ConnectionState.Retrying)
                {
                    return;
                }

                logger.Log("service search transition");

                if (currentState != ConnectionState.Connected)
                {
                    currentState = ConnectionState.ServiceSearch;
                    updateForm();
                }
                // else... the services were already discovered; we're just checking to see
                // if they're still there.

                List<Service> servicesToDiscover = new List<Service>();
                // The VNC search port comes from vncPort: the started server's port when this
                // process runs it, else om.vncSearchPort. For example, a server that GetFreePort
                // moved to 5903 is searched for at 5903.
                if (om.vncServerEnabled)
                {
                    Service vncService = new Service();
                    vncService.serviceType = ServiceType.ServiceTypeVNC;
                    vncService.port = this.vncPort;
                    logger.Log("vnc port: " + this.vncPort);
                    servicesToDiscover.Add(vncService);
                }
                if (om.rdpServerEnabled)
                {
                    Service rdpService = new Service();
                    rdpService.serviceType = ServiceType.ServiceTypeRDP;
                    rdpService.port = om.rdpSearchPort;
                    logger.Log("rdp port: " + om.rdpSearchPort);
                    servicesToDiscover.Add(rdpService);
                }

                logger.Log("services sent in:" + servicesToDiscover.Count);

                // Results arrive later through discoveredServices, which decides the next
                // transition.
                sda.discoverServices(servicesToDiscover);
                om.saveOptions();
            }
        }

        private void jingleLogin()
        {
            lock (cmLock)
            {
                currentState = ConnectionState.JingleLogin;
                updateForm();

                // Called from discoveredServices once a service is known. The comma-joined list,
                // "vnc,rdp" when both are present or "rdp" alone, tells the Jingle side which
                // services this host offers.
                if (currentVNCService != null || currentRDPService != null)
                {
                    var serviceName = "";
                    var servicesChecked = new List<string>();
                    if (currentVNCService != null)
                    {
                        servicesChecked.Add("vnc");
                    }
                    if (currentRDPService != null)
                    {
                        servicesChecked.Add("rdp");
                    }
                    serviceName = String.Join(",", servicesChecked.ToArray());
                    //set the username to be trimmed of unnecessary spaces
                    om.username = om.username.Replace(" ", "").Trim();
                    // The VNC password is managed automatically only when this process also runs
                    // the server. Success or failure comes back through OnLoginStateChange.
                    jc.Login(om.getHostName(),
                             om.uniqueID,
                             om.username,
                             om.password,
                             GetGoogleConnectionMethodJingleConstant(),
                             om.autoManageVNCPassword && om.shouldRunVNCServer,
                             serviceName,
                             om.rdpUsername);
                }
                else if (currentVNCService == null && om.vncServerEnabled)
                {
                    // When no service is known, a missing enabled VNC server is final, while a
                    // missing RDP server moves to Retrying and searches again in ten seconds.
                    fail(FailureState.VNCNotFoundError);
                }
                else if (currentRDPService == null && om.rdpServerEnabled)
                {
                    retry(FailureState.RDPNotFoundError);
                    doDelayedServiceSearch();
                }
            }

        }

        private void connected()
        {
            lock (cmLock)
            {
                if (!om.isOnlyLocalAccess)
                {
                    // Records the signed-in jid and host name under the username so this server
                    // can be offered at later logins.
                    currentState = ConnectionState.Connected;
                    //add server for future powerup logins
                    ServerInfoManager.addServerWithInfo(new Dictionary<string, string> { 
                                                                                            { ServerInfoManager.kServerInfoApiServerJIDKey, jc.GetJidStr() }, 
                                                                                            { ServerInfoManager.kServerInfoApiServerNameKey, om.getHostName() }
                                                                                        },
                                                        om.username);
                    // Starts the ten-second rediscovery cycle that keeps the advertised services
                    // in step with what is running.
                    doDelayedServiceSearch();
                }
                else
                {
                    // Local-only access stops here: no server record is stored and no rediscovery
                    // is scheduled.
                    currentState = ConnectionState.LocalConnected;
                }
                // Reports the first login only once, because the cleared flag is saved.
                if (om.firstLogin)
                {
                    om.firstLogin = false;
                    mrm.report("login");
                    om.saveOptions();
                }

                updateForm();
            }
        }

        /// <summary>
        /// Creates the timer on first use. With AutoReset false it fires once per arming, and each
        /// result while connected re-arms it, so searches run ten seconds after the previous
        /// result. Setting Enabled again while it is armed restarts the countdown. The method takes
        /// no lock; each caller already holds cmLock.
        /// </summary>
        private void doDelayedServiceSearch()
        {
            if (serviceSearchTimer == null)
            {
                serviceSearchTimer = new System.Timers.Timer();
                serviceSearchTimer.Elapsed += new ElapsedEventHandler(serviceSearchTimer_Elapsed);
                serviceSearchTimer.Interval = 10000; // in miliseconds
                serviceSearchTimer.AutoReset = false;
            }
            // reset the timer so it fires again in N seconds.
            serviceSearchTimer.Enabled = true;
        }

        private void serviceSearchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. Only Connected and Retrying lead to a new search, and
            // serviceSearch checks the state again under the lock.
            if (currentState == ConnectionState.Connected || currentState == ConnectionState.Retrying)
            {
                serviceSearch();
            }
        }

        private void cancelConnection()
        {
            lock (cmLock)
            {
                currentState = ConnectionState.CancellingConnection;
                updateForm();
                TearDownServices();
            }
        }

        /// <summary>
        /// Stops the local server and publishing and drops the tunnel server, but does not sign out
        /// of Jingle or clear the remembered services. The reason stays readable through
        /// getFailureState until another transition sets failureState.
        /// </summary>
        private void fail(FailureState reason)
        {
            lock (cmLock)
            {
                if (tvc.isStarted == true)
                {
                    tvc.Stop();
                }
                sp.StopPublishingAll();
                tunnelListener = null;
                currentState = ConnectionState.Failed;
                failureState = reason;

                updateForm();
            }
        }

        /// <summary>
        /// Final step of teardown, reached directly when Jingle was already signed out or through
        /// OnLoginStateChange once sign-out completes. It is also used when credentials are
        /// missing, and it clears both server status labels.
        /// </summary>
        private void disconnected()
        {
            lock (cmLock)
            {
                logger.Log("Logout and teardown complete");
                currentState = ConnectionState.Disconnected;
                settingsForm.updateVNCServerStatusLabel("");
                settingsForm.updateRDPServerStatusLabel("");
                updateForm();
            }
        }

        /// <summary>
        /// Retrying keeps the services and the timer alive so a later sign-in or search can resume.
        /// The default reason covers Jingle connection drops.
        /// </summary>
        private void retry(FailureState reason = FailureState.JingleNetworkError)
        {
            lock (cmLock)
            {
                currentState = ConnectionState.Retrying;
                failureState = reason;
                updateForm();
            }
        }

        #endregion

        #region IVNCClientDelegate

        public void startSucceeded(int port)
        {
            lock (cmLock)
            {
                // Shows the started port and then moves on to discovery; the state is still
                // StartingTVNC, which serviceSearch accepts.
                settingsForm.serverStarted(port);
                serviceSearch();
            }
        }

        public void startFailedMutex()
        {
            fail(FailureState.VNCMutexError);
        }

        public void startFailedError()
        {
            fail(FailureState.VNCMiscError);
        }

        #endregion

        #region IServiceDiscoveryDelegate 

        /// <summary>
        /// Handles each discovery result in one of two modes chosen by currentState. During
        /// ServiceSearch it completes startup; while Connected it detects services that appeared or
        /// disappeared. In any other state it only updates the stored services.
        /// </summary>
        public void discoveredServices(List<Service> discoveredServicesList)
        {
            lock (cmLock)
            {
                //remember last results in case they have gone away
                Service prevVNCService = discoveredVNCService;
                Service prevRDPService = discoveredRDPService;
                discoveredVNCService = null;
                discoveredRDPService = null;

                logger.Log("Services discovered: " + discoveredServicesList.Count);
                // If several services of one type are reported, the last one wins. A found service
                // also becomes current at once.
                foreach (Service discoveredService in discoveredServicesList)
                {
                    if (discoveredService.serviceType == ServiceType.ServiceTypeVNC)
                    {
                        discoveredVNCService = currentVNCService = discoveredService;
                        logger.Log("VNCservice set to current");
                    }
                    else if (discoveredService.serviceType == ServiceType.ServiceTypeRDP)
                    {
                        discoveredRDPService = currentRDPService = discoveredService;
                        logger.Log("RDPservice set to current");
                    }
                    else if (discoveredService.serviceType == ServiceType.ServiceTypeSSH)
                    {
                        logger.Log("SSH service found");
                    }
                    else if (discoveredService.serviceType == ServiceType.ServiceTypealvoLin)
                    {
                        logger.Log("alvoLin service found. But we're doing nothing about it.");
                    }
                }

                logger.Log(((currentVNCService != null) ? "valid" : "invalid") + " VNC service");
                logger.Log(((currentRDPService != null) ? "valid" : "invalid") + " RDP service");

                if (this.currentState == ConnectionState.ServiceSearch)
                {
                    // Tests current* rather than discovered*, so a service still remembered in
                    // current* from an earlier attempt also counts here.
                    if (currentVNCService != null || currentRDPService != null)
                    {
                        // WindowsFirewallManager is a singleton because
                        // WindowsFirewallHelper was throwing exceptions for multiple uses of TcpProtocol
                        try
                        {
                            // A failure here only warns the user; publishing and sign-in still go
                            // ahead.
                            WindowsFirewallManager.addFirewallException();
                        }
                        catch (Exception ex)
                        {
                            logger.Log("Error on adding firewall exception."
                                + "\nException: " + ex.Message + "\nStack Trace:" + ex.StackTrace);
                            connectForm.showError("Firewall exception could not be added. "
                                + "You will need to either manually add an exception or "
                                + "disable the firewall to use local network discovery.");
                        }
                        if (currentVNCService != null)
                        {
                            var dict = new Dictionary<string, string>();
                            dict["os"] = "win";
                            // Each found service is published locally with an os tag of "win".
                            sp.StartPublishing(currentVNCService, dict);
                        }
                        if (currentRDPService != null)
                        {
                            var dict = new Dictionary<string, string>();
                            dict["os"] = "win";
                            sp.StartPublishing(currentRDPService, dict);
                        }
                        // Local-only access skips Jingle and is connected as soon as the services
                        // are published.
                        if (!om.isOnlyLocalAccess)
                        {
                            jingleLogin();
                        }
                        else
                        {
                            connected();
                        }
                        // Status labels report only an externally run VNC server; when this
                        // process runs the server, startSucceeded has already reported its port.
                        if (!om.shouldRunVNCServer && om.vncServerEnabled)
                        {
                            if (currentVNCService == null)
                            {
                                settingsForm.serverNotFound(om.vncSearchPort);
                            }
                            else
                            {
                                settingsForm.serverFound(om.vncSearchPort);
                            }
                        }
                        if (om.rdpServerEnabled)
                        {
                            if (currentRDPService == null)
                            {
                                settingsForm.updateRDPServerStatusLabel("RDP server not running");
                            }
                            else
                            {
                                settingsForm.updateRDPServerStatusLabel("RDP server running on port " + currentRDPService.port);
                            }
                        }
                    }
                    else
                    {
                        logger.Log("null vnc & rdp service");
                        // go to error state if we're looking for these servies and they're not 
                        // there.  Note that these go back to default-the class needs to know if it's
                        // looking for the services or not.
                        if (discoveredVNCService == null && om.vncServerEnabled)
                        {
                            // Same rule as in jingleLogin: a missing VNC server fails for good,
                            // and a missing RDP server is retried in ten seconds.
                            fail(FailureState.VNCNotFoundError);
                        }
                        else if (discoveredRDPService == null && om.rdpServerEnabled)
                        {
                            retry(FailureState.RDPNotFoundError);
                            doDelayedServiceSearch();
                        }
                    }
                }
                else if (currentState == ConnectionState.Connected)
                {
                    // if one is missing but was there before.
                    if (
                        ((prevRDPService != null) && (discoveredRDPService == null))
                        || ((prevRDPService == null) && (discoveredRDPService != null))
                        || ((prevVNCService == null) && (discoveredVNCService != null))
                        || ((prevVNCService != null) && (discoveredVNCService == null))
                       )
                    // Tell the service to set the JingleKVServiceName so the web branch knows what's available to connect to.
                    {
                        // Runs only when a service's presence changed. Example: the previous
                        // search found VNC and RDP and this one only VNC, so the key becomes
                        // "vnc", current RDP is cleared and only the VNC port is registered again.
                        string serviceName = "";
                        List<string> servicesChecked = new List<string>();
                        if (discoveredVNCService != null)
                        {
                            servicesChecked.Add("vnc");
                        }
                        if (discoveredRDPService != null)
                        {
                            servicesChecked.Add("rdp");
                        }
                        serviceName = String.Join(",", servicesChecked.ToArray());
                        jc.SetValueForKey(serviceName, JingleConstants.JingleKVServiceName);
                        currentRDPService = discoveredRDPService;
                        currentVNCService = discoveredVNCService;
                    
                        if (currentVNCService != null)
                        {
                            // VNC is registered at the TunnelServer port, which forwards to the
                            // VNC server, while RDP is registered at its own port. Both go under
                            // the current globalDelegateId listener.
                            jc.SetPortForServiceTypeWithDelegateID((int)tunnelListener.port, JingleConstants.JingleServiceType.JingleServiceTypeVNC, globalDelegateId);
                        }
                        if (currentRDPService != null)
                        {
                            jc.SetPortForServiceTypeWithDelegateID(currentRDPService.port, JingleConstants.JingleServiceType.JingleServiceTypeRDP, globalDelegateId);
                        }
                    }
                    if (!om.shouldRunVNCServer && om.vncServerEnabled)
                    {
                        if (currentVNCService == null)
                        {
                            settingsForm.serverNotFound(om.vncSearchPort);
                        }
                        else
                        {
                            settingsForm.serverFound(om.vncSearchPort);
                        }
                    }
                    if (om.rdpServerEnabled)
                    {
                        if (currentRDPService == null)
                        {
                            settingsForm.updateRDPServerStatusLabel("RDP server not running");
                        }
                        else
                        {
                            settingsForm.updateRDPServerStatusLabel("RDP server running on port " + currentRDPService.port);
                        }
                    }
                    // Re-arms the timer on every result while connected, which keeps the
                    // ten-second cycle going.
                    doDelayedServiceSearch();
                }
            }
        }

        #endregion

        #region IJingleClientDelegate

        /// <summary>
        /// Takes no lock itself; the transitions it calls take cmLock. A sign-in completes startup
        /// from JingleLogin or resumes from Retrying after a drop. In both cases the tunnel server
        /// is created only once, but Jingle is asked to listen again.
        /// </summary>
        public void OnLoginStateChange()
        {
            logger.Log("Jingle login state change");

            int loginState = jc.GetLoginState();
            if (loginState == (int)JingleConstants.JingleLoginState.JingleLoginStateSignedIn) // signed in
            {
                if (this.currentState == ConnectionState.JingleLogin ||
                    this.currentState == ConnectionState.Retrying)
                {
                    InitializeProxyAndListen();
                    connected();
                }
            }
            else if (loginState == (int)JingleConstants.JingleLoginState.JingleLoginStateSignedOut) // signed out
            {
                // if there was a problem signing in... fail with the proper reason
                if (this.currentState == ConnectionState.JingleLogin)
                {
                    // A sign-out during login maps the Jingle error to a failure reason; unlisted
                    // codes become JingleMiscError.
                    JingleConstants.JingleError errorMessage =
                        (JingleConstants.JingleError)jc.GetError();
                    logger.Log("Jingle login error: " + errorMessage);
                    switch (errorMessage)
                    {
                        case JingleConstants.JingleError.JingleErrorInvalidCredentials:
                            fail(FailureState.JingleInvalidCredsError);
                            break;
                        case JingleConstants.JingleError.JingleErrorConnectionTimedOut:
                            fail(FailureState.JingleTimeoutError);
                            break;
                        case JingleConstants.JingleError.JingleErrorPingTimedOut:
                            fail(FailureState.JinglePingTimoutError);
                            break;
                        case JingleConstants.JingleError.JingleErrorNetworkError:
                            fail(FailureState.JingleNetworkError);
                            break;
                        default:
                            fail(FailureState.JingleMiscError);
                            break;
                    }
                }
                else if (currentState == ConnectionState.Retrying)
                {
                    // if we're retrying dont change the state...
                    logger.Log("Still signed out; retrying...");
                }
                else
                {
                    // Any other state, such as Disconnecting or CancellingConnection after
                    // TearDownServices asked for sign-out, ends in Disconnected.
                    JingleConstants.JingleError errorMessage =
                        (JingleConstants.JingleError)jc.GetError();
                    logger.Log("Jingle login error: " + errorMessage);
                    logger.Log("else");
                    disconnected();
                }
            }
            else // bad or changing state - just set that state so the machine behaves
            {
                // For states other than signed in or signed out: a drop while connected or already
                // retrying, or a changing state during login, moves to Retrying with the
                // network-error reason. Other states ignore it.
                if (this.currentState == ConnectionState.Connected ||
                    this.currentState == ConnectionState.Retrying)
                {
                    retry();
                }
                else if (this.currentState == ConnectionState.JingleLogin &&
                    loginState == (int)JingleConstants.JingleLoginState.JingleLoginStateChanging)
                {
                    retry();
                }
            }
        }

        public void OnJingleListenerStopped()
        {
        }

        public void OnLocalListening(int listenPort, int delegateID)
        {
        }

        /// <summary>
        /// Remembers each jid's encryption support for its next incoming tunnel whatever isActive
        /// says, and keeps the active list free of duplicates.
        /// </summary>
        public void OnRemoteStatusChange(string jid, bool clientSupportsEncryption, bool isActive)
        {
            logger.Log(string.Format("encryption update: {0}", clientSupportsEncryption));
            clientSettings[jid] = clientSupportsEncryption;
            if (!isActive)
            {
                _onlineJids.Remove(jid);
            }
            else
            {
                if (!_onlineJids.Contains(jid))
                {
                    _onlineJids.Add(jid);
                }
            }
        }

        /// <summary>
        /// Unknown jids default to encryption on. The settings are parked on the tunnel server for
        /// the next accepted socket, and Jingle is then re-armed under a new delegate id for a
        /// further tunnel.
        /// </summary>
        public void OnIncomingTunnel(string jid, int delegateID)
        {
            bool encryption = true;
            if (clientSettings.ContainsKey(jid))
            {
                logger.Log("Encryption set to " + clientSettings[jid]
                           + " for connecting jid: " + jid);
                encryption = clientSettings[jid];
            }
            else
            {
                logger.Log("Client " + jid + " not found in encryption settings. "
                           + "Setting to true by default.");
            }
            this.tunnelListener.setNextClientSettings(jid, encryption);
            MakeJingleListenForIncomingTunnel();
        }

        public void OnTunnelAccepted(string jid, int delegateID)
        {
            // Takes the letters after "alvoLin." in a jid of the form username/alvoLin.type.rest;
            // for example, username "u@x" and jid "u@x/alvoLin.phone.7" give "phone". With no
            // match, group 1 is empty and the type becomes "unknown".
            string type = Regex.Match(jid, Regex.Escape(om.username) + "/alvoLin\\.([A-Za-z]+)\\..+").Groups[1].Value;
            if (type == "")
                type = "unknown";
            appPoller.Start(om.username, type, om.analyticsEnabled == true);
        }

        public void OnTunnelClosed(int delegateID)
        {
            // TunnelServer prunes closed tunnels before forwarding this, so the poller stops only
            // when no tunnel remains.
            if (this.tunnelListener != null && !this.tunnelListener.isConnected)
            {
                appPoller.Stop();
            }
        }

        // an explicit request to turn on another host
        public void OnWolRequest(string hostMacAddress, string ipAddresses)
        {
            Log(string.Format("Forwarding WOL request on to {0} ({1})", hostMacAddress, ipAddresses));
            //wake using mac address
            hostMacAddress = hostMacAddress.Replace(':', '-').ToUpper();
            WOL wol = new WOL();
            wol.SendWOLPacketTo(PhysicalAddress.Parse(hostMacAddress));

            //wake using ipaddress list
            string[] ipAddressStrings = ipAddresses.Split(';');
            foreach (string ipAddressString in ipAddressStrings)
            {
                try
                {
                    IPAddress ipAddress = IPAddress.Parse(ipAddressString);
                    wol.SendWOLToIP(ipAddress);
                }
                catch (Exception e)
                {
                    logger.Log("Failed converting IP string to IPAddress (OnWolRequest): " +
                        ipAddressString + ":" + e.Message);
                }
            }
            logger.Log("Sent WOL packet to: " + hostMacAddress);
        }


        public void OnExecuteRequest(string appName)
        {
            applicationListObserver.RunProgram(appName);
        }

        public void OnLog(string txt)
        {
            logger.LogInternal(txt);
        }

        public void OnTunnelConnected(Tunnel tunnel)
        {
            // Reports the first connection only once, then pushes the current app list to the jid
            // that just connected.
            if (om.firstConnect)
            {
                om.firstConnect = false;
                mrm.report("connect");
                om.saveOptions();
            }
            applicationListObserver.ForceAvailableUpdate(tunnel.jid);
        }
        #endregion

        #region IApplicationListObserverDelegate

        /// <summary>
        /// This method and the two after it broadcast to every jid with an open tunnel and send
        /// nothing while no tunnel server exists.
        /// </summary>
        public void SendAppList(AvailableApplication[] appList)
        {
            if (tunnelListener == null)
                return;
            foreach (string jid in tunnelListener.getJids())
            {
                this.jc.SendAppList(jid, appList);
            }
        }

        public void SendActiveAppList(ActiveApplication[] activeAppList)
        {
            if (tunnelListener == null)
                return;
            foreach (string jid in tunnelListener.getJids())
            {
                this.jc.SendActiveAppList(jid, activeAppList);
            }
        }

        public void ReportCurrentApp(string processName, string windowTitle)
        {
            if (tunnelListener == null)
                return;
            foreach (string jid in tunnelListener.getJids())
            {
                this.jc.SendCurrentActiveApp(jid, processName, windowTitle);
            }
        }

        #endregion

        #region ILogger

        /// <summary>
        /// These ILogger members forward to the injected logger.
        /// </summary>
        public void Log(string message)
        {
            logger.Log(message);
        }

        public void LogInternal(string message)
        {
            logger.LogInternal(message);
        }

        public void SaveLog(string filename)
        {
        }

        #endregion

        #region Privates

        private string GetGoogleConnectionMethodJingleConstant()
        {
            // Maps the stored integer option onto Jingle's connection constant; HTTPS is also the
            // fallback for any unrecognised value.
            switch ((OptionsManager.GoogleConnectionMethod)om.googleConnectionMethod)
            {
                case OptionsManager.GoogleConnectionMethod.HTTP:
                    {
                        return JingleConstants.JingleConnectionHTTP;
                    }
                case OptionsManager.GoogleConnectionMethod.XMPP:
                    {
                        return JingleConstants.JingleConnectionXMPP;
                    }
                case OptionsManager.GoogleConnectionMethod.HTTPS:
                default:
                    {
                        return JingleConstants.JingleConnectionHTTPS;
                    }
            }
        }

        private void MakeJingleListenForIncomingTunnel()
        {
            lock (cmLock)
            {
                // update globalDelegateId so we know which port to connect to 
                // in the OnIncomingTunnel() callback
                globalDelegateId++;
                jc.ListenForJingleTunnelAndConnectLocallyToIpWithDelegateID(
                    "127.0.0.1", globalDelegateId);
                if (currentVNCService != null)
                {
                    jc.SetPortForServiceTypeWithDelegateID(
                        (int)tunnelListener.port, JingleConstants.JingleServiceType.JingleServiceTypeVNC, globalDelegateId);
                }
                if (currentRDPService != null)
                {
                    jc.SetPortForServiceTypeWithDelegateID(
                        currentRDPService.port, JingleConstants.JingleServiceType.JingleServiceTypeRDP, globalDelegateId);
                }
                //don't need to worry about ssh for incoming tunnels since ssh is outgoing only case
            }
        }

        private void TearDownServices()
        {
            lock (cmLock)
            {
                logger.Log("Starting teardown");

                // Tear down local TightVNC first because we don't want
                // to come back up in a "waiting for connections" state
                // when we tear down.  We need to tear down first.  Otherwise
                // when we stop everything we waiting for connections again
                // and don't go to disconnected.
                if (tvc.isStarted == true)
                {
                    tvc.Stop();
                }
                logger.Log("TightVNC tear down finished");

                // Stops every local publication, including the proxy service published by
                // InitializeProxyAndListen.
                sp.StopPublishingAll();
                logger.Log("Service publisher tear down finished");

                // Dropping the tunnel server and the current services means the next connection
                // starts with a fresh proxy and a fresh discovery.
                tunnelListener = null;
                currentVNCService = null;
                currentRDPService = null;

                if (serviceSearchTimer != null)
                {
                    // Stopping the timer keeps a pending rediscovery from firing after teardown.
                    serviceSearchTimer.Stop();
                }
                logger.Log("Tunnel tear down finished");

                // When signed in, completion is deferred: OnLoginStateChange sees the sign-out in
                // Disconnecting or CancellingConnection and calls disconnected().
                if (jc.IsLoggedIn())
                {
                    jc.SetLoginTarget((int)JingleConstants.JingleLoginTarget.JingleLoginTargetSignedOut);
                }
                else
                {
                    // if we're already logged out we can just go to disconnected
                    // since the login state delegate won't fire on that transition
                    disconnected();
                }

            }
        }

        private void InitializeProxyAndListen()
        {
            lock (cmLock)
            {
                // only start the TunnelServer and listen on Jingle once
                if (this.tunnelListener == null)
                {
                    // The proxy forwards accepted sockets to vncPort. Its system-chosen port is
                    // published as an alvoLin service tagged with this client's jid so local peers
                    // can reach it.
                    tunnelListener = new TunnelServer(logger, vncPort, this);
                    // Until an incoming tunnel names a jid, accepted sockets get an empty jid with
                    // encryption on.
                    tunnelListener.setNextClientSettings("", true);

                    //share the tunnel server listening port simultaneously with connectrdp
                    Service proxyService = new Service();
                    proxyService.port = (int)tunnelListener.port;
                    proxyService.serviceType = ServiceType.ServiceTypealvoLin;
                    var dict = new Dictionary<string, string>();
                    dict["jid"] = jc.GetJidStr();
                    sp.StartPublishing(proxyService, dict);
                }
                // after broadcasting our own service, make Jingle listen for 
                // an incoming tunnel request which it will then forward to 
                // our VNC service broadcast above
                MakeJingleListenForIncomingTunnel();

            }
        }

        private int GetFreePort()
        {
            lock (cmLock)
            {
                // Keeps om.runPort when no active TCP listener uses it; otherwise it picks a free
                // port above 5900 and warns the user.
                int port = om.runPort;

                var busyPorts =
                    from p in IPGlobalProperties.GetIPGlobalProperties()
                    .GetActiveTcpListeners() where p.Port == om.runPort select p.Port;

                if (busyPorts.Count() > 0)
                {
                    // a port listened on for IPv4 and IPv6 is listed twice
                    var higherBusyPorts =
                    (from p in IPGlobalProperties.GetIPGlobalProperties()
                    .GetActiveTcpListeners() where p.Port > 5900 orderby p.Port select p.Port).Distinct();
                    if (higherBusyPorts.Count() > 0)
                    {
                        // Walks the sorted busy ports from the lowest one and stops at the first
                        // gap. Busy 5901, 5902 and 5905 give 5903; busy 5910 alone gives 5911. A
                        // free port below the lowest busy one is not used.
                        int prevPort = higherBusyPorts.First();
                        foreach (int busyPort in higherBusyPorts)
                        {
                            if (busyPort != prevPort)
                            {
                                break;
                            }
                            prevPort++;
                        }
                        port = prevPort;
                    }
                    else
                    {
                        // With no listener above 5900 at all, 5901 is used.
                        port = 5901;
                    }
                    connectForm.showWarning("Failed to launch VNC server on user-defined port " + om.runPort + ".\n\nStarting VNC server on a randomly chosen free port: " + port + ".");
                }

                return port;
            }
        }

        #endregion

        #region Aliases

        private int vncPort
        {
            get
            {
                // The running server's actual port counts only when this process runs the server;
                // otherwise the configured search port is used.
                if (tvc.isStarted && om.shouldRunVNCServer)
                {
                    return tvc.GetPort();
                }
                else
                {
                    return om.vncSearchPort;
                }
            }
        }
        #endregion
    }
}
