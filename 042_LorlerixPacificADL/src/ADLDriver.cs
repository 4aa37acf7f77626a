/*
 * Runs a PacificADL correction device either in-process (direct mode) or through a remote proxy,
 * and exposes its correction-device, UHF-link and commissioner interfaces the same way in both
 * modes. Start chooses the mode, builds the objects and registers Cycle with the shared timer. In
 * direct mode the device is also offered to remote clients through a telegram stub on a server
 * socket, and a logger set records its UHF stream. Whichever controller finishes initialising
 * raises this class's Initialised event.
 */
using System;
using System.IO;
using System.Windows.Forms;

using IXMETRA.IO;

using Lorlerix.API.Logging;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.Device.PacificADL;
using Lorlerix.API.Tools;

namespace Lorlerix.PacificADL
{
	/// <summary>The PacificADL driver</summary>
	class ADLDriver
	{
		// Event

		public event EventHandler	Initialised;

		// Members (private)

		private Lorlerix.Device.PacificADL.PacificADL	adlDirect		= null;
		private RemoteADLStub		adlStub			= null;
		private RemoteADLProxy		adlRemote		= null;

		private StandardDevice		remoteControlStandardDevice	= null;
		private TelegramDevice		remoteControlTelegramDevice	= null;

		private CorrectionDeviceLogger	logger		= null;
		private LoggerSetStub		loggerStub		= null;

		private IXMETRA.Timer			timer			= null;

		// Constructor

		public ADLDriver ( IXMETRA.Timer timer )
		{
			this.timer = timer;
		}

		// Methods

		public void Start ( RunMode mode )
		{
			// Start may run only once; after any start one of these fields is set, so a second
			// call throws.
			if (adlDirect != null || adlRemote != null)
				throw new InvalidOperationException("Driver already started");

			if (mode == RunMode.Direct)
				SetupDirect();
			else
				SetupRemote(timer);

			// Cycle is registered in both modes but does work only in direct mode; the remote
			// proxy was handed the timer in its constructor.
			timer.AddCycle(new EventHandler(Cycle));
		}

		public ICorrectionDeviceConfig CorrectionDevice
		{
			// These properties depend on Start having run; in remote mode they come from the proxy
			// and its DataLink and Commissioner members.
			get { return (adlDirect != null ? (ICorrectionDeviceConfig)adlDirect : adlRemote); }
		}

		public IUHFDataLinkConfig UHFLink
		{
			get { return (adlDirect != null ? (IUHFDataLinkConfig)adlDirect : adlRemote.DataLink); }
		}

		public ICommissioner Commissioner
		{
			get { return (adlDirect != null ? (ICommissioner)adlDirect : adlRemote.Commissioner); }
		}

		// Private methods

		private void SetupDirect ( )
		{
			adlDirect							= new Lorlerix.Device.PacificADL.PacificADL(1000);

			adlDirect.Initialised				+= new EventHandler(ControllerInitialised);

			adlDirect.WatchdogHeartbeat			= TimeSpan.FromSeconds(1);
			adlDirect.WatchdogThresholds.Update(60,60,300);

			adlDirect.EventLogger				= EventLogger.TheEventLog;
			adlDirect.LogSource					= Settings.App.LogSource;

			string	stationsPath				= Settings.App.StationsPath;
			// The station database is optional: if the file is absent, StationsDB is simply not
			// assigned.
			if (File.Exists(stationsPath))
			{
				StdStationDatabase stations		= new StdStationDatabase(stationsPath);
				adlDirect.StationsDB			= stations;
			}

			StdConnectivity	connectivity		= new StdConnectivity(Settings.App.HostName, Settings.App.ControlPort, Settings.App.Data1Port, 0);

			// The controller is started before the remote-control socket and stub are created, so
			// the stub wraps a device that is already running.
			adlDirect.StartController(connectivity);

			remoteControlStandardDevice			= new StandardDevice();
			remoteControlStandardDevice .SetServerSocket(Settings.App.RemotePort);

			remoteControlTelegramDevice			= new TelegramDevice();
			remoteControlTelegramDevice.Device	= remoteControlStandardDevice;

			// The stub exposes the single adlDirect instance to remote clients as all three
			// interfaces, over the telegram device listening on RemotePort.
			adlStub								= new RemoteADLStub();
			adlStub.TelegramDevice				= remoteControlTelegramDevice;
			adlStub.CorrectionDevice			= adlDirect;
			adlStub.UHFDataLink					= adlDirect;
			adlStub.Commissioner				= adlDirect;

			logger								= new CorrectionDeviceLogger(timer);
			logger.CorrectionDevice				= adlDirect;
			// The UHF stream is read from localhost on Data1Port, the same port given to the
			// controller's connectivity.
			logger.AddStream(LogStreams.UHF, "localhost", (short)Settings.App.Data1Port);

			loggerStub							= new LoggerSetStub(timer);
			loggerStub.SetToDefault((short)(Settings.App.LoggingPort));
			loggerStub.LoggerSet				= logger;
		}

		private void SetupRemote ( IXMETRA.Timer timer )
		{
			adlRemote				= new RemoteADLProxy(timer, Settings.App.RemoteName, Settings.App.RemotePort);
			adlRemote.Initialised	+= new System.EventHandler(ControllerInitialised);
		}

		private void Cycle ( object sender, EventArgs args )
		{
			if (adlDirect != null)
			{
				// Per tick the device cycles first, then the stub, then the socket device.
				adlDirect.Cycle();
				adlStub.Cycle(sender, args);
				remoteControlStandardDevice.Cycle();
			}
		}

		private void ControllerInitialised ( object sender, EventArgs args )
		{
			// Copying the delegate first keeps it from turning null between the check and the call
			// if a handler unsubscribes meanwhile.
			EventHandler handler = this.Initialised;
			if (handler != null)
				handler(sender, args);
		}
	}
}
