using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using landeNix;

namespace alvoLin
{
    public class JingleClient : IJingleClient
    {
        // the native side holds these callbacks, so they stay referenced here
        OnLoginStateChangeDelegate onLoginStateChange;
        OnJingleListenerStoppedDelegate onJingleListenerStopped;
        OnLocalListeningDelegate onLocalListening;
        OnLogDelegate onLog;
        OnRemoteStatusChangeDelegate onRemoteStatusChange;
        OnIncomingTunnelDelegate onIncomingTunnel;
        OnTunnelAcceptedDelegate onTunnelAccepted;
        OnTunnelClosedDelegate onTunnelClosed;
        OnWolRequestDelegate onWolRequest;
        OnExecuteRequestDelegate onExecuteRequest;
        GetRouterMacAddressDelegate getRouterMacAddress;
        GetHostMacAddressDelegate getHostMacAddress;

        WOL wol = new WOL();

        public void setDelegate(IJingleClientDelegate del)
        {
            onLoginStateChange = new OnLoginStateChangeDelegate(del.OnLoginStateChange);
            onJingleListenerStopped = new OnJingleListenerStoppedDelegate(del.OnJingleListenerStopped);
            onLocalListening = new OnLocalListeningDelegate(del.OnLocalListening);
            onLog = new OnLogDelegate(del.OnLog);
            onRemoteStatusChange = new OnRemoteStatusChangeDelegate(del.OnRemoteStatusChange);
            onIncomingTunnel = new OnIncomingTunnelDelegate(del.OnIncomingTunnel);
            onTunnelAccepted = new OnTunnelAcceptedDelegate(del.OnTunnelAccepted);
            onTunnelClosed = new OnTunnelClosedDelegate(del.OnTunnelClosed);
            onWolRequest = new OnWolRequestDelegate(del.OnWolRequest);
            onExecuteRequest = new OnExecuteRequestDelegate(del.OnExecuteRequest);
            getRouterMacAddress = new GetRouterMacAddressDelegate(wol.GetRouterMacAddressString);
            getHostMacAddress = new GetHostMacAddressDelegate(wol.GetHostMacAddressString);

            JingleDLL.Init(onLoginStateChange, onJingleListenerStopped, onLocalListening, onLog, onRemoteStatusChange, onIncomingTunnel, onTunnelAccepted, onTunnelClosed, onWolRequest, onExecuteRequest, getRouterMacAddress, getHostMacAddress);
        }

        public void SetValueForKey(string value, string key)
        {
            JingleDLL.SetValueForKey(value, key);
        }

        public void Login(string hostname, string uniqueID, string username, string password, string connectionMethod, bool automanage, string serviceName, string rdpUsername)
        {
            SetValueForKey(hostname, JingleConstants.JingleKVHostname);
            SetValueForKey(uniqueID, JingleConstants.JingleKVResourceID);
            SetValueForKey(username, JingleConstants.JingleKVUsername);
            SetValueForKey(password, JingleConstants.JingleKVPassword);
            SetValueForKey(serviceName, JingleConstants.JingleKVServiceName);
            SetValueForKey("true", JingleConstants.JingleKVIsServer);
            SetValueForKey("false", JingleConstants.JingleKVIsClient);
            SetValueForKey(JingleConstants.JingleOSWindows, JingleConstants.JingleKVOSTyype);
            SetValueForKey(AppMetadataManager.sharedAppMetadataManager.appName, JingleConstants.JingleKVAppName);
            SetValueForKey(AppMetadataManager.sharedAppMetadataManager.version, JingleConstants.JingleKVVersion);
            SetValueForKey(connectionMethod, JingleConstants.JingleKVConnectionType);
            SetValueForKey(automanage ? "true" : "false", JingleConstants.JingleKVAutoManageVNCPwd);
            SetValueForKey(rdpUsername, JingleConstants.JingleKVRDPUsername);
            SetLoginTarget((int)JingleConstants.JingleLoginTarget.JingleLoginTargetSignedInForever);
        }

