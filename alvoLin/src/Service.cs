namespace alvoLin
{
    public class Service
    {
        public string name;
        public int port;
        public string ip;
        public ServiceType serviceType;

        public string bonjourServiceName { get { return getBonjourNameForServiceType(serviceType); } }

        public static int getPortForServiceType(ServiceType st)
        {
            if (st == ServiceType.ServiceTypeSSH)
                return 22;
            else if( st == ServiceType.ServiceTypeVNC)
                return 5900;
            else if( st == ServiceType.ServiceTypealvoLin )
                return -1; // Not needed
            else if( st == ServiceType.ServiceTypeRDP )  // RDP
                return 3389;
            else
                return -1;
        }
        public static string getBonjourNameForServiceType(ServiceType st)
        {
            if (st == ServiceType.ServiceTypeSSH)
                return "_ssh._tcp";
            else if (st == ServiceType.ServiceTypeVNC)
                return "_rfb._tcp";
            else if (st == ServiceType.ServiceTypealvoLin)
                return "_alvolin._tcp";
            else if (st == ServiceType.ServiceTypeRDP)  // RDP
                return "_rdp._tcp";
            else
                return "";  
          
        }
    }
}
