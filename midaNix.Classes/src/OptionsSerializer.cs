/*
 * Stores and reads typed settings as named values under
 * HKEY_CURRENT_USER\Software\alvoLin\<assembly name>, and turns the application's autostart entry
 * in the current user's Run key on or off. Loads write through ref parameters and leave the
 * variable untouched when the value is missing, so callers pre-fill defaults. Saves create the key
 * on first use.
 */
using System;
using Microsoft.Win32;
using alvoLin;
using System.Windows.Forms;

namespace midaNix.Classes
{
    /*
     * Class that handles Serialization and storage of values. 
     */
    public class OptionsSerializer
    {

        private string registryPath;

        public OptionsSerializer()
        {
            registryPath = String.Format("Software\\alvoLin\\{0}\\", AppMetadataManager.sharedAppMetadataManager.appBinaryName);

        }

        /// <summary>
        /// Opens the key read-only on each call; a missing key and a missing value both give null.
        /// </summary>
        public Object objectForKey(string key)
        {
            // open registry key
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                if (rk == null)
                {
                    return null;
                }
                return rk.GetValue(key);
            }
        }

        public void loadBoolForKey(ref Boolean b, string key)
        {
            object o = objectForKey(key);
            if (o != null)
            {
                // Bools are saved as registry strings "True"/"False", because SetValue stores
                // objects that are neither integers nor strings via ToString; Boolean.Parse reads
                // these back, and any other text throws FormatException.
                b = Boolean.Parse(o.ToString());
            }
        }

        public void loadIntForKey(ref Int32 num, string key)
        {
            object o = objectForKey(key);
            if (o != null)
            {
                // Ints are saved as DWORDs and come back boxed as Int32, so the ToString/Parse
                // round trip gives the same number.
                num = Int32.Parse(o.ToString());
            }
        }

        public void loadStringForKey(ref String str, string key)
        {
            Object o = objectForKey(key);
            if (o != null)
            {
                str = o.ToString();
            }
        }

        public void loadUnencryptedStringForKey(ref String str, string key)
        {
            string strEnc = "";

            loadStringForKey(ref strEnc, key);

            // An empty or absent value means no stored secret and is returned as empty text
            // without decrypting; anything else must be valid Base64 cipher text.
            if (strEnc == "")
            {
                str = "";
            }
            else
            {
                str = Cryptography.DecryptString(strEnc);
            }
        }
        /////////////////////////////////////////////////////////////////////////
        //save operations
        ////////////////////////////////////////////////////////////////

        public void saveEncryptedStringForKey(String clearString, String key)
        {
            string str = Cryptography.EncryptString(clearString);
            saveStringForKey(str, key);
        }

        void saveObjectForKey(Object obj, String key)
        {
            // CreateSubKey opens the key for writing and creates it when absent; SetValue infers
            // the registry value kind from the object's type.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(registryPath))
            {
                rk.SetValue(key, obj);
            }
        }

        public void saveBoolForKey(Boolean b, String key)
        {
            saveObjectForKey(b, key);
        }

        public void saveIntForKey(Int32 num, String key)
        {
            saveObjectForKey(num, key);
        }
        public void saveStringForKey(string str, string key)
        {
            saveObjectForKey(str, key);
        }

        /////////////////////////////////////////////////
        // auto start
        ////////////////////////////////////////////////
        public Boolean isSetToAutoStart()
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                // Autostart counts as on whenever a Run value named after the assembly exists,
                // whatever its contents.
                object val = rk.GetValue(AppMetadataManager.sharedAppMetadataManager.appBinaryName);

                return (val != null);
            }
        }

        public void setAutoStart(Boolean isEnable)
        {

            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                if (isEnable)
                {
                    // The path is quoted so that spaces in it survive, and -autostart marks
                    // launches made from the Run entry at logon.
                    string path = '"' + Application.ExecutablePath + "\" -autostart";

                    rk.SetValue(AppMetadataManager.sharedAppMetadataManager.appBinaryName, path);
                }
                else
                {
                    if (rk.GetValue(AppMetadataManager.sharedAppMetadataManager.appBinaryName) != null)
                    {
                        rk.DeleteValue(AppMetadataManager.sharedAppMetadataManager.appBinaryName, false);
                    }
                }
            }
        }
    }//class end
}
