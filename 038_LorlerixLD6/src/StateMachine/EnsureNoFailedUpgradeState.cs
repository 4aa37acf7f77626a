/*
 * Checks at startup for a d:\Lorlerix.previous directory, which the dialog treats as a failed
 * upgrade. If the directory exists, a topmost dialog with only OK blocks until it is acknowledged,
 * and then the factory reset chain starts with StopEventLoggerState redirected to
 * RestoreOldConfigurationState. Otherwise the machine goes on to EnsureWriteFiltersState.
 */
using System.IO;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.LD6.StateMachine
{
    public class EnsureNoFailedUpgradeState : LD6State
    {
        static EnsureNoFailedUpgradeState instance = new EnsureNoFailedUpgradeState();

        public static EnsureNoFailedUpgradeState Instance
        {
            get
            {
                return instance;
            }
        }
        
        EnsureNoFailedUpgradeState() : base("Ensuring no failed upgrades occurred", EnsureWriteFiltersState.Instance)
        {
        }
        
        protected override void OnExecute(API.Tools.StateMachine.Machine stateMachine)
        {
            if (Directory.Exists("d:\\Lorlerix.previous"))
            {
                FatalErrorDialog errorWin = new FatalErrorDialog("Upgrade failed",
                    "A failed upgrade has been found.\r\n\r\nPress OK to restore previous configuration, then contact Lorlerix Help Desk.",
                    true) { Topmost = true, NoVisibility = System.Windows.Visibility.Collapsed, YesLabel = "OK" };

                errorWin.ShowDialog();

                // NextState is set on a shared singleton before the chain starts, and it stays set
                // after this state finishes.
                FactoryReset.StopEventLoggerState.Instance.NextState = RestoreOldConfigurationState.Instance;
                ld6.ChangeStateAsync(FactoryReset.StopControllersState.Instance);
                return;
            }

            ld6.ChangeStateAsync(EnsureWriteFiltersState.Instance);
        }
    }
}
