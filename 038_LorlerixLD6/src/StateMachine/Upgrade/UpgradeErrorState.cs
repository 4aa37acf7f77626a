using System.Windows;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.LD6.StateMachine.Upgrade
{
    /// <summary>
    /// State handles the upgrade error state
    /// </summary>
    public class UpgradeErrorState : LD6ErrorState
    {
        /// <summary>
        /// This Error text is the default, and the dialog below shows whatever Error holds when the
        /// state runs.
        /// </summary>
        private UpgradeErrorState()
            : base("Upgrade Error", StopSplashScreenState.Instance)
        {
            this.Error = "An error occurred";
        }

        /// <summary>
        /// Returns the instance of the class
        /// </summary>
        public static UpgradeErrorState Instance
        {
            get
            {
                return instance;
            }
        }

        protected override void OnExecute(API.Tools.StateMachine.Machine stateMachine)
        {
            // The splash screen is hidden first so the dialog is not left behind it.
            SplashScreen.Hide();

            // ShowDialog blocks until the user closes the dialog. The collapsed No button and the
            // Yes button labelled OK leave a single acknowledgement, and the state change after it
            // waits for that.
            new FatalErrorDialog("Upgrade error", Error + "\r\n\r\nPlease contact Lorlerix Help Desk", true)
                   {
                       Topmost = true,
                       NoVisibility = Visibility.Collapsed,
                       YesLabel = "OK"
                   }.ShowDialog();

            // After acknowledgement, control goes to StopSplashScreenState, the same state passed
            // to the base constructor.
            ld6.ChangeStateAsync(StopSplashScreenState.Instance);
        }

        private static UpgradeErrorState instance = new UpgradeErrorState();
    }
}
