using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// ASCII command side of the receiver. Commands are queued and sent one at a time; the
	/// receiver answers each with "&lt;OK", which acknowledges the command in flight. A command
	/// naming the log it asks for (ackID) is also acknowledged when that log arrives. A command
	/// not acknowledged within ResendInterval stays queued and is sent again in turn.
	/// </summary>
	public class Oem6Device
	{
		public Oem6Device(IXMETRA.Timer _timer)
		{
			commands = new List<Oem6Command>();
			ResendInterval = 1000.0;
			initTrackingElevMask = -1;
		}

		/// <summary>
		/// Port names are shared with the message classes.
		/// </summary>
		public static string ControlPort
		{
			get { return Message.ControlPort; }
			set { Message.ControlPort = value; }
		}
		public static string DataPort
		{
			get { return Message.DataPort; }
			set { Message.DataPort = value; }
		}

		public double ResendInterval { get; set; }

		public event BytesHandler BytesOut;
		public event MessageHandler MessageSent;

		/// <summary>
		/// Commands sent or waiting, not yet acknowledged.
		/// </summary>
		public int BytesMessageCount
		{
			get { return commands.Count; }
		}

		/// <summary>
		/// Sends the next queued command once the one in flight is acknowledged or has waited
		/// ResendInterval.
		/// </summary>
		public void Cycle()
		{
			if (inFlight != null && IXMETRA.Timer.AgeMS - sentAt < ResendInterval)
			{
				return;
			}
			inFlight = null;
			if (commands.Count == 0)
			{
				return;
			}
			Oem6Command cmd = commands[0];
			commands.RemoveAt(0);
			// keep the command queued until it is acknowledged, unless it resets the receiver
			if (!reReset.Match(cmd.Bytes.DirectString()).Success)
			{
				commands.Add(cmd);
				inFlight = cmd;
				sentAt = IXMETRA.Timer.AgeMS;
			}
			ActualSendBytes(cmd.Bytes, cmd.Desc);
		}

		public void SendAscii(string ascii, string desc, int ident)
		{
			SendAscii(ascii, desc, ident, -1);
		}

		public void SendAscii(string ascii, string desc, int ident, int ackID)
		{
			if (!ascii.EndsWith("\r\n"))
			{
				ascii = ascii + "\r\n";
			}
			SendBytes(new Bytes(ascii), desc, ident, ackID);
		}

		/// <summary>
		/// Asks once for the log the message names, e.g. IonUtc gives "LOG IONUTCB ONCE".
		/// </summary>
		public void SendMessage(Message msg, string desc, int ident)
		{
			SendAscii("LOG " + msg.GetType().ToUpper() + "B ONCE", desc, ident);
		}

		public void SendBytes(Bytes bytes, string desc, int ident, int ackID)
		{
			// Duplicate request, replace queued item. Ident 1 and the controller's direct messages (ident 2) are never replaced.
			if (ident != 0x1 && ident != 0x2)
			{
				foreach (Oem6Command cmd in commands)
				{
					if (cmd.Ident == ident)
					{
						cmd.Set(bytes, desc, ident, ackID);
						return;
					}
				}
			}
			commands.Add(new Oem6Command(bytes, desc, ident, ackID));
		}

		private void ActualSendBytes(Bytes bytes, string desc)
		{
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

		/// <summary>
		/// Marks commands acknowledged by a decoded reply or log.
		/// </summary>
		public void OnGPSInfo(GPSInfo info)
		{
			if (info is Oem6Acknowledge)
			{
				if (inFlight != null)
				{
					Acknowledged(inFlight);
				}
				return;
			}
			int ix = Decoder.Type.Find(info.Description);
			int ident = ix >= 0 ? Decoder.Type[ix].Ident : info.InfoID;
			for (int i = commands.Count - 1; i >= 0; i--)
			{
				if (commands[i].AckID >= 0 && commands[i].AckID == ident)
				{
					Acknowledged(commands[i]);
				}
			}
		}

		private void Acknowledged(Oem6Command cmd)
		{
			commands.Remove(cmd);
			if (inFlight == cmd)
			{
				inFlight = null;
			}
			Oem6App.Log("Command acknowledged", cmd.Desc, EventType.Interface);
		}

		public void UpdatePort(string port, Oem6Ports ports)
		{
			Oem6Port oport = ports.Find(port) as Oem6Port;
			if (oport == null)
			{
				return;
			}
			int portIndex = 0;
			for (int i = 0; i < ports.Length; i++)
			{
				if (ports[i].Ident == port) portIndex = i;
			}
			int index = 0;
			StringBuilder enabled = new StringBuilder();
			foreach (IMessageSupportConfig ims in oport.Configs)
			{
				index++;
				if (!ims.IsSupported)
				{
					continue;
				}
				string command;
				if (ims.IsEnabled)
				{
					command = "LOG " + port + " GP" + ims.Name + " " + oport.Interval;
					enabled.Append(ims.Name).Append(' ');
				}
				else
				{
					command = "UNLOG " + port + " GP" + ims.Name;
				}
				SendAscii(command, "Updating NMEA Output on " + port, 1000 + 100 * portIndex + index);
			}
			Oem6App.Log("Requesting port output update", "Port " + port + " - " + enabled.ToString(), EventType.Info);
		}

		public void UpdatePPSParams(IPPSParameters pps)
		{
			string command;
			if (pps.Interval == PPSInterval.Off)
			{
				command = "PPSCONTROL DISABLE";
			}
			else
			{
				string polarity = pps.Polarity == MarkerPolarity.Negative ? "NEGATIVE" : "POSITIVE";
				command = string.Format("PPSCONTROL ENABLE {0} {1:0.0##}", polarity, PPSPeriod(pps.Interval));
			}
			Oem6App.Log("Requesting PPS settings update", command, EventType.Info);
			SendAscii(command, "Set PPS parameters", 103);
		}

		private static double PPSPeriod(PPSInterval interval)
		{
			switch (interval)
			{
			case PPSInterval.msec100: return 0.1;
			case PPSInterval.msec200: return 0.2;
			case PPSInterval.msec500: return 0.5;
			case PPSInterval.sec2: return 2.0;
			case PPSInterval.sec5: return 5.0;
			case PPSInterval.sec10: return 10.0;
			default: return 1.0;
			}
		}

		public void RequestEphemerides()
		{
			SendAscii("LOG GPSEPHEMB ONCE", "Request Ephemeris", 9, GPSEphem.Ident);
			SendAscii("LOG GLOEPHEMERISB ONCE", "Request Glonass Ephemeris", 10, GloEphem.Ident);
		}

		public void RequestAlmanac()
		{
			SendAscii("LOG RAWALMB ONCE", "Request Almanac", 11, RawAlm.Ident);
			SendAscii("LOG IONUTCB ONCE", "Request Iono", 14, IonUtc.Ident);
			SendAscii("LOG GLOALMANACB ONCE", "Request Glonass Almanac", 12, GloAlmanac.Ident);
		}

		public void SetPrecision(int precision)
		{
			if (precision > 9)
				precision = 9;
			if (precision < 0)
				precision = 0;
			Oem6App.Log("Requested Precision change", precision, EventType.Info);
			SendAscii("NMEAFORMAT GGA_LATITUDE %4." + precision + "lf", "Set NMEA Latitude Precision", 105, NMEAFORMAT.Ident);
			SendAscii("NMEAFORMAT GGA_LONGITUDE %5." + precision + "lf", "Set NMEA Longitude Precision", 106, NMEAFORMAT.Ident);
		}

		public void SetPPPType(PPPSolutionType pppType)
		{
			string source = null;
			switch (pppType)
			{
			case PPPSolutionType.Apex:
			case PPPSolutionType.PPPAPEX:
				source = "APEX";
				break;
			case PPPSolutionType.Ultra:
			case PPPSolutionType.PPPULTRA:
				source = "ULTRA";
				break;
			case PPPSolutionType.Lorlerix:
				source = "LORLERIX";
				break;
			case PPPSolutionType.Auto:
				source = "AUTO";
				break;
			}
			if (source != null)
			{
				Oem6App.Log("Requested PPP solution change", pppType, EventType.Info);
				SendAscii("PPPSOURCEB " + source, "Set PPP type", 15);
			}
			else
			{
				Oem6App.Log("Invalid PPP solution change request", pppType, EventType.Warning);
			}
		}

		public void SetDqi(uint dqi)
		{
			Oem6App.Log("Requested DQI change", dqi, EventType.Info);
			SendAscii("GGAQUALITY 1 PPP " + dqi, "Set DQI", 16);
		}

		/// <summary>
		/// mode is "True" to enable SBAS, anything else disables it.
		/// </summary>
		public void SetSBASMode(string mode)
		{
			Oem6App.Log("Requested SBAS mode change", mode, EventType.Info);
			SendAscii("SBASCONTROLB " + (mode == "True" ? "ENABLE" : "DISABLE"), "Set SBAS mode", 18);
		}

		public void SetCom2DataInOut(string inputType)
		{
			Oem6App.Log("Requested COM2 interface mode change", inputType, EventType.Info);
			SendAscii("INTERFACEMODEB COM2 " + inputType, "Set COM2 interface mode", 23);
		}

		public void SetTrackingElevMask(double mask, int zenith)
		{
			if (initTrackingElevMask < 0)
			{
				initTrackingElevMask = mask;
			}
			Oem6App.Log("Requested tracking elevation mask change", mask.ToString(), EventType.Info);
			SendAscii("ELEVATIONCUTOFF ALL " + mask.ToString("0.#"), "Set Tracking Elevation Mask", 102);
		}

		public void SetPSRElevMask(double mask, int zenith)
		{
			Oem6App.Log("Requested DGNSS elevation mask change", mask.ToString(), EventType.Info);
			SendAscii("PSRELEVMASK " + mask.ToString("0.#"), "Set DGNSS Elevation Mask", 104, PSRELEVMASK.Ident);
		}

		public void SetPPPElevMask(double mask, int zenith)
		{
			Oem6App.Log("Requested PPP elevation mask change", mask.ToString(), EventType.Info);
			SendAscii("PPPELEVMASK " + mask.ToString("0.#"), "Set PPP Elevation Mask", 108, PPPELEVMASK.Ident);
		}

		public void SetCOM1BaudRate(string baudRate)
		{
			Oem6App.Log("Requested COM1 BaudRate change", baudRate, EventType.Info);
			SendAscii("SERIALCONFIG COM1 " + baudRate, "Set COM1 BaudRate", 22);
		}

		/// <summary>
		/// local: heading from the receiver's own two antennas.
		/// </summary>
		public void SetHeadingAlignment(bool local)
		{
			Oem6App.Log("Requested heading alignment change", local, EventType.Info);
			SendAscii(local ? "DUALANTENNAALIGN ENABLE 1 1" : "DUALANTENNAALIGN DISABLE", "Set heading alignment", 24);
		}

		public void Persist()
		{
			SendAscii("SAVECONFIG", "Save Current Setup", 107);
		}

		// Log stream names kept from the settings
		public string TrackSVStreamControl
		{
			get { return trackSVOutputStream; }
			set { trackSVOutputStream = value; }
		}
		public string ExtEventStreamControl
		{
			get { return extEventOutputStream; }
			set { extEventOutputStream = value; }
		}

		/// <summary>
		/// Sets up the logs a quality-control run needs on the control port: position, time,
		/// measurements, ephemerides, almanac and ionosphere. It restores the first tracking
		/// elevation mask (0 if none was set) and saves the setup.
		/// </summary>
		public void SetupForQC(object sender, EventArgs args)
		{
			SendAscii("LOG BESTXYZB ONTIME 1", "Set up Position", 30);
			SendAscii("LOG TIMEB ONTIME 1", "Initialise Time", 31);
			SendAscii("LOG RANGEB ONTIME 1", "Initialise Measurements", 32);
			SendAscii("LOG GPSEPHEMB ONCHANGED", "Initialise Ephemeris", 34);
			SendAscii("LOG RAWALMB ONCHANGED", "Initialise Almanac", 36);
			SendAscii("LOG IONUTCB ONCHANGED", "Initialise Iono", 37);
			SetTrackingElevMask((initTrackingElevMask < 0 ? 0 : initTrackingElevMask), 90);
			Persist();
		}

		string trackSVOutputStream = "Stream9";
		string extEventOutputStream = "Stream7";

		double initTrackingElevMask;

		List<Oem6Command> commands;
		Oem6Command inFlight;
		double sentAt;

		/// <summary>
		/// Matches either reset command in any letter case at the start of the text.
		/// </summary>
		static Regex reReset = new Regex("^F?RESET", RegexOptions.IgnoreCase);

		/// <summary>
		/// One queued command: its text, description, queue ident and the ident of the log that
		/// answers it (-1 for none).
		/// </summary>
		class Oem6Command
		{
			public Oem6Command(Bytes bytes, string desc, int ident, int ackID)
			{
				Set(bytes, desc, ident, ackID);
			}

			public void Set(Bytes bytes, string desc, int ident, int ackID)
			{
				Bytes = bytes;
				Desc = desc;
				Ident = ident;
				AckID = ackID;
			}

			public Bytes Bytes;
			public string Desc;
			public int Ident;
			public int AckID;
		}
	}
}
