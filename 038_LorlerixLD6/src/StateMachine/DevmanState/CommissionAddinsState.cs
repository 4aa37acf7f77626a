/*
 * Sends each loaded device its commissioning script, pausing between devices, then writes a
 * timestamped marker file and moves on to ensuring the algorithms INI, the same state the base
 * constructor is given as the failure target.
 */
using System;
using System.IO;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.HostViews;
using Lorlerix.LD6.Infrastructure;
using System.Threading;

namespace Lorlerix.LD6.StateMachine.DevmanState
{
	public class CommissionAddinsState : LD6State
	{
		private static CommissionAddinsState instance = new CommissionAddinsState();

		private CommissionAddinsState() : base("Commissioning Addins", AlgoState.EnsureAlgorithmsINIState.Instance) { }

		public static CommissionAddinsState Instance
		{
			get { return CommissionAddinsState.instance; }
		}

		protected override void OnExecute(Machine stateMachine)
		{
			foreach (DeviceHostView device in ld6.DeviceManager.DeviceLst)
			{
				ld6.UpdateStatus(this.Name + ": " + device.DevType);

				device.SendCommissioningScript(true);

				// Let message processing occur between devices
				Thread.Sleep(200);
			}

			// The "s" format writes a sortable local time stamp into the marker text.
			File.WriteAllText(Settings.App.CommissioningMarker, "Last commissioned at " + DateTime.Now.ToString("s"));

            ld6.ChangeStateAsync(AlgoState.EnsureAlgorithmsINIState.Instance);
		}
	}
}
