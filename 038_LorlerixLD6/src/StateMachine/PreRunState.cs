/*
 * Shows and activates the main window that StartAppState produced, records that the restart
 * succeeded, and moves to RunState.
 */
using IXMETRA;

using Lorlerix.API;
using System.Windows;

namespace Lorlerix.LD6.StateMachine
{
	public class PreRunState : LD6State
	{
        private static PreRunState instance = new PreRunState();

        PreRunState()
            : base(name: "Pre-run Configuration")
        {

        }

        public static PreRunState Instance
        {
            get
            {
                return instance;
            }
        }

        protected override void OnExecute(API.Tools.StateMachine.Machine stateMachine)
        {
            // StateOutput must already hold a MainWindow under the StartAppState key; the direct
            // cast throws for any other type.
            MainWindow window = (MainWindow)stateMachine.StateOutput[StartAppState.Instance]; // Load output from StartAppState
            window.Show();
            window.Activate();


            PrepareForRebootState.Instance.RecordSuccessfulReboot();
            stateMachine.ChangeStateAsync(RunState.Instance);
        }
    
    }
}
