/*
 * Holds the receiver's configuration values as data items and keeps them in step with the receiver
 * in both directions. When a data item is changed from outside, its wired ChangedFromOutside
 * handler passes the new value to Oem6Controller. Receiver replies come back through the Update*
 * and Confirm* methods, which store values with InternalSetValue and, where updateResponse is
 * true, log the change and call controller.Persist. Port message setups are parsed from reply
 * lines into six Oem6Port objects, and cardIsUpdatingPort keeps those parsed changes from being
 * sent back through UpdatePort. Cycle sends a batch of LOG queries once after construction and
 * again after each Refresh.
 */
using System;
using System.Collections;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;

namespace Lorlerix.Device.VeltaVel
{
	public class Oem6ReceiverControl : IControl, IControlViewer
	{
        #region Private data

		/// <summary>
		/// Compared with the lower-cased port field of a reply, so "NONE" in any case makes
		/// UpdatePorts stop before changing a port.
		/// </summary>
		private const string cNone = "none";

		/// <summary>
		/// Masks start at zero and are overwritten when the receiver reports its values through the
		/// Update methods.
		/// </summary>
		private DataItem<Degree> pvtElevMask;
		private DataItem<Degree> trackingElevMask;
		private DataItem<Degree> psrElevMask;
		private DataItem<Degree> pppElevMask;

		private DataItem<int> snrMask;
		private DataItem<int> precision;
		private NotSupportedDataItem<double>	dopMask;
		
		private NotSupportedDataItem<string> accessCode;
		private DataItem<PPPSolutionType> pppType; 
		private DataItem<string> pvtMode;
		private DataItem<string> sbasMode;
		private DataItem<uint> dqi;
		private DataItem<string> rtkEnabled;
		private DataItem<string>	com1BaudRate;
		private DataItem<string>	com2BaudRate;
		private NotSupportedDataItem<string> com4BaudRate;
		private DataItem<string> com2DataInOut;
		private DataItem<string> rtcmv2Compatibility;
		private DataItem<string> nmeaMsg;
		
		private Oem6Controller controller;
		private Oem6Ports ports;
		private PPSParameters ppsParams;
		
		private DataItem<Degree> headingOffset;
		
		/// <summary>
		/// While false, the next Cycle call sends the query batch; Initialise sets it and Refresh
		/// clears it.
		/// </summary>
		private bool initialised = false;
		/// <summary>
		/// True while port state is being changed from receiver replies, so UpdatePort does not
		/// send those same changes back to the receiver.
		/// </summary>
		private bool cardIsUpdatingPort = false;

		#endregion

		#region Entity management

        /// <summary>
        /// Read by each constructor for pppType's starting value, so a later change affects only
        /// instances created afterwards.
        /// </summary>
        public static PPPSolutionType InitialPPPType { get; set; }
        public static String ControlPortNMEAStream { get; set; }

		/// <summary>
		/// Sets the static defaults before any instance is built: PPP as the starting solution type
		/// and "Stream1" as the control port stream.
		/// </summary>
		static Oem6ReceiverControl()
		{
			InitialPPPType = PPPSolutionType.PPP;
			ControlPortNMEAStream = "Stream1";
		}

		private bool pppSolutionSupported = true;

