/*
 * Stops the routing service for the LD6 device, then goes on to stop the event logger, or to the
 * factory-reset error state on failure.
 */
using Lorlerix.API;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
	public class StopRouterState : ServiceStoppingState<StopRouterState>
	{
		public StopRouterState()
			: base("Stopping LD6 Routing Service", DeviceType.LD6, ServiceStoppingState<StopEventLoggerState>.Instance, FactoryResetErrorState.Instance)
		{
			FactoryResetErrorState.Instance.Error = "Failed to stop LD6 routing service";
			this.thresholds = new Thresholds(10, 20, 30);
		}
	}
}
