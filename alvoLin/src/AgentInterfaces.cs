/*
 * Declares the contracts linking the connection logic, its forms and the Jingle client, plus the
 * enums they exchange. IJingleClient reports back through the IJingleClientDelegate given to
 * setDelegate. The integer delegateID passed to
 * ListenForJingleTunnelAndConnectLocallyToIpWithDelegateID and SetPortForServiceTypeWithDelegateID
 * reappears in OnLocalListening, OnIncomingTunnel, OnTunnelAccepted and OnTunnelClosed, tying
 * those events to one tunnel. IConnectionManager receives its collaborators through four setters
 * and exposes its progress as ConnectionState and FailureState values.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace alvoLin
{
    public interface IJingleClient
    {
        void setDelegate(IJingleClientDelegate del);
        void SetValueForKey(string value, string key);
        void Login(string hostname, string uniqueID, string username, string password, string connectionMethod, bool automanage, string serviceName, string rdpUsername);
        int GetLoginState();
        int GetError();
        string GetJidStr();
        void ListenForJingleTunnelAndConnectLocallyToIpWithDelegateID(string ip, int delegateID);
        void SetPortForServiceTypeWithDelegateID(int port, JingleConstants.JingleServiceType jingleServiceType, int delegateID);
        bool IsLoggedIn();
        void SetLoginTarget(int newLoginTarget);
        void SendAppList(String remotejid, AvailableApplication[] appList);
        void SendActiveAppList(String remotejid, ActiveApplication[] activeAppList);
        void SendCurrentActiveApp(String remotejid, String processName, String windowTitle);
    }

    /// <summary>
    /// Each method here has a matching cdecl delegate type in NativeTypes.cs with the same
    /// parameters.
    /// </summary>
    public interface IJingleClientDelegate
    {
        void OnLoginStateChange();
        void OnJingleListenerStopped();
        void OnLocalListening(int port, int delegateID);
        void OnLog(String txt);
        void OnRemoteStatusChange(string jid, bool isEncrypted, bool isActive);
        void OnIncomingTunnel(String jid, int delegateID);
        void OnTunnelAccepted(String jid, int delegateID);
        void OnTunnelClosed(int delegateID);
        void OnWolRequest(String hostMacAddress, String ipAddresses);
        void OnExecuteRequest(String appName);
    }
    
    public interface IConnectionManager
    {
        void setFormDelegate(IConnectForm del);
        void setSettingsFormDelegate(IServerStatusDisplay del);
        void setAppPollerDelegate(IAppPoller del);
        void setAppListDelegate(IApplicationListObserver del);

        void userRequestedStateChange();
        void disconnect();
        ConnectionState getConnectionState();
        FailureState getFailureState();
    }

    public interface IConnectForm
    {
        void connectionStateChanged();
        void showWarning(string warning);
        void showInformation(string information);
        void showError(string error);
        bool formIsQuitting();
    }

    /// <summary>
    /// Show, Hide, Location, WindowState and Size match public members of
    /// System.Windows.Forms.Form, so a Form subclass satisfies them without declaring them itself.
    /// </summary>
    public interface ISettingsForm
    {
        void setDelegates(IConnectForm connectForm, ILogger log);
        void setControlsEnabled(bool isEnabled);
        void updateUIonLoad();
        void updateVNCPasswordTextBox();
        void showWarning(bool visible);
        void setConnectionMethods(bool isGmail);
        void Show();
        void Hide();
        Point Location
        {
            get;
            set;
        }
        FormWindowState WindowState
        {
            get;
            set;
        }
        Size Size
        {
            get;
            set;
        }
    }

    public interface IServerStatusDisplay
    {
        void serverStarted(int port);
        void serverStopped();
        void serverSearch(int port);
        void serverFound(int port);
        void serverNotFound(int port);
        void updateVNCServerStatusLabel(string message);
        void updateRDPServerStatusLabel(string message);
    }
    
    public enum ConnectionTarget
    {
        SignedOut,
        SignedIn
    };

    /// <summary>
    /// Members take values from zero in declaration order, so an unset ConnectionState field reads
    /// as Disconnected, and inserting a member shifts every later value.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        ValidatingCredentials,
        StartingTVNC,
        ServiceSearch,
        JingleLogin,
        Connected,
        LocalConnected,
        CancellingConnection,
        Disconnecting,
        Failed,
        Retrying
    };

    /// <summary>
    /// None is the zero member, so a default FailureState reads as None.
    /// </summary>
    public enum FailureState
    {
        None,
        MissingComponentError,
        CredentialsValidationError,
        VNCMutexError,
        VNCMiscError,
        VNCNotFoundError,
        RDPNotFoundError,
        JingleInvalidCredsError,
        JingleTimeoutError,
        JinglePingTimoutError,
        JingleNetworkError,
        JingleMiscError
    };

    /// <summary>
    /// ServiceType members take the values 0 to 3 in declaration order.
    /// </summary>
    public enum ServiceType
    {
        ServiceTypeVNC,
        ServiceTypeRDP,
        ServiceTypeSSH,
        ServiceTypealvoLin
    };

    /// <summary>
    /// An unset StateVariableState reads as StateVariableStateUninitialized, the zero member.
    /// </summary>
    public enum StateVariableState
    {
        StateVariableStateUninitialized,
        StateVariableStateUpdating,
        StateVariableStateUpdated
    };
}
