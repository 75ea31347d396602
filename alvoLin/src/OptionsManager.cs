using System;
using System.Text;
using System.Security.Cryptography;

namespace alvoLin
{
    /// <summary>
    /// The stored settings, kept in the registry through OptionsSerializer.
    /// </summary>
    public class OptionsManager : IOptionsManager
    {
        /// <summary>
        /// The order is the settings dialog's list order: the stored value is the index.
        /// </summary>
        public enum GoogleConnectionMethod
        {
            HTTPS,
            HTTP,
            XMPP
        }

        const string kUsernameKey = "Username";
        const string kPasswordKey = "Password";
        const string kShouldRememberPassword = "ShouldRememberPassword";
        const string kKeepRunning = "KeepRunning";
        const string kOnlyLocalAccess = "OnlyLocalAccess";
        const string kServiceKey = "ServiceEnabled";
        const string kUpdateKey = "UpdateEnabled";
        const string kShouldSkipLocalPortSearch = "ShouldSkipLocalPortSearch";
        const string kVNCPortKey = "VNCPort";
        const string kAutoManageVNCPassword = "AutoManageVNCPassword";
        const string kShouldRunVNCServer = "ShouldRunVNCServer";
        const string kRunPort = "RunPort";
        const string kGoogleConnectionMethod = "GoogleConnectionMethod";
        const string kVNCPassword = "VNCPassword";
        const string kRDPUsername = "RDPUsername";
        const string kAnalyticsEnabled = "AnalyticsEnabled";
        const string kUniqueID = "UniqueID";
        const string kMarketingID = "MarketingID";
        const string kFirstLogin = "FirstLogin";
        const string kFirstConnect = "FirstConnect";
        const string kDisplayedJingle0619Notice = "DisplayedJingle0619Notice";
        const string kVNCServerEnabled = "VNCServerEnabled";
        const string kRDPServerEnabled = "RDPServerEnabled";
        const string kRDPSearchPort = "RDPSearchPort";

        private OptionsSerializer optionsSerializer;

        private string username_ = "";
        private string password_ = "";
        private bool shouldRememberPassword_ = true;
        private bool firstRun_ = true;
        private bool keepRunning_;
        private bool isOnlyLocalAccess_;
        private bool isServiceEnabled_;
        private bool isUpdateEnabled_ = true;
        private bool shouldSkipLocalPortSearch_;
        private int vncSearchPort_ = Service.getPortForServiceType(ServiceType.ServiceTypeVNC);
        private bool autoManageVNCPassword_;
        private bool shouldRunVNCServer_ = true;
        private int runPort_ = Service.getPortForServiceType(ServiceType.ServiceTypeVNC);
        private int googleConnectionMethod_ = (int)GoogleConnectionMethod.HTTPS;
        private string vncPassword_ = "dummyvnc";
        private string rdpUsername_ = "";
        private bool? analyticsEnabled_;
        private string uniqueID_;
        private string marketingID_;
        private bool firstLogin_ = true;
        private bool firstConnect_ = true;
        private bool displayedJingle0619Notice_;
        private bool vncServerEnabled_ = true;
        private bool rdpServerEnabled_;
        private int rdpSearchPort_ = Service.getPortForServiceType(ServiceType.ServiceTypeRDP);

        public OptionsManager()
        {
            optionsSerializer = new OptionsSerializer();
            uniqueID_ = getUniqueString();
            marketingID_ = getUniqueString();
            loadOptions();
        }

