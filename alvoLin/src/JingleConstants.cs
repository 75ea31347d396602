namespace alvoLin
{
    public class JingleConstants
    {
        #region Constants

        // KV Indexes
        public const string JingleKVHostname = "JingleKVHostname";
        public const string JingleKVResourceID = "JingleKVResourceID";
        public const string JingleKVUsername = "JingleKVUsername";
        public const string JingleKVPassword = "JingleKVPassword";

        public const string JingleKVServiceName = "JingleKVServiceName";
        public const string JingleKVIsServer = "JingleKVIsServer";
        public const string JingleKVIsClient = "JingleKVIsClient";

        public const string JingleKVOSTyype = "JingleKVOSTyype";
        public const string JingleKVAppName = "JingleKVAppName";
        public const string JingleKVVersion = "JingleKVVersion";

        public const string JingleKVSSHEnabled = "JingleKVSSHEnabled";
        public const string JingleKVSSHUsername = "JingleKVSSHUsername";
        public const string JingleKVSSHTunnelPort = "JingleKVSSHTunnelPort";

        public const string JingleKVConnectionType = "JingleKVConnectionType";
        public const string JingleKVAutoManageVNCPwd = "JingleKVAutoManageVNCPwd";
        public const string JingleKVEncryptionEnabled = "JingleKVEncryptionEnabled";

        public const string JingleKVWOLHostMac = "JingleKVWOLHostMac";
        public const string JingleKVWOLRouterMac = "JingleKVWOLRouterMac";

        public const string JingleKVRDPUsername = "JingleKVRDPUsername";

        // Value Indexes
        public const string JingleConnectionHTTP = "JingleConnectionHTTP";
        public const string JingleConnectionHTTPS = "JingleConnectionHTTPS";
        public const string JingleConnectionXMPP = "JingleConnectionXMPP";

        // OS Strings
        public const string JingleOSiPhone = "IPHONE";
        public const string JingleOSMac = "MAC";
        public const string JingleOSWindows = "WINDOWS";
        #endregion

        #region Enumerations
        public enum JingleServiceType
        {
            JingleServiceTypeVNC,
            JingleServiceTypeRDP
        };

        public enum JingleLoginState
        {
            JingleLoginStateSignedOut,
            JingleLoginStateSignedIn,
            JingleLoginStateSigningIn,
            JingleLoginStateSigningOut,
            JingleLoginStateSignedOutAndReconnecting,
            JingleLoginStateChanging
        }

        public enum JingleLoginTarget
        {
            JingleLoginTargetSignedOut,
            JingleLoginTargetSignedIn,
            JingleLoginTargetSignedInForever
        }

        public enum JingleError
        {
            JingleErrorNone = 0,

            // libjingle errors
            ERROR_XML,
            ERROR_STREAM,
            ERROR_VERSION,
            ERROR_UNAUTHORIZED,
            ERROR_TLS,
            ERROR_AUTH,
            ERROR_BIND,
            ERROR_CONNECTION_CLOSED,
            ERROR_DOCUMENT_CLOSED,
            ERROR_SOCKET,
            ERROR_NETWORK_TIMEOUT,
            ERROR_MISSING_USERNAME,

            // alvoLin Errors
            JingleErrorInvalidCredentials,
            JingleErrorConnectionTimedOut,
            JingleErrorPingTimedOut,
            JingleErrorNetworkError,
            JingleErrorDisconnected,
            JingleErrorSignedInElsewhere,
            JingleErrorSignInTimeout

        };
        #endregion
    }
}
