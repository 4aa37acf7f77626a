/*
 * Shows how the selected COM port is routed and lets the user remove that routing. On load and on
 * each selection change, ShowCOMSetup looks up the port's serial mapping, resolves its TCP port to
 * a device or data mapping, and fills the portData grid with label/value pairs plus line and
 * serial settings. Removing a mapping disables the heartbeat, subscribes Instance_InfoArrived and
 * sends reset commands. The handler then waits for the device's replies before it unsubscribes,
 * redraws and re-enables the heartbeat. The fields carry state from ShowCOMSetup and the click
 * over to that handler.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Practices.Composite.Events;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.HostViews;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.LD6
{
	/// <summary>
	/// Interaction logic for InitialPageView.xaml
	/// </summary>
	public partial class InitialPageView : UserControl
	{
		private InitialPageViewModel model;
		/// <summary>
		/// Set to "RTCM" plus an instance digit when the port carries external RTCM input, so the
		/// removal handler knows which algorithm input to switch off.
		/// </summary>
		private string solutionsData;
		/// <summary>
		/// Serial mapping row for the shown port, or null when the configuration database has none.
		/// </summary>
		private DataSetConfiguration.SerialMappingRow mapping;
		/// <summary>
		/// Device mapping captured at removal time; a CONFIG port makes the handler wait for a
		/// ConfigAccess reply.
		/// </summary>
		private DevicePortMapping configMapping;


		public InitialPageView()
		{
			this.InitializeComponent();
		}

		private void UserControl_Loaded(Object sender, RoutedEventArgs e)
		{
			// Assumes the DataContext is already an InitialPageViewModel when the control loads;
			// the initial port comes from its COM setup.
			this.model = this.DataContext as InitialPageViewModel;
			this.ShowCOMSetup(this.model.COMSetup.COMPort);
		}

		private void UserControl_Unloaded(Object sender, RoutedEventArgs e)
		{
		}

		public event EventHandler newSelection = delegate { };


		private void comport_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			LD6.Instance.EventAggregator.GetEvent<WheelSelectionChangedEvent>().Publish(this.model.ComPort.SelectedItem);
			this.ShowCOMSetup((COMPorts)this.model.ComPort.SelectedItem.Value);
		}

		/// <summary>
		/// Only "Port" is added unless the mapping has a positive TCP port, so an unmapped port
		/// leaves exactly one entry.
		/// </summary>
		private void ShowCOMSetup(COMPorts port)
		{
			var titles = new List<string>();
			var values = new Dictionary<string, object>();

			// Cleared on every redraw so stale removal state never outlives the port it came from.
			this.solutionsData = null;
			this.configMapping = null;
			titles.Add("Port");
			values["Port"] = port;
			var db = ConfigurationDB.TheConfigurationDB;

			Boolean localVetoNext = false;
			this.mapping = db.getSerialMapping().FindByPortNum(port.ToString());
			if (this.mapping != null && this.mapping.TCPPort > 0)
			{
				DevicePortMapping m;
				if ((m = DevicePortMapping.GetPortMapping(this.mapping.TCPPort)) != null)
				{
					titles.Add("Source");
					if (m.DeviceType == DeviceType.MF_BEACON)
					{
						values["Source"] = "MF";
					}
					else
					{
						values["Source"] = m.DeviceType.ToString();
					}

					if (!String.IsNullOrEmpty(m.ServiceName))
					{
						titles.Add("Service");
						values["Service"] = m.ServiceName;
					}

					titles.Add("Data");
					values["Data"] = this.LookupPortName(m);
				}
				else
				{
					DataPortMapping d;
					if ((d = DataPortMapping.GetPortMapping(this.mapping.TCPPort)) != null)
					{
						titles.Add("Source");
						if (d.Data.StartsWith("VerifyQC"))
						{
							values["Source"] = "Verify QC";
						}
						else if (d.Data == "Head.")
						{
							titles.Add("Data");
							values["Source"] = "Gyro In";
							values["Data"] = "HDT/THS";
						}
						else if (d.Data == "XRtcm1")
						{
							titles.Add("Data");
							values["Source"] = "Ext RTCM 1";
							// Takes the last character of the data name, so "XRtcm1" gives
							// "RTCM1".
							this.solutionsData = "RTCM" + d.Data.Substring(d.Data.Length - 1, 1);
							values["Data"] = "Lorlerix";
						}
						else if (d.Data == "XRtcm2")
						{
							titles.Add("Data");
							values["Source"] = "Ext RTCM 2";
							this.solutionsData = "RTCM" + d.Data.Substring(d.Data.Length - 1, 1);
							values["Data"] = "Lorlerix";
						}
					}
					else
					{
						// A TCP port with neither a device nor a data mapping still shows its raw
						// socket number.
						titles.Add("Source");
						titles.Add("Socket");
						values["Source"] = "Unknown";
						values["Socket"] = this.mapping.TCPPort;
					}
				}

				titles.Add("Line");
				titles.Add("Rate");
				values["Line"] = this.GetLineStandard(port);
				values["Rate"] = this.GetComSummary(port);
			}

			this.model.LocalVetoNext = localVetoNext;
			this.portData.LoadDictionary(titles, values, null, null);

			// One entry means only "Port" was set, i.e. no routing, so the notice shows and the
			// remove button hides.
			this.notConfiguredNotice.Visibility = values.Count > 1
				? Visibility.Collapsed
				: Visibility.Visible;
			this.removeMapping.Visibility = values.Count > 1
				? Visibility.Visible
				: Visibility.Collapsed;
		}

		/// <summary>
		/// GetIndex returns -1 for an unknown port; any state other than the three listed also
		/// yields "Unknown".
		/// </summary>
		private string GetLineStandard(COMPorts port)
		{
			var i = TTP.TTP.TheComPorts.GetIndex(port);
			if (i != -1)
			{
				switch (TTP.TTP.TheComPorts[i].ComPortState)
				{
					case COMPortState.RS232:
						return "RS232";
					case COMPortState.RS422:
						return "RS422";
					case COMPortState.TRISTATE:
						return "TRISTATE";
				}
			}

			return "Unknown";
		}

		private string GetComSummary(COMPorts port)
		{
			string baudRate = "";
			string dataBits = "";
			string parity = "";
			string stopBits = "";
			var i = TTP.TTP.TheComPorts.GetIndex(port);
			if (i != -1)
			{
				baudRate = TTP.TTP.TheComPorts[i].BaudRate.ToString();
				// Strips the four-character enum prefix, so BAUD9600 becomes "9600".
				baudRate = baudRate.Substring(4, baudRate.Length - 4);

				dataBits = TTP.TTP.TheComPorts[i].DataBits.ToString();
				dataBits = dataBits.Substring(4, dataBits.ToString().Length - 4);

				parity = TTP.TTP.TheComPorts[i].Parity.ToString();
				// Keeps only the first letter, so NoParity becomes "N".
				parity = parity.Substring(0, 1);

				stopBits = TTP.TTP.TheComPorts[i].StopBits.ToString();
				stopBits = stopBits.Substring(4, stopBits.Length - 4);
			}
			return String.Format("{0} {1}/{2}/{3}", baudRate, dataBits, parity, stopBits);
		}

		private String LookupPortName(DevicePortMapping device)
		{
			// A CONFIG port reports "Config" whatever the device type.
			if (device.DevicePort == DevicePort.CONFIG)
			{
				return "Config";
			}
			switch (device.DeviceType)
			{
				case DeviceType.SEATEAM:
					return (device.DevicePort == DevicePort.PORT_0)
						? "RTCMa"
						: "RTCMb";

				case DeviceType.SEATEAM_NMEA:
				case DeviceType.IMARINEA:
					// Ports 0 to 3 map to their labels; any other port falls back to "NMEAa".
					return (device.DevicePort == DevicePort.PORT_0)
						? "NMEAa"
						: (device.DevicePort == DevicePort.PORT_1)
							? "Raw"
							: (device.DevicePort == DevicePort.PORT_2)
								? "NMEAb"
								: (device.DevicePort == DevicePort.PORT_3)
									? "NMEAc"
									: "NMEAa";

				default:
					return "RTCM";
			}
		}

		private void removeMapping_Click(object sender, RoutedEventArgs e)
		{
			if (this.model.ComPort.SelectedItem != null)
			{
				var m = DialogPage.YesNoWindow(
					"Please confirm",
					"Are you sure you want to remove the I/O routing for " + this.model.ComPort.SelectedItem.Name + "?");
				if (m.ShowDialog() ?? false)
				{
					// Recomputed here because the field was cleared by the last ShowCOMSetup.
					this.configMapping = null;
					if (this.mapping != null && this.mapping.TCPPort > 0)
					{
						this.configMapping = DevicePortMapping.GetPortMapping(this.mapping.TCPPort);
					}

					this.model.LocalActionEnabled = true;
					this.model.LocalVetoNext = false;
					TTP.TTP.Instance.EnableHeartbeat(false);
					// Replies arrive asynchronously; the handler unsubscribes itself once the
					// reset is confirmed.
					TTP.TTP.Instance.InfoArrived += new TTP.TTP.InfoArrivedHandler(Instance_InfoArrived);
					var port = (COMPorts)this.model.ComPort.SelectedItem.Value;
					TTP.TTP.Instance.SetSerialMapping(port);
					// Resets the port to 9600 baud, 8 data bits, no parity, 1 stop bit on RS232.
					TTP.TTP.Instance.SetSerialExt(port, BaudRate.BAUD9600, DataBits.EightDataBits, StopBits.OneStopBits, Parity.NoParity);
					TTP.TTP.Instance.SetSerialLine(port, COMPortState.RS232);
				}
			}
		}

		private void Instance_InfoArrived(ITTPInfo info)
		{
			var mapping = info as SerialMapping;
			if (mapping != null)
			{
				// Replies for other ports are ignored while waiting.
				if (mapping.ComPort != this.model.ComPort.SelectedItem.Value.ToString())
				{
					return;
				}

				// A TCP port of 0 confirms the mapping is gone.
				if (mapping.TCPPort == 0)
				{
					bool resetConfigAccess = true;
					if (this.solutionsData != null)
					{
						AlgorithmsHostView a = null;
						foreach (AlgorithmsHostView _a in DeviceManager.Instance.AlgorithmLst)
						{
							a = _a;
							if (a != null)
								break;
						}

						if (a != null)
						{
							int instance = 0;
							// For "RTCM2" the last digit parses to 2, so external input 2 of the
							// first non-null algorithm view is switched off.
							if (int.TryParse(this.solutionsData.Substring(this.solutionsData.Length - 1, 1), out instance))
							{
								if (this.solutionsData.StartsWith("RTCM"))
								{
									a.SetExternalInput(instance, false, true);
								}
							}
						}
					}
					else if (this.configMapping != null && this.configMapping.DevicePort == DevicePort.CONFIG)
					{
						// A CONFIG device must also close its config access, so finishing is
						// deferred until the ConfigAccess reply below.
						resetConfigAccess = false;
						TTP.TTP.Instance.SetConfigAccess(this.configMapping.DeviceType, false);
					}

					if (resetConfigAccess)
					{
						TTP.TTP.Instance.InfoArrived -= new TTP.TTP.InfoArrivedHandler(Instance_InfoArrived);
						this.ShowCOMSetup((COMPorts)this.model.ComPort.SelectedItem.Value);
						TTP.TTP.Instance.EnableHeartbeat(true);
						this.model.LocalActionEnabled = false;
					}
				}
			}

			if(this.configMapping != null)
			{
				var access = info as ConfigAccess;
				if (access != null && access.DeviceType == this.configMapping.DeviceType.ToString())
				{
					// Only a "closed" reply for the same device type completes the removal.
					if (access.Access == "closed")
					{
						TTP.TTP.Instance.InfoArrived -= new TTP.TTP.InfoArrivedHandler(Instance_InfoArrived);
						this.ShowCOMSetup((COMPorts)this.model.ComPort.SelectedItem.Value);
						TTP.TTP.Instance.EnableHeartbeat(true);
						this.model.LocalActionEnabled = false;
					}
				}
			}
		}
	}
}
