/*
 * Stops the event logger service as a factory reset step, moving on to SaveLogsState on success
 * and to FactoryResetErrorState on failure, with tighter thresholds than the default.
 */
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
    public class StopEventLoggerState : ServiceStoppingState<StopEventLoggerState>
    {
        public StopEventLoggerState()
            : base("Stopping Event Logger service", DeviceType.EVENTLOGGER, SaveLogsState.Instance, FactoryResetErrorState.Instance)
        {
            FactoryResetErrorState.Instance.Error = "Failed to stop event logger";

            thresholds = new Thresholds(10.0, 20.0, 30.0);

            // NextState starts as the constructor's success state, and OnLD6Prepare copies it into
            // onSuccess before each run, so callers can redirect the success transition.
            NextState = onSuccess;
        }

        public LD6State NextState { get; set; }

        protected override void OnLD6Prepare()
        {
            base.OnLD6Prepare();
            onSuccess = NextState;
        }
    }
}
