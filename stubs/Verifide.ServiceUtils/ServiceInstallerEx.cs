// Stand-in for Verifide.ServiceUtils, which no registry serves: a ServiceInstaller that keeps the
// description, failure actions and reset time. Windows' service control manager, which would take
// the failure actions, is not here: after the install they are only written to the install log.
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Verifide.ServiceUtils
{
    public enum RecoverAction
    {
        Restart
    }

    public class FailureAction
    {
        public RecoverAction Type;
        public int Delay;

        public FailureAction(RecoverAction actionType, int actionDelay)
        {
            Type = actionType;
            Delay = actionDelay;
        }
    }

    public class ServiceInstallerEx : ServiceInstaller
    {
        public List<FailureAction> FailureActions = new List<FailureAction>();
        public int FailCountResetTime;

        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            foreach (FailureAction action in FailureActions)
                Context.LogMessage(ServiceName + ": on failure " + action.Type + " after " + action.Delay + " ms");
            Context.LogMessage(ServiceName + ": failure count reset after " + FailCountResetTime + " s");
            base.OnAfterInstall(savedState);
        }
    }
}
