/*
 * Queues and paces text and encoded commands to a receiver whose control port is only learned at
 * runtime. Initialise starts a repeating COM settings request; OnGPSInfo reads the control port
 * from the matching reply, and Cycle then stops that request and asks for receiver identification.
 * Encoded messages wait in one list until the port is known, then move into a byte queue; two
 * timer callbacks each move or send at most one item per tick. Sent commands go back to the tail
 * and are resent each tick until OnGPSInfo sees a reply whose text equals them, except reset
 * commands, which are sent once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lorlerix.API.Device;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;
using System.Text.RegularExpressions;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	//
	// Since units based on the AsteRx v3 baseboard behave differently to NovAtel
	// ones (i.e. separate control and data ports), we need a different class
	//
	public class AsteRxDevice
	{
		public const string GetCOMSettings = "GetCOMSettings";
		public const string GetRAIMLevels = "GetRAIMLevels";
		/// <summary>
		/// Both queues are drained only by the timer callbacks registered here, never directly by
		/// the callers that queue work.
		/// </summary>
		public AsteRxDevice(IXMETRA.Timer _timer)
		{
			timer = _timer;
			messages = new List<AsteRxMessage>();
			bytes = new List<AsteRxMessage>();
			handleMessages = new EventHandler(HandleMessages);
			handleBytes = new EventHandler(HandleBytes);
			timer.AddRepeat(0,1000,handleMessages);
			timer.AddRepeat(500,1000,handleBytes);
			// -1 means no elevation mask has been requested yet; SetupForQC then falls back to 0.
			initPvtElevMask = -1;
			initTrackingElevMask = -1;
		}

        // Make message port information static, so that this information
        // can be available to AsteRx variant packet classes.
        // Only has to be known once...
        public static string ControlPort
        {
            // Stored on Message rather than on this instance, so every device object and packet
            // class shares one control port.
            get { return Message.ControlPort; }
            set { Message.ControlPort = value; }
        }
        public static string DataPort
        {
            get { return Message.DataPort; }
            set { Message.DataPort = value; }
        }
        public static bool PortKnown
        {
            get { return Message.PortKnown; }
        }

		public void Initialise()
		{
			// The null check keeps repeated calls from registering a second repeating port
			// request.
			if (requestPort == null)
			{
				requestPort = new EventHandler(RequestPort);
				timer.AddRepeat(1000,requestPort);
			}
		}

        public void Cycle()
        {
            // This removes the request awaiting port configuration request
            if (requestPort != null && PortKnown)
            {
                // Cycle must be called by the owner after the port reply arrives; until then the
                // COM settings request keeps being queued every tick.
                timer.Remove(requestPort);
                requestPort = null;
                SendAscii("lstInternalFile,Identification", "Request Receiver information", 55);
            }

        }
		public void RequestRAIMLevels()
		{
			SendAscii(GetRAIMLevels, "Get RAIM Levels", 8);
		}
		public void RequestPort(object sender, EventArgs args)
		{
			// Each tick calls this with the same ident, so SendBytes overwrites the queued request
			// instead of adding copies.
			SendAscii(GetCOMSettings,"Get COM Settings",11873);
		}

		public void SendMessage(GPSMessage msg, string desc, int ident)
		{
			// Before the port is known, encoded messages are held back; HandleMessages feeds them
			// in one per tick later.
			if (!PortKnown)
			{
				messages.Add(new AsteRxMessage(msg, desc, ident));
				return;
			}
			SendBytes(msg.Encode(), desc, ident);
		}
		public void SendAscii(string ascii, string desc, int ident)
		{
			int l = ascii.Length;
			// The text must be at least two characters long, because Substring(l - 2) throws for
			// shorter strings. For example "getNMEAPrecision" becomes "getNMEAPrecision\r\n".
			if (ascii.Substring(l - 2) != "\r\n")
			{
				ascii = ascii + "\r\n";
			}
			Bytes bytes = new Bytes(ascii);
			SendBytes(bytes,desc,ident);
		}
		public void SendBytes(Bytes _bytes, string desc, int ident)
		{
			// Duplicate request, replace queued item.
			if (ident != 0x1)
			{
				// Ident 1 always appends. Any other ident, including 0, overwrites a queued
				// command with the same ident in place, so a newer value keeps the older one's
				// position.
				foreach (AsteRxMessage msg in bytes)
				{
					if (msg.Ident == ident)
					{
						msg.Set(_bytes, desc, ident);
						return;
					}
				}
			}
			// New commands go to the tail, so commands queued together are sent in the order
			// they were queued.
			bytes.Add(new AsteRxMessage(_bytes, desc, ident));
		}
		public void HandleMessages(object sender, EventArgs args)
		{
			// process a sendbyte message if queued and
			// port has been determined
			if (messages.Count > 0 && PortKnown)
			{
				AsteRxMessage msg = messages[0];
				// SendMessage runs before RemoveAt; since PortKnown is true here, it encodes the
				// message into the byte queue.
				SendMessage(msg.Message, msg.Desc, msg.Ident);
				messages.RemoveAt(0);
			}
		}
		public void HandleBytes(object sender, EventArgs args)
		{
			// process a send bytes message if queued
			if (bytes.Count > 0)
			{
				AsteRxMessage msg = bytes[0];
				bytes.RemoveAt(0);
				// keep the message queued until a reply removes it,
				// unless it resets the receiver
				if (!reReset.Match(msg.Bytes.DirectString()).Success)
				{
					// Non-reset commands rotate through the queue: with A, B and C queued, ticks
					// send A, B, C, A and so on until replies remove them.
					bytes.Add(msg);
				}
				ActualSendBytes(msg.Bytes, msg.Desc, msg.Ident);
			}
		}
		private void ActualSendBytes(Bytes bytes, string desc, int ident)
		{
			// Copying each event to a local before the null check avoids a handler being removed
			// between the check and the call.
			BytesHandler bytesOut = this.BytesOut;
			if (bytesOut != null)
			{
				bytesOut(bytes);
			}
			MessageHandler messageSent = this.MessageSent;
			if (messageSent != null)
			{
				messageSent(new StdMessage(desc, bytes));
			}
		}
		public event BytesHandler BytesOut;
		public event MessageHandler MessageSent;

		public void OnGPSInfo(GPSInfo info)
		{
			try
			{
				Reply reply = info as Reply;
				if (reply != null)
				{
					string response = reply.Response;
					// Only a reply to GetCOMSettings with at least one line sets the port; its
					// last line minus its final character becomes ControlPort, so a five-character
					// line yields its first four.
					if (string.Compare(response,GetCOMSettings) == 0 &&
						reply.NmrLine > 0)
					{
						string line = reply.GetLine(reply.NmrLine - 1);
						ControlPort = line.Substring(0,line.Length - 1);
					}
				
					// remove from bytes queue any message answered
					// by this reply
					int len = bytes.Count;
					// Iterating backwards lets RemoveAt run without shifting entries not yet
					// checked. The match is exact and case-sensitive against the command text
					// trimmed of its CRLF.
					for (int i = len - 1; i >= 0; i--)
					{
						if (string.Compare(bytes[i].Bytes.DirectString().Trim(), response) == 0)
						{
							bytes.RemoveAt(i);
						}
					}
				}

				// Exceptions below are caught and discarded, so a reply that fails to parse never
				// reaches the caller.
				PVTCartesian pvtCart = info as PVTCartesian;
				if (pvtCart != null)
				{
					nSV = pvtCart.NmrSV;
				}

			}
			catch (Exception)
			{
			}
		}
		
		public void UpdatePort(string port, AsteRxPorts ports)
		{
			StringBuilder options = new StringBuilder();

			// get the list of supported optiond for this port and build command...
			AsteRxPort aport = null;
			// If no port has this ident, or it is not an AsteRxPort, nothing is sent.
			foreach (IPort ip in ports)
			{
				if (ip.Ident == port)
				{
					aport = ip as AsteRxPort;
					break;
				}
			}
			if (aport == null)
			{
				return;
			}
			foreach (IMessageSupport ims in aport)
			{
				if (ims.IsEnabled)
				{
					if (options.Length > 0)
					{
						options.Append("+");
					}
					options.Append(ims.Name);
				}
			}
			// pidnr is the port's last character, e.g. "2" for "COM2"; with GGA and RMC enabled
			// the command becomes "setNMEAOutput,<StreamID>,COM2,GGA+RMC,sec1".
			string pidnr = port.Substring(port.Length -1);
			string optionsworking = (options.Length < 1)?"none":options.ToString();
			string command = "setNMEAOutput,"+aport.StreamID+","+port+","+optionsworking+",sec1\r\n";
			string desc = "Updating NMEA Output on stream "+pidnr;
			AsteRxApp.Log("Requesting port output update", "Port "+port+" - "+optionsworking, EventType.Info);
			// The ident comes from pidnr, so a newer request mapping to the same ident replaces a
			// queued one.
			SendAscii(command, desc, MessageID.SetNMEAConfig(pidnr));
		}
		public void UpdatePPSParams(IPPSParameters pps)
		{
			string interval = pps.Interval.ToString().ToLower();
			// LeadingEdge maps to Low2High and every other polarity to High2Low; a DelayNS of 12.5
			// is written as "12.50".
			string polarity = pps.Polarity == MarkerPolarity.LeadingEdge ? "Low2High" : "High2Low";
			string delayns = string.Format("{0:f2}",pps.DelayNS);
			string alignment = pps.TimingAlignment.ToString();
			string stuff = string.Format("{0},{1},{2},{3}",interval,polarity,delayns,alignment);
			string command = string.Format("setPPSParameters,{0},",stuff);

			AsteRxApp.Log("Requesting PPS settings update", stuff, EventType.Info);
			SendAscii(command, "Set PPS parameters", 103);
		}
		public void RequestEphemerides()
		{
			// These go through SendMessage, so they wait until the control port is known.
			SendMessage(GPSNav.Query, "Request Ephemeris", 9);
			SendMessage(GloNav.Query, "Request Glonass Ephemeris", 10);
		}
		public void RequestAlmanac()
		{
			SendMessage(GPSAlm.Query, "Request Almanac", 11);
			SendMessage(GPSIono.Query, "Request Iono", 14);
			SendMessage(GPSUtc.Query, "Request UTC", 13);
			SendMessage(GloAlm.Query, "Request Glonass Almanac", 12);
		}
		public void SetRTCMAgeLimit(int value)
		{
			// RTCMAge limit is not available as a parameter
		}
		public void SetPvtElevMask(int mask, int zenith)
		{
			// Only the first requested mask is remembered, for SetupForQC; later calls still send
			// but do not change it.
			if (initPvtElevMask < 0)
			{
				initPvtElevMask = mask;
			}
			AsteRxApp.Log("Requested Solution elevation mask change", mask.ToString(), EventType.Info);
			SendAscii("sem, PVT,"+mask.ToString(),"Set Solution Elevation Mask",101);
		}

		public void SetTrackingElevMask(int mask, int zenith)
		{
			if (initTrackingElevMask < 0)
			{
				initTrackingElevMask = mask;
			}
			AsteRxApp.Log("Requested tracking elevation mask change", mask.ToString(), EventType.Info);
			SendAscii("setElevationMask, Tracking,"+mask.ToString(),"Set Tracking Elevation Mask",102);
		}

		public void GetPrecision()
		{
			AsteRxApp.Log("Requested Precision update", "", EventType.Info);
			SendAscii("getNMEAPrecision","Get NMEA Precision",0);
		}
		public void SetPrecision(int precision)
		{
			// Values are clamped to 0..3, so 5 is sent as 3 and -1 as 0.
			if(precision > 3)
				precision = 3;
			if(precision < 0)
				precision = 0;

			AsteRxApp.Log("Requested Precision change", precision, EventType.Info);
			SendAscii("setNMEAPrecision, "+precision.ToString(),"Set NMEA Precision",105);
		}
		public void SetPPPType(PPPSolutionType pppType)
		{
			string pppTypeStr = null;
			// Only LBAS and DLP produce a command; any other type is logged as a warning and
			// nothing is queued.
			switch (pppType)
			{
			case PPPSolutionType.LBAS:
			case PPPSolutionType.DLP:
				pppTypeStr = pppType.ToString().ToUpper();
				break;
			}
			if (pppTypeStr != null)
			{
				AsteRxApp.Log("Requested PPP solution change", pppType, EventType.Info);
				SendAscii("setLBAS1PPPConfig, "+pppTypeStr,"Set PPP type",15);
			}
			else
			{
				AsteRxApp.Log("Invalid PPP solution change request", pppType, EventType.Warning);
			}
		}
		public void SetPVTMode(string mode)
		{
			AsteRxApp.Log("Requested PVT Mode change", mode, EventType.Info);
			SendAscii("setPVTMode, Rover, "+mode,"Set PVT Mode",19);
		}
		public void SetCOM4BaudRate(string baudRate)
		{
			AsteRxApp.Log("Requested COM4 BaudRate change", baudRate, EventType.Info);
			// The value is appended directly, so "115200" gives "baud115200".
			SendAscii("setCOMSettings, COM4, baud"+baudRate,"Set COM4 BaudRate",22);
		}
		public void SetSNRMask(int mask)
		{
			// Clamped to 0..68, so 70 is sent as 68.
			if(mask > 68)
				mask = 68;
			if(mask < 0)
				mask = 0;
			AsteRxApp.Log("Requested SNR mask change", mask.ToString(), EventType.Info);
			SendAscii("setcn0mask,gpsl1ca,"+mask,"Set SNR Mask",106);
		}
		public void SetHDOP(int dop)
		{
		}
		public void SetPDOP(int dop)
		{
		}
		public void Persist()
		{
			// Shares ident 107 with the save in SetupForQC, so only one save stays queued at a
			// time.
			SendAscii("exeCopyConfigFile,Current,Boot","Save Current Setup",107);
		}

		// SBF Streaming control
		public string TrackSVStreamControl
		{
			get { return trackSVOutputStream;}
			set { trackSVOutputStream = value; }
		}
		public string ExtEventStreamControl
		{
			get { return extEventOutputStream;}
			set { extEventOutputStream = value; }
		}
		public void EnableSVTracking()
		{
			// When the port is unknown nothing is sent; the current state is sent later when
			// SetupForQC calls SVTrackingChanged.
			if (PortKnown)
			{
				// Enabling and disabling use the same stream and ident, so the later call replaces
				// the earlier one while queued.
				SendAscii("setSBFOutput,"+trackSVOutputStream+","+ControlPort+",+PVTCartesian,sec1","Enable Position Output",MessageID.SetSBFOutput(trackSVOutputStream));
				AsteRxApp.Log("Enabling SV tracking", "", EventType.Info);
			}
		}
		public void DisableSVTracking()
		{
			if (PortKnown)
			{
				SendAscii("setSBFOutput,"+trackSVOutputStream+","+ControlPort+",-PVTCartesian,sec1","Disable Position Output",MessageID.SetSBFOutput(trackSVOutputStream));
				AsteRxApp.Log("Disabling SV tracking", "", EventType.Info);
			}
		}
		public void EnableExtEvent()
		{
			if (PortKnown)
			{
				SendAscii("setSBFOutput,"+extEventOutputStream+","+ControlPort+",+ExtEvent,OnChange","Enable ExtEvent Output",MessageID.SetSBFOutput(extEventOutputStream));
				AsteRxApp.Log("Enabling external events", "", EventType.Info);
			}
		}
		public void DisableExtEvent()
		{
			if (PortKnown)
			{
				SendAscii("setSBFOutput,"+extEventOutputStream+","+ControlPort+",-ExtEvent,OnChange","Disable ExtEvent Output",MessageID.SetSBFOutput(extEventOutputStream));
				AsteRxApp.Log("Disabling external events", "", EventType.Info);
			}
		}

		public void SetupForQC(object sender, EventArgs args)
		{
			if (PortKnown)
			{
				// The four stream setups use different idents, so all stay queued and are sent in
				// this order on the first pass.
				SendAscii("setSBFOutput,Stream7,"+ControlPort+",PosCovCartesian+DOP+PVTResiduals+RAIMStatistics+EndOfPVT+PVTCartesian,sec1","Set up PVT",MessageID.SetSBFOutput("7"));
				SendAscii("setSBFOutput,Stream9,"+ControlPort+",ReceiverTime,sec1","Initialise Time",MessageID.SetSBFOutput("9"));
				SendAscii("setSBFOutput,Stream8,"+ControlPort+",measepoch+measextra,sec1","Initialise Measurements",MessageID.SetSBFOutput("8"));
				SendAscii("setSBFOutput,Stream10,"+ControlPort+",GLOAlm+GPSAlm+GLONav+GPSNav,OnChange","Initialise Almanac & Ephemeris",MessageID.SetSBFOutput("10"));
				// Falls back to 0 when no mask was requested before, and records that value as the
				// initial mask.
				SetPvtElevMask((initPvtElevMask < 0 ? 0 : initPvtElevMask), 90);
				SetTrackingElevMask((initTrackingElevMask < 0 ? 0 : initTrackingElevMask), 90);
				// Re-sends the current tracking state, which a TrackSVs change made before the
				// port was known could not send.
				SVTrackingChanged();
				SendAscii("exeCopyConfigFile,Current,Boot","Save Current Setup",107);
				if (this.setupForQC != null)
				{
					timer.Remove(setupForQC);
					setupForQC = null;
				}
			}
			else
			{
				// Until the port is known, this method registers itself once as a repeating timer
				// callback and retries each tick.
				if (setupForQC == null)
				{
					setupForQC = new EventHandler(SetupForQC);
					timer.AddRepeat(1000,setupForQC);
				}
			}
		}

		int nSV;

		public bool TrackSVs
		{
			get
			{
				return trackSVs;
			}
			set
			{
				// An unchanged value returns early, so no duplicate enable or disable command is
				// queued.
				if (trackSVs == value)
				{
					return;
				}
				trackSVs = value;
				SVTrackingChanged();
			}
		}
		public void SVTrackingChanged()
		{
			if (trackSVs)
			{
				EnableSVTracking();
			}
			else
			{
				DisableSVTracking();
			}
		}
		public bool ExtEvent
		{
			get
			{
				return extEventOutput;
			}
			set
			{
				if (extEventOutput == value)
				{
					return;
				}
				extEventOutput = value;
				ExtEventOutputChanged();
			}
		}
		private void ExtEventOutputChanged()
		{
			if (extEventOutput)
			{
				EnableExtEvent();
			}
			else
			{
				DisableExtEvent();
			}
		}

		/// <summary>
		/// Tracking defaults to on, so SetupForQC adds PVTCartesian output unless TrackSVs was set
		/// false.
		/// </summary>
		bool trackSVs = true;
		bool extEventOutput = false;
		string trackSVOutputStream = "Stream9";
		string extEventOutputStream = "Stream7";

		EventHandler requestPort;
		EventHandler handleMessages;
		EventHandler handleBytes; 
		EventHandler setupForQC;
		int initPvtElevMask;
		int initTrackingElevMask;

		IXMETRA.Timer timer;

		/// <summary>
		/// Counts deferred encoded messages that have not yet moved to the byte queue.
		/// </summary>
		public int MessagesCount
		{
			get
			{
				if (this.messages != null)
				{
					return this.messages.Count;
				}
                return 0;
			}
		}
		public int BytesMessageCount
		{
			get
			{
				if (this.bytes != null)
				{
					return this.bytes.Count;
				}
				return 0;
			}
		}

		List<AsteRxMessage> messages;
		List<AsteRxMessage> bytes;
        /// <summary>
        /// Any command whose text contains either pattern, in any case, is sent once and not
        /// re-queued by HandleBytes.
        /// </summary>
        static Regex reReset = new Regex("erst|exeResetReceiver",RegexOptions.Multiline | RegexOptions.IgnoreCase);
    }
}
