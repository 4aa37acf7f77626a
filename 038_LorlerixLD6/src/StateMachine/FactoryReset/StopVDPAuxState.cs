using Lorlerix.API;

using Lorlerix.API.Logging;

using Lorlerix.API.Tools.StateMachine;

using Lorlerix.LD6.Infrastructure;

using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
    /// <summary>
    /// VDPAux service is stopped
    /// </summary>
    public class StopVDPAuxState : ServiceStoppingState<StopVDPAuxState>
    {
        /// <summary>
        /// Create the VDPAux service state
        /// </summary>
        public StopVDPAuxState()
            : base("Stopping VDPAux Service", DeviceType.VDPAux, StopAlgorithmsState.Instance, FactoryResetErrorState.Instance)
        {
            // Written to the shared error-state singleton, so it replaces any message an earlier
            // state left there.
            FactoryResetErrorState.Instance.Error = "Failed to stop VDPAux service";
            // Logging performance thresholds for this state, given as yellow, red and critical red
            // levels.
            this.thresholds = new API.Thresholds(
                    10,  // Yellow
                    20,  // Red
                    30); // Critical Red
        }
    }
}
