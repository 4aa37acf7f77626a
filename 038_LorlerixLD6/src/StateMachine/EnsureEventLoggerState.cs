/*
 * Starts the service mapped to the event logger device, moving to the failed-upgrade check whether
 * the start succeeds or fails.
 */
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine
{
	public class EnsureEventLoggerState : ServiceStartingState<EnsureEventLoggerState>
	{
		public EnsureEventLoggerState()
			: base("Ensuring Event Logger", DeviceType.EVENTLOGGER, EnsureNoFailedUpgradeState.Instance, EnsureNoFailedUpgradeState.Instance) { }
	}
}
