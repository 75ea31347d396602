/*
 * Runs one ServiceFinder search per requested Service and gathers the results. discoverServices
 * resets the list and counters, then starts each finder with this object as its
 * ServiceFinderDelegate. Each finder answers through networkServiceWasFound, which records found
 * services under a lock and counts answers atomically. Only the answer that raises the count to
 * the number requested hands the list to the IServiceDiscoveryDelegate.
 */
using System.Collections.Generic;
using System.Threading;

namespace alvoLin
{
    public interface IServiceDiscoveryAgent
    {
        void setDelegate(IServiceDiscoveryDelegate del);
        void discoverServices(List<Service> services);
    }

    public interface IServiceDiscoveryDelegate
    {
        void discoveredServices(List<Service> discoveredServicesList);
    }

    /// <summary>
    /// The ServiceDiscoveryAgent will run searches for given Services. It will
    /// callback the delegate when every search has answered. It returns a list
    /// of the Services that it found.
    /// </summary>
    public class ServiceDiscoveryAgent : IServiceDiscoveryAgent, ServiceFinderDelegate
    {
        object discoveredServicesListLock = new object();
        private List<Service> discoveredServicesList;
        private IServiceDiscoveryDelegate theDelegate;
        private int requestedServiceCount;
        private int respondedServiceCount;

        public void setDelegate(IServiceDiscoveryDelegate aDelegate)
        {
            theDelegate = aDelegate;
        }

        /// <summary>
        /// An empty list sets requestedServiceCount to 0 and starts no finder, so the delegate is
        /// never called.
        /// </summary>
        public void discoverServices(List<Service> services)
        {
            discoveredServicesList = new List<Service>();
            requestedServiceCount = services.Count;
            respondedServiceCount = 0;
            foreach (Service theService in services)
            {
                ServiceFinder sf = new ServiceFinder(this);
                sf.findService(theService);
            }
        }

        /// <summary>
        /// Casts the delegate to ILogger, so the delegate must implement both interfaces or this
        /// throws InvalidCastException.
        /// </summary>
        public void Log(string message)
        {
            ((ILogger)theDelegate).Log(message);
        }

        //required by ServiceFinderDelegate
        public void networkServiceWasFound(ServiceType serviceType, int port, string ip, bool wasFound)
        {
            if (wasFound)
            {
                Service sv = new Service();
                sv.ip = ip;
                sv.port = port;
                sv.serviceType = serviceType;
                lock (discoveredServicesListLock)
                {
                    discoveredServicesList.Add(sv);
                }
            }
            // With three requested and two found, the third answer raises the count to 3 and
            // delivers a two-item list; if the delegate is null at that moment, nothing is
            // delivered.
            if (Interlocked.Increment(ref respondedServiceCount) == requestedServiceCount && theDelegate != null)
            {
                lock (discoveredServicesListLock)
                {
                    theDelegate.discoveredServices(discoveredServicesList);
                }
            }
        }

    } //end public class ServiceDiscoveryAgent

    public interface ServiceFinderDelegate
    {
        void networkServiceWasFound(ServiceType serviceType, int port, string ip, bool wasFound);
        void Log(string message);
    }

}//end namespace alvoLin
