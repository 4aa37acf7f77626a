/*
 * Writes the data logger's input configuration from the detected modules, then moves to
 * LoadAddinsState. ConfigureLogger keys modules by device type, with GNSS keyed by model as well.
 * It adds one input per module in the deviceOrderingInLogger order, then external RTCM inputs
 * numbered from 1 until a mapping is missing. The result is written to the XML path from the
 * logger settings; any exception is logged and does not stop the state change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Logger;
using Lorlerix.Utils;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.TTP;
using Code = Lorlerix.Device.TTP.Code;
using Page = Lorlerix.Device.Generic.UI.DialogPage;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.LD6.StateMachine
{
	public class UpdateConfigurationFilesState : LD6State
	{
		private static UpdateConfigurationFilesState instance = new UpdateConfigurationFilesState();
		public static UpdateConfigurationFilesState Instance
		{
			get { return instance; }
		}
		/// <summary>
		/// The array order sets the order of inputs in the logger config. Modules whose key is not
		/// listed get no input.
		/// </summary>
		private static string[] deviceOrderingInLogger = new string[]{ 
			"GNSS" + DeviceModel.INTERNAL,
			"GNSS" + DeviceModel.EXTERNAL, 
			DeviceType.LBAND.ToString(),
			DeviceType.HF.ToString(),
			DeviceType.MF.ToString(),
			DeviceType.UHF.ToString(),
			DeviceType.NAV.ToString(),
			DeviceType.PRCU.ToString(), 
			DeviceType.BGAN.ToString(), 
			DeviceType.IDHWIC.ToString() 
		};

		/// <summary>
		/// Number of RTCM stream indices used by each device. index advances by these only when
		/// that device's input was added.
		/// </summary>
		private static Dictionary<string, int> rtcmPorts = new Dictionary<string, int>(){
			{ "LBAND", 2 },
			{ "MF", 1 },
			{ "UHF", 1 },
			{ "HF", 1 }
		};
		private UpdateConfigurationFilesState()
			: base("Updating configurations", LoadAddinsState.Instance)
		{
		}

		public int AddinCount { get; private set; }
		protected override void OnExecute(Machine stateMachine)
		{
			ConfigureLogger();

			ld6.ChangeStateAsync(LoadAddinsState.Instance);
		}
		private void ConfigureLogger()
		{
			try
			{
				// Prepare configuration
				Logger.Config cfg = new Logger.Config();
				Dictionary<string, Code.Module> modules = new Dictionary<string, Code.Module>();
				for (ModuleIterator iter = new ModuleIterator(TTP.TheModules); iter.CurrentModule != null; iter.Increment())
				{
					string key = iter.CurrentModule.DeviceType.ToString();
					// GNSS keys get the model appended, to match the "GNSS" entries in
					// deviceOrderingInLogger. A later module with the same key replaces an earlier
					// one.
					if (key.StartsWith("GNSS"))
					{
						key = "GNSS" + iter.CurrentModule.DeviceModel;
					}
					modules[key] = iter.CurrentModule;
				}
				// RTCM data streams start at 101
				int index = 101;
				foreach (string deviceName in deviceOrderingInLogger)
				{
					Code.Module module;
					if (modules.TryGetValue(deviceName, out module))
					{
						InputConfig input = null;
						// The first InputLogging mapping is used. A module without one is reported
						// rather than added.
						foreach (DevicePortMapping mapping in DevicePortMapping.PortMappings[module.DeviceType])
						{
							if (mapping.DevicePort == DevicePort.InputLogging)
							{
								input = new InputConfig();
								input.Host = "localhost";
								input.Port = mapping.TcpPort;
								input.Name = module.DeviceType.ToString() + " " + module.DeviceModel.ToString();
								if (module.DeviceType.ToString().StartsWith("GNSS"))
								{
									input.Mode = InputMode.GNSS;
								}
								else
								{
									input.Mode = InputMode.TTP;
								}
								break;
							}
						}
						if (input != null)
						{
							cfg.Add(input);
							int reserved;
							if (rtcmPorts.TryGetValue(deviceName, out reserved))
							{
								// With LBAND and HF inputs added, index becomes 101 + 2 + 1 = 104,
								// so the first external RTCM input gets stream 104 and the next
								// gets 105.
								index += reserved;
							}
						}
						else
						{
							ld6.Log(this, "No logging defined for module " + module.DeviceType.ToString(), EventType.Debug);
							ld6.ReportDetail("No logging defined for module " + module.DeviceType.ToString());
						}
					}
				}
				// External RTCM inputs
				for (int instance = 1; true; instance++)
				{
					// The loop stops at the first RTCM name whose mapping list yields no entry.
					DataPortMapping mapping = DataPortMapping.PortMappings["RTCM" + instance.ToString()].FirstOrDefault();
					if (mapping == null)
					{
						break;
					}
					InputConfig input = new InputConfig();
					input.Name = "External RTCM input " + instance;
					input.Host = "localhost";
					input.Port = mapping.TcpPort2;
					input.Mode = InputMode.RTCM;
					input.Index = new IXMETRA.Index(0, 107, index++, 0);
					cfg.Add(input);
				}
				// Update logger config
				SimpleConfig config = new SimpleConfig(Infrastructure.Settings.App.LoggerSettingsPath, "Settings");
				// With no ConfigPath setting, nothing is written and the omission is logged.
				string path = config.Read("ConfigPath", null as string);
				if (path != null)
				{
					IXMETRA.Utility.WriteToXML(path, cfg);
				}
				else
				{
					ld6.Log(this, "No logging configuration path defined", EventType.Debug | EventType.Error);
				}
			}
			catch (Exception e)
			{
				ld6.Log(this, "Caught unknown exception configuring logger: " + e.Message, EventType.Debug | EventType.Error);
			}
		}
	}
}
