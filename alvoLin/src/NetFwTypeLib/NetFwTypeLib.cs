/*
 * Declares COM interop types for the Windows Firewall manager. Access runs as a chain:
 * INetFwMgr.LocalPolicy gives an INetFwPolicy, and its CurrentProfile gives an INetFwProfile. That
 * profile exposes FirewallEnabled and the AuthorizedApplications collection, whose Add takes an
 * INetFwAuthorizedApplication carrying a name, an executable path, an IP version and a scope.
 */
namespace NetFwTypeLib
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Inheriting IEnumerable lets callers walk the authorized entries with foreach.
    /// </summary>
    [ComImport()]
    [Guid("644EFD52-CCF9-486C-97A2-39F352570B30")]
    public interface INetFwAuthorizedApplications : IEnumerable
    {
        /// <summary>
        /// DispId attributes give each member's dispatch ID, and the getter and setter of one
        /// property share it, as Name does with 1.
        /// </summary>
        [DispId(2)]
        void Add([In(), MarshalAs(UnmanagedType.Interface)] INetFwAuthorizedApplication app);
    }

    [ComImport()]
    [Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")]
    public interface INetFwAuthorizedApplication
    {
        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            [DispId(1)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        string ProcessImageFileName
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
            [DispId(2)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        NET_FW_IP_VERSION_ IpVersion
        {
            [DispId(3)]
            get;
            [DispId(3)]
            [param: In()]
            set;
        }

        NET_FW_SCOPE_ Scope
        {
            [DispId(4)]
            get;
            [DispId(4)]
            [param: In()]
            set;
        }
    }

    [Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    [ComImport]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1)]
            get;
        }
    }

    [ComImport()]
    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1)]
            get;
        }
    }

    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    [ComImport]
    public interface INetFwProfile
    {
        bool FirewallEnabled
        {
            [DispId(2)]
            get;
            [DispId(2)]
            [param: In()]
            set;
        }

        INetFwAuthorizedApplications AuthorizedApplications
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(10)]
            get;
        }
    }

    /// <summary>
    /// No explicit values are given, so members number from zero in order: V4 is 0, V6 is 1, ANY is
    /// 2 and MAX is 3. Reordering them changes the numbers passed to COM.
    /// </summary>
    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_V4,
        NET_FW_IP_VERSION_V6,
        NET_FW_IP_VERSION_ANY,
        NET_FW_IP_VERSION_MAX,
    }

    /// <summary>
    /// These are numbered the same way: ALL is 0, LOCAL_SUBNET is 1, CUSTOM is 2 and MAX is 3.
    /// </summary>
    public enum NET_FW_SCOPE_
    {
        NET_FW_SCOPE_ALL,
        NET_FW_SCOPE_LOCAL_SUBNET,
        NET_FW_SCOPE_CUSTOM,
        NET_FW_SCOPE_MAX,
    }
}
