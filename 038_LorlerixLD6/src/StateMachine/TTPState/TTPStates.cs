/*
 * Startup states driven by TTP responses. ModuleResetState walks the module list, turning reset
 * off for each module and advancing on a matching "off" reply or after a 20 second timeout.
 * BacklightState asks for backlight boost off and resends the request while the reply is not
 * "off". Both send requests through UI.FireNextCycle and react only to a Prompt whose first info
 * item has the type they expect.
 */
using System;
using System.Timers;
using static IXMETRA.Timer;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.TTPState
{
	// Disables module reset on all modules
	public class ModuleResetState : LD6State
	{
		private static ModuleResetState instance = new ModuleResetState();
		public static ModuleResetState Instance { get { return instance; } }

		ModuleIterator iterator;
		/// <summary>
		/// Arms the timeout once per module; MoveNext sets it back to true for the next module.
		/// </summary>
		bool firstTime = true;

		private ModuleResetState() : base("Resetting Module Reset", ModulePowerState.Instance) { }

		protected override void OnExecute(Machine stateMachine)
		{
			iterator = new ModuleIterator(TTP.TheModules);

			UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessDeviceType));
		}

		public override void OnTTPEvent(ITTPInfo info)
		{
			Prompt prompt = info as Prompt;
			if (prompt == null) return;
			if (prompt.LastInfo.Count == 0) return;

			ModuleReset reset = prompt.LastInfo[0] as ModuleReset;
			if (reset == null) return;

			try
			{
				// Parses the reply's device name case-insensitively. A name that does not parse
				// throws, and the exception is logged.
				DeviceType responseType = (DeviceType)Enum.Parse(typeof(DeviceType), reset.DeviceType, true);
				if (responseType == iterator.CurrentModule.DeviceType && reset.State == "off")
				{
					MoveNext();
				}
			}
			catch (Exception e)
			{
				ld6.Log(this, "Caught exception: " + e, EventType.Debug | EventType.Error);
			}
			finally
			{
				// Runs after any parsed reply. After a match it sends the next module's request,
				// otherwise it resends the current one; when the modules run out,
				// ProcessDeviceType ends the state.
				UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessDeviceType));
			}
		}

		private void ProcessDeviceType()
		{
			if (iterator.CurrentModule != null)
			{
				DeviceType device = iterator.CurrentModule.DeviceType;
				ld6.UpdateStatus(Name + ": " + device.ToString());
				ld6.TTP.SetModuleReset(device, false);
				// PowerOnTime is reset on every request, so it ends up at the time of the last
				// module's request.
				ld6.PowerOnTime = DateTime.Now;
				if (firstTime)
				{
					firstTime = false;
					SetTimeout(TimeSpan.FromSeconds(20));
				}
			}
			else
			{
				ld6.UpdateStatus(Name + ": complete");
				ld6.ChangeState(ModulePowerState.Instance);
			}
		}
		protected override void TimedOut(object sender, EventArgs args)
		{
			// After a timeout, the module is logged and skipped, and the next one is requested
			// directly.
			string s = "Failed to disable reset for module " + iterator.CurrentModule.DeviceType.ToString();
			ld6.ReportDetail(s);
			ld6.Log(this, s, EventType.Warning);
			// give up
			MoveNext();
			ProcessDeviceType();
		}
		private void MoveNext()
		{
			iterator.Increment();
			firstTime = true;
		}
	}
	// Disables backlight, maximum 5 attempts
    public class BacklightState : LD6State
    {
        private static BacklightState instance = new BacklightState();
        public static BacklightState Instance { get { return instance; } }

        private const int maxAttempts = 5;
        private int attemptCount;

		private BacklightState() : base("Disabling Backlight", EnableRouting.Instance) { }

		protected override void OnExecute(Machine stateMachine)
		{
			UI.FireNextCycle(IXMETRA.Action.CreateHandler(SendRequest));
		}

		public override void OnTTPEvent(ITTPInfo info)
		{
			Prompt prompt = info as Prompt;
			if (prompt == null) return;
			if (prompt.LastInfo.Count == 0) return;
			BacklightBoost boost = prompt.LastInfo[0] as BacklightBoost;
			if (boost == null) return;
			// Any other light state triggers a resend while attemptCount is below maxAttempts.
			// attemptCount is never reset in the code shown.
			if (boost.LightState == "off")
			{
				ld6.ChangeStateAsync(EnableRouting.Instance);
			}
			else if (attemptCount < maxAttempts)
			{
				attemptCount++;
				UI.FireNextCycle(IXMETRA.Action.CreateHandler(SendRequest));
			}
		}

		private void SendRequest()
		{
			ld6.TTP.SetBacklightBoost(false);
		}
	}

	public class StartRouterState : ServiceStartingState<StartRouterState>
	{
		public StartRouterState() : base("Starting Router", DeviceType.LD6, PrepareRouterState.Instance, PrepareForRebootState.Instance) { }
	}
}
