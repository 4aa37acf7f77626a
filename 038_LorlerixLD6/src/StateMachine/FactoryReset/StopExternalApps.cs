/*
 * Closes every application the launcher lists as a factory reset step, reporting each name, then
 * moves straight on to stopping the controllers. Without a launcher it records an error for
 * FactoryResetErrorState and fails the state instead.
 */
using System.Collections.Generic;

using IXMETRA;

using Lorlerix.API.Logging;
using Lorlerix.Device.HostViews;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API;
using Lorlerix.API.Tools.StateMachine;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
    public class StopExternalApps : LD6State
    {
        private static StopExternalApps instance = new StopExternalApps();

        StopExternalApps()
            : base(
                name: "Stopping external apps",
                onFailure: FactoryResetErrorState.Instance)
        {
            // Writes the shared FactoryResetErrorState text when this singleton is built; other
            // states write the same property, and OnExecute overwrites it on the missing-launcher
            // path.
            FactoryResetErrorState.Instance.Error = "Error stopping external applications";
            thresholds = new Thresholds(10, 20, 30);
        }

        public static StopExternalApps Instance
        {
            get
            {
                return instance;
            }
        }

        protected override void OnExecute(Machine stateMachine)
        {
            AppLauncher launcher = ld6.Launcher;
            
            if (launcher == null)
            {
                FactoryResetErrorState.Instance.Error = "Unable to determine external apps to stop";
                ld6.StateFailed(FactoryResetErrorState.Instance.Error);
                return;
            }

            if (launcher != null)
            {
                // The names are copied into a new list first, so the loop walks its own copy even
                // if closing an application changes AllApps.
                List<string> appNames = new List<string>(launcher.AllApps);

                foreach (string appName in appNames)
                {
                    ld6.ReportDetail("Closing application: " + appName);
                    launcher.CloseApp(appName);
                }
            }

            ld6.UpdateStatus("{0}: complete", this.Name);
            ld6.ChangeState(StopControllersState.Instance);
        }
    }
}
