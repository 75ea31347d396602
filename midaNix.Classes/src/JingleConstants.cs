/*
 * Names and values passed to JingleClient, plus enums that ConnectionManager casts to int and
 * compares with the integers returned by GetError and GetLoginState or passed to SetLoginTarget.
 * Because no member has an explicit value, the order of each enum sets its numbers, so inserting
 * or reordering a member shifts every later value. ConnectionManager sends the HTTPS connection
 * type and the WINDOWS OS value, and logs in with SignedInForever and out with SignedOut.
 */
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using Deusty.Net;
using Deusty.Net.Telepathy;

namespace midaNix.Classes
{
    class JingleConstants
    {
        // These are the possible keys that you will set via SetValueForKey();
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

        // These are the possible values for the JingleKVConnectionType key
        public const string JingleConnectionHTTP = "JingleConnectionHTTP";
        /// <summary>
        /// The connection type ConnectionManager sends at login.
        /// </summary>
        public const string JingleConnectionHTTPS = "JingleConnectionHTTPS";
        public const string JingleConnectionXMPP = "JingleConnectionXMPP";

        // These are the possible values for the 'JingleKVOSTyype' key
        public const string JingleOSiPhone = "IPHONE";
        public const string JingleOSMac = "MAC";
        public const string JingleOSWindows = "WINDOWS";

        // You can use the below code in order to decode whatever error code you get.
        public enum JingleError
        {
            JingleErrorNone,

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
            JingleErrorInvalidCredentials,
            JingleErrorConnectionTimedOut,
            JingleErrorPingTimedOut,
            JingleErrorNetworkError,
            JingleErrorDisconnected,
            JingleErrorSignedInElsewhere,
            JingleErrorSignInTimeout,
        }

        // These are the possible states for the backend
        public enum JingleLoginState
        {
            JingleLoginStateSignedOut,
            JingleLoginStateSignedIn,
            JingleLoginStateSigningIn,
            JingleLoginStateSigningOut,
            JingleLoginStateSignedOutAndReconnecting
        }

        /// <summary>
        /// Desired end state handed to SetLoginTarget.
        /// </summary>
        public enum JingleLoginTarget
        {
            JingleLoginTargetSignedOut,
            JingleLoginTargetSignedIn,
            JingleLoginTargetSignedInForever
        }
    }
}