        public int GetLoginState()
        {
            return JingleDLL.GetLoginState();
        }

        public int GetError()
        {
            return JingleDLL.GetError();
        }

        public string GetJidStr()
        {
            return JingleDLL.GetJidStr();
        }

        public void ListenForJingleTunnelAndConnectLocallyToIpWithDelegateID(string ip, int delegateID)
        {
            JingleDLL.ListenForJingleTunnelAndConnectLocallyToIpWithDelegateID(ip, delegateID);
        }

        public void SetPortForServiceTypeWithDelegateID(int port, JingleConstants.JingleServiceType jingleServiceType, int delegateID)
        {
            JingleDLL.SetPortForServiceTypeWithDelegateID(port, (int)jingleServiceType, delegateID);
        }

        public bool IsLoggedIn()
        {
            return GetLoginState() == (int)JingleConstants.JingleLoginState.JingleLoginStateSignedIn;
        }

        public void SetLoginTarget(int newLoginTarget)
        {
            JingleDLL.SetLoginTarget(newLoginTarget);
        }

        public void SendAppList(String remotejid, AvailableApplication[] appList)
        {
            JingleDLL.SendAppList(remotejid, toJson(appList));
        }

        public void SendActiveAppList(String remotejid, ActiveApplication[] activeAppList)
        {
            JingleDLL.SendActiveAppList(remotejid, toJson(activeAppList));
        }

        public void SendCurrentActiveApp(String remotejid, String processName, String windowTitle)
        {
            JingleDLL.SendCurrentActiveApp(remotejid, processName, windowTitle);
        }

        private static string toJson<T>(T list)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, list);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }

    class JingleDLL
    {
        #region libjingle DLL
        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Init(OnLoginStateChangeDelegate onLoginStateChange, OnJingleListenerStoppedDelegate onJingleListenerStopped, OnLocalListeningDelegate onLocalListening,
            OnLogDelegate onLog, OnRemoteStatusChangeDelegate onRemoteStatusChange, OnIncomingTunnelDelegate onIncomingTunnel, OnTunnelAcceptedDelegate onTunnelAccepted,
            OnTunnelClosedDelegate onTunnelClosed, OnWolRequestDelegate onWolRequest, OnExecuteRequestDelegate onExecuteRequest,
            GetRouterMacAddressDelegate getRouterMacAddress, GetHostMacAddressDelegate getHostMacAddress);

        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLoginState();

        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetError();

        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetLoginTarget(int newLoginTarget);

        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetValueForKey([In, MarshalAs(UnmanagedType.LPStr)] String value, [In, MarshalAs(UnmanagedType.LPStr)] String key);

        // the native side keeps the returned string
        [DllImport("libjingle.dll", EntryPoint = "GetJidStr", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetJidStrPtr();

        public static string GetJidStr()
        {
            return Marshal.PtrToStringAnsi(GetJidStrPtr());
        }

        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ListenForJingleTunnelAndConnectLocallyToIpWithDelegateID([In, MarshalAs(UnmanagedType.LPStr)] String ip, int delegateID);

        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPortForServiceTypeWithDelegateID(int port, int serviceType, int delegateID);

        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendAppList([In, MarshalAs(UnmanagedType.LPStr)] String remotejid, [In, MarshalAs(UnmanagedType.LPStr)] String appList);

        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendActiveAppList([In, MarshalAs(UnmanagedType.LPStr)] String remotejid, [In, MarshalAs(UnmanagedType.LPStr)] String activeAppList);

        [DllImport("libjingle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendCurrentActiveApp([In, MarshalAs(UnmanagedType.LPStr)] String remotejid, [In, MarshalAs(UnmanagedType.LPStr)] String processName, [In, MarshalAs(UnmanagedType.LPStr)] String windowTitle);
        #endregion
    }
}
