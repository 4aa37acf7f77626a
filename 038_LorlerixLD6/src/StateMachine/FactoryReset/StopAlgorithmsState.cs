/*
 * Stops the algorithms service on the configured service machine, then goes on to stop the router;
 * failure leads to the factory-reset error state with a matching message.
 */
using Lorlerix.API;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
	public class StopAlgorithmsState : ServiceStoppingState<StopAlgorithmsState>
	{
		public StopAlgorithmsState()
			: base("Stopping Algorithms Service", DeviceType.Algorithms, ServiceStoppingState<StopRouterState>.Instance, FactoryResetErrorState.Instance)
		{
			this.ServiceMachine = Settings.App.RTMFVCServiceMachine;
			FactoryResetErrorState.Instance.Error = "Failed to stop algorithms service";
			this.thresholds = new Thresholds(10, 20, 30);
		}
	}
}
