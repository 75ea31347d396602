using alvoLin;
using System.ServiceModel;

namespace alvoLinService
{
    /// <summary>
    /// Every operation here is request/reply, so the caller waits for each one to return.
    /// </summary>
    [ServiceContract]
    public interface ConnectionServiceContract
    {

        /// <summary>
        /// Gets the latest Failure State. This is an enumeration of possible known problems
        /// like Invalid Button or Firewall Blocked.
        /// </summary>
        /// <returns>The failure state.</returns>
        [OperationContract]
        FailureState GetFailureState();

        [OperationContract]
        ConnectionState GetConnectionState();

        [OperationContract]
        void UserRequestedStateChange();

        /// <summary>
        /// ServiceKnownType lets WCF serialize the array's element type.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(AvailableApplication))]
        void SendAppList(AvailableApplication[] appList);

        [OperationContract]
        [ServiceKnownType(typeof(ActiveApplication))]
        void SendActiveAppList(ActiveApplication[] activeAppList);

        [OperationContract]
        void ReportCurrentApp(string processName, string windowTitle);

        [OperationContract]
        void Disconnect();
    }
}
