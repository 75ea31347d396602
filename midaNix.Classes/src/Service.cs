/*
 * A plain record for one network service, plus static lookups from a ServiceType to its default
 * port and DNS-SD service type; types other than SSH and VNC map to -1 and an empty string.
 */
namespace midaNix.Classes
{
    public class Service
    {
        public string name;
        public int port;
        public string ip;

        public ServiceType serviceType;

        /// <summary>
        /// Computed from serviceType on each read and never stored, so it follows later changes to
        /// that field.
        /// </summary>
        public string bonjourServiceName
        {
            get
            {
                return getBonjourNameForServiceType(this.serviceType);
            }
        }
        
        public static int getPortForServiceType(ServiceType st)
        {
            if ( st == ServiceType.ServiceTypeSSH )
            {
                return 22;
            }
            else if (st == ServiceType.ServiceTypeVNC)
            {
                return 5900;
            }
            else
            {
                return -1;            
            }
        }

        public static string getBonjourNameForServiceType(ServiceType st)
        {
            if (st == ServiceType.ServiceTypeSSH)
            {
                return "_ssh._tcp"; 
            }
            else if (st == ServiceType.ServiceTypeVNC)
            {
                return "_rfb._tcp";
            }
            else
            {
                return "";
            }
        }
    }
}
