/*
 * Writes NewMode to the app settings, shows it in the status line, then hands over to
 * StopSplashScreenState.
 */
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine
{
    /// <summary>
    /// Records the mode a QC round trip ends in, then closes the splash screen.
    /// </summary>
    public class SetLD6ModeState : LD6State
    {
        private static SetLD6ModeState instance = new SetLD6ModeState();

        private SetLD6ModeState()
            : base("Setting LD6 Mode")
        {
            NewMode = LD6Mode.Standard;
        }

        public static SetLD6ModeState Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Starts as Standard. The instance is shared, so a mode once set is applied again on every
        /// later run until it is set anew.
        /// </summary>
        public LD6Mode NewMode { get; set; }

        protected override void OnExecute(Machine stateMachine)
        {
            Settings.App.Mode = NewMode;
            ld6.UpdateStatus("{0}: {1}", Name, NewMode);
            ld6.ChangeStateAsync(StopSplashScreenState.Instance);
        }
    }
}
