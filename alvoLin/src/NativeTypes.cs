/*
 * Declares delegate types whose instances can be handed to native code as cdecl function pointers.
 * The first ten mirror the IJingleClientDelegate methods one for one, so a managed handler can
 * forward each native callback to that interface. The last two let native code ask managed code
 * for a MAC address string.
 */
using System;
using System.Runtime.InteropServices;

namespace alvoLin
{
    /// <summary>
    /// Cdecl means the caller clears the stack. A delegate instance passed to native code must stay
    /// referenced from managed code for as long as native code may call it, or the garbage
    /// collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnLoginStateChangeDelegate();

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnJingleListenerStoppedDelegate();

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnLocalListeningDelegate(int port, int delegateID);

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnLogDelegate(string txt);

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnRemoteStatusChangeDelegate(string jid, bool isEncrypted, bool isActive);

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnIncomingTunnelDelegate(string jid, int delegateID);

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnTunnelAcceptedDelegate(string jid, int delegateID);

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnTunnelClosedDelegate(int delegateID);

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnWolRequestDelegate(String hostMacAddress, String ipAddresses);

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void OnExecuteRequestDelegate(String appName);

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate string GetRouterMacAddressDelegate();

    [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate string GetHostMacAddressDelegate();
}
