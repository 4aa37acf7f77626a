/*
 * Runs a SolviTix HF/MF correction device in one of two ways, chosen once by Start. Direct mode
 * builds a local controller, serves it to remote clients through a telegram stub on RemotePort,
 * logs its HF stream, and feeds it positions from an observation or from a GGA socket. Any other
 * mode only creates a RemoteHFMF proxy. A single timer cycle drives all the direct-mode
 * components. Initialised events from either controller are forwarded with the controller as
 * sender. CorrectionDevice exposes whichever controller Start created.
 */
using System;
using System.IO;

using IXMETRA.AppDefn.IO;
using IXMETRA.Coord;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.SolviTix;

namespace Lorlerix.SolviTix
{
	/// <summary>The SolviTix HF/MF driver</summary>
	class HFMFDriver
	{
		public event EventHandler Initialised;

		/// <summary>
		/// After Start exactly one of hfmfDirect and hfmfRemote is set. The stub, the logger and
		/// the remote-control devices exist only alongside hfmfDirect.
		/// </summary>
		private Lorlerix.Device.SolviTix.SolviTix hfmfDirect = null;
		private CorrectionDeviceStub hfmfStub = null;
		private RemoteHFMF hfmfRemote = null;

		private StandardDevice remoteControlStandardDevice = null;
		private TelegramDevice remoteControlTelegramDevice = null;

		private CorrectionDeviceLogger logger = null;
		private LoggerSetStub loggerStub = null;

		/// <summary>
		/// The GGA input and parser are created only when no observation was given to the
		/// constructor.
		/// </summary>
		private IOComponent ggaInput = null;
		private NMEAParser ggaParser = null;

		private IXMETRA.Timer timer = null;
		private IObservation observation = null;

		/// <summary>
		/// Positions come from the observation when one is given, else from GGA sentences read
		/// from Settings GGAHost:GGAPort.
		/// </summary>
		public HFMFDriver(IXMETRA.Timer timer, IObservation observation)
		{
			this.timer = timer;
			this.observation = observation;
		}

		public void Start(RunMode mode)
		{
			// Start can succeed once, because either controller field being set makes a second
			// call throw.
			if (hfmfDirect != null || hfmfRemote != null)
				throw new InvalidOperationException("Driver already started");

			// Threaded and Remote both take the remote path; only Direct builds a local
			// controller.
			if (mode == RunMode.Direct)
				SetupDirect();
			else
				SetupRemote();

			// The cycle is registered in both modes, but Cycle does work only when the direct
			// controller exists.
			timer.AddCycle(new EventHandler(Cycle));
		}

		public ICorrectionDeviceConfig CorrectionDevice
		{
			// This is null until Start has run.
			get { return (hfmfDirect != null ? (ICorrectionDeviceConfig)hfmfDirect : hfmfRemote); }
		}

		private void SetupDirect()
		{
			hfmfDirect = new Lorlerix.Device.SolviTix.SolviTix(1000);
			hfmfDirect.Initialised += new EventHandler(ControllerInitialised);

			hfmfDirect.WatchdogHeartbeat = TimeSpan.FromSeconds(1);
			hfmfDirect.WatchdogThresholds.Update(60, 60, 300);

			hfmfDirect.EventLogger = EventLogger.TheEventLog;
			hfmfDirect.LogSource = Settings.App.LogSource;

			if (File.Exists(Settings.App.StationsPath))
				hfmfDirect.StationsDB = new StdStationDatabase(Settings.App.StationsPath);

			// The controller connects to HostName on the control port and Data1Port. The logger
			// below reads the HF stream from that same Data1Port on localhost.
			hfmfDirect.StartController(new Lorlerix.API.Device.StdConnectivity(Settings.App.HostName, Settings.App.ControlPort, Settings.App.Data1Port, 0));

			remoteControlStandardDevice = new StandardDevice();
			remoteControlStandardDevice.SetServerSocket(Settings.App.RemotePort);
			remoteControlTelegramDevice = new TelegramDevice();
			remoteControlTelegramDevice.Device = remoteControlStandardDevice;

			// Remote clients connecting on RemotePort reach hfmfDirect through the stub, which is
			// fed by the telegram device layered on the server socket.
			hfmfStub = new CorrectionDeviceStub();
			hfmfStub.TelegramDevice = remoteControlTelegramDevice;
			hfmfStub.CorrectionDevice = hfmfDirect;

			logger = new CorrectionDeviceLogger(timer);
			logger.CorrectionDevice = hfmfDirect;
			logger.AddStream(LogStreams.HF, "localhost", Settings.App.Data1Port);

			loggerStub = new LoggerSetStub(timer);
			loggerStub.SetToDefault((short)Settings.App.LoggingPort);
			loggerStub.LoggerSet = logger;

			if (observation != null)
			{
				// Observation positions go straight to the controller, and no GGA socket is
				// opened.
				observation.PositionReceived += hfmfDirect.UpdatePosition;
			}
			else
			{
				ggaParser = new NMEAParser();
				ggaParser.MessageDecoded += OnGGA;
				// The GGA input is tied to the controller's thread ID and is cycled from Cycle
				// below.
				ggaInput = new IOComponent(hfmfDirect.ThreadID);
				ggaInput.Param = StandardParam.ClientSocket(Settings.App.GGAHost, Settings.App.GGAPort);
				ggaInput.Receive += new BytesHandler(ggaParser.Parse);
			}
		}

		private void SetupRemote()
		{
			hfmfRemote = new RemoteHFMF(timer, Settings.App.RemoteName, Settings.App.RemotePort);
			hfmfRemote.Initialised += new EventHandler(ControllerInitialised);
		}

		private void OnGGA(IXMETRA.IO.NMEA.IMessage message)
		{
			GGAMessage gga = message as GGAMessage;
			// Sentences without a fix are skipped, and a missing height is passed as 0.
			if (gga != null && gga.HasPosition)
				hfmfDirect.UpdatePosition(new Geog(gga.TheLatitude, gga.TheLongitude, gga.HasHeight ? gga.TheHeight : 0.0));
		}

		private void Cycle(object sender, EventArgs args)
		{
			if (hfmfDirect != null)
			{
				// Each tick cycles the controller first, then the remote stub, the server socket
				// device and the GGA input if it exists.
				hfmfDirect.Cycle();
				hfmfStub.Cycle();
				remoteControlStandardDevice.Cycle();
				if (ggaInput != null)
					ggaInput.Cycle();
			}
		}

		private void ControllerInitialised(object sender, EventArgs args)
		{
			// The handler is copied first, so an unsubscribe between the null test and the call
			// cannot leave a null delegate to invoke.
			EventHandler handler = this.Initialised;
			if (handler != null)
				handler(sender, args);
		}
	}
}
