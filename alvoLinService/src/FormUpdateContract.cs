/*
 * Defines a duplex WCF contract in which a client calls Subscribe or Unsubscribe on the service,
 * and the service pushes notices back over that client's StatusUpdateCallback channel. Every
 * callback operation is one-way, so the service sends status changes, messages, poller commands
 * and shutdown notices without waiting for the client to handle them.
 */
using System.ServiceModel;

namespace alvoLinService
{
    /// <summary>
    /// Handles callback subscription from client. Used to issue status updates to
    /// the form (UI)
    /// </summary>
    [ServiceContract(CallbackContract = typeof(StatusUpdateCallback))]
    public interface FormUpdateContract
    {
        [OperationContract]
        bool Subscribe();

        [OperationContract]
        bool Unsubscribe();
    }

    public interface StatusUpdateCallback
    {
        /// <summary>
        /// One-way operations must return void, and the service gets no reply or completion signal
        /// from the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnStatusUpdate();

        [OperationContract(IsOneWay = true)]
        void ShowWarning(string message);

        [OperationContract(IsOneWay = true)]
        void ShowInformation(string message);

        [OperationContract(IsOneWay = true)]
        void ShowError(string message);

        [OperationContract(IsOneWay = true)]
        void OnVNCUpdate(string message);

        [OperationContract(IsOneWay = true)]
        void OnRDPUpdate(string message);

        [OperationContract(IsOneWay = true)]
        void OnServiceClose();

        [OperationContract(IsOneWay = true)]
        void AppPollerStart(string username, string clientType, bool shouldStart);

        [OperationContract(IsOneWay = true)]
        void AppPollerStop();

        [OperationContract(IsOneWay = true)]
        void RunProgram(string program);

        [OperationContract(IsOneWay = true)]
        void ForceAvailableUpdate(string jid);
    }
}
