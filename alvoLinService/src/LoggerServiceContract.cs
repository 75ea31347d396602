/*
 * Request-reply WCF contract with two string logging operations and one taking a file name.
 */
using System.ServiceModel;

namespace alvoLinService
{
    [ServiceContract]
    public interface LoggerServiceContract
    {
        [OperationContract]
        void LogMessage(string message);

        [OperationContract]
        void LogInternalMessage(string message);

        [OperationContract]
        void SaveLog(string filename);
    }
}
