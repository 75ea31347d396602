/*
 * Configures how the service is installed: it gives the service a description and three
 * restart-on-failure recovery actions, and it starts the service as soon as installation finishes.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
using Verifide.ServiceUtils;

namespace alvoLinService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
            serviceInstaller1.Description = "Provides remote display and NAT traversal services for alvoLin";
            // Each of the first three failures restarts the service after 60000 ms, which is one
            // minute.
            serviceInstaller1.FailureActions.Add(new FailureAction(RecoverAction.Restart, 60000));
            serviceInstaller1.FailureActions.Add(new FailureAction(RecoverAction.Restart, 60000));
            serviceInstaller1.FailureActions.Add(new FailureAction(RecoverAction.Restart, 60000));
            // 60 * 60 * 24 = 86400 seconds, so the failure count resets after a day without
            // failures.
            serviceInstaller1.FailCountResetTime = 60 * 60 * 24;
        }

        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
        }

        private void serviceProcessInstaller1_Committed(object sender, InstallEventArgs e)
        {
        }

        /// <summary>
        /// Starts the service at once, because the Automatic start type only takes effect at the
        /// next boot.
        /// </summary>
        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            using (ServiceController service = new ServiceController(serviceInstaller1.ServiceName))
            {
                service.Start();
            }
        }

    }
}
