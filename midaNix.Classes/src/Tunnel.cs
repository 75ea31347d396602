/*
 * Relays a TLS client connection to a local VNC server. The constructor listens on port 6000, and
 * an accepted client is wrapped in server-side TLS. Once that client reports connected, an
 * outgoing connection to localhost:5900 is opened. From then on each read on one side is written
 * to the other, and a disconnect on either side closes both.
 */
using System;
using Deusty.Net;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using midaNix;
using System.Security.Authentication;

namespace midaNix.Classes
{
    class Tunnel
    {
        AsyncSocket inSocket;
        AsyncSocket outSocket;
        ConnectForm theForm;
        /// <summary>
        /// Only the latest accepted client is tracked; a new accept replaces it, and the relay and
        /// disconnect logic compare senders against this field.
        /// </summary>
        AsyncSocket currentInSocket;

        public Tunnel(ConnectForm aForm)
        {
            theForm = aForm;

            inSocket = new AsyncSocket();
            outSocket = new AsyncSocket();

            // outSocket and every accepted socket share the same handlers, which tell the sides
            // apart by comparing sender with outSocket and currentInSocket.
            outSocket.DidRead += new Deusty.Net.AsyncSocket.SocketDidRead(socket_DidRead);
            outSocket.DidWrite += new Deusty.Net.AsyncSocket.SocketDidWrite(socket_DidWrite);
            outSocket.WillDisconnect += new Deusty.Net.AsyncSocket.SocketWillDisconnect(socket_WillDisconnect);
            outSocket.DidDisconnect += new Deusty.Net.AsyncSocket.SocketDidDisconnect(socket_DidDisconnect);
            outSocket.WillConnect += new AsyncSocket.SocketWillConnect(socket_WillConnect);
            outSocket.DidConnect += new AsyncSocket.SocketDidConnect(socket_DidConnect);

            inSocket.DidAccept += new Deusty.Net.AsyncSocket.SocketDidAccept(inSocket_DidAccept);

            inSocket.Accept(6000);
        }

        private void LogInfo(string format, params object[] args)
        {
            String txt = String.Format(format, args);
            theForm.Log(txt);
        }

        void inSocket_DidAccept(AsyncSocket sender, AsyncSocket newSocket)
        {
            this.LogInfo("Accepted client {0}:{1}", newSocket.RemoteAddress, newSocket.RemotePort);

            currentInSocket = newSocket;

            newSocket.DidRead += new Deusty.Net.AsyncSocket.SocketDidRead(socket_DidRead);
            newSocket.DidWrite += new Deusty.Net.AsyncSocket.SocketDidWrite(socket_DidWrite);
            newSocket.WillDisconnect += new Deusty.Net.AsyncSocket.SocketWillDisconnect(socket_WillDisconnect);
            newSocket.DidDisconnect += new Deusty.Net.AsyncSocket.SocketDidDisconnect(socket_DidDisconnect);

            newSocket.WillConnect += new AsyncSocket.SocketWillConnect(socket_WillConnect);
            newSocket.DidConnect += new AsyncSocket.SocketDidConnect(socket_DidConnect);

            // GetCert is given as the certificate selection callback in place of a fixed
            // certificate.
            newSocket.StartTLSAsServer(null, GetCert);

        }

        /// <summary>
        /// Loads the certificate from a fixed file path on every call and returns it, ignoring the
        /// arguments it is given; a missing file throws.
        /// </summary>
        X509Certificate GetCert(object obj, String str, X509CertificateCollection coll, X509Certificate cert, String[] strarr)
        {

            String certFile = "c:/j/code/lordetra.cer";


            cert = X509Certificate.CreateFromCertFile(certFile);
            X509CertificateCollection certColl = new X509CertificateCollection();
            certColl.Add(cert);

            return cert;
        }

        void socket_DidConnect(AsyncSocket sender, IPAddress address, UInt16 port)
        {
            // Queues the first read as soon as either side connects, so data flows without
            // waiting.
            sender.Read(1000000, 0);

            if (sender == outSocket)
            {
            }
            else if (sender == currentInSocket)
            {
                // The local server is contacted only after the client side is up, so a client that
                // never connects leaves outSocket unconnected.
                outSocket.Connect("localhost", 5900);
            }

        }

        bool socket_WillConnect(AsyncSocket sender, Socket socket)
        {
            return true;
        }

        void socket_DidRead(AsyncSocket sender, Data data, long tag)
        {
            // The next read is queued before forwarding, which keeps the socket reading
            // continuously.
            sender.Read(100000, 0);

            if (sender == outSocket)
            {
                currentInSocket.Write(data, -1, 0);
            }
            else if (sender == currentInSocket)
            {
                outSocket.Write(data, -1, 0);
            }
        }

        void socket_DidWrite(AsyncSocket sender, long tag)
        {

        }

        void socket_WillDisconnect(AsyncSocket sender, Exception e)
        {
            // The label depends only on whether the sender is the current accepted socket.
            string from = (sender == currentInSocket) ? "local" : "iphone";
            this.LogInfo("{0} will disconnect", from);
        }

        void socket_DidDisconnect(AsyncSocket sender)
        {
            try
            {
                // Clearing the field first keeps the accepted socket from being told to disconnect
                // again after it already has.
                if (sender == currentInSocket)
                    currentInSocket = null;

                // Closing outSocket unconditionally means losing either side ends the whole relay;
                // any exception is logged rather than thrown.
                outSocket.Disconnect();
                if (currentInSocket != null)
                {
                    currentInSocket.Disconnect();
                    currentInSocket = null;
                }

            }
            catch (Exception e)
            {
                this.LogInfo("Disconnect error: " + e.Message);
            }
        }
    }
}