		/// <summary>
		/// Builds every data item with its default, wires outside-change handlers for part of them,
		/// then creates the port table; nothing is sent to the receiver until the first Cycle.
		/// </summary>
		public Oem6ReceiverControl(Oem6Controller _receiver, Settings settings)
		{
			pvtElevMask = new DataItem<Degree>(Degree.Zero, "°");
			trackingElevMask = new DataItem<Degree>(Degree.Zero, "°");
			psrElevMask = new DataItem<Degree>(Degree.Zero, "°");
			pppElevMask = new DataItem<Degree>(Degree.Zero, "°");
            dopMask = new NotSupportedDataItem<double>();
			snrMask = new DataItem<int>(28, "dB/Hz");
			precision = new DataItem<int>(2);
			accessCode = new NotSupportedDataItem<string>();
            pppType = new DataItem<PPPSolutionType>(InitialPPPType);
			pvtMode = new DataItem<string>("");
			dqi = new DataItem<uint>(2);
			sbasMode = new DataItem<string>("False");
			rtkEnabled = new DataItem<string>("0");
			com2DataInOut = new DataItem<string>("");
			rtcmv2Compatibility = new DataItem<string>("");
			com1BaudRate = new DataItem<string>("");
            com2BaudRate = new DataItem<string>("");
			com4BaudRate = new NotSupportedDataItem<string>();
			nmeaMsg = new DataItem<string>("");
			headingOffset = new DataItem<Degree>(Degree.Zero);

			pvtElevMask.ChangedFromOutside +=new EventHandler(SetPvtElevMask);
			trackingElevMask.ChangedFromOutside +=new EventHandler(SetTrackingElevationMask);
			snrMask.ChangedFromOutside +=new EventHandler(SetSNRMask);
			precision.ChangedFromOutside +=new EventHandler(SetPrecision);
			dqi.ChangedFromOutside +=new EventHandler(SetDqi);
			pppType.ChangedFromOutside +=new EventHandler(SetPPPType);
			com2DataInOut.ChangedFromOutside +=new EventHandler(SetCom2DataInOut);
			rtcmv2Compatibility.ChangedFromOutside +=new EventHandler(SetRTCMv2Compatibility);			
			com1BaudRate.ChangedFromOutside +=new EventHandler(SetCOM1BaudRate);
			com2BaudRate.ChangedFromOutside +=new EventHandler(SetCOM2BaudRate);

			controller = _receiver;

			ppsParams = new PPSParameters();
			// Any PPS parameter change is forwarded whole to the controller.
			ppsParams.ParametersChanged+=new DataUpdateHandler(OnPPSParamsChanged);

            pppSolutionSupported = settings.PPPSolutionSupported;

			CreatePorts();

			// Guarantees the first Cycle call runs Initialise.
			initialised = false;
		}

		private void OnPPSParamsChanged()
		{
			controller.UpdatePPSParams(ppsParams);
		}

		/// <summary>
		/// Builds the six-port table. COM1 to COM3 sit at indexes 1 to 3, so a COM port's trailing
		/// digit equals its index, which ResetPorts relies on when it indexes ports by that digit.
		/// </summary>
		private void CreatePorts()
		{
			ports = new Oem6Ports(6);
			ports.SetPort(0, new Oem6Port("DSK1", "Stream6"));
			ports.SetPort(1, new Oem6Port("COM1", "Stream1"));
			ports.SetPort(2, new Oem6Port("COM2", "Stream2"));
			ports.SetPort(3, new Oem6Port("COM3", "Stream3"));
			ports.SetPort(4, new Oem6Port("USB1", "Stream4"));
			ports.SetPort(5, new Oem6Port("USB2", "Stream5"));

			// All six ports share one handler, which reads the sending port from its sender
			// argument.
			ports[0].Changed+=new EventHandler(UpdatePort);
			ports[1].Changed+=new EventHandler(UpdatePort);
			ports[2].Changed+=new EventHandler(UpdatePort);
			ports[3].Changed+=new EventHandler(UpdatePort);
			ports[4].Changed+=new EventHandler(UpdatePort);
			ports[5].Changed+=new EventHandler(UpdatePort);

		}

		#endregion

		#region Device specific mutators

