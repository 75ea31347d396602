/*
 * Accepts local TCP connections on a system-assigned port and wraps each one in a Tunnel to the
 * VNC port, tagged with the jid and encryption flag last set through setNextClientSettings. Tunnel
 * events pass up to the owning delegate, and closed tunnels are pruned first so that isConnected
 * and getJids reflect only live ones.
 */
using System.Collections.Generic;
using System.Linq;
using Deusty.Net;
using System.Collections;

namespace alvoLin
{
    /// <summary>
    /// Tunnel server that listens on some port for outgoing tunnel requests.
    /// </summary>
    public class TunnelServer : ITunnelDelegate
    {
        private ILogger _logger;
        private ITunnelDelegate _delegate;
        private int _vncPort;
        private List<Tunnel> _tunnels;
        private bool encryptionEnabled;
        private string nextJid = "";

        public bool isConnected
        {
            // True while any tunnel remains in the list.
            get { return this._tunnels.Count > 0; }
        }

        public uint port;
        private AsyncSocket inSocket;

        public TunnelServer(ILogger logger, int vncPort, ITunnelDelegate del)
        {
            _logger = logger;
            this._delegate = del;
            _vncPort = vncPort;
            inSocket = new AsyncSocket();
            _tunnels = new List<Tunnel>();
            inSocket.DidAccept += new AsyncSocket.SocketDidAccept(inSocket_DidAccept);
            // Accepting on port 0 lets the system pick a free port, which is read back into port
            // for publishing.
            inSocket.Accept(0);
            port = inSocket.LocalPort;
            this.LogInfo("Server proxy port: " + this.port);
        }

        private void LogInfo(string format, params object[] args)
        {
            var txt = string.Format(format, args);
            this._logger.Log(txt);
        }

        public void inSocket_DidAccept(AsyncSocket sender, AsyncSocket newSocket)
        {
            LogInfo("Accepted client {0}:{1}", newSocket.RemoteAddress, newSocket.RemotePort);
            // The parked settings are not cleared after use, so later sockets reuse them until
            // they are replaced.
            var newTunnel = new Tunnel(this._logger, this._vncPort, this, newSocket, encryptionEnabled, nextJid);
            this._tunnels.Add(newTunnel);
        }

        public void setNextClientSettings(string jid, bool newEncryption)
        {
            nextJid = jid;
            encryptionEnabled = newEncryption;
        }

        public IEnumerable<string> getJids()
        {
            // A lazy query, evaluated when enumerated, so it reflects the tunnel list at that
            // moment.
            return from tunnel in _tunnels
                   select tunnel.jid;
        }


        #region ITunnelDelegate Members

        public void OnTunnelClosed(int delegateID)
        {
            // Remove all disconnected tunnels
            this._tunnels.RemoveAll(tunnelIsDead);
            this._delegate.OnTunnelClosed(delegateID);
        }

        public void OnTunnelConnected(Tunnel tunnel)
        {
            this._delegate.OnTunnelConnected(tunnel);
        }

        private static bool tunnelIsDead(Tunnel tunnel)
        {
            return !tunnel.isConnected;
        }

        #endregion
    }
}
