/*
 * Wires a receiver controller to its control and data sockets, a logger and a watchdog, and keeps
 * a status code that reflects connection, data flow and which kinds of observation data are
 * current. Socket bytes, controller observation events and connection changes update watchDogFlags
 * and the status. Cycle, registered on the timer, runs the sockets, ages out the position and
 * measurement flags, and republishes the status at a fixed interval. The almanac is read from a
 * file at construction and written back each time it changes; the other public members forward to
 * the controller.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Description of Oem6App.
	/// </summary>
	public class Oem6App : IOem6App
	{
		/// <summary>
		/// Indexed by status code; from index 2 the index is 2 plus the flag bits, e.g. position 1
		/// plus ephemeris 8 gives 11, "POSN+EPHEM", and all four flags give 17, the last entry.
		/// </summary>
		private static readonly string[] StatusStrings = { 
			"Not Connected",
			"No Data",
			"No Obs",
			"POSN",
			"MEAS",
			"POSN+MEAS",
			"ALM",
			"POSN+ALM",
			"MEAS+ALM",
			"POSN+MEAS+ALM",
			"EPHEM",
			"POSN+EPHEM",
			"MEAS+EPHEM",
			"POSN+MEAS+EPHEM",
			"ALM+EPHEM",
			"POSN+ALM+EPHEM",
			"MEAS+ALM+EPHEM",
			"POSN+MEAS+ALM+EPHEM",
		};
		/// <summary>
		/// Only the first three codes are named; higher codes are formed as NoObs plus
		/// watchDogFlags.
		/// </summary>
		private enum StatusCode
		{
			NotConnected = 0,
			NoData = 1,
			NoObs = 2,
		}

		private const int ObsStart = (int)StatusCode.NoObs;
		const ushort PositionFlag = 1;
		const ushort MeasurementFlag = 2;
		const ushort AlmanacFlag = 4;
		const ushort EphemerisFlag = 8;

		private Oem6Controller controller;

		private IXMETRA.IO.CheckedClientSocketDevice controlSocket;
		private IXMETRA.IO.CheckedClientSocketDevice dataSocket;
		private IXMETRA.IO.CheckedClientSocketDevice nmeaSocket;
		private GNSSLogger logger;
		private LoggerSetStub loggerStub;

		/// <summary>
		/// Send times are the last watchdog publish; msWatchDogData is the time of the last
		/// received bytes and stays 0 until the first bytes arrive.
		/// </summary>
		private double msWatchDogSendInterval;
		private double msWatchDogSend;
		private double msWatchDogData;
		private double msWatchDogDataInterval;
		private StatusCode statusCode;
		private WatchDogBase watchDog;
		private ushort watchDogFlags;

		/// <summary>
		/// Position and measurement flags are cleared once these intervals pass without a new
		/// event.
		/// </summary>
		private double msPositionTimeOutInterval;
		private double msMeasTimeOutInterval;

		private double msPositionReceived;
		private double msMeasReceived;

		private String almanacPath;
		private static String logSource = "GNSS Oem6";

		public Oem6App(IXMETRA.Timer timer, Settings settings)
		{
			almanacPath = @".\almanac.data";

			//Control Socket
			controlSocket = new IXMETRA.IO.CheckedClientSocketDevice(settings.HostName, settings.HostPort);
			controlSocket.OnBytes += OnBytes;
			controlSocket.IsOpenChanged += OnConnectionChanged;
			
			//Controller
			controller = new Oem6Controller(timer, settings);
			controller.OutputLorlerixPositionService = settings.OutputLorlerixPositionService;
			controller.Device = this.controlSocket;
			
			//Data Socket
			bool caseTCPDevice2 = !String.IsNullOrEmpty(settings.Data2PortName);
			bool caseTCPListener = settings.Data2Listener;
			// The data socket is made only when a second port name or the listener option is set;
			// otherwise dataSocket stays null and later code checks for that.
			if (caseTCPListener || caseTCPDevice2 )
			{
				dataSocket = new IXMETRA.IO.CheckedClientSocketDevice(settings.HostName, settings.Data2Port);
				dataSocket.OnBytes += OnBytes;
				dataSocket.IsOpenChanged += OnConnectionChanged;
				controller.ConfigureDataDevice(dataSocket, settings.Data2PortName, caseTCPDevice2, caseTCPListener);
			}

			//Logger
			logger = new Lorlerix.API.Logging.GNSSLogger(timer);
			logger.GNSS = this.controller;
			// The logger receives raw bytes from the data socket only.
			if (dataSocket != null) dataSocket.OnBytes += logger.LiveBytesInput;
			loggerStub = new LoggerSetStub(timer);
			loggerStub.SetToDefault(settings.LoggingPort);
			loggerStub.LoggerSet = this.logger;

			timer.AddCycle(Cycle);
			controller.Observation.PositionReceived += PositionReceived;
			controller.Observation.MeasChanged += MeasChanged;
			controller.Observation.GPSEphemerisChanged += EphemerisChanged;
			controller.Observation.AlmanacChanged += AlmanacChanged;

			msPositionTimeOutInterval = 5000.0;
			msMeasTimeOutInterval = 5000.0;

			// -1 marks that no position or measurement has been received yet.
			msPositionReceived = -1.0;
			msMeasReceived = -1.0;

			//Watchdog
			msWatchDogSend = 0;
			msWatchDogSendInterval = 500;
			msWatchDogData = 0;
			// The setting is in seconds, e.g. 10 gives 10000 ms.
			msWatchDogDataInterval = settings.WatchDogDataTimeout * 1000;
			statusCode = StatusCode.NotConnected;
			this.watchDogFlags = 0;

			logSource = settings.LogSource;

			// watchDog and almanacPath must be set before LoadAlmanac, which reads that file and
			// then calls OnAlmanacChanged on the observation.
			watchDog = new WatchDogBase(true);
			watchDog.SetStatusCodes(StatusStrings);

			almanacPath = settings.AlmanacPath;
			this.LoadAlmanac();
		}

		private void OnBytes(IXMETRA.IO.Bytes bytes)
		{
			// The first bytes after a data timeout move the status from NoData to NoObs; every
			// call records the arrival time for the data timeout.
			if (statusCode == StatusCode.NoData)
			{
				//clear "no data" status
				SetStatusCode(StatusCode.NoObs);
			}
			msWatchDogData = IXMETRA.Timer.AgeMS;
		}
		
		private void AlmanacChanged(object sender, EventArgs e)
		{
			watchDogFlags |= AlmanacFlag;
			// Status is NoObs plus the flags, e.g. flags 4 give code 6, "ALM".
			this.SetStatusCode((StatusCode)(ObsStart + this.watchDogFlags));
			
			// The almanac file is rewritten on every change.
			this.SaveAlmanac();
		}

		private void EphemerisChanged(object sender, System.EventArgs e)
		{
			watchDogFlags |= EphemerisFlag;
			this.SetStatusCode((StatusCode)(ObsStart + this.watchDogFlags));
		}

		private void MeasChanged(IGNSSMeasSet meas)
		{
			// Only GPS, GLONASS and Galileo measurement counts set the flag.
			if ((meas.GPS.All.Count > 0 ) || (meas.Glonass.All.Count > 0) || (meas.Galileo.All.Count > 0))
			{
				watchDogFlags |= MeasurementFlag;
				this.SetStatusCode((StatusCode)(ObsStart + this.watchDogFlags));
				this.msMeasReceived = Timer.AgeMS;
			}
		}

		private void PositionReceived(IPosition position)
		{
			watchDogFlags |= PositionFlag;
			this.SetStatusCode((StatusCode)(ObsStart + this.watchDogFlags));
			this.msPositionReceived = Timer.AgeMS;
		}
		

		private void Cycle(object sender, EventArgs args)
		{
			controlSocket.Cycle();
			if (dataSocket != null)
			{
				dataSocket.Cycle();
			}

			double age = Timer.AgeMS;
			// Flags are cleared here, but the status changes only at the next periodic publish.
			if ((age - this.msPositionReceived) > this.msPositionTimeOutInterval)
				watchDogFlags &= unchecked( (byte)~PositionFlag );			

			if ((age - this.msMeasReceived) > this.msMeasTimeOutInterval)
				watchDogFlags &= unchecked( (byte)~MeasurementFlag );			

			if (age - msWatchDogSend > msWatchDogSendInterval)
			{
				// Only while connected with data, ephemeris for more than 2 satellites or almanac
				// for more than 5 sets its flag, and the status is rebuilt from the flags and
				// republished even if unchanged.
				if ( (int)statusCode >= (int)StatusCode.NoObs)
				{
					if ( this.controller.Observation.GPSEphemeris.NmrSV > 2 )
						watchDogFlags |= EphemerisFlag;
					if ( this.controller.Observation.Almanac.SV.NmrSV > 5 )
						watchDogFlags |= AlmanacFlag;
					statusCode = StatusCode.NoObs + watchDogFlags;
				}
				watchDog.SetStatus((ushort)statusCode);
				msWatchDogSend = Timer.AgeMS;
			}

			// The data timeout applies only after bytes have arrived once; it clears the flags,
			// reports NoData and restarts the timer, so it fires again one interval later if data
			// stays away.
			if ((msWatchDogData > 0) && (age - msWatchDogData > msWatchDogDataInterval))
			{
				watchDogFlags = 0;
				SetStatusCode(StatusCode.NoData);

				msWatchDogData = Timer.AgeMS;
			}
		}

		private void OnConnectionChanged(object sender, EventArgs args)
		{
			watchDogFlags = 0;
			// Counts as connected only when the control socket is open and, if a data socket
			// exists, that one too.
			if (controlSocket.IsOpen && ((dataSocket == null) || dataSocket.IsOpen))
				SetStatusCode(StatusCode.NoData);
			else
				SetStatusCode(StatusCode.NotConnected);
		}

		private void SetStatusCode(StatusCode code)
		{
			// Publishes only on a change and restarts the send timer, so the periodic publish in
			// Cycle does not follow right after.
			if (statusCode == code) return; // No change
			statusCode = code;
			
			// Report
			watchDog.SetStatus((ushort)statusCode);
			
			// Reset the message delay
			msWatchDogSend = Timer.AgeMS;
		}

		public void RequestAlmanac()
		{
			controller.RequestAlmanac();
		}

		public void RequestEphemeris()
		{
			controller.RequestEphemerides();
		}

		public void RequestVersion()
		{
			controller.RequestVersion();
		}

		/// <summary>
		/// Subscriptions are passed straight through to the controller's event.
		/// </summary>
		public event ParserBlockHandler BlockOut
		{
			add { controller.BlockOut += value; }
			remove { controller.BlockOut -= value; }
		}

		public void SetSNRMask(Double snrMask)
		{
			controller.SetSNRMask(snrMask);
		}
		public void SetPrecision(int precision)
		{
			controller.SetPrecision(precision);
		}
		public void SetPvtElevMask(Degree elevMask)
		{
			controller.SetPvtElevMask(elevMask);
		}
		public void SetTrackingElevMask(Degree elevMask)
		{
			controller.SetTrackingElevMask(elevMask);
		}
		public void SetPSRElevMask(Degree psrElevMask)
		{
			controller.SetPSRElevMask(psrElevMask);
		}
		public void SetPPPElevMask(Degree pppElevMask)
		{
			controller.SetPPPElevMask(pppElevMask);
		}

		public void SendAscii(string msg, string desc, int ident)
		{
			controller.SendAscii(msg, desc, ident);
		}

		public void UpdatePort(string port, Oem6Ports ports)
		{
			controller.UpdatePort(port, ports);
		}

		public void UpdatePPSParams(IPPSParameters pps)
		{
			controller.UpdatePPSParams(pps);
		}
		
		#region IOem6App Members
		public Oem6Controller Controller
		{
			get
			{
				return this.controller;
			}
		}

		public IOemSixModuleInformation Module
		{
			get
			{
				return this.controller.Module;
			}
		}

		/// <summary>
		/// Explicit implementation so IGNSSDevice callers get the same module information.
		/// </summary>
		IModuleInformation IGNSSDevice.Module
		{
			get
			{
				return this.controller.Module;
			}
		}

		public IPosition Position
		{
			get
			{
				return this.controller.Observation.Position;
			}
		}

		IControlViewer IGNSSDevice.Control
		{
			get
			{
				return this.controller.Control;
			}
		}

		public IControl Control
		{
			get
			{
				return this.controller.Control;
			}
		}

		public IObservation Observation
		{
			get
			{
				return this.controller.Observation;
			}
		}

		public IDeviceDirect DeviceDirect
		{
			get
			{
				return this.controller.DeviceDirect;
			}
		}

		public IWatchDog WatchDog
		{
			get
			{
				return this.watchDog;
			}
		}

		#endregion
		
		#region Private Methods
		
		private void LoadAlmanac()
		{
			if (File.Exists(almanacPath))
			{
				try
				{
					using (Stream stream = File.OpenRead(almanacPath))
					{
						OrderedBinaryReader reader = new OrderedBinaryReader(stream);
						controller.Observation.Almanac.ReadFrom(reader);
					}
					((Observation)(this.controller.Observation)).OnAlmanacChanged();
				}
				catch (Exception exception)
				{
					Log("Caught exception", exception.ToString(), EventType.Error);
				}
			}
		}
		
		private void SaveAlmanac()
		{
			try
			{
				using (Stream stream = File.Open(almanacPath, FileMode.OpenOrCreate, FileAccess.Write))
				{
					OrderedBinaryWriter writer = new OrderedBinaryWriter(stream);
					controller.Observation.Almanac.WriteTo(writer);
				}
			}
			catch (Exception exception)
			{
				Log("Caught exception", exception.ToString(), EventType.Error);
			}
		}
		
		/// <summary>
		/// Writes to the event log under logSource, which is static and so holds the value from the
		/// latest constructed instance, and to the trace output.
		/// </summary>
		public static void Log(string message, object detail, EventType eventType)
		{
			EventLogger.TheEventLog.ReportEvent(logSource, message, detail.ToString(), eventType);
			System.Diagnostics.Trace.WriteLine(String.Format("Oem6 LOG: {0} = {1} - {2} ", eventType, message, detail));
		}
		#endregion

		#region IOem6App Specific interface
		public Oem6Device Oem6Device
		{
			get { return controller.Oem6Device; }
		}
		#endregion
		
	}
}