		/// <summary>
		/// Parses a comma-separated port reply: field 1 is the stream ID, field 2 the port name,
		/// field 3 the '+'-joined message list, and field 4 the interval. Lines with fewer than
		/// five fields are ignored.
		/// </summary>
		public void UpdatePorts(string line, bool updateResponse)
		{
			string[] response = line.Split(new Char[] {','});
			if (response.Length<5) return;

			// The control port, if set and known, becomes the current port before the reply is
			// checked, so this happens even when the method returns early below.
			string id = Message.ControlPort;
			if (!String.IsNullOrEmpty(id))
			{
				IPortConfig port = ports.Find(id);
				if (port != null)
				{
					// force active port to be this port
					ports.Current=port;
				}
			}
			
			string confinePort = response[2].Trim();

			if (confinePort.ToLower()==cNone) return;

			Oem6Port port6 = ports.Find(confinePort) as Oem6Port;

			if (port6==null) return;

			// The stream ID is stored before the port-number check, so a port that fails that
			// check still gets its stream updated.
			port6.StreamID = response[1].Trim();

			// The last character of the port name gives a number; "COM2" gives 2.
			// Only 1 to 3 are accepted, so a port whose name ends in another character is not
			// updated.
			string portIdx = confinePort.Substring(confinePort.Length - 1);
			int portNum = 0;
			StringTo.Int(portIdx, ref portNum);
			if (portNum<1||portNum>3) return;

			// The first character of the field is dropped, not trimmed; for example "XGGA+RMC"
			// becomes "GGA+RMC", which splits into GGA and RMC.
			string portConfig = response[3].Substring(1);

			string[] messages = portConfig.Split(new Char[] {'+'});
			// Kept as a list so the second pass can test membership by name.
			ArrayList settings = new ArrayList(messages);

			// Set before any message flag changes, because those changes can raise the port's
			// Changed event and UpdatePort must not echo them to the receiver.
			cardIsUpdatingPort = true;

			// First pass enables each listed message the port knows; unknown names are skipped.
			foreach (string setting in settings)
			{
				IMessageSupportConfig message = port6.Find(setting);
				if (message != null) message.IsEnabled = true;
			}

			// Second pass disables supported, enabled messages missing from the list. For example,
			// if GGA and RMC were enabled and the reply lists only GGA, RMC is turned off.
			// Matching is by exact name.
			foreach (IMessageSupportConfig message in port6.Configs)
			{
				if (message.IsSupported && message.IsEnabled)
				{
					if (!settings.Contains(message.Name))
					{
						message.IsEnabled=false;
					}
				}
			}

			// The interval is set while the flag is still on, so it is not sent back either.
			port6.Interval = response[4].Trim();
			cardIsUpdatingPort = false;
			if (updateResponse)
			{
				Oem6App.Log("Port output updated", "Port " + portIdx + " - " + portConfig, EventType.Interface);
				controller.Persist();
			}
		}

		/// <summary>
		/// Turns one message on or off from a log list entry. A "GP" prefix on the ID is removed,
		/// so "GPGGA" matches a config named "GGA".
		/// </summary>
		public void UpdatePorts(LogList.LL log, bool enabled)
		{
			string port = Convert.ToString(log.port);
			string msgId = Convert.ToString(log.id);
			if (msgId.StartsWith("GP")) msgId = msgId.Substring(2);
			Oem6Port port6 = ports.Find(port) as Oem6Port;
			if (port6 == null) return;

			cardIsUpdatingPort = true;
			string portIdx = port.Substring(port.Length - 1);
			int portNum = 0;
			StringTo.Int(portIdx, ref portNum);
			if (portNum < 1 || portNum > 3) return;
			IMessageSupportConfig message = port6.Find(msgId);
			if (message != null) if (enabled) message.IsEnabled = true; else message.IsEnabled = false;
			cardIsUpdatingPort=false;
		}

		/// <summary>
		/// Disables every message on the port whose name ends in 1 to 3, looked up by index; for
		/// example, "COM2" gives 2 and clears ports[2], which is COM2.
		/// </summary>
		public void ResetPorts(string port)
		{
			string portIdx = port.Substring(port.Length - 1);
			int portNum = 0;
			StringTo.Int(portIdx, ref portNum);
			if (portNum < 1 || portNum > 3) return;
			cardIsUpdatingPort = true;

			foreach (IMessageSupportConfig message in ports[portNum].Configs)
			{
				message.IsEnabled = false;
			}

			cardIsUpdatingPort=false;
		}

