using System;

using System.Collections.Generic;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.CorrectionDevice;
using IChannel = Lorlerix.API.CorrectionDevice.IChannel;

namespace Lorlerix.Demod
{
    /// <summary>
    /// LBR1 manages:
    /// An embedded StdLBandController;
    /// A DemodulatorStub to make the demodulator remotely controllable;
    /// A DemodLogger to log RTCM corrections from the demodulator;
    /// A LoggerSetStub to remotely control demodulator logging;
    /// A WatchDogStub to expose the watchdog;
    /// The telegram device for the above;
    /// The timer cycle for cyclic action;
    /// The listener socket for the remote interface.
    /// </summary>
    public class LBR1
    {
        /// <summary>
        /// TimerThread ID for AppComponent constructor.
        /// Only the UI or the service can be started.
        /// </summary>
        public const int ThreadID = 102;

        /// <summary>
        /// The L-Band Controller.
        /// </summary>
        private StdLBandController lbr1;
        /// <summary>
        /// Stub for demodulator control.
        /// </summary>
        private DemodulatorStub demodStub;

        /// <summary>
        /// Stub for watchdog access.
        /// </summary>
        private WatchDogStub watchDogStub;

        /// <summary>
        /// Telegram device to support streaming across TCP.
        /// </summary>
        private TelegramDevice teleDevice;

        /// <summary>
        /// The listener socket.
        /// </summary>
        private ServerSocketDevice socket;

        /// <summary>
        /// Logs corrections from the demodulator.
        /// </summary>
        private DemodLogger logger;
        /// <summary>
        /// Stub for demod logging control.
        /// </summary>
        private LoggerSetStub loggerStub;


        /// <summary>
        /// The timer that drives the cyclic action.
        /// </summary>
        private IXMETRA.Timer timer;

        /// <summary>
        /// Initialises the object.
        /// </summary>
        public LBR1()
        {
            // The timer is taken before anything else so the logger and logger stub built in
            // InitStub share the same timer that drives Cycle.
            timer = IXMETRA.Timer.Current;
            // Components must exist before InitStub, which hands lbr1 to the stubs and the logger
            // and reads lbr1.WatchDog.
            InitComponents();
            InitStub();
            // Cycle is registered last, so it never runs against a half-built object whose socket
            // or stubs are still null.
            timer.AddCycle(Cycle);
        }

        /// <summary>
        /// Initialises the application stub.
        /// </summary>
        private void InitStub()
        {
            socket = new ServerSocketDevice(Settings.App.RemotePort);
            socket.ClientsChanged += socket_ClientsChanged;

            // The demodulator stub and the watchdog stub share this one telegram device, so both
            // are reached through the single listener port.
            teleDevice = new TelegramDevice();
            teleDevice.Device = socket;

            demodStub = new DemodulatorStub();
            demodStub.TelegramDevice = teleDevice;
            demodStub.Demodulator = lbr1;

            logger = new DemodLogger(timer);
            logger.Demodulator = lbr1;
            // Two RTCM streams go to the same host and differ only by port.
            logger.AddStream(LogStreams.RTCMa, Settings.App.RTCMHost, Settings.App.RTCM1Port);
            logger.AddStream(LogStreams.RTCMb, Settings.App.RTCMHost, Settings.App.RTCM2Port);
            

            loggerStub = new LoggerSetStub(timer);
            // Defaults are applied before the logger set is attached, so attaching it does not get
            // overwritten by the defaults.
            loggerStub.SetToDefault(Settings.App.LoggingPort);
            loggerStub.LoggerSet = logger;
            

            watchDogStub = new WatchDogStub();
            watchDogStub.TelegramDevice = teleDevice;
            watchDogStub.WatchDog = lbr1.WatchDog;
        }

        private void socket_ClientsChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The cyclic action each timer cycle.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="args">Event arguments.</param>
        public void Cycle(object sender, EventArgs args)
        {
            // Registry pages are cycled first so they act on data published in the previous cycle
            // before the devices update it.
            Lorlerix.Work.Page.Registry.Cycle();

            // The socket is polled before the stub, so telegrams received this cycle can be
            // handled by demodStub in the same cycle.
            socket.Cycle();
            lbr1.Cycle();
            demodStub.Cycle();
        }

        /// <summary>
        /// Initialises all components.
        /// </summary>
        protected void InitComponents()
        {
            // The same factory type is added twice; each Add passes a new instance.
            StdLBandController.Industry.Add(new Device.SeptentrioLBR1.Factory());
            StdLBandController.Industry.Add(new Device.SeptentrioLBR1.Factory());

            // Settings.App is passed for both settings arguments, and ThreadID ties the controller
            // to the timer thread shared with the UI.
            lbr1 = new Device.SeptentrioLBR1.SeptentrioLBR1(ThreadID, Settings.App, Settings.App, 0);

            lbr1.EventLogger = EventLogger.TheEventLog;
            lbr1.LogSource = Settings.App.LogSource;
            // The controller and the event report use the same log source, so entries from both
            // are grouped together.
            EventReport.TheApp = Settings.App.LogSource;

            lbr1.StationsDB = new StdStationDatabase(Settings.App.StationsDBPath);

            lbr1.DemoMode = Settings.App.DemoMode;
            // DemoMode is set before InitStandalone so initialisation sees it.
            lbr1.InitStandalone();

            // The events are subscribed after InitStandalone, so changes raised during
            // initialisation are not handled here.
            IDemodulatorConfig config = lbr1;
            config.ChannelChanged += DemodChannelChanged;
            config.ActiveChannelChanged += DemodActiveChannelChanged;
            config.StationChanged += DemodStationChanged;
        }

