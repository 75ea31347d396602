/*
 * Flag states, the two local service kinds that discovery looks for, and a per-service found
 * callback.
 */
using Deusty.Net;

using System.Net.NetworkInformation;

namespace midaNix.Classes
{
    enum StateVariableState { StateVariableStateUninitialized, StateVariableStateUpdating, StateVariableStateUpdated }
    public enum ServiceType { ServiceTypeVNC, ServiceTypeSSH }

    public interface ServiceFinderDelegate
    {
        void networkServiceWasFound(ServiceType serviceType, int port, string ip, bool wasFound);
    }
}
