/*
 * Wraps a Hemisphere SBX4 device controller, wiring it to network connections, a station database,
 * a correction logger and a source of positions. It also reports a three-state connection status
 * to a watchdog. Both constructors run InitCommon first, which builds the controller and registers
 * Cycle on the shared timer; they differ only in where positions come from, an observation event
 * or a GGA network input. Byte and open-state events from the device's IO component set the status
 * code, and Cycle re-sends that code to the watchdog. On the first operating-mode report the saved
 * startup mode and manual channel are applied; after that, mode and channel-0 changes are written
 * back to Settings.
 */
using System;

using IXMETRA.AppDefn;
using IXMETRA.IO;

using Lorlerix.Device.HemisphereSBX4;

using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;

using Hemisphere = Lorlerix.Device.HemisphereSBX4.HemisphereSBX4;

namespace Lorlerix.SBX4
{
    public class SBX4App : ISBX4Proxy
    {
	    #region Construction
        
        public SBX4App(IXMETRA.Timer timer, IConnectivity connections, IObservation observation)
        {
			InitCommon(timer, connections);

            if (observation != null)
            {
                // controller exists only after InitCommon, so this subscription must follow it; a
                // null observation just skips it.
                observation.PositionReceived += controller.UpdatePosition;
            }
        }

        public SBX4App(IXMETRA.Timer timer, IConnectivity connections, IConnectivity ggaInput)
        {
			InitCommon(timer, connections);

            // ggaInput is dereferenced without a check, so a null argument throws here after the
            // controller has already been started.
            controller.StartGGAInput(ggaInput.Host, ggaInput.PrimaryDataPort);
        }

        private void InitCommon(IXMETRA.Timer timer, IConnectivity connections)
        {
            this.timer = timer;

            controller = new Hemisphere(0);

            // Temporary handler that removes itself on its first call, so startup settings are
            // applied once, to whatever mode the device reports first.
            controller.OperatingModeChanged += OnInitialOperatingModeRecieved;
            controller.WatchdogHeartbeat = TimeSpan.FromSeconds(1);
            controller.WatchdogThresholds.Update(30.0, 30.0, 60.0);
            controller.EventLogger = EventLogger.TheEventLog;
            controller.LogSource = Settings.App.LogSource;

            string stationsPath = Settings.App.StationsPath;
            if ( System.IO.File.Exists(stationsPath) )
            {
                StdStationDatabase db = new StdStationDatabase(stationsPath);
                controller.StationsDB = db;
            }

            controller.StartController(connections);

            controller.IOComponent.Device.OnBytes += OnBytes;
            controller.IOComponent.Device.IsOpenChanged += OnConnectionChanged;

            ConfigureLogger();

            // want minimal delay on initial update
            msWatchDogInterval = 500.0;
            msWatchDogLastSet = 0.0;
            statusCode = StatusCode.NotConnected;
            watchDog = new WatchDogBase(true);
            watchDog.SetStatusCodes(StatusStrings);

            timer.AddCycle(Cycle);
        }

        private void ConfigureLogger()
        {
            logger = new CorrectionDeviceLogger(timer);
            logger.CorrectionDevice = controller;

            logger.AddStream(LogStreams.MF, "localhost", Settings.App.Data1Port);

            loggerStub = new LoggerSetStub(timer);
            loggerStub.SetToDefault(Settings.App.LoggingPort);
            loggerStub.LoggerSet = logger;
        }

        #endregion

        #region Properties

        public ICorrectionDeviceConfig CorrectionDeviceConfig
        {
             get {  return controller; }
        }

        public IWatchDog WatchDog
        {
            get { return controller.WatchDog; }
        }

        #endregion

        #region Update Handlers

