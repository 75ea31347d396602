using System;
using System.Runtime.InteropServices;

using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net;

namespace landeNix
{
    /* Define MIB table structures and such needed to do native Windows GetMacAddress call */
    /// <summary> 
    ///  ARPBase again a static declaration in a base class.
    ///  This is because you cannot use extern with the constructors. I did the construction 
    ///  according to http://msdn2.microsoft.com/en-us/library/aa366362.aspx 
    ///  from MSDN. Again a static class would be neater but structs cannot 
    ///  be abstract and the GetIpNetTable takes the MIB_IPNETROW as a parameter. I 
    ///  decided that inheritance from this class made the code more readable than 
    ///  copy and pasting into each class that needs the constructor. 
    /// </summary> 
    public abstract class ARPBase
    {
        // according to http://msdn.microsoft.com/library/default.asp?url=/library/en-us/ipexport/ipexport/mib_ipnetrow_str.asp 
        private const int MAXLEN_PHYSADDR = 8;

        // The WINAPI uncommonly uses uint dataypes. 
        /// <summary> 
        /// The MIB_IPNETROW structure, defined in IpHlpApi.h is used with the DLL import of the 
        /// GetIpNetTable method. It is defined in that header as follows: 
        ///  typedef struct { 
        ///     DWORD dwIndex; 
        ///     DWORD dwPhysAddrLen; 
        ///     BYTE  bPhysAddr[MAXLEN_PHYSADDR]; 
        ///     DWORD dwAddr; 
        ///     DWORD dwType; 
        ///     } MIB_IPNETROW, *PMIB_IPNETROW; 
        /// </summary> 
        [StructLayout(LayoutKind.Sequential)]
        public struct MIB_IPNETROW
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwIndex;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwPhysAddrLen;
            /// <summary>
            /// SizeConst must equal MAXLEN_PHYSADDR so the managed layout matches the native row
            /// size used for stepping through the buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAXLEN_PHYSADDR)]
            public Byte[] bPhysAddr;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwAddr;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwType;
        }
    }

    public class ARPEntry : ARPBase
    {
        /// <summary>
        /// ARPEntry constructor
        /// </summary>
        /// <param name="entry"></param>
        public ARPEntry(MIB_IPNETROW entry)
        {
            // Only the first dwPhysAddrLen bytes of the fixed 8-byte field hold the address, so
            // the MAC is cut to that length; a length above 8 makes Array.Copy throw.
            Byte[] mac = new byte[entry.dwPhysAddrLen];

            Array.Copy(entry.bPhysAddr, 0, mac, 0, entry.dwPhysAddrLen);

            // dwAddr holds the IPv4 bytes in network order, and the IPAddress(long) constructor
            // reads them in that same byte order on little-endian Windows.
            IpAddress_ = new IPAddress(entry.dwAddr);
            MacAddress_ = new PhysicalAddress(mac);

        }
        /// <summary>
        /// return IP address
        /// </summary>
        public IPAddress IpAddress { get { return IpAddress_; } }
        /// <summary>
        /// return MAC address
        /// </summary>
        public PhysicalAddress MacAddress { get { return MacAddress_; } }

        IPAddress IpAddress_;
        PhysicalAddress MacAddress_;
    }

    /// <summary>
    /// Store an ARP table in memory.
    /// </summary>
    public class ARPTable : ARPBase
    {
        //WINAPI wins again. 
        [DllImport("IpHlpApi.dll", EntryPoint = "GetIpNetTable")]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int GetIpNetTable(
        IntPtr pIpNetTable,
        [MarshalAs(UnmanagedType.U4)] ref int pdwSize,
        bool bOrder);

        // The insufficient buffer return is defined in winerror.h 
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Constructor that does a load at construct time.
        /// </summary>
        public ARPTable()
        {
            EntriesByIp = new Dictionary<IPAddress, ARPEntry>();
            EntriesByMac = new Dictionary<PhysicalAddress, LinkedList<ARPEntry>>();
            Refresh();
        }

        /// <summary>
        /// Return an explicitly requested entry for an IP address, throwing exception if not in ARP cache
        /// </summary>
        /// <param name="addr">user-supplied IP address to lookup</param>
        /// <returns>table entry from ARP cache</returns>
        public ARPEntry LookupByIP(IPAddress addr)
        {
            // Throws KeyNotFoundException when the IP is not cached.
            return EntriesByIp[addr];
        }

        /// <summary>
        /// Return an iterator to all ARP entries for a Mac address
        /// E.g. a wrieless access point with multiple IP addresses
        /// </summary>
        /// <remarks>
        /// Argument uses NetworkInformation.PhysicalAddress (e.g. Get from something like alvoLin.Utility.NIC.GetNICMac);
        /// </remarks>
        /// <param name="addr"> PhysicalAddress used as the key for ARP cache search</param>
        /// <returns>Chained table of all IP addresses bound to the MAC</returns>
        public LinkedList<ARPEntry> LookupByMac(PhysicalAddress addr)
        {
            // Throws KeyNotFoundException for an unknown MAC. The returned list is the live stored
            // list, not a copy.
            return EntriesByMac[addr];
        }

        //
        //Private Methods
        //

        /// <summary>
        /// Adds an entry to both lookup tables
        /// </summary>
        /// <param name="entry"></param>
        private void AddARPEntry(ARPEntry entry)
        {
            LinkedList<ARPEntry> entries;

            if (EntriesByMac.ContainsKey(entry.MacAddress))
                entries = EntriesByMac[entry.MacAddress];
            else
                entries = new LinkedList<ARPEntry>();

            // Every row for a MAC is kept in arrival order, so one hardware address can map to
            // several IPs.
            entries.AddLast(entry);

            EntriesByMac[entry.MacAddress] = entries;
            // If an IP appears again, the later row replaces the earlier one in the IP index,
            // while both rows stay in the MAC list.
            EntriesByIp[entry.IpAddress] = entry;
        }

        private void Clear()
        {
            EntriesByIp.Clear();
            EntriesByMac.Clear();
        }

        /// <summary>
        /// Polls operating system while checking for changes to Address bindings
        /// </summary>
        public void Refresh()
        {
            int bytesNeeded = 0;
            // Passing a null buffer with size 0 is a size probe: the call reports the bytes it
            // needs in bytesNeeded and returns ERROR_INSUFFICIENT_BUFFER.
            int result = GetIpNetTable(IntPtr.Zero, ref bytesNeeded, false);

            // Any other result, success included, is raised as a Win32Exception, so an empty table
            // fails here before the second call is reached.
            if (result != ERROR_INSUFFICIENT_BUFFER)
            {
                // We didn't get the expected error indicating we need to allocate 
                // memory to hold the table of ARP values. 
                throw new Win32Exception(result);
            }

            IntPtr buffer = IntPtr.Zero;
            try	{
                buffer = Marshal.AllocCoTaskMem(bytesNeeded);
                // The table can grow between the two calls; in that case this call fails again and
                // the default branch throws.
                result = GetIpNetTable(buffer, ref bytesNeeded, false);

                switch (result) {
                case 0:			// NO_ERROR
                    break;
                // With ERROR_NO_DATA no rows are added, so the table can end up empty without an
                // exception.
                case 232:		// ERROR_NO_DATA
                    break;

                default:
                    throw new Win32Exception(result);
                }

                // The row count is read even when the result was ERROR_NO_DATA.
                Int32 rows = Marshal.ReadInt32(buffer);
                // The new table replaces the one read before.
                Clear();

                // The native table starts with a DWORD row count, so the first row begins 4 bytes
                // past the buffer start.
                IntPtr currentBuffer = new IntPtr(buffer.ToInt64() + Marshal.SizeOf(typeof(Int32)));

                // Convert the raw table to individual entries
                for (int index = 0; index < rows; index++)
                {
                    // Rows sit back to back after the leading count, so row i starts at i *
                    // sizeof(MIB_IPNETROW) past the count; with a 24-byte row, the third row
                    // (index 2) begins 48 bytes in.
                    AddARPEntry(new ARPEntry((MIB_IPNETROW)Marshal.PtrToStructure(new IntPtr(currentBuffer.ToInt64() + (index * Marshal.SizeOf(typeof(MIB_IPNETROW)))), typeof(MIB_IPNETROW))));
                }

            } finally {
                // The buffer is freed on every path, including when a row conversion throws;
                // freeing IntPtr.Zero is allowed if the allocation itself failed.
                Marshal.FreeCoTaskMem(buffer);
            }

        }

        // Hash of ARP information
        private Dictionary<IPAddress, ARPEntry> EntriesByIp;
        // ... and in the other direction	
        private Dictionary<PhysicalAddress, LinkedList<ARPEntry>> EntriesByMac;
    }
}
