/*
 * Callback through which discovery hands back the list of services it found.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace midaNix.Classes
{
    public interface ServiceDiscoveryDelegate
    {
        void discoveredServices(List<Service> discoveredServicesList);
    }
}