		/// <summary>
		/// Parses a space-separated PPS reply: field 1 is the interval, 2 the polarity, 3 the delay
		/// in ns, and 4 the timing alignment. Each value starts from the current setting, so a
		/// field that does not parse keeps its old value.
		/// </summary>
		public void UpdatePPSParams(string replyLine, bool updateResponse)
		{
			string[] response = replyLine.Split(new Char[] {' '});

			if (response.Length<5) return;

			PPSInterval interval = ppsParams.Interval;
			string strInterval = response[1].Trim();
			// The receiver's "disable", in any case, maps to PPSInterval.Off instead of being
			// parsed as an enum name.
			if (strInterval.ToLower()=="disable")
			{
				interval = PPSInterval.Off;
			}
			else
			{
				StringTo.Enumeration(strInterval, ref interval);
			}
			
			MarkerPolarity polarity = ppsParams.Polarity;
			string strPolarity = response[2].Trim();
			// Only POSITIVE or NEGATIVE, in any case, changes the polarity; any other text leaves
			// it as it was.
			if (String.Compare(strPolarity, "POSITIVE", true)==0)
			{
				polarity = MarkerPolarity.POSITIVE;
			}
			else if (String.Compare(strPolarity, "NEGATIVE", true)==0)
			{
				polarity = MarkerPolarity.NEGATIVE;
			}

			double delayNS = ppsParams.DelayNS;
			string strDelayNS = response[3].Trim();
			StringTo.Double(strDelayNS, ref delayNS);

			PPSTimingAlignment timingAlignment = ppsParams.TimingAlignment;
			string strTimingAlignment = response[4].Trim();
			StringTo.Enumeration(strTimingAlignment, ref timingAlignment);

			// All four values are assigned before a single UpdateFromDevice call, so listeners see
			// the finished set.
			ppsParams.Interval = interval;
			ppsParams.Polarity = polarity;
			ppsParams.DelayNS = delayNS;
			ppsParams.TimingAlignment = timingAlignment;
			ppsParams.UpdateFromDevice();

			if (updateResponse)
			{
				Oem6App.Log("PPS settings updated", 
							response[1] + ", " + 
							response[2] + ", " + 
							response[3] + ", " + 
							response[4], 
							EventType.Interface);
				controller.Persist();
			}
		}

		/// <summary>
		/// Meant to be called repeatedly; it does work only when initialised is false.
		/// </summary>
		public void Cycle()
		{
			if (!initialised) Initialise();
		}

		#endregion

		#region Private implementation

		/// <summary>
		/// Queues the receiver log requests and turns echo on, then marks the control initialised
		/// at once, without waiting for any reply.
		/// </summary>
		private void Initialise()
		{
			controller.SendAscii("LOG COM2 BESTXYZB ONTIME 1", "Query XYZ Position", 4, -1);
			controller.SendAscii("LOG COM2 PSRDOP2B ONCHANGED", "Query DOP", 21, DOP.Ident);
			controller.SendAscii("LOG NMEAFORMATB", "Query NMEA Precision", 8, NMEAFORMAT.Ident);
			controller.SendAscii("LOG ELEVATIONCUTOFFB", "Query Elevation Mask data", 5, ElevationCutoff.Ident);
			controller.SendAscii("LOG PSRELEVMASKB", "Query DGNSS Mask data", 6, PSRELEVMASK.Ident);
			controller.SendAscii("LOG PPPELEVMASKB", "Query PPP Mask data", 7, PPPELEVMASK.Ident);
			controller.SendAscii("LOG VERSIONB", "LOG VERSIONB", 3, RxVersion.Ident);
			controller.SendAscii("LOG PPSCONTROLB", "Query PPS Config", 35, PPSControl.Ident);
			controller.SendAscii("LOG SBASCONTROLB", "Query SBAS Config", 20);
			controller.SendAscii("LOG GGAQUALITYB", "Query DQI", 33, GGAQuality.Ident);
			controller.SendAscii("LOG PPPSOURCEB", "Query PPP configuration", 17, PPPControl.Ident);
			controller.SendAscii("ECHO ON", "Turn Echo On", 202, -1);

			initialised = true;
		}

		/// <summary>
		/// Makes the next Cycle resend the whole query batch.
		/// </summary>
		public void Refresh()
		{
			initialised = false;
		}

		public void UpdateNMEAInterval(string port, IPortsConfig ports, string interval)
		{
			controller.UpdateNMEAInterval(port, ports, interval);
		}

		/// <summary>
		/// Forwards the changed port's Ident together with the whole port table, unless the change
		/// came from parsing a receiver reply.
		/// </summary>
		private void UpdatePort(object sender, EventArgs args)
		{
			IPortConfig port = sender as IPortConfig;
			if (!cardIsUpdatingPort) 
				controller.UpdatePort(port.Ident, ports);
		}

		#endregion

        #region Public accessors and mutators

		/// <summary>
		/// Each setting is exposed twice, returning the same object: as IDataItemConfig publicly
		/// and as read-only IDataItem through the explicit IControlViewer member.
		/// </summary>
		public IDataItemConfig<Degree> PvtElevMask
		{
			get { return pvtElevMask; }
		}

        IDataItem<Degree> IControlViewer.PvtElevMask
        {
            get { return pvtElevMask; }
        }

