/*
 * Declares the functions exported by libjingle.dll for platform invoke; JingleClient calls them
 * and passes managed delegates to Init as native callbacks.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace midaNix.Classes
{
    class JingleDLL
    {
        /// <summary>
        /// The delegate arguments are marshalled as function pointers, valid only while the managed
        /// delegates stay alive.
        /// </summary>
        [DllImport( "libjingle.dll" )]
        public static extern void Init( OnLoginStateChangeDelegate onLoginStateChange, OnJingleListenerStoppedDelegate onJingleListenerStopped, OnLocalListeningDelegate onLocalListening, OnLogDelegate onLog );

        [DllImport( "libjingle.dll" )]
        public static extern int GetLoginState();

        [DllImport( "libjingle.dll" )]
        public static extern int GetError();

        [DllImport( "libjingle.dll" )]
        public static extern void SetLoginTarget( int newLoginTarget );

        /// <summary>
        /// LPStr marshals each string as a null-terminated ANSI copy, so characters outside the
        /// system code page may not survive.
        /// </summary>
        [DllImport( "libjingle.dll" )]
        public static extern void SetValueForKey( [In, MarshalAs( UnmanagedType.LPStr )] String value , [In, MarshalAs( UnmanagedType.LPStr )] String key );

        [DllImport( "libjingle.dll" )]
        public static extern void ConnectToRemoteAndListenOnLocalLoopback( [In, MarshalAs( UnmanagedType.LPStr )] String remotejid , int port );

        [DllImport( "libjingle.dll" )]
        public static extern void ListenForJingleTunnelAndConnectLocally( [In, MarshalAs( UnmanagedType.LPStr )] String ip , int port );


        public JingleDLL()
        {
        }

    }//class end
}//namespace end
