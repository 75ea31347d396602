using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Configuration;

namespace alvoLin
{
    public class WindowsFirewallManager
    {
        private const string CLSID_FIREWALL_MANAGER = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";
        private const string PROGID_AUTHORIZED_APPLICATION = "HNetCfg.FwAuthorizedApplication";

         private static NetFwTypeLib.INetFwMgr GetFirewallManager()
        {
            Type objectType = settingType("firewallManagerType") ?? Type.GetTypeFromCLSID(new Guid(CLSID_FIREWALL_MANAGER));
            return Activator.CreateInstance(objectType) as NetFwTypeLib.INetFwMgr;
        }

        // a type named in the appSettings stands in for the COM class
        private static Type settingType(string key)
        {
            string typeName = ConfigurationManager.AppSettings[key];
            return typeName == null ? null : Type.GetType(typeName, true);
        }

        private static NetFwTypeLib.INetFwMgr sharedFireWallManager = GetFirewallManager();

        /// <returns>true if the firewall needs an exception, false otherwise</returns>
        public static bool checkFirewallException()
        {
            if (sharedFireWallManager.LocalPolicy.CurrentProfile.FirewallEnabled)
            {
                IEnumerable<NetFwTypeLib.INetFwAuthorizedApplication> authorizedApps = sharedFireWallManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Cast<NetFwTypeLib.INetFwAuthorizedApplication>();

                var appName = Assembly.GetEntryAssembly().GetName().Name;
                var path = Assembly.GetEntryAssembly().Location;
                
                foreach (NetFwTypeLib.INetFwAuthorizedApplication app in authorizedApps)
                {
                    if (app.Name == appName && app.ProcessImageFileName == path)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        
        public static void addFirewallException()
        {
            if (sharedFireWallManager.LocalPolicy.CurrentProfile.FirewallEnabled)
            {
                IEnumerable<NetFwTypeLib.INetFwAuthorizedApplication> authorizedApps = sharedFireWallManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Cast<NetFwTypeLib.INetFwAuthorizedApplication>();


                var appName = Assembly.GetEntryAssembly().GetName().Name;
                var path = Assembly.GetEntryAssembly().Location;

                foreach (NetFwTypeLib.INetFwAuthorizedApplication app in authorizedApps)
                {
                    if (app.Name == appName  && app.ProcessImageFileName == path)
                    {
                        return;
                    }
                }
                

                    Type type = settingType("firewallAuthorizedApplicationType") ?? Type.GetTypeFromProgID(PROGID_AUTHORIZED_APPLICATION);
                    NetFwTypeLib.INetFwAuthorizedApplication authorizedApp = Activator.CreateInstance(type) as NetFwTypeLib.INetFwAuthorizedApplication;
                    authorizedApp.Name = appName;
                    authorizedApp.ProcessImageFileName = path;
                    authorizedApp.Scope = NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                    authorizedApp.IpVersion = NetFwTypeLib.NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY;
                    sharedFireWallManager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(authorizedApp);
                

            }
        }
    }
}