		public IDataItemConfig<Degree> TrackingElevMask
		{
			get { return trackingElevMask; }
		}

        IDataItem<Degree> IControlViewer.TrackingElevMask
        {
            get { return trackingElevMask; }
        }

		public IDataItemConfig<Degree> PSRElevMask
		{
			get { return psrElevMask; }
		}

        IDataItem<Degree> IControlViewer.PSRElevMask
        {
            get { return psrElevMask; }
        }

		public IDataItemConfig<Degree> PPPElevMask
		{
			get { return pppElevMask; }
		}

        IDataItem<Degree> IControlViewer.PPPElevMask
        {
            get { return pppElevMask; }
        }

		public IDataItemConfig<double> DOPMask
		{
			get { return dopMask; }
		}

        IDataItem<double> IControlViewer.DOPMask
        {
            get { return dopMask; }
        }

		public IDataItemConfig<int> SNRMask
		{
			get { return snrMask; }
		}

        IDataItem<int> IControlViewer.SNRMask
        {
            get { return snrMask; }
        }

		public IDataItemConfig<int> Precision
		{
			get
			{
				return precision;
			}
		}

        IDataItem<int> IControlViewer.Precision
        {
            get { return precision; }
        }

		/// <summary>
		/// Reads controller.DeviceDirect on every access rather than caching it.
		/// </summary>
		public IDeviceDirect Device
		{
			get { return controller.DeviceDirect; }
		}

        IDeviceListener IControlViewer.Device
        {
            get { return controller.DeviceDirect; }
        }

		public IObsControl ObsControl
		{
			get { return controller; }
		}

		#endregion

		#region Events

		public event ParserBlockHandler ParserOutput;

		/// <summary>
		/// Raises ParserOutput with the block; with no subscribers the block is dropped.
		/// </summary>
		public void SendParserBlock(ParserBlock block)
		{
			if (ParserOutput!=null) ParserOutput(block);
		}

		#endregion

		public IPortsConfig Port
		{
			get { return ports; }
		}

        IPorts IControlViewer.Port
        {
            get { return ports; }
        }

		public IPPSParametersConfig PPS
		{
			get { return ppsParams; }
		}

        IPPSParameters IControlViewer.PPS
        {
            get { return ppsParams; }
        }

		public IDataItemConfig<string> AccessCode
		{
			get { return accessCode; }
		}

        IDataItem<string> IControlViewer.AccessCode
        {
            get { return accessCode; }
        }

		public IDataItemConfig<PPPSolutionType> PPPType
		{
			get { return pppType; }
		}

        IDataItem<PPPSolutionType> IControlViewer.PPPType
        {
            get { return pppType; }
        }

		public IDataItemConfig<string> PVTMode
		{
			get { return pvtMode; }
		}

        IDataItem<string> IControlViewer.PVTMode
        {
            get { return pvtMode; }
        }

		public IDataItemConfig<uint> DQI
		{
			get { return dqi; }
		}

        IDataItem<uint> IControlViewer.DQI
        {
            get { return dqi; }
        }

		public IDataItemConfig<string> SBASMode
		{
			get { return sbasMode; }
		}

        IDataItem<string> IControlViewer.SBASMode
        {
            get { return sbasMode; }
        }

		public IDataItemConfig<string> RTKEnabled
		{
			get { return rtkEnabled; }
		}

        IDataItem<string> IControlViewer.RTKEnabled
        {
            get { return rtkEnabled; }
        }

		public IDataItemConfig<string> COM1BaudRate
		{
			get { return com1BaudRate; }
		}

        IDataItem<string> IControlViewer.COM1BaudRate
        {
            get { return com1BaudRate; }
        }

		public IDataItemConfig<string> COM2BaudRate
		{
			get { return com2BaudRate; }
		}

        IDataItem<string> IControlViewer.COM2BaudRate
        {
            get { return com2BaudRate; }
        }

		public IDataItemConfig<string> COM4BaudRate
		{
			get { return com4BaudRate; }
		}

        IDataItem<string> IControlViewer.COM4BaudRate
        {
            get { return com4BaudRate; }
        }

		public IDataItemConfig<string> Com2DataInOut
		{
			get { return com2DataInOut; }
		}

        IDataItem<string> IControlViewer.Com2DataInOut
        {
            get { return com2DataInOut; }
        }

