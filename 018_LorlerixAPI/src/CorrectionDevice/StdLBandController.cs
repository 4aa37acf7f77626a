/*
 * Runs one L-band demodulator: a factory builds the driver asynchronously, and beam, station,
 * access and status state changes only when device messages arrive. Cycle must be called
 * regularly; it drives the driver, raises Initialised once the driver reports it, sends status
 * requests while monitoring and refreshes the watchdog. Beams sit in a BeamList and share one
 * StationList. Channel, beam and station setters only send requests to the driver, so their
 * effects show up after the device answers, and every request method does nothing while there is
 * no driver.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// An L-band demodulator controller. InitStandalone takes a driver from the factory in
    /// Industry that matches the settings' control type; requests go to that driver. Messages
    /// from the device come in through OnLBandMessage, which keeps the beams (the channels),
    /// the current beam, the stations, access and status, and reports each change.
    /// </summary>
    public class StdLBandController : IDemodulatorConfig, ILBandController
    {
        /// <summary>
        /// The factories a controller can take its driver from.
        /// </summary>
        public static List<ILBandFactory> Industry = new List<ILBandFactory>();

        /// <summary>
        /// Status requests are repeated at this interval while a monitor runs.
        /// </summary>
        public static TimeSpan MonitorInterval = TimeSpan.FromSeconds(2);

        private static readonly string[] watchDogCodes = { "Not Connected", "Not Initialised", "Data" };

        public event EventHandler Initialised;
        public event DataUpdateHandler ActiveChannelChanged;
        public event IndexedDataUpdateHandler ChannelChanged;
        public event ChannelDeletedHandler ChannelDeleted;
        public event DataUpdateHandler OperatingModeChanged;
        public event KeyedDataUpdateHandler<string> StationChanged;
        public event MessageHandler MessageReceived;
        public event MessageHandler MessageSent;
        public event DataUpdateHandler SignalLockChanged;
        public event DataUpdateHandler FrameSyncChanged;
        public event DataUpdateHandler AccessEnabledChanged;
        public event DataUpdateHandler NewFormatCodeChanged;
        public event DataUpdateHandler RTCMMessageTypesChanged;
        public event DataUpdateHandler ServiceCodeChanged;
        public event DataUpdateHandler GeoGatingModeChanged;
        public event DataUpdateHandler GeoGatingStatusChanged;
        public event LBandMessageHandler LBandMessageReceived;
        public event DataUpdateHandler HardwareInfoChanged;

        protected readonly ILBandSettings settings;
        protected readonly IFileSettings fileSettings;
        protected ILBandDriver driver;
        /// <summary>
        /// Holds the hardware details from demod-info messages and the Slot; this controller's
        /// version change events are passed on to it.
        /// </summary>
        protected ModuleInformation moduleInfo = new ModuleInformation();

        private readonly int id;
        /// <summary>
        /// Beams are looked up by the IDs in device messages; their positions in this list are the
        /// channel indexes reported through ChannelChanged.
        /// </summary>
        private readonly BeamList beams = new BeamList();
        /// <summary>
        /// The single list handed to every new Beam, so a station change here is seen on all beams.
        /// </summary>
        private readonly StationList stations = new StationList();
        /// <summary>
        /// Given every device message and cycled on each Cycle; LBandDataChanged passes it to
        /// subscribers.
        /// </summary>
        private readonly LBandInputData lBandData;
        private readonly WatchDogBase watchDog = new WatchDogBase(true);
        /// <summary>
        /// The last current-channel message, kept even when its beam isn't known yet, so OnBeam can
        /// make that beam current once it appears.
        /// </summary>
        private ILBandCurrentChannel currentChannel;
        private Beam currentBeam;
        private IStationDatabase stationsDB;
        private string operatingMode = "";
        private bool signalLock;
        private bool frameSync;
        private bool accessEnabled;
        private string newFormatCode = "";
        private string serviceCode = "";
        private List<int> rtcmMessageTypes = new List<int>();
        private GeoGatingMode geoGatingMode;
        private GeoGatingStatus geoGatingStatus;
        /// <summary>
        /// Set only by Cycle and never cleared, so Initialised fires at most once per controller.
        /// </summary>
        private bool isInitialised;
        private bool monitoring;
        /// <summary>
        /// Starting at MinValue makes the first Cycle after StartStatusMonitor send a status
        /// request at once.
        /// </summary>
        private DateTime lastMonitorRequest = DateTime.MinValue;

        public StdLBandController(int threadID, ILBandSettings settings, IFileSettings fileSettings, int id)
        {
            this.settings = settings;
            this.fileSettings = fileSettings;
            this.id = id;
            ThreadID = threadID;
            lBandData = new LBandInputData(settings);
            // The watchdog gets its three status codes here, before Cycle starts setting status
            // values.
            watchDog.SetStatusCodes(watchDogCodes);
            // With no log source, Log falls back to Name.
            LogSource = null;
        }

        public int ThreadID { get; private set; }
        public IEventLog EventLogger { get; set; }
        public string LogSource { get; set; }

        /// <summary>
        /// In demo mode no driver is created.
        /// </summary>
        public bool DemoMode { get; set; }

        public string Name
        {
            // For id 3 this gives "L-Band 3".
            get { return "L-Band " + id; }
        }

        #region Driver

        /// <summary>
        /// Asks the factory for the configured control type (the first one when none matches)
        /// to create the driver.
        /// </summary>
        public void InitStandalone()
        {
            // Demo mode or an empty factory list leaves the driver null, so every request method
            // does nothing.
            if (DemoMode || Industry.Count == 0)
            {
                return;
            }
            // Matches the factory name against settings.ControlType; with no settings or no match,
            // the first registered factory is used.
            ILBandFactory factory = Industry.Find(f => settings != null && f.Name == settings.ControlType) ?? Industry[0];
            // The handler is attached before Create, so a factory that completes during Create is
            // still heard.
            factory.CreationComplete += OnDriverCreated;
            factory.Create();
        }

        private void OnDriverCreated(ILBandFactory factory, LBandFactoryResult result)
        {
            // Detached at once, so later completions of the shared factory don't reach this
            // controller again.
            factory.CreationComplete -= OnDriverCreated;
            if (result == null || !result.Succeeded)
            {
                // On failure the driver stays null; the log detail is the result's message, or the
                // factory name when there is no result.
                Log("L-band driver not created", result == null ? factory.Name : result.Message, EventType.Error);
                return;
            }
            driver = result.Driver;
            Log("L-band driver created", driver.Description, EventType.Information);
            // These first requests fill in beams, current channel, hardware details and access
            // settings as their answers arrive.
            driver.RequestBeams();
            driver.RequestCurrentChannel();
            driver.RequestDemodInfo();
            driver.RequestAccessInfo();
        }

        public virtual void Cycle()
        {
            if (driver != null)
            {
                driver.CycleComponent();
                // Initialised fires on the first Cycle that sees driver.IsInitialized.
                if (!isInitialised && driver.IsInitialized)
                {
                    isInitialised = true;
                    EventHandler handler = Initialised;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
                // Timed by the clock, not by call count: with the 2 s MonitorInterval and a
                // request at t=0, a Cycle at 1.5 s sends nothing and one at 2.0 s sends the next
                // request.
                if (monitoring && DateTime.Now - lastMonitorRequest >= MonitorInterval)
                {
                    lastMonitorRequest = DateTime.Now;
                    driver.RequestStatusInfo();
                }
            }
            // Cycled even without a driver.
            lBandData.Cycle();
            // Status is 0 with no driver or an inactive driver, 1 when active but not yet
            // initialised, and 2 once initialised.
            ushort status = (ushort)(driver == null || !driver.IsActive ? 0 : (driver.IsInitialized ? 2 : 1));
            // Set again when it changes or when more than five seconds have passed since the
            // watchdog's last update, so an unchanged status is still refreshed.
            if (status != watchDog.Status || watchDog.TimeSinceUpdate > TimeSpan.FromSeconds(5))
                watchDog.SetStatus(status);
        }

        protected void Log(string message, string detail, EventType type)
        {
            IEventLog log = EventLogger;
            if (log != null)
                log.Add(new EventReport(message, type, LogSource ?? Name, detail));
        }

        #endregion

        #region Messages from the device

        /// <summary>
        /// Takes in one message from the device and hands it to the handler of its kind.
        /// </summary>
        protected void OnLBandMessage(ILBandMessage message)
        {
            if (message == null)
                return;
            // The input data is updated before any handler, so the handlers and subscribers below
            // already see this message in it.
            lBandData.Update(message);
            // Separate checks rather than else-if: a message implementing several of these
            // interfaces is handled by each, in this order.
            if (message is ILBandCurrentChannel) OnCurrentBeam((ILBandCurrentChannel)message);
            if (message is ILBandBeamInfo) OnBeam((ILBandBeamInfo)message);
            if (message is ILBandBeamTable) OnBeamTable((ILBandBeamTable)message);
            if (message is ILBandStationAccess) OnStationUpdate((ILBandStationAccess)message);
            if (message is ILBandStationList) OnStationUpdate((ILBandStationList)message);
            if (message is ILBandAccess) OnAccess((ILBandAccess)message);
            if (message is ILBandDemodInfo) OnDemodInfo((ILBandDemodInfo)message);
            if (message is ILBandStatus) OnStatus((ILBandStatus)message);
            // Subscribers are told only after the typed handlers have updated the controller's
            // state; LBandDataChanged follows last.
            LBandMessageHandler received = LBandMessageReceived;
            if (received != null)
                received(this, message);
            MessageHandler raw = MessageReceived;
            if (raw != null)
                raw(message);
            OnLBandDataChanged();
        }

        public virtual void OnCurrentBeam(ILBandCurrentChannel channel)
        {
            if (channel == null)
                return;
            currentChannel = channel;
            // The lookup gives null when the beam isn't known yet; a current beam is then cleared
            // and reported, and with none set nothing fires until OnBeam adds that beam.
            Beam beam = beams[channel.Channel];
            if (beam == currentBeam)
                return;
            currentBeam = beam;
            Fire(ActiveChannelChanged);
        }

        public virtual void OnBeam(ILBandBeamInfo beamInfo)
        {
            if (beamInfo == null)
                return;
            Beam beam = beams[beamInfo.Index];
            if (beam == null)
            {
                // A new beam is given the shared station list.
                beam = new Beam(stations, beamInfo.Index, beamInfo.Name, beamInfo.RegionID, beamInfo.Frequency, beamInfo.DataRate);
                beams.Add(beam);
            }
            else
            {
                beam.Name = beamInfo.Name;
                beam.RegionID = beamInfo.RegionID;
                beam.Frequency = beamInfo.Frequency;
                beam.TransmissionRate = beamInfo.DataRate;
            }
            // Enabled and the channelname extra are set for new and existing beams alike; a null
            // name becomes empty in the extra.
            beam.Enabled = beamInfo.Enabled;
            beam.ChannelExtrasConfig["channelname"] = beamInfo.Name ?? "";
            // If the device named this beam as current before the beam was known, it becomes the
            // current beam now.
            if (currentChannel != null && currentBeam == null && currentChannel.Channel == beam.ChannelID)
            {
                currentBeam = beam;
                Fire(ActiveChannelChanged);
            }
            // FireChannel raises nothing if the beam isn't found in the list.
            FireChannel(beams.IndexOf(beam));
        }

        /// <summary>
        /// Brings the beams in line with the device's table: missing beams are added or changed,
        /// beams no longer listed are deleted.
        /// </summary>
        public virtual void OnBeamTable(ILBandBeamTable table)
        {
            if (table == null || table.BeamTable == null)
                return;
            // Entries are matched to beams by channel ID; the region ID comes from the entry only
            // when the beam is created.
            foreach (BeamTableEntry entry in table.BeamTable)
            {
                Beam beam = beams[entry.ChannelId];
                if (beam == null)
                {
                    beam = new Beam(stations, entry.ChannelId, entry.Name, entry.RegionId, entry.Frequency, entry.DataRate);
                    beams.Add(beam);
                }
                beam.Name = entry.Name;
                beam.Frequency = entry.Frequency;
                beam.TransmissionRate = entry.DataRate;
                beam.Enabled = entry.Enabled;
                beam.ChannelExtrasConfig["channelname"] = entry.Name ?? "";
                FireChannel(beams.IndexOf(beam));
            }
            // Runs backwards because Delete removes from the list, so the indexes still to visit
            // stay valid: with beams A, B, C and a table listing only A, C goes at i=2, B at i=1,
            // and A is kept.
            for (int i = beams.Count - 1; i >= 0; i--)
            {
                string channelID = beams[i].ChannelID;
                if (table.BeamExists(channelID))
                    continue;
                // Dropping the current beam clears currentBeam, so ActiveChannelIndex reads -1
                // until the device names another.
                if (beams[i] == currentBeam)
                    currentBeam = null;
                beams.Delete(channelID);
                ChannelDeletedHandler handler = ChannelDeleted;
                if (handler != null)
                    handler(channelID);
            }
        }

        /// <summary>
        /// Sets each listed station's selection for the stream.
        /// </summary>
        public virtual void OnStationUpdate(ILBandStationAccess stationAccess)
        {
            if (stationAccess == null)
                return;
            for (int i = 0; i < stationAccess.NmrStation; i++)
            {
                // Stations not already in the list are skipped; this message doesn't add them.
                IStationConfig station = FindStation(stationAccess.Ident(i));
                if (station == null)
                    continue;
                // Only real changes are stored and reported through StationChanged.
                if (station.SelectionForStream(stationAccess.StreamID) == stationAccess.Selected(i))
                    continue;
                station.SetSelectionForStream(stationAccess.StreamID, stationAccess.Selected(i));
                FireStation(station.UID);
            }
        }

        /// <summary>
        /// Makes the station list the device's: listed stations are kept or added, others
        /// dropped.
        /// </summary>
        public virtual void OnStationUpdate(ILBandStationList stationList)
        {
            if (stationList == null)
                return;
            // Collected first and swapped in afterwards, so FindStation keeps searching the old
            // list while the new one is built.
            List<IStationConfig> kept = new List<IStationConfig>();
            for (int i = 0; i < stationList.NmrStation; i++)
            {
                int ident = stationList.Ident(i);
                // Existing station objects are reused, so their stream selections survive the new
                // list.
                IStationConfig station = FindStation(ident);
                if (station == null)
                {
                    // An ident not held yet becomes a new station; if the database is a
                    // StdStationDatabase with an RTCM entry for it, a copy of the first match is
                    // used instead.
                    StdStation added = new StdStation(ident, false);
                    StdStationDatabase db = stationsDB as StdStationDatabase;
                    if (db != null)
                    {
                        List<StdStation> known = db.RTCMCollection.Find(ident);
                        if (known.Count > 0)
                            added = new StdStation(known[0]);
                    }
                    // The new station is reset to the current stream IDs, which are the driver's
                    // or the single "Primary" fallback.
                    added.ResetStreams(StreamIDs);
                    station = added;
                }
                kept.Add(station);
            }
            // Refilled in the device's order; stations the device no longer lists are dropped.
            stations.Clear();
            foreach (IStationConfig station in kept)
                stations.Add(station);
            // Only the current beam is reported as changed, though every beam shares the list.
            if (currentBeam != null)
                FireChannel(beams.IndexOf(currentBeam));
        }

        protected virtual void OnAccess(ILBandAccess access)
        {
            // Each access value fires its own event, and only when it changed.
            if (accessEnabled != access.AccessEnabled)
            {
                accessEnabled = access.AccessEnabled;
                Fire(AccessEnabledChanged);
            }
            if (newFormatCode != access.NewFormatCode)
            {
                newFormatCode = access.NewFormatCode;
                Fire(NewFormatCodeChanged);
            }
            if (serviceCode != access.ServiceCode)
            {
                serviceCode = access.ServiceCode;
                Fire(ServiceCodeChanged);
            }
            // A null list counts as empty, and the types are compared as sets, so [1077, 1005]
            // after [1005, 1077], or a repeated entry, fires nothing; the stored list is a copy of
            // the message's.
            List<int> types = access.RTCMMessageTypes ?? new List<int>();
            if (!new HashSet<int>(types).SetEquals(rtcmMessageTypes))
            {
                rtcmMessageTypes = new List<int>(types);
                Fire(RTCMMessageTypesChanged);
            }
        }

        protected virtual void OnDemodInfo(ILBandDemodInfo info)
        {
            // Unlike the other handlers, this one raises HardwareInfoChanged on every message,
            // changed or not.
            moduleInfo.SerialNumber = info.SerialNumber;
            moduleInfo.FirmwareVersion = info.FirmwareVersion;
            moduleInfo.BootloaderVersion = info.BootloaderVersion;
            moduleInfo.DecoderVersion = info.DecoderVersion;
            Fire(HardwareInfoChanged);
        }

        protected virtual void OnStatus(ILBandStatus status)
        {
            if (signalLock != status.SignalLock)
            {
                signalLock = status.SignalLock;
                Fire(SignalLockChanged);
            }
            if (frameSync != status.FrameSynch)
            {
                frameSync = status.FrameSynch;
                Fire(FrameSyncChanged);
            }
            if (geoGatingMode != status.GeoGatingMode)
            {
                geoGatingMode = status.GeoGatingMode;
                Fire(GeoGatingModeChanged);
            }
            if (geoGatingStatus != status.GeoGatingStatus)
            {
                geoGatingStatus = status.GeoGatingStatus;
                Fire(GeoGatingStatusChanged);
            }
            // The quality percentage is kept as the current beam's SNRatio; differences up to
            // 0.0001 are ignored, so 87.5 followed by 87.50005 raises no ChannelChanged.
            if (currentBeam != null && Math.Abs(currentBeam.SNRatio - status.QualityPercent) > 0.0001)
            {
                currentBeam.SNRatio = status.QualityPercent;
                FireChannel(beams.IndexOf(currentBeam));
            }
        }

        private IStationConfig FindStation(int ident)
        {
            // Gives the first station with the ident, or null.
            foreach (IStationConfig station in stations.AllStations)
            {
                if (station.StationID == ident)
                    return station;
            }
            return null;
        }

        #endregion

        #region ILBandController

        public bool IsInitialised
        {
            get { return isInitialised; }
        }

        public Beam CurrentBeam
        {
            get { return currentBeam; }
        }

        public ILBandCurrentChannel CurrentChannel
        {
            get { return currentChannel; }
        }

        public ILBandInputData LBandData
        {
            get { return lBandData; }
        }

        public ILBandInputDataHandler LBandDataChanged { get; set; }

        public void OnLBandDataChanged()
        {
            ILBandInputDataHandler handler = LBandDataChanged;
            if (handler != null)
                handler(lBandData);
        }

        public BeamList AllBeams
        {
            get { return beams; }
        }

        /// <summary>
        /// Same list as AllBeams.
        /// </summary>
        public BeamList TheBeams
        {
            get { return beams; }
        }

        public StationList AllStations
        {
            get { return stations; }
        }

        public void RequestBeamChange(Beam beam)
        {
            if (driver != null && beam != null)
                driver.RequestBeamChange(beam.ChannelID);
        }

        public void RequestStationChange(IStation station)
        {
            if (station == null)
                return;
            // Sends the station's selection once for each stream ID; the stored stations'
            // selections change only in OnStationUpdate, when the device reports them.
            foreach (string streamID in StreamIDs)
                UpdateStationForStream(streamID, station);
        }

        public void RequestStationList()
        {
            if (driver != null)
                driver.RequestStationList();
        }

        public void RequestDemodInfo()
        {
            if (driver != null)
                driver.RequestDemodInfo();
        }

        public void RequestStatusInfo()
        {
            if (driver != null)
                driver.RequestStatusInfo();
        }

        public void RequestAccessInfo()
        {
            if (driver != null)
                driver.RequestAccessInfo();
        }

        public void RequestCurrentChannel()
        {
            if (driver != null)
                driver.RequestCurrentChannel();
        }

        /// <summary>
        /// Asks the device to go back to the current beam.
        /// </summary>
        public void AssertCurrentChannel()
        {
            // Nothing is sent while no beam is current.
            if (currentBeam != null)
                RequestBeamChange(currentBeam);
        }

        public void ResetTCXO()
        {
            if (driver != null)
                driver.ResetTCXO();
        }

        #endregion

        #region IDemodulatorConfig

        public IStationDatabase StationsDB
        {
            get { return stationsDB; }
            set { stationsDB = value; }
        }

        public string OperatingMode
        {
            get { return operatingMode; }
            set
            {
                // Setting the same value does nothing; a null value is stored as empty before
                // OperatingModeChanged fires.
                if (operatingMode == value)
                    return;
                operatingMode = value ?? "";
                Fire(OperatingModeChanged);
            }
        }

        public IWatchDog WatchDog
        {
            get { return watchDog; }
        }

        public int ChannelCount
        {
            get { return beams.Count; }
        }

        public ICollection<string> StreamIDs
        {
            // Without a driver, or when it reports no streams, a new single-entry list holding
            // "Primary" is returned.
            get { return driver != null && driver.StreamIDs != null ? driver.StreamIDs : new List<string> { "Primary" }; }
        }

        public ICollection<string> UserConfigurableBeams
        {
            get { return driver != null && driver.UserConfigurableBeams != null ? driver.UserConfigurableBeams : new List<string>(); }
        }

        public IChannel GetChannel(int channelIndex)
        {
            return beams[channelIndex];
        }

        public int ActiveChannelIndex
        {
            get { return currentBeam == null ? -1 : beams.IndexOf(currentBeam); }
            // Only asks the driver to switch; currentBeam follows when the device reports its
            // current channel.
            set { RequestBeamChange(beams[value]); }
        }

        public IChannel ActiveChannel
        {
            get { return currentBeam; }
            set
            {
                // Looks the beam up by ChannelID and asks the driver to switch to it; a null value
                // is ignored.
                if (value != null)
                    RequestBeamChange(beams[value.ChannelID]);
            }
        }

        /// <summary>
        /// Sends the beam's settings to the device.
        /// </summary>
        public void UpdateChannel(IChannel channel)
        {
            if (driver == null || channel == null)
                return;
            // The region comes from the "regionid" extra, and is empty when that extra is missing.
            string region = "";
            if (channel.ChannelExtras != null && channel.ChannelExtras.Keys.Contains("regionid"))
                region = channel.ChannelExtras["regionid"];
            driver.UpdateBeam(channel.ChannelID, channel.Name, region, channel.Frequency, channel.TransmissionRate);
        }

        public void StartChannelMonitor(int channelIndex)
        {
            // Every channel monitor is the one status monitor; the channel argument selects
            // nothing.
            StartStatusMonitor();
        }

        public void StartChannelMonitor(IChannel channel)
        {
            StartStatusMonitor();
        }

        public void StopChannelMonitors()
        {
            StopStatusMonitor();
        }

        public void StartStatusMonitor()
        {
            // Cycle sends status requests while this flag is set.
            monitoring = true;
        }

        public void StopStatusMonitor()
        {
            monitoring = false;
        }

        public IStation GetStation(string uid)
        {
            // Only the shared station list is searched; gives the first station with the UID, or
            // null.
            foreach (IStationConfig station in stations.AllStations)
            {
                if (station.UID == uid)
                    return station;
            }
            return null;
        }

        public void UpdateStation(IStation station)
        {
            // Goes through RequestStationChange, so the station's selections for all streams are
            // sent.
            RequestStationChange(station);
        }

        public void UpdateStationForStream(string streamID, IStation station)
        {
            if (driver != null && station != null)
                driver.RequestStationChange(streamID, station.StationID, station.SelectionForStream(streamID));
        }

        /// <summary>
        /// The driver carries no raw messages; the message is only reported as sent.
        /// </summary>
        public virtual void SendMessage(IMessage message)
        {
            MessageHandler handler = MessageSent;
            if (handler != null)
                handler(message);
        }

        public bool SignalLock { get { return signalLock; } }
        public bool FrameSync { get { return frameSync; } }
        public bool AccessEnabled { get { return accessEnabled; } }
        public string NewFormatCode { get { return newFormatCode; } }
        public List<int> RTCMMessageTypes { get { return rtcmMessageTypes; } }
        public string ServiceCode { get { return serviceCode; } }
        public GeoGatingMode GeoGatingMode { get { return geoGatingMode; } }
        public GeoGatingStatus GeoGatingStatus { get { return geoGatingStatus; } }

        public int Slot
        {
            // Slot is kept in moduleInfo with the hardware details.
            get { return moduleInfo.Slot; }
            set { moduleInfo.Slot = value; }
        }

        public string DisplayName { get { return moduleInfo.DisplayName; } }
        public string SerialNumber { get { return moduleInfo.SerialNumber; } }
        public string FirmwareVersion { get { return moduleInfo.FirmwareVersion; } }
        public string BootloaderVersion { get { return moduleInfo.BootloaderVersion; } }
        public string DecoderVersion { get { return moduleInfo.DecoderVersion; } }

        public event DataUpdateHandler DisplayNameChanged
        {
            // Subscriptions are passed on to moduleInfo's event of the same name, as are those of
            // the other version events below.
            add { moduleInfo.DisplayNameChanged += value; }
            remove { moduleInfo.DisplayNameChanged -= value; }
        }

        public event DataUpdateHandler SerialNumberChanged
        {
            add { moduleInfo.SerialNumberChanged += value; }
            remove { moduleInfo.SerialNumberChanged -= value; }
        }

        public event DataUpdateHandler FirmwareVersionChanged
        {
            add { moduleInfo.FirmwareVersionChanged += value; }
            remove { moduleInfo.FirmwareVersionChanged -= value; }
        }

        public event DataUpdateHandler BootloaderVersionChanged
        {
            add { moduleInfo.BootloaderVersionChanged += value; }
            remove { moduleInfo.BootloaderVersionChanged -= value; }
        }

        public event DataUpdateHandler DecoderVersionChanged
        {
            add { moduleInfo.DecoderVersionChanged += value; }
            remove { moduleInfo.DecoderVersionChanged -= value; }
        }

        #endregion

        /// <summary>
        /// The event's delegate is read once when passed in, so the null check and the call see the
        /// same value.
        /// </summary>
        private static void Fire(DataUpdateHandler handler)
        {
            if (handler != null)
                handler();
        }

        private void FireChannel(int index)
        {
            IndexedDataUpdateHandler handler = ChannelChanged;
            // A negative index, from a beam not in the list, raises nothing.
            if (handler != null && index >= 0)
                handler(index);
        }

        private void FireStation(string uid)
        {
            KeyedDataUpdateHandler<string> handler = StationChanged;
            if (handler != null)
                handler(uid);
        }
    }
}
