using Microsoft.Win32;
using alvoLin;
using Xunit;

namespace alvoLin.Tests
{
    public class OptionsTests
    {
        // deleting the key itself leaves Mono's cached handles writing to a folder that is gone
        public static void ClearOptions()
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\alvoLin\midaNix\"))
            {
                foreach (string name in rk.GetValueNames())
                    rk.DeleteValue(name);
            }
        }

        [Fact]
        public void SavedOptionsLoadInANewManagerWithThePasswordEncrypted()
        {
            ClearOptions();
            var om = new OptionsManager();
            Assert.True(om.firstRun);
            Assert.Equal("dummyvnc", om.vncPassword);
            om.username = "user@mail.example";
            om.password = "secret";
            om.runPort = 5911;
            om.analyticsEnabled = false;
            om.saveOptions();

            var loaded = new OptionsManager();
            Assert.False(loaded.firstRun);
            Assert.Equal("user@mail.example", loaded.username);
            Assert.Equal("secret", loaded.password);
            Assert.Equal(5911, loaded.runPort);
            Assert.Equal(false, loaded.analyticsEnabled);
            Assert.Equal(om.uniqueID, loaded.uniqueID);
            var stored = new OptionsSerializer().objectForKey("Password");
            Assert.NotEqual("secret", stored);
        }

        [Fact]
        public void TheOlderOptionsManagerLoadsTheServiceFlagItSaved()
        {
            var older = new midaNix.Classes.OptionsManager();
            older.isServiceEnabled = true;
            older.saveOptions();
            Assert.True(new midaNix.Classes.OptionsManager().isServiceEnabled);
        }

        [Fact]
        public void APasswordNotToRememberIsNotStored()
        {
            ClearOptions();
            var om = new OptionsManager();
            om.password = "secret";
            om.shouldRememberPassword = false;
            om.saveOptions();
            Assert.Equal("", new OptionsManager().password);
        }
    }
}