        #region permanent variables
        public string username { get { return username_; } set { username_ = value; } }
        public string password { get { return password_; } set { password_ = value; } }
        public bool shouldRememberPassword { get { return shouldRememberPassword_; } set { shouldRememberPassword_ = value; } }
        public bool firstRun { get { return firstRun_; } }
        public bool keepRunning { get { return keepRunning_; } set { keepRunning_ = value; } }
        public bool isAutoStart { get { return optionsSerializer.isSetToAutoStart(); } set { optionsSerializer.setAutoStart(value); } }
        public bool isOnlyLocalAccess { get { return isOnlyLocalAccess_; } set { isOnlyLocalAccess_ = value; } }
        public bool isServiceEnabled { get { return isServiceEnabled_; } set { isServiceEnabled_ = value; } }
        public bool isUpdateEnabled { get { return isUpdateEnabled_; } set { isUpdateEnabled_ = value; } }
        public bool shouldSkipLocalPortSearch { get { return shouldSkipLocalPortSearch_; } set { shouldSkipLocalPortSearch_ = value; } }
        public int vncSearchPort { get { return vncSearchPort_; } set { vncSearchPort_ = value; } }
        public bool autoManageVNCPassword { get { return autoManageVNCPassword_; } set { autoManageVNCPassword_ = value; } }
        public bool shouldRunVNCServer { get { return shouldRunVNCServer_; } set { shouldRunVNCServer_ = value; } }
        public int runPort { get { return runPort_; } set { runPort_ = value; } }
        public int googleConnectionMethod { get { return googleConnectionMethod_; } set { googleConnectionMethod_ = value; } }
        public string vncPassword { get { return vncPassword_; } set { vncPassword_ = value; } }
        public string rdpUsername { get { return rdpUsername_; } set { rdpUsername_ = value; } }
        public bool? analyticsEnabled { get { return analyticsEnabled_; } set { analyticsEnabled_ = value; } }
        public string uniqueID { get { return uniqueID_; } }
        public string marketingID { get { return marketingID_; } }
        public bool firstLogin { get { return firstLogin_; } set { firstLogin_ = value; } }
        public bool firstConnect { get { return firstConnect_; } set { firstConnect_ = value; } }
        public bool displayedJingle0619Notice { get { return displayedJingle0619Notice_; } set { displayedJingle0619Notice_ = value; } }
        public bool vncServerEnabled { get { return vncServerEnabled_; } set { vncServerEnabled_ = value; } }
        public bool rdpServerEnabled { get { return rdpServerEnabled_; } set { rdpServerEnabled_ = value; } }
        public int rdpSearchPort { get { return rdpSearchPort_; } set { rdpSearchPort_ = value; } }
        #endregion

        public string getHostName()
        {
            string hn = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            if (hn.IndexOf("\\") >= 0)
            {
                hn = hn.Substring(0, hn.IndexOf("\\"));
            }
            return hn;
        }

        public void saveOptions()
        {
            optionsSerializer.saveStringForKey(username_, kUsernameKey);
            optionsSerializer.saveBoolForKey(shouldRememberPassword_, kShouldRememberPassword);
            if (shouldRememberPassword_)
            {
                optionsSerializer.saveEncryptedStringForKey(password_, kPasswordKey);
            }
            else
            {
                optionsSerializer.saveStringForKey("", kPasswordKey);
            }
            optionsSerializer.saveBoolForKey(keepRunning_, kKeepRunning);
            optionsSerializer.saveBoolForKey(isOnlyLocalAccess_, kOnlyLocalAccess);
            optionsSerializer.saveBoolForKey(isServiceEnabled_, kServiceKey);
            optionsSerializer.saveBoolForKey(isUpdateEnabled_, kUpdateKey);
            optionsSerializer.saveBoolForKey(shouldSkipLocalPortSearch_, kShouldSkipLocalPortSearch);
            optionsSerializer.saveIntForKey(vncSearchPort_, kVNCPortKey);
            optionsSerializer.saveBoolForKey(autoManageVNCPassword_, kAutoManageVNCPassword);
            optionsSerializer.saveBoolForKey(shouldRunVNCServer_, kShouldRunVNCServer);
            optionsSerializer.saveIntForKey(runPort_, kRunPort);
            optionsSerializer.saveIntForKey(googleConnectionMethod_, kGoogleConnectionMethod);
            optionsSerializer.saveEncryptedStringForKey(vncPassword_, kVNCPassword);
            optionsSerializer.saveStringForKey(rdpUsername_, kRDPUsername);
            optionsSerializer.saveNullableBoolForKey(analyticsEnabled_, kAnalyticsEnabled);
            optionsSerializer.saveStringForKey(uniqueID_, kUniqueID);
            optionsSerializer.saveStringForKey(marketingID_, kMarketingID);
            optionsSerializer.saveBoolForKey(firstLogin_, kFirstLogin);
            optionsSerializer.saveBoolForKey(firstConnect_, kFirstConnect);
            optionsSerializer.saveBoolForKey(displayedJingle0619Notice_, kDisplayedJingle0619Notice);
            optionsSerializer.saveBoolForKey(vncServerEnabled_, kVNCServerEnabled);
            optionsSerializer.saveBoolForKey(rdpServerEnabled_, kRDPServerEnabled);
            optionsSerializer.saveIntForKey(rdpSearchPort_, kRDPSearchPort);
            firstRun_ = false;
        }

