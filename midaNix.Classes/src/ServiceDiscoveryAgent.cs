/*
 * Finds local services for a list of service types and reports the ones found to a delegate once
 * every type has answered. Each type is either reported as found straight away with its configured
 * port, or probed by its own ServiceFinder. Both paths end in networkServiceWasFound, which
 * collects hits and counts answers.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;


namespace midaNix.Classes
{
    class ServiceDiscoveryAgent : ServiceFinderDelegate
    {
        List<Service> discoveredServicesList;
        int requestedServiceCount;
        int respondedServiceCount;
        public ServiceDiscoveryDelegate theDelegate;

        public ServiceDiscoveryAgent(ServiceDiscoveryDelegate aDelegate)
        {
            theDelegate = aDelegate;
        }

        public void discoverServices(List<ServiceType> serviceTypeArray)
        {
            discoveredServicesList = new List<Service>();

            // The counters and list are reset on every call, so answers still arriving from an
            // earlier call would be counted toward this one.
            requestedServiceCount = serviceTypeArray.Count;

            respondedServiceCount = 0;

            if (OptionsManager.sharedOptionsManager.shouldSkipLocalPortSearch)
            {
                int port;

                foreach (ServiceType aServiceType in serviceTypeArray)
                {
                    if (aServiceType == ServiceType.ServiceTypeSSH)
                    {
                        port = OptionsManager.sharedOptionsManager.sshSearchPort;
                    }
                    else
                    {
                        // Any type other than SSH gets the VNC port here.
                        port = OptionsManager.sharedOptionsManager.vncSearchPort;
                    }

                    networkServiceWasFound(aServiceType, port, "127.0.0.1", true);
                }
            }
            else
            {
                foreach (ServiceType aServiceType in serviceTypeArray)
                {
                    ServiceFinder sf = new ServiceFinder(this);

                    sf.findService(aServiceType);
                }
            }
        }

        public void networkServiceWasFound( ServiceType serviceType , int port , string ip , bool wasFound )
        {
            if (wasFound)
            {
                Service aService = new Service();
                aService.ip = ip;
                aService.port = port;
                aService.serviceType = serviceType;

                lock (discoveredServicesList)
                {
                    discoveredServicesList.Add(aService);
                }
            }

            // Interlocked lets exactly one answer see the final count: with two types, the second
            // answer increments 1 to 2 and fires the delegate. An empty type list never fires it.
            if (Interlocked.Increment(ref respondedServiceCount) == requestedServiceCount && theDelegate != null)
            {
                theDelegate.discoveredServices(discoveredServicesList);
            }
        }
    }
}