        private void DemodStationChanged(string key)
        {
            IStation station = Demodulator.GetStation(key);
            Lorlerix.Work.Page.Registry.OnDataEvent(station);
        }

        private void DemodActiveChannelChanged()
        {
            IChannel channel = Demodulator.ActiveChannel;
            if (channel != null)
            {
                SetControllerCurrentBeam(channel);
            }
        }

        private void DemodChannelChanged(int index)
        {
            // A negative index means no channel and is ignored; for a non-negative index
            // GetChannel is expected to return a channel, since the result is dereferenced without
            // a check.
            if (index < 0) return;
            IChannel channel = Demodulator.GetChannel(index);
            ICollection<IStation> channelStations = channel.AllStations;

            SetControllerStations(channelStations);
            SetControllerCurrentBeam(channel);
        }


        private void SetControllerStations(IEnumerable<IStation> stations)
        {
            // The station list is replaced as a whole, not merged, so stations of the previous
            // channel do not remain.
            lbr1.AllStations.Clear();
            foreach (IStation station in stations)
            {
                // Each station is copied into a StdStation so the controller holds its own
                // configurable copy.
                IStationConfig myStation = new StdStation(station);
                lbr1.AllStations.Add(myStation);
            }
            Lorlerix.Work.Page.Registry.OnDataEvent(lbr1.AllStations);
        }

        private void SetControllerCurrentBeam(IChannel channel)
        {
            BeamList beams = lbr1.AllBeams;
            // The beam takes the full current station list, so SetControllerStations must run
            // first when the channel changes.
            Beam beam = new Beam(lbr1.AllStations, channel.ChannelID);
            // Throws if the channel has no "channelname" entry, because the indexer is used
            // instead of a lookup that tolerates a missing key.
            beam.Name = channel.ChannelExtras["channelname"];
            // A beam with the same channel ID already in the list is kept; the new one is only
            // published, not stored.
            if (!beams.BeamExists(channel.ChannelID))
            {
                beams.Add(beam);
            }
            Lorlerix.Work.Page.Registry.OnDataEvent(beam);
        }

        /// <summary>
        /// The demodulator.
        /// </summary>
        public IDemodulatorConfig Demodulator
        {
            get { return lbr1; }
        }

        public ILBandController LBandController
        {
            get { return lbr1; }
        }

        /// <summary>
        /// The watchdog.
        /// </summary>
        public IWatchDog WatchDog
        {
            get { return lbr1.WatchDog; }
        }

        /// <summary>
        /// Implements a very simple response to the ILBandAccess interface.
        /// </summary>
        class LBandAccess : ILBandAccess, ILBandMessage
        {
            /// <summary>
            /// The time stamp is fixed at construction and not refreshed later.
            /// </summary>
            private DateTime timeStamp;
            private bool enabled;
            private string serviceCode;
            private string newFormatCode;

            private List<int> rtcmMessageTypes;


            /// <summary>
            ///  Constructor for success test.
            /// </summary>
            public LBandAccess()
            {
                timeStamp = DateTime.Now;
            }

            /// <summary>
            /// Constructor for success test.  Non-interface method.
            /// </summary>
            /// <param name="demod">Demodulator interface with access data.</param>
            public LBandAccess(IDemodulatorConfig demod)
            {
                timeStamp = DateTime.Now;
                enabled = demod.AccessEnabled;
                serviceCode = demod.ServiceCode;
                newFormatCode = demod.NewFormatCode;
                // The list is held by reference, so later changes to the demodulator's list show
                // through here.
                rtcmMessageTypes = demod.RTCMMessageTypes;
            }

            /// <summary>
            /// Whether service is enabled.
            /// </summary>
            public bool AccessEnabled
            {
                get { return enabled; }
            }

            /// <summary>
            /// The access code.
            /// </summary>
            public string ServiceCode
            {
                get { return serviceCode; }
            }

            /// <summary>
            /// In later firmwares, this is the accepted message type.
            /// </summary>
            public string NewFormatCode
            {
                get { return newFormatCode; }
            }

            /// <summary>
            /// List of RTCM message types included.
            /// </summary>
            public List<int> RTCMMessageTypes
            {
                get { return rtcmMessageTypes; }
            }

            /// <summary>
            /// An unused property of the ILBandMessage interface.
            /// </summary>
            public string Description
            {
                get { return string.Empty; }
            }

            public DateTime TimeStamp
            {
                get { return timeStamp; }
            }

            public Bytes Content
            {
                // There is no raw message content; callers get null.
                get { return null; }
            }

            public bool IsValid
            {
                get { return true; }
            }
        }
    }
}
