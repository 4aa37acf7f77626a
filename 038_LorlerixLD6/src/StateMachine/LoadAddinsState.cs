/*
 * Collects model, slot and type for each module the TTP reports, hands that list to the device
 * manager to load add-ins into the current app domain, then moves to ensuring device services;
 * add-in found or missing events update the status meanwhile.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine
{
	public class LoadAddinsState : LD6State
	{
		private static LoadAddinsState instance = new LoadAddinsState();

		private LoadAddinsState() : base("Loading Addins", DevmanState.EnsureDeviceServicesState.Instance) { }

		public static LoadAddinsState Instance
		{
			get { return LoadAddinsState.instance; }
		}

		public int AddinCount { get; private set; }

		protected override void OnExecute(Machine stateMachine)
		{
			List<List<String>> hardwareInfo = new List<List<string>>();
			ModuleIterator i = new ModuleIterator(TTP.TheModules);
			// The iterator marks its end with a null current module, so Increment must run on each
			// pass for the loop to finish.
			while (i.CurrentModule != null)
			{
				List<String> list = new List<String>();
				list.Add(i.CurrentModule.DeviceModel.ToString());
				list.Add(i.CurrentModule.Slot);
				list.Add(i.CurrentModule.DeviceType.ToString());
				hardwareInfo.Add(list);
				i.Increment();
			}
			ld6.DeviceManager.LoadAddins(AppDomain.CurrentDomain, hardwareInfo);
			ld6.ChangeStateAsync(DevmanState.EnsureDeviceServicesState.Instance);
		}

		public override void OnAddinEvent(LD6.AddinUpdate info, string deviceType)
		{
			switch (info)
			{
				case LD6.AddinUpdate.Found:
					ld6.UpdateStatus(String.Format("{0}: {1} addin for {2}", this.Name, "found", deviceType));
					break;
				case LD6.AddinUpdate.Missing:
					// A missing add-in is logged as an error but does not halt loading; other
					// update values are ignored.
					ld6.Log(this, "Missing addin for " + deviceType, API.Logging.EventType.Error);
					ld6.UpdateStatus(String.Format("{0}: addin {1} for {2}", this.Name, "missing", deviceType));
					break;
			}
		}
	}
}
