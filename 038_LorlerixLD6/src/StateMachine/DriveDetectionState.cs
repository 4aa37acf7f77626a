/*
 * Polls HaveD up to ten times, two seconds apart. If a drive appears, it loads the configuration
 * database into ld6.Config and moves to SaveLastSettingsState; otherwise it fails the state.
 */
using System;
using System.Threading;
using static IXMETRA.Timer;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Alerts;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.TTPState;
using Page = Lorlerix.Device.Generic.UI.DialogPage;

namespace Lorlerix.LD6.StateMachine
{
	public class DriveDetectionState : LD6State
	{
		private static DriveDetectionState instance = new DriveDetectionState();
		public static DriveDetectionState Instance { get { return instance; } }
		private DriveDetectionState() : base("Detecting Writable Drive") { }

		protected override void OnExecute(Machine stateMachine)
		{
			// Checking before sleeping means a drive that is already present causes no delay. The
			// executing thread blocks for at most 20 seconds.
			for (int i = 0; i < 10; ++i)
			{
				if (HaveD)
				{
					break;
				}
				Thread.Sleep(TimeSpan.FromSeconds(2));
			}
			if (HaveD)
			{
				ld6.Config = Infrastructure.ConfigurationDB.TheConfigurationDB;
				ld6.ChangeStateAsync(SaveLastSettingsState.Instance);
			}
			else
			{
				ld6.StateFailed("No writable drive detected");
			}
		}
	}
}
