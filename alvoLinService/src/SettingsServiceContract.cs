/*
 * Defines a request-reply WCF contract through which the UI reads and writes the service's
 * options, one operation per option. Most options come as Get and Set pairs typed bool, int,
 * string or nullable bool. A few values can only be read, and SaveOptions is a separate call with
 * no arguments.
 */
using System.ServiceModel;

namespace alvoLinService
{
    /// <summary>
    /// Provides an interface from the service to the UI. The primary goal is to save and
    /// restore options. The interface strictly adheres to a name and value type. There is no
    /// additional support from this interface other than to set and get options.
    /// </summary>
    [ServiceContract]
    public interface SettingsServiceContract
    {
        [OperationContract]
        string GetUsername();

        [OperationContract]
        void SetUsername(string username);

        [OperationContract]
        string GetPassword();

        [OperationContract]
        void SetPassword(string password);

        [OperationContract]
        bool GetShouldRememberPassword();

        [OperationContract]
        void SetShouldRememberPassword(bool shouldRememberPassword);

        /// <summary>
        /// First run, host name and marketing id have getters only, so the UI cannot change them
        /// through this contract.
        /// </summary>
        [OperationContract]
        bool GetFirstRun();

        [OperationContract]
        bool GetKeepRunning();

        [OperationContract]
        void SetKeepRunning(bool keepRunning);

        [OperationContract]
        bool GetIsAutoStart();

        [OperationContract]
        void SetIsAutoStart(bool isAutoStart);

        [OperationContract]
        bool GetIsOnlyLocalAccess();

        [OperationContract]
        void SetIsOnlyLocalAccess(bool isOnlyLocalAccess);

        [OperationContract]
        bool GetIsServiceEnabled();

        [OperationContract]
        void SetIsServiceEnabled(bool isServiceEnabled);

        [OperationContract]
        bool GetIsUpdateEnabled();

        [OperationContract]
        void SetIsUpdateEnabled(bool isUpdateEnabled);

        [OperationContract]
        bool GetShouldSkipLocalPortSearch();

        [OperationContract]
        void SetShouldSkipLocalPortSearch(bool shouldSkipLocalPortSearch);

        /// <summary>
        /// Kept apart from the VNCServerEnabled pair further down; the two flags are read and
        /// written through distinct operations.
        /// </summary>
        [OperationContract]
        bool GetShouldRunVncServer();

        [OperationContract]
        void SetShouldRunVncServer(bool shouldRunVncServer);

        /// <summary>
        /// Ports travel as plain int, and the contract itself enforces no range such as 0 to 65535.
        /// </summary>
        [OperationContract]
        int GetRunPort();

        [OperationContract]
        void SetRunPort(int runPort);

        [OperationContract]
        int GetVncSearchPort();

        [OperationContract]
        void SetVncSearchPort(int vncSearchPort);

        [OperationContract]
        bool GetAutoManageVNCPassword();

        [OperationContract]
        void SetAutoManageVNCPassword(bool autoManageVNCPassword);

        /// <summary>
        /// The connection method is an int rather than an enum, so both sides must agree on the
        /// numeric values.
        /// </summary>
        [OperationContract]
        int GetGoogleConnectionMethod();

        [OperationContract]
        void SetGoogleConnectionMethod(int googleConnectionMethod);

        [OperationContract]
        string GetVNCPassword();

        [OperationContract]
        void SetVNCPassword(string vncPassword);

        /// <summary>
        /// Nullable bool gives three values: true, false and null, where null is distinct from
        /// false.
        /// </summary>
        [OperationContract]
        bool? GetAnalyticsEnabled();

        [OperationContract]
        void SetAnalyticsEnabled(bool? analyticsEnabled);

        [OperationContract]
        string GetHostName();

        [OperationContract]
        string GetMarketingId();

        [OperationContract]
        bool GetDisplayedJingle0619Notice();

        [OperationContract]
        void SetDisplayedJingle0619Notice(bool displayedJingle0619Notice);

        [OperationContract]
        bool GetVNCServerEnabled();

        [OperationContract]
        void SetVNCServerEnabled(bool vncServerEnabled);

        [OperationContract]
        bool GetRDPServerEnabled();

        [OperationContract]
        void SetRDPServerEnabled(bool rdpServerEnabled);

        /// <summary>
        /// Same plain int form as the other port settings, with no range set by the contract.
        /// </summary>
        [OperationContract]
        int GetRDPSearchPort();

        [OperationContract]
        void SetRDPSearchPort(int rdpSearchPort);

        /// <summary>
        /// Takes no arguments and returns nothing, so a caller learns of a failure only through a
        /// fault.
        /// </summary>
        [OperationContract]
        void SaveOptions();
    }
}
