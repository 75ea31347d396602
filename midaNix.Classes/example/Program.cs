using System;
using System.Windows.Forms;
using alvoLin;
using midaNix.Classes;

namespace SettingsExample
{
    /// <summary>
    /// Opens midaNix.Classes' settings dialog on the stored options; when the user closes it,
    /// saves the options and ends. The caller's own part is the IConnectForm.
    /// </summary>
    class Program : IConnectForm
    {
        [STAThread]
        static void Main()
        {
            alvoLin.OptionsManager om = new alvoLin.OptionsManager();
            FormLogger logger = new FormLogger();
            logger.Log("Settings example started");
            SettingsForm form = new SettingsForm(om, false);
            form.setDelegates(new Program(), logger);
            form.updateUIonLoad();
            form.setControlsEnabled(true);
            // a user close only hides the dialog
            form.VisibleChanged += delegate { if (!form.Visible) Application.ExitThread(); };
            Application.Run(form);
            om.saveOptions();
            Console.WriteLine("Options saved");
        }

        public void connectionStateChanged() { }
        public void showWarning(string warning) { Console.WriteLine("Warning: " + warning); }
        public void showInformation(string information) { Console.WriteLine(information); }
        public void showError(string error) { Console.WriteLine("Error: " + error); }
        public bool formIsQuitting() { return false; }
    }
}
