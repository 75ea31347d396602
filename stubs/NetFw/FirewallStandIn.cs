// Stand-in for Windows Firewall's COM classes (HNetCfg.FwMgr and HNetCfg.FwAuthorizedApplication),
// which Mono can't activate. The firewall is on; its authorized applications are kept in memory.
// The service's config names these types (see WindowsFirewallManager).
using System.Collections;
using System.Collections.Generic;
using NetFwTypeLib;

namespace NetFw
{
    public class FirewallManager : INetFwMgr, INetFwPolicy, INetFwProfile, INetFwAuthorizedApplications
    {
        private static readonly List<INetFwAuthorizedApplication> authorized = new List<INetFwAuthorizedApplication>();

        public INetFwPolicy LocalPolicy { get { return this; } }
        public INetFwProfile CurrentProfile { get { return this; } }
        public bool FirewallEnabled { get; set; } = true;
        public INetFwAuthorizedApplications AuthorizedApplications { get { return this; } }

        public void Add(INetFwAuthorizedApplication app)
        {
            lock (authorized) authorized.Add(app);
        }

        public IEnumerator GetEnumerator()
        {
            lock (authorized) return authorized.ToArray().GetEnumerator();
        }
    }

    public class AuthorizedApplication : INetFwAuthorizedApplication
    {
        public string Name { get; set; }
        public string ProcessImageFileName { get; set; }
        public NET_FW_IP_VERSION_ IpVersion { get; set; }
        public NET_FW_SCOPE_ Scope { get; set; }
    }
}
