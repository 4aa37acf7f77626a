/*
 * Records the current configuration snapshot as the LD6's active configuration, then hands control
 * to network configuration. The snapshot is taken once per entry into this state.
 */
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using static Lorlerix.LD6.Infrastructure.DataSetConfiguration;
using Lorlerix.Utils;
using Timer = IXMETRA.Timer;


namespace Lorlerix.LD6.StateMachine.TTPState
{
    /// <summary>
    /// Takes a snapshot of the current configuration
    /// </summary>
    public class SaveLastSettingsState : LD6State
    {
        private SaveLastSettingsState()
            : base("Saving last user settings", ServiceStartingState<StartRouterState>.Instance)
        {
        }

        /// <summary>
        /// The singleton instance of this state
        /// </summary>
        public static SaveLastSettingsState Instance
        {
            get
            {
                return instance;
            }
        }

        protected override void OnExecute(Machine stateMachine)
        {
            // Later states read ld6.Config, so it has to be set before the state change below.
            // SerialLineState, for example, takes its serial line table from it.
            ld6.Config = ConfigurationDB.CurrentSnapshot;
            // Next state
            ld6.ChangeStateAsync(ConfigureNetworkState.Instance);
        }

        /// <summary>
        /// This is created when the class is first used, so Instance never returns null even though
        /// the field is declared after the property.
        /// </summary>
        private static SaveLastSettingsState instance = new SaveLastSettingsState();
    }
}
