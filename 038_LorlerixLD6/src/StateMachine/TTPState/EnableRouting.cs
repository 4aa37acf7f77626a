/*
 * Asks the TTP to enable routing on the next UI cycle and waits for a Routing reply. Once routing
 * is on, it turns on the heartbeat and goes to the firmware upgrade state, or straight to
 * configuration file updates when that upgrade can be skipped. A reply with routing still off
 * triggers another request.
 */
using System;
using static IXMETRA.Timer;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.TTPState
{
	public class EnableRouting : LD6State
	{
		private const int maxAttempts = 5;
		private int attemptCount;
		private static EnableRouting instance = new EnableRouting();
		
		private EnableRouting() : base("Enabling Routing", UpdateConfigurationFilesState.Instance) { }

		public static EnableRouting Instance
		{
			get { return instance; }
		}

		protected override void OnExecute(Machine stateMachine)
		{
			UI.FireNextCycle(new EventHandler(this.SendRequest));
		}

		public override void OnTTPEvent(ITTPInfo info)
		{
			Prompt prompt = info as Prompt;
			if (prompt == null)
				return;

			if (prompt.LastInfo.Count == 0)
				return;

			Routing response = prompt.LastInfo[0] as Routing;
			if (response == null)
				return;

			if (response.RoutingEnabled)
            {
                this.ld6.TTP.EnableHeartbeat(true);
                // Skip firmware upgrade if we're not in an appropriate state
                if (PerformFirmwareUpgradeState.Instance.CanSkipState())
                    ld6.ChangeStateAsync(UpdateConfigurationFilesState.Instance);
                else
				    ld6.ChangeStateAsync(PerformFirmwareUpgradeState.Instance);
            }
			else
			{
				// Keep going - there seems to be a timeout issue writing to NVR
				// occurring even with no particular system load.
				if (this.attemptCount < maxAttempts)
				{
					// After maxAttempts (5) retries, counted on this single instance, further
					// routing-off replies are ignored and the state stays put.
					++this.attemptCount;
					UI.FireNextCycle(new EventHandler(this.SendRequest));
				}
			}
		}


		private void SendRequest(Object sender, EventArgs args)
		{
			ld6.TTP.EnableRouting(true);
		}
	}
}
