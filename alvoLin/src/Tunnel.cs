using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Text;
using Deusty.Net;

namespace alvoLin
{
    public class Tunnel
    {
        #region Public Instance Variables
        public bool isConnected { get { return _inSocket.Connected && _outSocket.Connected; } }
        public string jid {  get { return _jid; } }
        #endregion

        #region Private Instance Variables
        string _jid = ""; // used for closing tunnel over xmpp.
        AsyncSocket _inSocket; // the inbound connection (from an IP/iPhone app).
        AsyncSocket _outSocket; // the outbound connection (to the VNC server)
        private ILogger _logger; // the logger

        private ITunnelDelegate _delegate; // our delegate

        private ushort _vncPort; // our port we connect to
        private bool _encryptionEnabled;

        // Encryptor
        AESCTREncryptor aesenc;
        AESCTREncryptor aesdec;
        
        private static byte[] secret = System.Text.Encoding.ASCII.GetBytes("REPLACE_WITH_KEY");
        private static byte[] nonce = new byte[8];
        #endregion

        #region Constructors
        public Tunnel(ILogger logger, int vncPort, ITunnelDelegate del, AsyncSocket newSocket, bool encryptionEnabled, string jid)
        {
            _logger = logger;
            _vncPort = (UInt16)vncPort;
            _delegate = del;
            _jid = jid;
            _outSocket = new AsyncSocket();
            _inSocket = newSocket;
            _inSocket.AllowMultithreadedCallbacks = false;
            _outSocket.AllowMultithreadedCallbacks = false;
            _outSocket.DidRead += new AsyncSocket.SocketDidRead(outSocket_DidRead);
            _outSocket.DidWrite += new AsyncSocket.SocketDidWrite(socket_DidWrite);
            _outSocket.WillConnect += new AsyncSocket.SocketWillConnect(socket_WillConnect);
            _outSocket.DidConnect += new AsyncSocket.SocketDidConnect(socket_DidConnect);
            _outSocket.DidClose += new AsyncSocket.SocketDidClose(socket_DidClose);


                newSocket.DidRead += new AsyncSocket.SocketDidRead(inSocket_DidRead);
                newSocket.DidWrite += new AsyncSocket.SocketDidWrite(socket_DidWrite);
                newSocket.DidClose += new AsyncSocket.SocketDidClose(socket_DidClose);
                newSocket.WillConnect += new AsyncSocket.SocketWillConnect(socket_WillConnect);
                newSocket.DidConnect += new AsyncSocket.SocketDidConnect(socket_DidConnect);


            _encryptionEnabled = encryptionEnabled;
            
            if (encryptionEnabled)
            {
                aesenc = new AESCTREncryptor(secret, nonce);
                aesdec = new AESCTREncryptor(secret, nonce);
            }
           

        }
        #endregion

        #region Private helper methods
        private void LogInfo(string format, params object[] args)
        {
            string s = string.Format(format, args);
            _logger.Log(s);
        }
        #endregion

        #region Socket Events
        public void socket_DidConnect(AsyncSocket sender, IPAddress address, ushort port)
        {
            bool isVNC = (sender == _outSocket);
            LogInfo("{0} DidConnect", isVNC ? "vnc" : "iphone/ipad");

            if (sender == _outSocket)
            {
                sender.Read(-1, 0);
            }
            else if( sender == _inSocket ) {
                LogInfo("Got connection from Jingle, now trying to connect to vnc server");
                _outSocket.Connect("127.0.0.1", _vncPort);
                _delegate.OnTunnelConnected(this);
                sender.Read(-1, 0);
            }
        }

        public bool socket_WillConnect(AsyncSocket sender, Socket socket)
        {
            return true;
        }
        
        private void inSocket_DidRead(AsyncSocket sender, byte[] data, long tag)
        {
        	byte[] decData;
        	
        	// decrypt data
        	if(_encryptionEnabled)
        	{
        		if (aesdec != null)
        		{
        			decData = aesdec.runCipher(data);
        		}
        		else
        		{        			
        			LogInfo("AES decryptor not found");
        			throw new Exception("AES decryptor not found");
        		}
        	}
        	else
        	{
        		decData = data;
        	}
            _outSocket.Write(decData, -1, 0);
            sender.Read(-1, 0);
        }

        private void outSocket_DidRead(AsyncSocket sender, byte[] data, long tag)
        {

            byte[] encData;
            
            // encrypt data
        	if(_encryptionEnabled)
        	{
        		if (aesenc != null)
        		{
        			encData = aesenc.runCipher(data);
        		}
        		else
        		{        			
        			LogInfo("AES encryptor not found");
        			throw new Exception("AES encryptor not found!");
        		}
        	}
        	else
        	{
        		encData = data;
        	}
            _inSocket.Write(encData, -1, 0);

                sender.Read(-1, 0);
        }

        public void socket_DidWrite(AsyncSocket sender, long tag)
        {
        }

        public void socket_WillDisconnect(AsyncSocket sender, Exception e)
        {
            bool isVNC = (sender == _outSocket);
            LogInfo("{0} will disconnect", isVNC ? "vnc" : "iphone/ipad");
        }

        private void socket_DidClose(AsyncSocket sender)
        {
            bool isVNC = (sender == _outSocket);
            LogInfo("{0} DidDisconnect", isVNC ? "vnc" : "iphone/ipad");
            try
            {
                if (sender == _outSocket)
                {
                    LogInfo("vnc disconnect");
                    _inSocket.Close();
                    _outSocket.Close();

                }
                else if (sender == _inSocket)
                {
                    LogInfo("client disconnect");
                    _outSocket.Close();
                    sender.Close();
                    _delegate.OnTunnelClosed(0);
                }
            }
            catch (Exception e)
            {
                LogInfo("Disconnect error: " + e.Message);
            }
        }

        #endregion
    }
}
