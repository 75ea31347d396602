using Microsoft.Win32;
using System;

namespace alvoLin {
    public class OptionsSerializer {

        private const string registryPath = @"Software\alvoLin\midaNix\";
        private const string windowsRK = @"Software\Microsoft\Windows\CurrentVersion\Run";

        private RegistryKey rootKey;

        public OptionsSerializer() {
            rootKey = Registry.CurrentUser;
        }

        public object objectForKey(string key) {
            using (RegistryKey rk = rootKey.OpenSubKey(registryPath))
            {
                if (rk == null) return null;
                return rk.GetValue(key);

            }           
        }

        public void loadBoolForKey(ref bool b, string key) {
            var bStr = objectForKey(key);
            if (bStr != null)
                b = bool.Parse(bStr.ToString());
        }

        public void loadNullableBoolForKey(ref bool? b, string key) {
            var bStr = objectForKey(key);
            if (bStr != null)
                b = bool.Parse(bStr.ToString());
        }

        public void loadIntForKey(ref int num, string key) {
            var numStr = objectForKey(key);
            if (numStr != null)
                num = int.Parse(numStr.ToString());
        }

        public void loadStringForKey(ref string str, string key) {
            var strObj = objectForKey(key);
            if (strObj != null)
                str = strObj.ToString();
        }


        public void loadUnencryptedStringForKey(ref string str, string key)
        {  
            string strEnc = "";
            loadStringForKey(ref strEnc, key);
            if (strEnc.Equals(""))
            {
                str = "";
            }
            else
            {
                str = Cryptography.DecryptString(strEnc);
            }
             
        }

        public void saveEncryptedStringForKey(string clearString, string key)
        {
            String encryptedString = Cryptography.EncryptString(clearString);
            saveStringForKey(encryptedString, key);
        }
        
        private void saveObjectForKey(object obj, string key) {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(registryPath))
            {
                rk.SetValue(key, obj);
            }
        }
        public void saveBoolForKey(bool b, string key) {
            saveObjectForKey(b, key);
        }

        public void saveNullableBoolForKey(bool? b, string key) {
            if (b != null) saveObjectForKey(b, key);
        }
        public void saveIntForKey(int num, string key) {
            saveObjectForKey(num, key);
        }
        public void saveStringForKey(string str, string key) {
            saveObjectForKey(str, key);
        }

        public bool isSetToAutoStart()
        {
            RegistryKey runKey = Registry.CurrentUser.OpenSubKey( windowsRK);
            if (runKey == null)
                runKey = Registry.LocalMachine.OpenSubKey(windowsRK);

            using (runKey)
            {
                object appName = runKey.GetValue(AppMetadataManager.sharedAppMetadataManager.appBinaryName);
                return appName != null;
            }
        }

        public void setAutoStart(bool isEnable)
        {
            RegistryKey runKey = Registry.CurrentUser.OpenSubKey(windowsRK, true);
            if (runKey == null)
                runKey = Registry.LocalMachine.OpenSubKey(windowsRK, true);

            using (runKey)
            {
                if (isEnable)
                {
                    string value = "\"" + System.Windows.Forms.Application.ExecutablePath + "\" -autostart";
                    runKey.SetValue(AppMetadataManager.sharedAppMetadataManager.appBinaryName, value);
                }
                else
                {
                    Object objAppName = runKey.GetValue(AppMetadataManager.sharedAppMetadataManager.appBinaryName);
                    if (objAppName != null)
                    {
                        runKey.DeleteValue(AppMetadataManager.sharedAppMetadataManager.appBinaryName, false);
                    }
                }
            }
        }
    }
}
