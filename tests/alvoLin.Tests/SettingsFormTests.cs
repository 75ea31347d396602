using System.Reflection;
using System.Windows.Forms;
using alvoLin;
using midaNix.Classes;
using Xunit;

namespace alvoLin.Tests
{
    public class SettingsFormTests : IConnectForm
    {
        public void connectionStateChanged() { }
        public void showWarning(string warning) { }
        public void showInformation(string information) { }
        public void showError(string error) { }
        public bool formIsQuitting() { return false; }

        SettingsForm open(OptionsManager om)
        {
            var form = new SettingsForm(om, false);
            form.setDelegates(this, new FormLogger());
            form.updateUIonLoad();
            form.setControlsEnabled(true);
            form.Show();
            return form;
        }

        static T control<T>(SettingsForm form, string name)
        {
            return (T)typeof(SettingsForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void TheDialogShowsTheStoredOptionsAndAChangeIsSaved()
        {
            OptionsTests.ClearOptions();
            var stored = new OptionsManager();
            stored.vncSearchPort = 5905;
            stored.saveOptions();

            var om = new OptionsManager();
            using (var form = open(om))
            {
                Assert.Equal(5905, control<NumericUpDown>(form, "nIntPort").Value);
                form.showWarning(false);
                control<CheckBox>(form, "cbOnlyLocal").Checked = true;
                Assert.True(om.isOnlyLocalAccess);
                Assert.True(control<Label>(form, "lWarning").Visible);
                om.saveOptions();
            }
            Assert.True(new OptionsManager().isOnlyLocalAccess);
        }

        [Fact]
        public void TheLastCheckedServerCanNotBeUnchecked()
        {
            OptionsTests.ClearOptions();
            using (var form = open(new OptionsManager()))
            {
                var vnc = control<CheckBox>(form, "cbVNCServerEnabled");
                var rdp = control<CheckBox>(form, "cbRDPServerEnabled");
                Assert.True(vnc.Checked);
                Assert.False(vnc.Enabled);
                Assert.True(rdp.Enabled);
                rdp.Checked = true;
                Assert.True(vnc.Enabled);
                vnc.Checked = false;
                Assert.False(rdp.Enabled);
                Assert.False(control<RadioButton>(form, "rbRunVNCServer").Enabled);
            }
        }

        [Fact]
        public void RunAndSearchModeEnableTheirOwnControls()
        {
            OptionsTests.ClearOptions();
            var om = new OptionsManager();
            using (var form = open(om))
            {
                Assert.True(om.shouldRunVNCServer);
                Assert.True(control<NumericUpDown>(form, "nIntRunPort").Enabled);
                Assert.True(control<CheckBox>(form, "cbAutoManageVNCPassword").Enabled);
                Assert.False(control<NumericUpDown>(form, "nIntPort").Enabled);

                control<RadioButton>(form, "rbSearchVNCServer").Checked = true;
                Assert.False(om.shouldRunVNCServer);
                Assert.True(control<NumericUpDown>(form, "nIntPort").Enabled);
                Assert.False(control<NumericUpDown>(form, "nIntRunPort").Enabled);
                Assert.False(control<CheckBox>(form, "cbAutoManageVNCPassword").Enabled);
                Assert.False(control<TextBox>(form, "tbVNCPassword").Enabled);

                form.setControlsEnabled(false);
                Assert.False(control<CheckBox>(form, "cbOnlyLocal").Enabled);
                Assert.False(control<NumericUpDown>(form, "nIntPort").Enabled);
                Assert.False(control<CheckBox>(form, "cbKeepRunning").Visible);
            }
        }
    }
}