        private void OnInitialOperatingModeRecieved()
        {
			// this method only called once
            controller.OperatingModeChanged -= OnInitialOperatingModeRecieved;

            if (controller.OperatingMode != Settings.App.StartupMode)
            {
                controller.OperatingMode = Settings.App.StartupMode;
            } 

            if (controller.OperatingMode == "MANUAL")
            {
                // Tolerance check, for example: active 283.4 against saved 283.5 differs by 0.1
                // and leaves the channel alone unless the bitrate differs, while 283.8 differs by
                // 0.3 and triggers an update.
                if ( Math.Abs(controller.ActiveChannel.Frequency - Settings.App.CurrentFrequency) > 0.2 
                        || controller.ActiveChannel.TransmissionRate != Settings.App.CurrentBitrate )
                {
                    // Builds the new channel from the active one, so only frequency and rate are
                    // set from Settings.
                    StdChannel chan = new StdChannel(controller.ActiveChannel);
                    chan.Frequency = Settings.App.CurrentFrequency;
                    chan.TransmissionRate = Settings.App.CurrentBitrate;
                    controller.UpdateChannel(chan);
                }
            }

            // Attached only after the startup values are applied, so changes made above are not
            // routed through these handlers.
            controller.OperatingModeChanged += OnOperatingModeChanged;
            controller.ChannelChanged += OnChannelChanged;
        }

        private void OnOperatingModeChanged()
        {
            Settings.App.StartupMode = controller.OperatingMode;
        }

        private void OnChannelChanged(int index)
        {
            // Only channel index 0 is persisted; changes reported for any other index are ignored.
            if ( index == 0 )
            {
                Settings.App.CurrentBitrate = controller.ActiveChannel.TransmissionRate;
                Settings.App.CurrentFrequency = controller.ActiveChannel.Frequency;
            }
        }

        private void OnConnectionChanged(object sender, EventArgs args)
        {
            if (controller.IOComponent.Device.IsOpen)
            {
                SetStatusCode(StatusCode.NoData);
            }
            else
            {
                SetStatusCode(StatusCode.NotConnected);
            }
        }

        private void OnBytes(IXMETRA.IO.Bytes bytes)
        {
            // Called for every chunk of incoming bytes; the check skips SetStatusCode once the
            // status is already Data.
            if ( statusCode != StatusCode.Data )
            {
                SetStatusCode(StatusCode.Data);
            }
        }

        private void SetStatusCode(StatusCode code)
        {
            // A repeated code returns early, so neither the watchdog is re-sent nor the refresh
            // time reset.
            if ( statusCode == code )
            {
                return;
            }

            statusCode = code;
            // The enum's numeric value is passed to the watchdog as a ushort.
            watchDog.SetStatus(unchecked((ushort)statusCode));
            msWatchDogLastSet = IXMETRA.Timer.AgeMS;
        }

        #endregion

        #region Cycle

        private void Cycle(Object sender, EventArgs args)
        {
            controller.Cycle();

            double msSinceSet = IXMETRA.Timer.AgeMS - msWatchDogLastSet;

            // Refresh example: with a 500 ms interval and the last send at 1000 ms, a cycle at
            // 1600 ms gives 600 and re-sends. A negative difference also re-sends. Because
            // msWatchDogLastSet starts at 0, the first send happens once AgeMS passes 500.
            if ( msSinceSet > msWatchDogInterval || msSinceSet < 0.0 )
            {
                watchDog.SetStatus(unchecked((ushort)statusCode));
                msWatchDogLastSet = IXMETRA.Timer.AgeMS;
            }
        }

        #endregion

        #region Members

        private IXMETRA.Timer timer;
        private CorrectionDeviceLogger logger;
        private LoggerSetStub loggerStub;
        private Hemisphere controller;

        private double msWatchDogInterval;
        private double msWatchDogLastSet;
        private StatusCode statusCode;
        private WatchDogBase watchDog;
        
        /// <summary>
        /// The labels given to the watchdog in InitCommon, one for each of the three codes this
        /// class sets.
        /// </summary>
        private static readonly string[] StatusStrings = { "Not Connected", "No Data", "Data"};

        #endregion
    } // class SBX4App
}
