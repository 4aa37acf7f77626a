/*
 * Initialises every device add-in and then every menu add-in against the shared add-in host, then
 * moves to the firmware version check whether or not any add-in failed.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.HostViews;

namespace Lorlerix.LD6.StateMachine.DevmanState
{
	public class InitialiseAddinsState : LD6State
	{
		private static InitialiseAddinsState instance = new InitialiseAddinsState();
		
		private InitialiseAddinsState() : base("Initialising Device Addins", CheckFirmwareVersions.Instance) { }

		public static InitialiseAddinsState Instance
		{
			get { return InitialiseAddinsState.instance; }
		}

		protected override void OnExecute(Machine stateMachine)
		{
			this.InitialiseAddins(ld6.DeviceManager.DeviceLst);
			this.InitialiseAddins(ld6.DeviceManager.MenuLst);
			ld6.ChangeStateAsync(CheckFirmwareVersions.Instance);
		}

		/// <summary>
		/// An add-in that throws is logged as critical and reported, then the loop carries on, so
		/// one failing add-in does not stop the rest.
		/// </summary>
		private void InitialiseAddins(List<DeviceHostView> addins)
		{
			foreach (DeviceHostView addin in addins)
			{
				ld6.UpdateStatus(this.Name + ": " + addin.DevType);

				try
				{
					addin.Initialize(ld6.AddinHost);
				}
				catch (Exception ex)
				{
					String report = "Error initialising " + addin.DevType + ":\r\n" + ex.Message;
					// The logged copy drops the line break so it stays on one line; the reported
					// detail keeps it.
					ld6.Log(this, report.Replace("\r\n",""), API.Logging.EventType.Critical);
					ld6.ReportDetail(report);
				}

				// Let message processing occur between devices in case a device model resets
				// here with new commands.
				System.Threading.Thread.Sleep(200);
			}
		}
	}
}