		public IDataItemConfig<string> RTCMv2Compatibility
		{
			get { return rtcmv2Compatibility; }
		}

        IDataItem<string> IControlViewer.RTCMv2Compatibility
        {
            get { return rtcmv2Compatibility; }
        }

		public IDataItemConfig<string> NmeaMsg
		{
			get { return nmeaMsg; }
		}

        IDataItem<string> IControlViewer.NmeaMsg
        {
            get { return nmeaMsg; }
        }

		public IDataItemConfig<Degree> HeadOffset
		{
			get { return headingOffset; }
		}

        IDataItem<Degree> IControlViewer.HeadOffset
        {
            get { return headingOffset; }
        }

		/// <summary>
		/// Confirm methods store the value without logging or persisting, unlike the Update
		/// methods.
		/// </summary>
		public void ConfirmPvtElevMask(Degree mask)
		{
			pvtElevMask.InternalSetValue(mask);
		}

		public void ConfirmTrackingElevationMask(Degree mask)
		{
			trackingElevMask.InternalSetValue(mask);
		}

		public void ConfirmPrecision(int value)
		{
			precision.InternalSetValue(value);
		}

		/// <summary>
		/// Outside-change handlers read the item's current value and pass it to the controller; the
		/// item holds the value before the receiver confirms it.
		/// </summary>
		public void SetPvtElevMask(object sender, EventArgs args)
		{
			Degree mask = pvtElevMask.Value;
			controller.SetPvtElevMask(mask);
		}

		public void SetTrackingElevationMask(object sender, EventArgs args) 
		{
			Degree mask = trackingElevMask.Value;
			controller.SetTrackingElevMask(mask);
		}

		public void SetPSRElevationMask(object sender, EventArgs args)
		{
			Degree mask = psrElevMask.Value;
			controller.SetPSRElevMask(mask);
		}

		public void SetPPPElevationMask(object sender, EventArgs args)
		{
			Degree mask = pppElevMask.Value;
			controller.SetPPPElevMask(mask);
		}

		public void SetSNRMask(object sender, EventArgs args)
		{
			controller.SetSNRMask(snrMask.Value);
		}

		public void SetPrecision(object sender, EventArgs args)
		{
			controller.SetPrecision(precision.Value);
		}

		public void SetPPPType(object sender, EventArgs args)
		{
			controller.SetPPPType(pppType.Value);
		}

		public void SetDqi(object sender, EventArgs args)
		{
			controller.SetDqi(dqi.Value);
		}

		/// <summary>
		/// ToString on the stored string passes the same text on.
		/// </summary>
		public void SetSBASMode(object sender, EventArgs args)
		{
			controller.SetSBASMode(sbasMode.Value.ToString());
		}

		public void SetCOM1BaudRate(object sender, EventArgs args)
		{
			controller.SetCOM1BaudRate(com1BaudRate.Value);
		}

		public void SetCOM2BaudRate(object sender, EventArgs args)
		{
			controller.SetCOM2BaudRate(com2BaudRate.Value);
		}

		public void SetCom2DataInOut(object sender, EventArgs args)
		{
			controller.SetCom2DataInOut(com2DataInOut.Value);
		}

		public void SetRTCMv2Compatibility(object sender, EventArgs args)
		{
			controller.SetRTCMv2Compatibility(rtcmv2Compatibility.Value);
		}

		public void UpdateNMEA(string msg)
		{
		}

		/// <summary>
		/// Receiver-driven updates store the value first and then, only when updateResponse is
		/// true, log it and persist the controller.
		/// </summary>
		public void UpdatePvtElevMask(Degree update, bool updateResponse)
		{
			pvtElevMask.InternalSetValue(update);
			if (updateResponse)
			{
				Oem6App.Log("Solution Elevation mask updated", update.ToString(), EventType.Interface);
				controller.Persist();
			}
		}

		public void UpdateTrackingElevMask(Degree update, bool updateResponse)
		{
			trackingElevMask.InternalSetValue(update);
			if (updateResponse)
			{
				Oem6App.Log("Tracking Elevation mask updated", update.ToString(), EventType.Interface);
				controller.Persist();
			}
		}

