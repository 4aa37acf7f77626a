/*
 * Switches the app to QC mode: records the new mode on the mode-setting state, remaps serial ports
 * for QC, then moves to NextState, which starts as the mode-setting state.
 */
using System;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.QCMode
{
	public class StartQCAppState : LD6State
	{
		protected StartQCAppState()
			: base("Starting QC Mode", QCModeErrorState.Instance)
		{
			QCModeErrorState.Instance.Error = "Failed to start Verify QC";
			this.NextState = SetLD6ModeState.Instance;
		}

		public static StartQCAppState Instance
		{
			get { return StartQCAppState.instance; }
		}

		public State NextState { get; set; }

		protected override void OnExecute(Machine stateMachine)
		{
			SetLD6ModeState.Instance.NewMode = LD6Mode.QC;
			UpdatePortConfig();

			ld6.ChangeStateAsync(this.NextState);
		}

		/// <summary>
		/// Any exception from remapping is logged as critical and swallowed, so the state change in
		/// OnExecute still happens.
		/// </summary>
		protected void UpdatePortConfig()
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("StartQCAppState.UpdatePortConfig()");
				QCSerialMapping map = new QCSerialMapping();
				map.ActivateQCPorts();
			}
			catch (Exception ex)
			{
				ld6.Log(this, "Caught unknown exception updating port config: " + ex.Message, API.Logging.EventType.Critical);
			}
		}


		private static StartQCAppState instance = new StartQCAppState();
	}
}
