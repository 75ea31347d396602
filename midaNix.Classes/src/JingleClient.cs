using System.Windows.Forms;

namespace midaNix.Classes
{
    public class JingleClient
    {
        public interface JingleClientDelegate
        {
            void OnLoginStateChange();
            void OnJingleListenerStopped();
            void OnLocalListening( int success );
            void OnLog( string txt );
        }

        OnLoginStateChangeDelegate olstcd;
        OnJingleListenerStoppedDelegate ojlsd;
        OnLocalListeningDelegate olld;
        OnLogDelegate old;

        public JingleClient( JingleClient.JingleClientDelegate jcd )
        {
            olstcd = new OnLoginStateChangeDelegate( jcd.OnLoginStateChange );
            ojlsd = new OnJingleListenerStoppedDelegate( jcd.OnJingleListenerStopped );
            olld = new OnLocalListeningDelegate( jcd.OnLocalListening );
            old = new OnLogDelegate( jcd.OnLog );

            Init( olstcd , ojlsd , olld , old );
        }

       void Init( OnLoginStateChangeDelegate a, OnJingleListenerStoppedDelegate b, OnLocalListeningDelegate c, OnLogDelegate d ) {
            JingleDLL.Init( a, b, c, d );
        }
        public int GetLoginState()
        {
            return JingleDLL.GetLoginState();
        }

        public int GetError()
        {
            return JingleDLL.GetError();
        }

        public void SetLoginTarget( int nt )
        {
            JingleDLL.SetLoginTarget( nt );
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