		/// <summary>
		/// The pseudorange and PPP masks are persisted without a log entry.
		/// </summary>
		public void UpdatePsrElevMask(Degree update, bool updateResponse)
		{
			psrElevMask.InternalSetValue(update);
			if (updateResponse)
			{
				controller.Persist();
			}
		}

		public void UpdatePPPElevMask(Degree update, bool updateResponse)
		{
			pppElevMask.InternalSetValue(update);
			if (updateResponse)
			{
				controller.Persist();
			}
		}

		public void UpdateSNRMask(int update, bool updateResponse)
		{
			snrMask.InternalSetValue(update);
			if (updateResponse)
			{
				Oem6App.Log("SNR mask updated", update.ToString(), EventType.Interface);
				controller.Persist();
			}
		}

		public void UpdatePrecision(int update, bool updateResponse)
		{
			precision.InternalSetValue(update);
			if (updateResponse)
			{
				Oem6App.Log("Precision updated", update.ToString(), EventType.Interface);
				controller.Persist();
			}
		}

		public void UpdatePPPType(PPPSolutionType newType, bool updateResponse)
		{
			pppType.InternalSetValue(newType);
			if (updateResponse)
			{
				Oem6App.Log("PPP solution type updated", newType.ToString(), EventType.Interface);
				controller.Persist();
			}
		}

		public void UpdatePVTMode(string mode, bool updateResponse)
		{
			pvtMode.InternalSetValue(mode);
			if (updateResponse)
			{
				Oem6App.Log("PVT mode updated", mode, EventType.Interface);
				controller.Persist();
			}
		}

		public void UpdateDQI(uint set, bool updateResponse)
		{
			dqi.InternalSetValue(set);
			if (updateResponse)
			{
				Oem6App.Log("DQI updated", set, EventType.Interface);
				controller.Persist();
			}
		}

		public void UpdateSBASMode(string mode, bool updateResponse)
		{
			sbasMode.InternalSetValue(mode);
			if (updateResponse)
			{
				// Only the exact string "True" is logged as ENABLED; anything else is logged as
				// DISABLED, while the stored text stays as given.
				Oem6App.Log("SBAS mode updated", mode=="True"?"ENABLED":"DISABLED", EventType.Interface); 
				controller.Persist();
			}
		}

		/// <summary>
		/// Stored silently, with no log and no persist.
		/// </summary>
		public void UpdateRTKEnabled(string enabled)
		{
			rtkEnabled.InternalSetValue(enabled);
		}

		/// <summary>
		/// Parses a comma-separated baud reply with the port in field 1 and the rate in field 2.
		/// For example, "x,com2,9600" upper-cases to COM2 and stores "9600" in com2BaudRate. Other
		/// ports are ignored.
		/// </summary>
		public void UpdateCOMBaudRate(string line, bool updateResponse)
		{
			string[] response = line.Split(new Char[] {','});

			string comPort = response[1].Trim().ToUpper();

			if (comPort!="COM1" && comPort!="COM2") return;

			string baudRate = response[2].Trim();

			if (comPort=="COM1") com1BaudRate.InternalSetValue(baudRate);
			else if (comPort=="COM2") com2BaudRate.InternalSetValue(baudRate);

			if (updateResponse)
			{
				Oem6App.Log(comPort + " BaudRate updated", baudRate, EventType.Interface);
				controller.Persist();
			}
		}

		/// <summary>
		/// Only logs and persists; the line is not stored in com2DataInOut.
		/// </summary>
		public void UpdateDataInout(string line, bool updateResponse)
		{
			if (updateResponse)
			{
				Oem6App.Log("DataInOut updated", line, EventType.Interface);
				controller.Persist();
			}
		}

		/// <summary>
		/// Like UpdateDataInout, this stores nothing and only logs and persists.
		/// </summary>
		public void UpdateRTCMv2Compatibility(string line, bool updateResponse)
		{
			if (updateResponse)
			{
				Oem6App.Log("RTCMv2 compatibility updated", line, EventType.Interface);
				controller.Persist();
			}
		}

		/// <summary>
		/// The log entry carries no value text.
		/// </summary>
		public void UpdateHeadingOffset(Degree update, bool updateResponse)
		{
			headingOffset.InternalSetValue(update);
			if (updateResponse)
			{
				Oem6App.Log("Heading Offset updated", "", EventType.Interface);
				controller.Persist();
			}
		}
	}
}
