/*
 * Signs this host in to the Jingle service once its local services are ready, and points incoming
 * tunnels at them. It checks the stored credentials, then discovers the local VNC service, plus
 * SSH when encryption is on. When discovery reports back through discoveredServices, it publishes
 * the VNC service and logs in. JingleClient then calls OnLoginStateChange, which starts the tunnel
 * listener once signed in. If the services aren't ready, a background thread counts down and calls
 * connect again. The StateVariable flags, OptionsManager's service fields and the countdown are
 * shared by these paths, and each change is reported through theDelegate, which must be set before
 * connecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;

using Deusty.Net;
using Deusty.Net.Telepathy;

namespace midaNix.Classes
{
    /// <summary>
    /// Receives status notifications and log text; ConnectionManager calls connectionStateChanged
    /// after almost every step, including from the countdown thread.
    /// </summary>
    public interface ConnectionManagerDelegate
    {
        void connectionStateChanged();
        void Log(string txt);
    }

    class ConnectionManager : JingleClient.JingleClientDelegate, ServiceDiscoveryDelegate
    {

        /// <summary>
        /// Single shared instance; the constructor hands itself to JingleClient and the discovery
        /// agent as their callback target.
        /// </summary>
        public static readonly ConnectionManager sharedConnectionManager = new ConnectionManager();
        private JingleClient jc;
        private ConnectionManagerDelegate theDelegate_;
        /// <summary>
        /// Flags that record whether credentials passed and whether each local service was found,
        /// read by areLocalServicesUpdating and areLocalServicesReady.
        /// </summary>
        public StateVariable credentialsValidated_, vncServiceFound_, sshServiceFound_;
        private OptionsManager om;
        private ServiceDiscoveryAgent sda;
        private ServicePublisher servicePublisher;
        private const int kReconnectInterval = 10;
        /// <summary>
        /// Seconds left before an automatic retry; zero means no countdown is running.
        /// </summary>
        private int timeLeftUntilReconnect_;

        public int timeLeftUntilReconnect
        {
            get { return timeLeftUntilReconnect_; }
        }

        public ConnectionManagerDelegate theDelegate
        {
            set { theDelegate_ = value; }
        }
        
        public ConnectionManager() 
        {
            jc = new JingleClient(this);
            sda = new ServiceDiscoveryAgent(this);
            om = OptionsManager.sharedOptionsManager;
            servicePublisher = new ServicePublisher();
            credentialsValidated_ = new StateVariable();
            vncServiceFound_ = new StateVariable();
            sshServiceFound_ = new StateVariable();
            timeLeftUntilReconnect_ = 0;
        }

        /// <summary>
        /// Maps the current JingleClient error code to user-facing text. JingleErrorNone yields an
        /// empty string, and codes with no case, such as ERROR_XML or JingleErrorSignInTimeout, get
        /// the generic message.
        /// </summary>
        public string getWarning()
        {
            switch (jc.GetError())
            {
                case (int)JingleConstants.JingleError.JingleErrorInvalidCredentials:
                    return "Your email and/or password is incorrect. Please verify under Settings and try again.";
                case (int)JingleConstants.JingleError.JingleErrorConnectionTimedOut:
                    return "Timed out while trying to connect possibly due to a bad Internet connection.";
                case (int)JingleConstants.JingleError.JingleErrorPingTimedOut:
                    return "The server stopped responding, possibly due to a bad Internet connection.";
                case (int)JingleConstants.JingleError.JingleErrorNetworkError:
                    return "The network isn't active, possibly due to a bad Internet connection.";
                case (int)JingleConstants.JingleError.JingleErrorSignedInElsewhere:
                    return "You've signed in from another location, and have been disconnected here.";

                case (int)JingleConstants.JingleError.JingleErrorNone:
                    return "";
            }

            return "Could not connect. Please check Internet connection and network settings.";
        }

        /// <summary>
        /// Toggles the connection. A pending reconnect or an in-progress discovery is cancelled
        /// first, before the login state is even consulted, so one press stops whatever is running.
        /// Otherwise signed out connects, signed in disconnects, and any transitional state
        /// cancels.
        /// </summary>
        public void userRequestedConnectionStateChange()
        {
            if (timeLeftUntilReconnect_ > 0) { cancelConnect(); return; }
            if (areLocalServicesUpdating()) { cancelServiceDiscovery(); return; }

            switch (jc.GetLoginState()) 
            {
                case (int)JingleConstants.JingleLoginState.JingleLoginStateSignedOut:
                    connect();
                    break;

                case (int)JingleConstants.JingleLoginState.JingleLoginStateSignedIn:
                    disconnect();
                    break;

                case (int)JingleConstants.JingleLoginState.JingleLoginStateSigningIn:
                case (int)JingleConstants.JingleLoginState.JingleLoginStateSigningOut:
                case (int)JingleConstants.JingleLoginState.JingleLoginStateSignedOutAndReconnecting:
                    cancelConnect();
                    break;
            }
        }

        /// <summary>
        /// Starts a connection attempt. It stops early if the credentials check fails; otherwise it
        /// starts discovery, and the login itself happens later in discoveredServices.
        /// </summary>
        private void connect() 
        {
            validateCredentials();
            if (credentialsValidated_.value == false) { return; }

            List<ServiceType> serviceList = new List<ServiceType>();
            serviceList.Add(ServiceType.ServiceTypeVNC);
            // discoveredServices only assigns a flag whose state is Updating, so each requested
            // service is marked here; SSH is marked only when it is requested.
            vncServiceFound_.willUpdateValue();
            if (om.isEncryptionEnabled) {
                serviceList.Add(ServiceType.ServiceTypeSSH);
                sshServiceFound_.willUpdateValue();
            }
            // Clears the results of any earlier attempt so a service not found this time cannot be
            // reused from before.
            om.vncService = om.sshService = null;

            // Reattached on every attempt because cancelServiceDiscovery detaches it.
            sda.theDelegate = this;
            sda.discoverServices(serviceList);

            theDelegate_.connectionStateChanged();
            om.saveOptions();
        }
        
        public void disconnect() 
        {
            servicePublisher.StopPublishing();
            doJingleLogout();
        }

        /// <summary>
        /// Stops a countdown or sign-in in progress. Zeroing the counter makes the countdown
        /// thread's next decrement give -1, so it neither notifies nor reconnects, and its loop
        /// exits.
        /// </summary>
        private void cancelConnect()
        {
            timeLeftUntilReconnect_ = 0;
            theDelegate_.connectionStateChanged();
            servicePublisher.StopPublishing();
            doJingleLogout();
        }

        /// <summary>
        /// Detaches this object from the discovery agent and replaces both service flags with new
        /// StateVariable objects, instead of waiting for discovery to finish.
        /// </summary>
        private void cancelServiceDiscovery()
        {
            sda.theDelegate = null;
            sshServiceFound_ = new StateVariable();
            vncServiceFound_ = new StateVariable();
            theDelegate_.connectionStateChanged();
        }

        /// <summary>
        /// Passes only when both the username and password are non-empty; for example, an empty
        /// password sets the flag false and connect returns without discovering.
        /// </summary>
        private void validateCredentials() 
        {
            credentialsValidated_.willUpdateValue();
            if (om.username.Length > 0 && om.password.Length > 0)
            {
                credentialsValidated_.value = true;
                om.saveOptions();
            }
            else {
                credentialsValidated_.value = false;
            }
            theDelegate_.connectionStateChanged();
        }

        /// <summary>
        /// Records found services in OptionsManager. If the list holds several of one type, the
        /// last one wins. Only flags still marked Updating are set. Ready services lead to
        /// publishing and login; otherwise a reconnect countdown starts.
        /// </summary>
        public void discoveredServices(List<Service> discoveredServicesList)
        {
            foreach (Service s in discoveredServicesList)
            {
                if (s.serviceType == ServiceType.ServiceTypeVNC)
                {
                    om.vncService = s;
                }
                if (s.serviceType == ServiceType.ServiceTypeSSH)
                {
                    om.sshService = s;
                }
            }
            if (vncServiceFound_.currentState == StateVariableState.StateVariableStateUpdating)
            {
                vncServiceFound_.value = (om.vncService != null);
            }
            if (sshServiceFound_.currentState == StateVariableState.StateVariableStateUpdating) 
            {
                sshServiceFound_.value = (om.sshService != null);
            }

            if (areLocalServicesReady())
            {
                servicePublisher.StartPublishing(om.vncService);
                doJingleLogin();
                theDelegate_.connectionStateChanged();
            }
            else
            {
                attemptReconnect();
            }
        }

        /// <summary>
        /// Sets the counter before starting the thread, so the delegate's refresh already sees the
        /// full ten seconds.
        /// </summary>
        private void attemptReconnect()
        {
            timeLeftUntilReconnect_ = kReconnectInterval;
            theDelegate_.connectionStateChanged();
            Thread reconnectCountdownThread = new Thread(new ThreadStart(reconnectCountdown));
            reconnectCountdownThread.Start();
        }

        /// <summary>
        /// Runs on its own thread and ticks once a second. With the interval at 10, ticks 9 through
        /// 1 only notify, and tick 0 calls connect from this thread. The loop also stops when the
        /// form is quitting.
        /// </summary>
        private void reconnectCountdown()
        {
            while (timeLeftUntilReconnect_ > 0 &&
                   ConnectForm.theForm.isQuitting == false)
            {
                Thread.Sleep(1000);
                int timeLeft = Interlocked.Decrement(ref timeLeftUntilReconnect_);
                if (timeLeft > 0)
                {
                    theDelegate_.connectionStateChanged();
                }
                else if (timeLeft == 0)
                {
                    connect();
                }
            }
        }

        private bool areLocalServicesUpdating()
        {
            return (vncServiceFound_.currentState == StateVariableState.StateVariableStateUpdating) ||
                   (sshServiceFound_.currentState == StateVariableState.StateVariableStateUpdating);
        }

        /// <summary>
        /// The VNC service is always required. With encryption on, SSH must also be found: for
        /// example, VNC found with SSH missing gives false.
        /// </summary>
        private bool areLocalServicesReady()
        {
            bool result = false;
            if (vncServiceFound_.value == true)
            {
                result = true;
                if (om.isEncryptionEnabled == true && sshServiceFound_.value == false)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks readiness again, then loads every login value into JingleClient. The login target
        /// is set last, so sign-in starts only after all the values are in place. With encryption
        /// on, the VNC service's port is sent as the tunnel port.
        /// </summary>
        private void doJingleLogin() 
        {
            if (areLocalServicesReady())
            {
                jc.SetValueForKey(om.getHostName(), JingleConstants.JingleKVHostname);
                jc.SetValueForKey(om.uniqueID, JingleConstants.JingleKVResourceID);
                jc.SetValueForKey(om.username, JingleConstants.JingleKVUsername);
                jc.SetValueForKey(om.password, JingleConstants.JingleKVPassword);
                jc.SetValueForKey("vnc", JingleConstants.JingleKVServiceName);
                jc.SetValueForKey("true", JingleConstants.JingleKVIsServer);
                jc.SetValueForKey("false", JingleConstants.JingleKVIsClient);
                jc.SetValueForKey(JingleConstants.JingleOSWindows, JingleConstants.JingleKVOSTyype);
                jc.SetValueForKey(AppMetadataManager.sharedAppMetadataManager.appName, JingleConstants.JingleKVAppName);
                jc.SetValueForKey(AppMetadataManager.sharedAppMetadataManager.version, JingleConstants.JingleKVVersion);
                jc.SetValueForKey((om.isEncryptionEnabled) ? "true" : "false", JingleConstants.JingleKVSSHEnabled);
                if (om.isEncryptionEnabled) 
                { 
                    jc.SetValueForKey(om.vncService.port.ToString(), JingleConstants.JingleKVSSHTunnelPort);
                }
                jc.SetValueForKey(JingleConstants.JingleConnectionHTTPS, JingleConstants.JingleKVConnectionType);
                jc.SetLoginTarget((int)JingleConstants.JingleLoginTarget.JingleLoginTargetSignedInForever);
            }
        }

        private void doJingleLogout() 
        {
            jc.SetLoginTarget((int)JingleConstants.JingleLoginTarget.JingleLoginTargetSignedOut);
        }

        /// <summary>
        /// Forwards incoming tunnels to the SSH service when encryption is on, otherwise to the VNC
        /// service. It dereferences the chosen service, so discovery must have filled it in.
        /// </summary>
        private void MakeJingleListenForIncomingTunnel()
        {
            // assumes we've discovered our services successfully
            Service serviceToConnectTo = null;
            if (om.isEncryptionEnabled) 
            {
                serviceToConnectTo = om.sshService;
            }
            else 
            {
                serviceToConnectTo = om.vncService;
            }
            jc.ListenForJingleTunnelAndConnectLocally(serviceToConnectTo.ip, serviceToConnectTo.port);
        }

        public JingleConstants.JingleLoginState getJingleLoginState()
        {
            return ((JingleConstants.JingleLoginState)jc.GetLoginState());
        }

        public JingleConstants.JingleError getJingleError()
        {
            return ((JingleConstants.JingleError)jc.GetError());
        }

        /// <summary>
        /// JingleClient callback. Reaching SignedIn starts the tunnel listener, and every state
        /// change is passed on to the delegate.
        /// </summary>
        public void OnLoginStateChange()
        {
            switch (jc.GetLoginState())
            {
                case (int)JingleConstants.JingleLoginState.JingleLoginStateSignedIn:
                    MakeJingleListenForIncomingTunnel();
                    break;
                case (int)JingleConstants.JingleLoginState.JingleLoginStateSignedOut:
                    break;
            }
            theDelegate_.connectionStateChanged();
        }

        /// <summary>
        /// Rearms the listener whenever it stops, so tunnels keep being accepted while signed in.
        /// </summary>
        public void OnJingleListenerStopped()
        {
            MakeJingleListenForIncomingTunnel();
        }

        public void OnLocalListening(Int32 listenPort)
        {
        }

        public void OnLog(string txt)
        {
            theDelegate_.Log(txt);
        }
    }
}
