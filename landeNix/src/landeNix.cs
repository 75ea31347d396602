/*
 * Finds the local address the OS would use for outbound traffic by connecting a UDP socket to a
 * probe address, then matches that address against the network interfaces to get the host's MAC
 * and default gateway. The gateway's MAC comes from an ARP table lookup. Wake-on-LAN magic packets
 * are built in a ByteArray, a list of array chunks that ToArray flattens, and are then broadcast
 * over UDP. The probe and broadcast addresses can be overridden in app settings through setting.
 * The string getters turn any failure, including a missing address, into a null result.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Configuration;

namespace landeNix
{
    partial class WinError
    {

	    public WinError()
	    {
	    }

    }
    public class WOL
    {
        public PhysicalAddress RouterMacAddress;
        public PhysicalAddress HostMacAddress;

        public WOL()
        {
        }

        /// <summary>
        /// Any exception becomes a null return, including the NullReferenceException
        /// FormatMacAddress raises when no address is found. Callers therefore see null both for
        /// "not found" and for "failed".
        /// </summary>
        public string GetHostMacAddressString()
        {
            try
            {
                PhysicalAddress addr = DiscoverHostMacAddress();
                return FormatMacAddress(addr);

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Like GetHostMacAddressString, a null router MAC or any exception during discovery ends
        /// in a null return.
        /// </summary>
        public string GetRouterMacAddressString()
        {
            try
            {
                PhysicalAddress addr = DiscoverRouterMacAddress();
                return FormatMacAddress(addr);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the MAC of the first interface that holds a unicast address equal to the primary
        /// IP. It returns null when the probe yields no address or when no interface matches.
        /// </summary>
        public PhysicalAddress DiscoverHostMacAddress()
        {
            IPAddress ip = DiscoverPrimaryIP();
			if (ip == null)
			{
				return null;
			}

            foreach (NetworkInterface iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties ipInt = iface.GetIPProperties();
                foreach (UnicastIPAddressInformation unicast in ipInt.UnicastAddresses)
                {
                    if (unicast.Address.Equals(ip))
                    {
                        return iface.GetPhysicalAddress();
                    }
                }
            }
			return null;
        }

        /// <summary>
        /// Only a KeyNotFoundException from the lookup is turned into null. Any other exception
        /// raised by ARPTable propagates to the caller.
        /// </summary>
        public PhysicalAddress DiscoverRouterMacAddress()
        {
            IPAddress routerIP = DiscoverDefaultRouter();
            if (routerIP == null)
            {
                return null;
            }

            ARPTable table = new ARPTable();
            ARPEntry entry;
            try
            {
                entry = table.LookupByIP(routerIP);
            }
            catch (KeyNotFoundException)
            {
                // If we didn't find it, don't pretend we did.
                return null;
            }

            return entry.MacAddress;
        }

        /// <summary>
        /// Sends two magic packets to the same endpoint. The first has no password and is 102 bytes
        /// for a six-byte MAC. The second has a freshly allocated six-byte password appended and is
        /// 108 bytes.
        /// </summary>
        public void SendWOLPacketTo(PhysicalAddress wakeAddr)
        {
            // Port 9 is the discard port, a common target for magic packets; the limited broadcast
            // address keeps the packet on the local segment unless the setting names another.
            IPEndPoint broadcast = new IPEndPoint(setting("wolBroadcastAddress", IPAddress.Broadcast), 9);
            using (UdpClient udpClient = new UdpClient())
            {
                // Sending to a broadcast endpoint fails on a socket that has not been allowed to
                // broadcast.
                udpClient.EnableBroadcast = true;
                byte[] password = new byte[6];
                byte[] noPassword = null;
                byte[] packetNoPassword = CreateWOLPacket(wakeAddr, noPassword);
                byte[] packetPassword = CreateWOLPacket(wakeAddr, password);
                udpClient.Send(packetNoPassword, packetNoPassword.Length, broadcast);
                udpClient.Send(packetPassword, packetPassword.Length, broadcast);
            }
        }

        /// <summary>
        /// Starts asynchronous TCP connects to ports 3389 and 5900 of the given address and closes
        /// each client right after. Nothing waits for a connect to finish, and no result is
        /// reported.
        /// </summary>
        public void SendWOLToIP(IPAddress ip)
        {
            IPEndPoint[] endpoints = {
                new IPEndPoint(ip, 3389),
                new IPEndPoint(ip, 5900)
            };

            foreach (IPEndPoint endpoint in endpoints)
            {
                TcpClient conn = new TcpClient();
                conn.BeginConnect(endpoint.Address, endpoint.Port, null, null);
                conn.Close();
            }
        }


        /// <summary>
        /// Writes each byte as two lowercase hex digits joined by colons. For example, bytes 0A 1B
        /// 2C 3D 4E 5F give "0a:1b:2c:3d:4e:5f". An empty address gives an empty string, and a null
        /// address throws.
        /// </summary>
        private string FormatMacAddress(PhysicalAddress addr)
        {
            byte[] bytes = addr.GetAddressBytes();
            string s = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                s += bytes[i].ToString("x2");
                if (i != bytes.Length - 1)
                {
                    s += ":";
                }
            }
            return s;

        }

        /// <summary>
        /// The layout is six 0xFF bytes followed by the MAC repeated 16 times, so a six-byte MAC
        /// yields 6 + 96 = 102 bytes. A password is appended after that. A null password adds
        /// nothing because ByteArray.Add skips it.
        /// </summary>
        private byte[] CreateWOLPacket(PhysicalAddress wakeAddr, byte[] password)
        {
            ByteArray<byte> payload = new ByteArray<byte>();

            // First append 6 0xff's
            payload.Add(new byte[6] { 0xFF,0xFF,0xFF,0xFF,0xFF,0xFF});

            // Now append the MAC address 16 times
            for (int i = 0; i < 16; i++)
            {
                // Each repetition is stored as its own chunk in the ByteArray.
                payload.Add(wakeAddr.GetAddressBytes());
            }

            // Append the password exactly as given
            if (password != null)
            {
                payload.Add(password);
            }

            return payload.ToArray();
        }

        // This will always return the IP of the interface that has the default route (i.e. the "internet" IP)
        private IPAddress DiscoverPrimaryIP()
        {
            // Constructing a UdpClient with a host and port connects the socket. For UDP this
            // sends no data, but the OS picks the local endpoint it would route through. The probe
            // address is replaced by primaryIPProbeAddress when that setting exists.
            using (var s = new UdpClient(setting("primaryIPProbeAddress", IPAddress.Parse("8.8.8.8")).ToString(), 53))
            {
                var endpt = s.Client.LocalEndPoint as IPEndPoint;
                if (endpt != null)
                {
                    return endpt.Address;
                }
                else
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Reads an address from appSettings. A missing key gives the default, while a value
        /// IPAddress.Parse cannot read throws FormatException.
        /// </summary>
        private static IPAddress setting(string key, IPAddress defaultAddress)
        {
            string value = ConfigurationManager.AppSettings[key];
            return value == null ? defaultAddress : IPAddress.Parse(value);
        }

        /// <summary>
        /// Finds the interface that owns the primary IP and returns its first gateway address. If
        /// that interface has no gateways, the search continues and ends in null.
        /// </summary>
        private IPAddress DiscoverDefaultRouter()
        {
            IPAddress ip = DiscoverPrimaryIP();
            if (ip == null)
            {
                return null;
            }

            foreach (NetworkInterface iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties ipInt = iface.GetIPProperties();
                foreach (UnicastIPAddressInformation unicast in ipInt.UnicastAddresses)
                {
                    if (unicast.Address.Equals(ip))
                    {
                        foreach (GatewayIPAddressInformation gateway in iface.GetIPProperties().GatewayAddresses)
                        {
                            return gateway.Address;
                        }
                    }
                }
            }
            return null;
        }


    }

    /// <summary>
    /// Collects arrays as chunks instead of copying them into one buffer, and ToArray flattens
    /// them. Add keeps the caller's array reference, so writes through the indexer change that
    /// array, and later outside changes to it show up here.
    /// </summary>
    class ByteArray<T> : IEnumerable<T>
    {
        #region Private members

        private LinkedList<T[]> m_lstItems = new LinkedList<T[]>();
        /// <summary>
        /// Kept equal to the sum of all chunk lengths, because Add is the only place that changes
        /// it. Count and ToArray rely on this.
        /// </summary>
        private Int32 m_nCount = 0;

        #endregion

        #region Public properties

        public Int32 Count { get { return m_nCount; } }

        /// <summary>
        /// Each element is read through the indexer, which walks the chunk list from the start. The
        /// cost therefore grows with the number of elements times the number of chunks.
        /// </summary>
        public T[] ToArray()
        {
            T[] aReturn = new T[Count];
            for (Int32 i = 0; i < Count; i++)
            {
                aReturn[i] = this[i];
            }
            return aReturn;
        }

        #endregion

        #region Public methods

        public void Add(T[] aItems)
        {
        	// Skipping null and empty arrays is what lets CreateWOLPacket pass a null password
        	// without a check of its own here.
        	if(aItems == null)
				return;

        	if(aItems.Length == 0)
				return;

			m_lstItems.AddLast(aItems);
			m_nCount += aItems.Length;
        }

        #region Item access

        /// <summary>
        /// Returns the chunk containing the index and, through nOffset, the number of elements
        /// before that chunk. With two chunks of 6, index 8: the first total of 6 is not above 8,
        /// so the offset becomes 6; the second total of 12 is above 8, so the second chunk is
        /// returned and the element sits at 8 - 6 = 2. An index at or past Count returns null.
        /// </summary>
        private T[] GetItemIndex(Int32 nRealIndex, out Int32 nOffset)
        {
            nOffset = 0;
            Int32 nTotal = 0;
            foreach (T[] aItem in m_lstItems)
            {
                nTotal += aItem.Length;
                if (nTotal > nRealIndex)
                {
                    return aItem;
                }
                nOffset = nTotal;
            }
            return null;
        }

        public T this[Int32 nIndex]
        {
            get
            {
                // Item 0 of an array is at position 0...
                // Item 0 of the array list is at position 0 time the array length
                // So if we have an array list with 60,40,25 items we have
                // 0-59 , 60-99 , 100-124
                // So if you request item 65 we know it is an item
                // in the second array at position 65 - 60 = 5..
                Int32 nOffset = 0;
                T[] aArray = GetItemIndex(nIndex, out nOffset);
                // An index at or past Count gets a null chunk and throws NullReferenceException
                // here. A negative index gets the first chunk and throws IndexOutOfRangeException.
                return aArray[nIndex - nOffset];
            }
            set
            {
                Int32 nOffset = 0;
                T[] aArray = GetItemIndex(nIndex, out nOffset);
                aArray[nIndex - nOffset] = value;
            }
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Yields elements chunk by chunk in insertion order. Calling Add during enumeration
        /// changes the LinkedList, and its enumerator then throws.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (T[] aList in m_lstItems)
            {
                foreach (T tItem in aList)
                {
                    yield return tItem;
                }
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic interface forwards to the generic enumerator, so both walk the chunks
        /// the same way.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #endregion
    }
}
