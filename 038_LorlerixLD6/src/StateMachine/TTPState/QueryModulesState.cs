/*
 * Requests the module list from the TTP and, on each Modules reply, asks again on the next UI
 * cycle until at least the expected number of modules is known, then moves to the thermal query.
 */
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using static IXMETRA.Timer;
using IXMETRA;

namespace Lorlerix.LD6.StateMachine.TTPState
{
	public class QueryModulesState : LD6State
	{
		private static QueryModulesState instance = new QueryModulesState();

		private QueryModulesState() : base("Querying Module List") { }

		public static QueryModulesState Instance
		{
			get { return QueryModulesState.instance; }
		}

		protected override void OnExecute(Machine stateMachine)
		{
			ld6.TTP.GetModules();
		}

		public override void OnTTPEvent(Lorlerix.Device.TTP.ITTPInfo info)
		{
			Prompt prompt = info as Prompt;
			if (prompt == null)
				return;

			if (prompt.LastInfo.Count == 0)
				return;

			object anInfo = prompt.LastInfo[0];
			Modules modules = anInfo as Modules;
			if (modules == null)
				return;

			// Retries continue with no count limit while fewer than ExpectedModuleCount modules
			// are known.
			if (TTP.TheModules.Count < LD6.ExpectedModuleCount)
			{
				UI.FireNextCycle(Action.CreateHandler(new ActionDelegate(ld6.TTP.GetModules)));
				return;
			}

			ld6.ChangeStateAsync(QueryThermalState.Instance);
		}
	}
}