        private void loadOptions()
        {
            // nothing is stored until the options are saved once
            if (optionsSerializer.objectForKey(kUniqueID) == null)
                return;
            firstRun_ = false;
            optionsSerializer.loadStringForKey(ref username_, kUsernameKey);
            optionsSerializer.loadUnencryptedStringForKey(ref password_, kPasswordKey);
            optionsSerializer.loadBoolForKey(ref shouldRememberPassword_, kShouldRememberPassword);
            optionsSerializer.loadBoolForKey(ref keepRunning_, kKeepRunning);
            optionsSerializer.loadBoolForKey(ref isOnlyLocalAccess_, kOnlyLocalAccess);
            optionsSerializer.loadBoolForKey(ref isServiceEnabled_, kServiceKey);
            optionsSerializer.loadBoolForKey(ref isUpdateEnabled_, kUpdateKey);
            optionsSerializer.loadBoolForKey(ref shouldSkipLocalPortSearch_, kShouldSkipLocalPortSearch);
            optionsSerializer.loadIntForKey(ref vncSearchPort_, kVNCPortKey);
            optionsSerializer.loadBoolForKey(ref autoManageVNCPassword_, kAutoManageVNCPassword);
            optionsSerializer.loadBoolForKey(ref shouldRunVNCServer_, kShouldRunVNCServer);
            optionsSerializer.loadIntForKey(ref runPort_, kRunPort);
            optionsSerializer.loadIntForKey(ref googleConnectionMethod_, kGoogleConnectionMethod);
            optionsSerializer.loadUnencryptedStringForKey(ref vncPassword_, kVNCPassword);
            optionsSerializer.loadStringForKey(ref rdpUsername_, kRDPUsername);
            optionsSerializer.loadNullableBoolForKey(ref analyticsEnabled_, kAnalyticsEnabled);
            optionsSerializer.loadStringForKey(ref uniqueID_, kUniqueID);
            optionsSerializer.loadStringForKey(ref marketingID_, kMarketingID);
            optionsSerializer.loadBoolForKey(ref firstLogin_, kFirstLogin);
            optionsSerializer.loadBoolForKey(ref firstConnect_, kFirstConnect);
            optionsSerializer.loadBoolForKey(ref displayedJingle0619Notice_, kDisplayedJingle0619Notice);
            optionsSerializer.loadBoolForKey(ref vncServerEnabled_, kVNCServerEnabled);
            optionsSerializer.loadBoolForKey(ref rdpServerEnabled_, kRDPServerEnabled);
            optionsSerializer.loadIntForKey(ref rdpSearchPort_, kRDPSearchPort);
        }

        private static string getUniqueString()
        {
            DateTime d = DateTime.Now;
            byte[] data = new MD5CryptoServiceProvider().ComputeHash(
                new UTF8Encoding().GetBytes(d.ToLongDateString() + d.Ticks + Guid.NewGuid()));
            return BitConverter.ToString(data).Replace("-", "").Substring(0, 8);
        }
    }
}
