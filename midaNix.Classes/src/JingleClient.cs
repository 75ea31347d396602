/*
 * Wraps the native libjingle entry points in an instance API. The constructor turns the four
 * callbacks of a JingleClientDelegate into delegate objects and registers them with the native
 * library. Each other method forwards its arguments unchanged and returns whatever the native call
 * returns.
 */
using System.Windows.Forms;

namespace midaNix.Classes
{
    public class JingleClient
    {
        /// <summary>
        /// Implemented by the caller; its four methods become the callbacks handed to native code
        /// in the constructor.
        /// </summary>
        public interface JingleClientDelegate
        {
            void OnLoginStateChange();
            void OnJingleListenerStopped();
            void OnLocalListening( int success );
            void OnLog( string txt );
        }

        /// <summary>
        /// Kept in fields so the delegates stay reachable for the life of this object; a delegate
        /// marshalled to native code as a function pointer must not be collected while native code
        /// may still call it.
        /// </summary>
        OnLoginStateChangeDelegate onLoginStateChange;
        OnJingleListenerStoppedDelegate onJingleListenerStopped;
        OnLocalListeningDelegate onLocalListening;
        OnLogDelegate onLog;

        public JingleClient( JingleClient.JingleClientDelegate jcd )
        {
            onLoginStateChange = new OnLoginStateChangeDelegate( jcd.OnLoginStateChange );
            onJingleListenerStopped = new OnJingleListenerStoppedDelegate( jcd.OnJingleListenerStopped );
            onLocalListening = new OnLocalListeningDelegate( jcd.OnLocalListening );
            onLog = new OnLogDelegate( jcd.OnLog );

            Init( onLoginStateChange , onJingleListenerStopped , onLocalListening , onLog );
        }

       void Init( OnLoginStateChangeDelegate onLoginStateChange, OnJingleListenerStoppedDelegate onJingleListenerStopped, OnLocalListeningDelegate onLocalListening, OnLogDelegate onLog ) {
            JingleDLL.Init( onLoginStateChange, onJingleListenerStopped, onLocalListening, onLog );
        }
        public int GetLoginState()
        {
            return JingleDLL.GetLoginState();
        }

        public int GetError()
        {
            return JingleDLL.GetError();
        }

        public void SetLoginTarget( int newLoginTarget )
        {
            JingleDLL.SetLoginTarget( newLoginTarget );
        }

        public void SetValueForKey( string value , string key )
        {
            JingleDLL.SetValueForKey( value , key );
        }

        public void ConnectToRemoteAndListenOnLocalLoopback( string remotejid , int port )
        {
            JingleDLL.ConnectToRemoteAndListenOnLocalLoopback( remotejid , port );
        }

        public void ListenForJingleTunnelAndConnectLocally( string ip , int port )
        {
            JingleDLL.ListenForJingleTunnelAndConnectLocally( ip , port );
        }
    }
}
