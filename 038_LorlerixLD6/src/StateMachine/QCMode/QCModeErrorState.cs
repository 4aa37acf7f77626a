/*
 * Handles a QC mode failure by hiding the splash screen and showing the stored error in a topmost
 * modal dialog with a single OK button. Once the dialog closes, LD6 is restarted through
 * RebootLD6State.
 */
using Lorlerix.LD6.StateMachine.FactoryReset;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.LD6.StateMachine.QCMode
{
    public class QCModeErrorState : LD6ErrorState
    {
        private static QCModeErrorState instance = new QCModeErrorState();

        QCModeErrorState()
            : base(name: "QC Mode Error", onNextState: RebootLD6State.Instance)
        {
            this.Error = "An error occurred";
            this.thresholds = null;
        }

        public static QCModeErrorState Instance
        {
            get
            {
                return instance;
            }
        }


        //
        // Protected Members
        //
        protected override void OnExecute(API.Tools.StateMachine.Machine stateMachine)
        {
            SplashScreen.Hide();
            FatalErrorDialog dialog = new FatalErrorDialog("QC Mode Error", this.Error + "\r\n\r\nPlease contact Lorlerix Help Desk.\r\n\r\nPress OK to restart LD6 with existing configuration", true);
            dialog.Topmost = true;
            // The No button is collapsed and Yes is relabelled OK, leaving one choice.
            dialog.NoVisibility = System.Windows.Visibility.Collapsed;
            dialog.YesLabel = "OK";
            // ShowDialog blocks until the user closes the dialog, so the reboot request below is
            // made only after that.
            dialog.ShowDialog();

            ld6.ChangeStateAsync(RebootLD6State.Instance);
        }

    }
}
