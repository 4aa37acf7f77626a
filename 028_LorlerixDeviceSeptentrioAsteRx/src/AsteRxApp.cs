/*
 * Wires one receiver connection together: a control socket and an optional second data socket feed
 * bytes to an AsteRxController, a GNSS logger and a data-arrival watchdog, while the controller's
 * observation events drive a status code published through a WatchDogBase. The status code is
 * ObsStart plus a bit set of position, measurement, almanac and ephemeris flags, so it indexes
 * StatusStrings directly. Cycle, driven by the timer, polls both sockets, lets flags expire and
 * re-sends the status. The almanac is loaded from a file at construction and written back whenever
 * it changes, and most remaining members forward to the controller.
 */
using System;
using System.IO;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using System.Runtime.Remoting.Messaging;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// This class interconnects the other classes of the API.
    /// </summary>
    public class AsteRxApp : IAsteRxApp
    {
        public AsteRxDevice AsteRxDevice { get { return controller.AsteRxDevice; } }

        public IModuleInformation Module { get { return controller.Module; } }

        public IPosition Position { get { return controller.Observation.Position; } }

        public IControl Control { get { return controller.Control; } }

        IControlViewer IGNSSDevice.Control { get { return controller.Control; } }

        /// <summary>
        /// Offset from the flag bits to the status code: with no flags the code is 2 (NoObs), and
        /// position plus measurement (1|2 = 3) gives 5, which is "POSN+MEAS" in StatusStrings.
        /// </summary>
        private const Int32 ObsStart = 2;
        private AsteRxController controller;
        private CheckedClientSocketDevice controlSocket;
        private CheckedClientSocketDevice dataSocket;
        private Lorlerix.API.Logging.GNSSLogger logger;
        private LoggerSetStub loggerStub;
        private double msWatchDogSendInterval;
        private double msWatchDogSend;
        /// <summary>
        /// Timer ages in ms of the last status send and the last received byte. Zero for
        /// msWatchDogData means no byte has arrived yet, which keeps the data timeout in Cycle from
        /// firing.
        /// </summary>
        private double msWatchDogData;
        /// <summary>
        /// Only the three states before any observation are named; higher values come from casting
        /// ObsStart plus flags, and the ordering makes comparisons such as &gt;= NoObs mean
        /// connected and receiving data.
        /// </summary>
        private enum StatusCode
        {
            NotConnected,
            NoData,
            NoObs,
        }
        private double msWatchDogDataInterval;
        private StatusCode statusCode;
        private WatchDogBase watchDog;
        /// <summary>
        /// Indexed by the status code: entries 0 to 2 match the named states, and entry 2 plus
        /// flags spells out the set flags, so all 16 flag combinations need entries, 18 in total.
        /// </summary>
        private readonly static string[] StatusStrings = {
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
            "POSN+MEAS+ALM+EPHEM" };

        public AsteRxApp(IXMETRA.Timer timer, Settings settings)
        {
            almanacPath = "";

            controlSocket = new CheckedClientSocketDevice(settings.HostName, settings.HostPort);
            controlSocket.OnBytes += new BytesHandler(OnBytes);
            controlSocket.IsOpenChanged += new EventHandler(OnConnectionChanged);

            controller = new AsteRxController(timer, settings);

            controller.OutputLorlerixPositionService = settings.OutputLorlerixPositionService;
            controller.Device = controlSocket;

            // A named data port means the controller configures the second port and the logger
            // reads from the data socket. The listener flag alone opens the data socket but leaves
            // the logger on the control socket.
            bool configure = !String.IsNullOrEmpty(settings.Data2PortName);
            bool listener = settings.Data2Listener;

            if (listener || configure)
            {
                // dataSocket stays null when neither option is set, which Cycle and
                // OnConnectionChanged check for.
                dataSocket = new CheckedClientSocketDevice(settings.HostName, settings.Data2Port);
                dataSocket.OnBytes += new BytesHandler(OnBytes);
                dataSocket.IsOpenChanged += new EventHandler(OnConnectionChanged);

                controller.ConfigureDataDevice(dataSocket, settings.Data2PortName, configure, listener);
            }

            logger = new GNSSLogger(timer);
            logger.GNSS = controller;

            if (configure)
                dataSocket.OnBytes += new BytesHandler(logger.LiveBytesInput);
            else
                controlSocket.OnBytes += new BytesHandler(logger.LiveBytesInput);

            loggerStub = new LoggerSetStub(timer);
            loggerStub.SetToDefault(settings.LoggingPort);
            loggerStub.LoggerSet = logger;

            // Socket polling and watchdog ageing happen only as often as this timer cycles.
            timer.AddCycle(new EventHandler(Cycle));

            if (settings.PollForData)
                controller.PollAlmEph();

            controller.GetRAIMLevels();

            // WatchDog stuff

            controller.Observation.PositionReceived += new PositionHandler(PositionReceived);
            controller.Observation.MeasChanged += new GNSSMeasSetHandler(MeasChanged);
            controller.Observation.GPSEphemerisChanged += new EventHandler(EphemerisChanged);
            controller.Observation.AlmanacChanged += new EventHandler(AlmanacChanged);

            msPositionTimeOutInterval = 5000;
            msMeasTimeOutInterval = 5000;
            // Both timeouts are 5000 ms. -1 marks no event yet; with the flags at zero, the expiry
            // check in Cycle then has nothing to clear.
            msPositionReceived = -1;
            msMeasReceived = -1;

            msWatchDogSend = 0;
            msWatchDogSendInterval = 500;

            msWatchDogData = 0;
            // The setting is in seconds, so a value of 10 becomes 10000 ms.
            msWatchDogDataInterval = settings.WatchDogDataTimeout * 1000;

            statusCode = StatusCode.NotConnected;
            watchDogFlags = 0;

            logSource = settings.LogSource;

            watchDog = new WatchDogBase(true);
            watchDog.SetStatusCodes(StatusStrings);

            // Almanac Saving / Loading

            almanacPath = settings.AlmanacPath;

            // Runs after the almanac path is read and the watchdog state is set up, since a
            // successful load announces an almanac change through the observation.
            LoadAlmanac();
        }

        #region WatchDog

        /// <summary>
        /// Handles bytes from both sockets. Any byte lifts NoData to NoObs, leaves every other
        /// state untouched, and restarts the data timeout.
        /// </summary>
        private void OnBytes(Bytes bytes)
        {
            if (statusCode == StatusCode.NoData)
                SetStatusCode(StatusCode.NoObs);

            msWatchDogData = IXMETRA.Timer.AgeMS;
        }

        void AlmanacChanged(object sender, EventArgs e)
        {
            watchDogFlags |= AlmanacFlag;

            // The almanac flag changes the status only once data is flowing. In NotConnected or
            // NoData the flag is kept for a later recompute.
            if (statusCode >= StatusCode.NoObs)
                SetStatusCode((StatusCode)(ObsStart + watchDogFlags));

            // Every almanac change event rewrites the almanac file.
            SaveAlmanac();
        }

        void EphemerisChanged(object sender, EventArgs e)
        {
            watchDogFlags |= EphemerisFlag;
            SetStatusCode((StatusCode)(ObsStart + watchDogFlags));
        }

        private void MeasChanged(IGNSSMeasSet meas)
        {
            // Empty measurement sets are ignored, so the measurement flag and its timestamp
            // refresh only when at least one GPS or GLONASS measurement is present.
            if ((meas.GPS.All.Count > 0) || (meas.Glonass.All.Count > 0))
            {
                watchDogFlags |= MeasurementFlag;
                SetStatusCode((StatusCode)(ObsStart + watchDogFlags));
                msMeasReceived = IXMETRA.Timer.AgeMS;
            }
        }

        private void PositionReceived(IPosition position)
        {
            watchDogFlags |= PositionFlag;
            SetStatusCode((StatusCode)(ObsStart + watchDogFlags));
            msPositionReceived = IXMETRA.Timer.AgeMS;
        }

        private const ushort PositionFlag = 1;
        private const ushort MeasurementFlag = 2;
        private const ushort AlmanacFlag = 4;
        private const ushort EphemerisFlag = 8;

        private ushort watchDogFlags;

        private double msPositionTimeOutInterval;
        private double msMeasTimeOutInterval;
        private double msPositionReceived;
        private double msMeasReceived;

        /// <summary>
        /// Each tick polls the sockets, then checks four timers against one timer age: position
        /// flag expiry, measurement flag expiry, the periodic status send and the data timeout. A
        /// negative elapsed time means the stored timestamp is ahead of the timer age, so it is
        /// reset instead of being treated as expired.
        /// </summary>
        private void Cycle(object sender, EventArgs args)
        {
            controlSocket.Cycle();
            if (dataSocket != null)
                dataSocket.Cycle();

            double time = IXMETRA.Timer.AgeMS;

            double elapsed = time - msPositionReceived;
            if (elapsed < 0)
            {
                msPositionReceived = IXMETRA.Timer.AgeMS;
            }
            else if (elapsed > msPositionTimeOutInterval)
            {
                // Clearing a flag does not publish anything; the lowered code goes out at the next
                // periodic send.
                watchDogFlags &= unchecked((byte)~PositionFlag);
            }

            elapsed = time - msMeasReceived;
            if (elapsed < 0)
            {
                msMeasReceived = IXMETRA.Timer.AgeMS;
            }
            else if (elapsed > msMeasTimeOutInterval)
            {
                watchDogFlags &= unchecked((byte)~MeasurementFlag);
            }


            elapsed = time - msWatchDogSend;
            if (elapsed < 0)
            {
                msWatchDogSend = IXMETRA.Timer.AgeMS;
            }
            else if (elapsed > msWatchDogSendInterval)
            {
                // Ephemeris and almanac flags are also raised from the satellite counts: more than
                // 2 GPS ephemeris satellites or more than 5 almanac satellites. In this class,
                // only a data timeout or a connection change clears them.
                if (statusCode >= StatusCode.NoObs)
                {
                    if (controller.Observation.GPSEphemeris.NmrSV > 2)
                    {
                        watchDogFlags |= EphemerisFlag;
                    }

                    if (controller.Observation.Almanac.SV.NmrSV > 5)
                    {
                        watchDogFlags |= AlmanacFlag;
                    }

                    // Assigned directly rather than through SetStatusCode, because the next line
                    // sends the code even when it is unchanged, which makes this a 500 ms
                    // heartbeat.
                    statusCode = (StatusCode)(ObsStart + watchDogFlags);
                }
                watchDog.SetStatus((UInt16)statusCode);
                msWatchDogSend = IXMETRA.Timer.AgeMS;
            }

            elapsed = time - msWatchDogData;
            if (elapsed < 0)
            {
                msWatchDogData = IXMETRA.Timer.AgeMS;
            }
            else if (msWatchDogData > 0 && elapsed > msWatchDogDataInterval)
            {
                // Fires once per interval of silence after the first byte: all flags drop, the
                // status falls to NoData, and the timestamp is reset so the timeout repeats only
                // after another full interval.
                watchDogFlags = 0;
                SetStatusCode(StatusCode.NoData);
                msWatchDogData = IXMETRA.Timer.AgeMS;
            }
        }

        /// <summary>
        /// Opening or closing either socket drops every flag. The status becomes NoData only when
        /// the control socket and, if present, the data socket are both open.
        /// </summary>
        private void OnConnectionChanged(object sender, EventArgs args)
        {
            watchDogFlags = 0;

            if (controlSocket.IsOpen
                && (dataSocket == null || dataSocket.IsOpen))
            {
                SetStatusCode(StatusCode.NoData);
            }
            else
            {
                SetStatusCode(StatusCode.NotConnected);
            }
        }

        /// <summary>
        /// Publishes only on a real change and restarts the 500 ms send timer, so the heartbeat
        /// does not repeat the same code straight after.
        /// </summary>
        private void SetStatusCode(StatusCode code)
        {
            if (statusCode != code)
            {
                statusCode = code;
                watchDog.SetStatus((UInt16)statusCode);
                msWatchDogSend = IXMETRA.Timer.AgeMS;
            }
        }
        #endregion

        #region IFRM_AQUISITION
        public void RequestAlmanac()
        {
            controller.RequestAlmanac();
        }

        public void RequestEphemeris()
        {
            controller.RequestEphemerides();
        }
        #endregion
        #region IGNSSDevice
        /// <summary>
        /// Implements IGNSSDevice.WatchDog
        /// </summary>
        public IWatchDog WatchDog { get { return watchDog; } }

        private string almanacPath;

        /// <summary>
        /// A missing file is skipped silently. Read errors are logged as warnings and skip the
        /// change notification, which runs only after a full successful read.
        /// </summary>
        private void LoadAlmanac()
        {
            if (File.Exists(almanacPath))
            {
                try
                {
                    using (Stream source = File.OpenRead(almanacPath))
                    {
                        OrderedBinaryReader reader = new OrderedBinaryReader(source);
                        ((IFlattenable)this.controller.Observation.Almanac).ReadFrom(reader);
                    }
                    ((Lorlerix.API.Observation)this.controller.Observation).OnAlmanacChanged();
                }
                catch (Exception e)
                {
                    Log("Caught exception", e, EventType.Warning);
                }
            }
        }

        /// <summary>
        /// Failures are logged as warnings and not rethrown, so an unwritable path does not break
        /// the almanac change handler that calls this.
        /// </summary>
        private void SaveAlmanac()
        {
            try
            {
                using (Stream sink = File.Open(almanacPath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    OrderedBinaryWriter writer = new OrderedBinaryWriter(sink);
                    ((IFlattenable)this.controller.Observation.Almanac).WriteTo(writer);
                }
            }
            catch (Exception e)
            {
                Log("Caught exception", e, EventType.Warning);
            }
        }


        public void SetSNRMask(double snrMask)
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

        public IObservation Observation
        {
            get { return controller.Observation; }
        }

        public IDeviceDirect DeviceDirect
        {
            get { return controller.DeviceDirect; }
        }
        #endregion

        #region LOGGING
        /// <summary>
        /// Static, so the log source from the last constructed instance's settings tags log entries
        /// from every instance; this initial value applies only before the first construction.
        /// </summary>
        private static string logSource = "GNSS AsteRx";
        public static void Log(string message, Object detail, EventType eventType = EventType.ConfigChange)
        {
            EventLogger.TheEventLog.ReportEvent(logSource, message, detail.ToString(), eventType);
            System.Diagnostics.Trace.WriteLine(string.Format("AsteRx LOG: {0} = {1} - {2} ", eventType, message, detail));
        }
        #endregion

        /// <summary>
        /// Subscriptions go straight to the controller, so handlers run wherever the controller
        /// raises its blocks.
        /// </summary>
        public event ParserBlockHandler BlockOut
        {
            add { controller.BlockOut += value; }
            remove { controller.BlockOut -= value;}
        }

        #region Controller Interface used by Telegram Interface

        public AsteRxController Controller
        {
            get { return controller; }
        }

        public void SendAscii(string msg, string desc, int ident)
        {
            controller.SendAscii(msg, desc, ident);
        }

        public void UpdatePort(String port, AsteRxPorts ports)
        {
            controller.UpdatePort(port, ports);
        }

        public void UpdatePPSParams(IPPSParameters pps)
        {
            controller.UpdatePPSParams(pps);
        }
        #endregion
    }
}
