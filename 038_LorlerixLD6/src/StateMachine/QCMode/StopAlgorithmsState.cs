/*
 * Stops the algorithms service on the machine named in the settings, using the shared
 * ServiceStoppingState logic. On success it leads to launching the VerifyQC app, then
 * StartQCAppState, then SetLD6ModeState.
 */
using system = System;

using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;
using Lorlerix.API;


namespace Lorlerix.LD6.StateMachine.QCMode
{
	public class StopAlgorithmsState : ServiceStoppingState<StopAlgorithmsState>
	{
		public StopAlgorithmsState()
			: base ( "Stopping Algorithms Service", DeviceType.Algorithms, StartExternalAppState.Instance, QCModeErrorState.Instance)
		{
			ServiceMachine = Lorlerix.LD6.Infrastructure.Settings.App.RTMFVCServiceMachine;
            QCModeErrorState.Instance.Error = "Failed to stop algorithms service";
            thresholds = new Thresholds( 10, 20, 30 );
		}

		protected override void OnExecute( Machine stateMachine )
		{
			// The chain is set before base.OnExecute runs, so it is already in place whatever the
			// base does next.
			StartExternalAppState.Instance.AppToLaunch = "VerifyQC";
			StartExternalAppState.Instance.NextState = StartQCAppState.Instance;
			StartQCAppState.Instance.NextState = SetLD6ModeState.Instance;
			
			base.OnExecute( stateMachine );
		}
	}
}
