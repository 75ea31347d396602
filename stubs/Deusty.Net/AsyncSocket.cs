// Stand-in for Deusty's AsyncSocket for .NET, which no registry serves: the members that
// alvoLin's Tunnel and TunnelServer call, on System.Net.Sockets.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Deusty.Net
{
    public class AsyncSocket
    {
        public delegate void SocketDidAccept(AsyncSocket sender, AsyncSocket newSocket);
        public delegate bool SocketWillConnect(AsyncSocket sender, Socket socket);
        public delegate void SocketDidConnect(AsyncSocket sender, IPAddress address, ushort port);
        public delegate void SocketDidRead(AsyncSocket sender, byte[] data, long tag);
        public delegate void SocketDidWrite(AsyncSocket sender, long tag);
        public delegate void SocketDidClose(AsyncSocket sender);

        public event SocketDidAccept DidAccept;
        public event SocketWillConnect WillConnect;
        public event SocketDidConnect DidConnect;
        public event SocketDidRead DidRead;
        public event SocketDidWrite DidWrite;
        public event SocketDidClose DidClose;

        // Without multithreaded callbacks, all sockets raise their events one at a time.
        private static readonly object sharedCallbackLock = new object();
        private readonly object ownCallbackLock = new object();
        public bool AllowMultithreadedCallbacks = true;

        private Socket socket;
        private bool closed;

        public AsyncSocket()
        {
        }

        private AsyncSocket(Socket accepted)
        {
            socket = accepted;
        }

        private object callbackLock
        {
            get { return AllowMultithreadedCallbacks ? ownCallbackLock : sharedCallbackLock; }
        }

        public bool Connected
        {
            get { return socket != null && !closed && socket.Connected; }
        }

        public ushort LocalPort
        {
            get { return (ushort)((IPEndPoint)socket.LocalEndPoint).Port; }
        }

        public IPAddress RemoteAddress
        {
            get { return ((IPEndPoint)socket.RemoteEndPoint).Address; }
        }

        public ushort RemotePort
        {
            get { return (ushort)((IPEndPoint)socket.RemoteEndPoint).Port; }
        }

        /// <summary>
        /// Listens on the port (0 for any free one) and raises DidAccept for each client, then
        /// DidConnect on the accepted socket.
        /// </summary>
        public void Accept(ushort port)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Any, port));
            socket.Listen(16);
            new Thread(acceptLoop) { IsBackground = true }.Start();
        }

        private void acceptLoop()
        {
            while (!closed)
            {
                Socket client;
                try
                {
                    client = socket.Accept();
                }
                catch (Exception)
                {
                    return;
                }
                AsyncSocket newSocket = new AsyncSocket(client);
                ThreadPool.QueueUserWorkItem(delegate
                {
                    lock (callbackLock)
                    {
                        if (DidAccept != null) DidAccept(this, newSocket);
                    }
                    newSocket.raiseDidConnect();
                });
            }
        }

        public void Connect(string host, ushort port)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            ThreadPool.QueueUserWorkItem(delegate
            {
                lock (callbackLock)
                {
                    if (WillConnect != null && !WillConnect(this, socket))
                    {
                        Close();
                        return;
                    }
                }
                try
                {
                    socket.Connect(host, port);
                }
                catch (Exception)
                {
                    Close();
                    return;
                }
                raiseDidConnect();
            });
        }

        private void raiseDidConnect()
        {
            lock (callbackLock)
            {
                if (DidConnect != null) DidConnect(this, RemoteAddress, RemotePort);
            }
        }

        /// <summary>
        /// Reads length bytes, or with -1 whatever has arrived, and raises DidRead with them.
        /// The peer's close raises DidClose instead. No thread is held while the bytes are awaited.
        /// </summary>
        public void Read(int length, long tag)
        {
            receive(new byte[length < 0 ? 65536 : length], 0, length, tag);
        }

        private void receive(byte[] buffer, int got, int length, long tag)
        {
            try
            {
                socket.BeginReceive(buffer, got, buffer.Length - got, SocketFlags.None, result =>
                {
                    int n = 0;
                    try
                    {
                        n = socket.EndReceive(result);
                    }
                    catch (Exception)
                    {
                    }
                    got += n;
                    if (n > 0 && length >= 0 && got < length)
                    {
                        receive(buffer, got, length, tag);
                        return;
                    }
                    if (got == 0 || (length >= 0 && got < length))
                    {
                        Close();
                        return;
                    }
                    byte[] data = new byte[got];
                    Array.Copy(buffer, data, got);
                    lock (callbackLock)
                    {
                        if (DidRead != null) DidRead(this, data, tag);
                    }
                }, null);
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Write(byte[] data, int timeout, long tag)
        {
            try
            {
                socket.SendTimeout = timeout < 0 ? 0 : timeout;
                socket.Send(data);
            }
            catch (Exception)
            {
                Close();
                return;
            }
            lock (callbackLock)
            {
                if (DidWrite != null) DidWrite(this, tag);
            }
        }

        public void Close()
        {
            lock (ownCallbackLock)
            {
                if (closed) return;
                closed = true;
            }
            if (socket != null)
            {
                try { socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                socket.Close();
            }
            lock (callbackLock)
            {
                if (DidClose != null) DidClose(this);
            }
        }
    }
}
