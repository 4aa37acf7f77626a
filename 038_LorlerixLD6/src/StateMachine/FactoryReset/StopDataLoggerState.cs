/*
 * Stops the data logger service during a factory reset through the generic service-stopping base,
 * handing it StopVDPAuxState and FactoryResetErrorState as the states to go to.
 */
using IXMETRA;

using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
    public class StopDataLoggerState : ServiceStoppingState<StopDataLoggerState>
    {
        public StopDataLoggerState()
            : base("Stopping Data Logger service", DeviceType.DATALOGGER, StopVDPAuxState.Instance, FactoryResetErrorState.Instance) 
        {
            FactoryResetErrorState.Instance.Error = "Failed to stop data logger";
            thresholds = new API.Thresholds(10, 20, 30);
        }

    }

}
