/*
 * Delegate types whose signatures match ConnectionManager's Jingle callback methods.
 */
using System;

namespace midaNix.Classes
{
    public delegate void OnJingleListenerStoppedDelegate();
    public delegate void OnLocalListeningDelegate(Int32 success);
    public delegate void OnLogDelegate(string txt);
    public delegate void OnLoginStateChangeDelegate();
}
