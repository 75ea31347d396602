/*
 * Holds the application's settings in public fields behind one lazily created shared instance and
 * persists them to the registry through an OptionsSerializer. Construction sets defaults,
 * generates a fresh short identifier, then calls loadOptions, which overwrites fields with stored
 * values when a saved username exists. saveOptions writes every persisted field back, encrypting
 * the password only when it is to be remembered. Autostart is not held in a field; isAutoStart
 * reads and writes the Run entry directly.
 */
using System;
using System.Text;
using System.ServiceModel.Web;
using Microsoft.Win32;
using System.Security.Cryptography;



namespace midaNix.Classes
{
    public class OptionsManager
    {
        const string kUsernameKey = "Username";
        const string kPasswordKey = "Password";
        const string kShouldSkipLocalPortSearch = "ShouldSkipLocalPortSearch";
        const string kShouldRememberPassword = "ShouldRememberPassword";
        const string kEncryptionKey = "EncryptionEnabled";
        const string kServiceKey = "ServiceEnabled";
        const string kUpdateKey = "UpdateEnabled";
        const string kVNCPortKey = "VNCPort";
        const string kSSHPortKey = "SSHPort";
        const string kUniqueID = "UniqueID";

        public bool isEncryptionEnabled;
        public bool shouldRememberPassword;
        public string username;
        public string password;

        public Service vncService;
        public Service sshService;

        public bool isUpdateEnabled;

        public bool isServiceEnabled;

        /// <summary>
        /// isOnlyLocalAccess, vncService and sshService are not written by saveOptions or read by
        /// loadOptions.
        /// </summary>
        public bool isOnlyLocalAccess;
        public bool shouldSkipLocalPortSearch;
        public OptionsSerializer optionsSerializer;
        public int vncSearchPort;
        public int sshSearchPort;
        public String uniqueID;

        /// <summary>
        /// Created with the same double-checked locking as AppMetadataManager.
        /// </summary>
        private static volatile OptionsManager sharedOptionsManager_;
        private static object syncRoot = new Object();

        public static OptionsManager sharedOptionsManager
        {
            get
            {
                if (sharedOptionsManager_ == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedOptionsManager_ == null)
                        {
                            sharedOptionsManager_ = new OptionsManager();
                        }
                    }
                }

                return OptionsManager.sharedOptionsManager_;
            }
        }
        /// <summary>
        /// Builds an 8-character uppercase hex ID. The current long date text plus the tick count
        /// is hashed with MD5, and the 16-byte hash becomes 32 hex digits. The first 8 digits are
        /// kept, which are the first 4 hash bytes.
        /// </summary>
        public String getUniqueString()
        {
            String uniqueString = String.Empty;

            DateTime d = DateTime.Now;
            uniqueString = d.ToLongDateString() + d.Ticks;

            //compute md5
            UTF8Encoding enc = new UTF8Encoding();
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] data = md5.ComputeHash(enc.GetBytes(uniqueString));
            // BitConverter gives "3F-A0-..."; dropping the dashes leaves "3FA0...".
            uniqueString = BitConverter.ToString(data).Replace("-", "");

            // trim uniqueid to x length
            return uniqueString.Substring(0, 8);
        }
        /// <summary>
        /// Returns the part of the current Windows account name before the backslash, so
        /// "WORKPC\someone" yields "WORKPC"; a name with no backslash is returned whole.
        /// </summary>
        public String getHostName()
        {
            String hn = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            if (hn.IndexOf("\\") >= 0)
            {
                hn = hn.Substring(0, hn.IndexOf("\\"));
            }
            return hn;
        }
        /// <summary>
        /// Defaults are set before loadOptions, so any value absent from the registry keeps its
        /// default; shouldSkipLocalPortSearch and isOnlyLocalAccess start false as field defaults.
        /// </summary>
        public OptionsManager()
        {
            optionsSerializer = new OptionsSerializer();

            //initialize default values
            this.username = this.password = "";
            this.vncService = this.sshService = null;
            this.shouldRememberPassword = true;
            this.isEncryptionEnabled = false;
            this.isServiceEnabled = false;
            this.isUpdateEnabled = true;

            // Default search ports come from Service: 5900 for VNC and 22 for SSH.
            vncSearchPort = Service.getPortForServiceType(ServiceType.ServiceTypeVNC);
            sshSearchPort = Service.getPortForServiceType(ServiceType.ServiceTypeSSH);
            // generate a unique ID to identify this machine

            uniqueID = getUniqueString();

            // The freshly generated uniqueID survives only when no saved username exists or no ID
            // was stored; otherwise the stored one replaces it.
            this.loadOptions();
        }

        public void saveOptions()
        {
            optionsSerializer.saveBoolForKey(this.shouldSkipLocalPortSearch, kShouldSkipLocalPortSearch);
            optionsSerializer.saveBoolForKey(this.shouldRememberPassword, kShouldRememberPassword);
            optionsSerializer.saveBoolForKey(this.isEncryptionEnabled, kEncryptionKey);
            optionsSerializer.saveBoolForKey(this.isServiceEnabled, kServiceKey);
            optionsSerializer.saveBoolForKey(this.isUpdateEnabled, kUpdateKey);
            optionsSerializer.saveStringForKey(this.username, kUsernameKey);

            //save Services port numbers
            optionsSerializer.saveIntForKey(this.vncSearchPort, kVNCPortKey);
            optionsSerializer.saveIntForKey(this.sshSearchPort, kSSHPortKey);

            optionsSerializer.saveStringForKey(this.uniqueID, kUniqueID);

            // With remembering off, an empty string is stored in place of the password, and
            // loadOptions reads that back as an empty password.
            if (this.shouldRememberPassword)
            {
                optionsSerializer.saveEncryptedStringForKey(this.password, kPasswordKey);
            }
            else
            {
                optionsSerializer.saveStringForKey("", kPasswordKey);
            }
        }

        public void loadOptions()
        {
            // The username value acts as the marker for saved settings; without it nothing is
            // loaded and every field keeps its default. Each load leaves its field unchanged when
            // its own value is missing, and a malformed bool or int throws.
            if (optionsSerializer.objectForKey(kUsernameKey) != null)
            {
                optionsSerializer.loadStringForKey(ref this.username, kUsernameKey);
                // Decrypts the stored password, or yields an empty string when the stored value is
                // empty or absent.
                optionsSerializer.loadUnencryptedStringForKey(ref this.password, kPasswordKey);
                optionsSerializer.loadBoolForKey(ref this.shouldSkipLocalPortSearch, kShouldSkipLocalPortSearch);
                optionsSerializer.loadBoolForKey(ref this.shouldRememberPassword, kShouldRememberPassword);
                optionsSerializer.loadBoolForKey(ref this.isEncryptionEnabled, kEncryptionKey);
                optionsSerializer.loadBoolForKey(ref this.isServiceEnabled, kServiceKey);
                optionsSerializer.loadBoolForKey(ref this.isUpdateEnabled, kUpdateKey);

                //load Services port numbers
                optionsSerializer.loadIntForKey(ref this.vncSearchPort, kVNCPortKey);
                optionsSerializer.loadIntForKey(ref this.sshSearchPort, kSSHPortKey);
                optionsSerializer.loadStringForKey(ref this.uniqueID, kUniqueID);
            }
        }

        /// <summary>
        /// Not cached: each get reads the registry Run entry, and each set writes or removes it
        /// immediately.
        /// </summary>
        public bool isAutoStart
        {
            get
            {
                return optionsSerializer.isSetToAutoStart();
            }

            set
            {
                optionsSerializer.setAutoStart(value);
            }
        }
    }
}
