using System;
using System.Collections.Generic;
using Lorlerix.API.Device;



namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Read-only correction device: module details, channels, station lookup, raw messaging and
    /// watchdog.
    /// </summary>
    public interface ICorrectionDevice : IModuleInformation, IChannelCollection, IStationLookup, IDeviceDirect, IDeviceListener
    {
        // device should have at least one channel, even if not validated
        // provides read-only access for status displays

        String OperatingMode { get; }
        /// <summary>
        /// Raised when OperatingMode changes.
        /// </summary>
        event DataUpdateHandler OperatingModeChanged;
        
        IWatchDog WatchDog { get; }
    }

    
    /// <summary>
    /// Adds writable operating mode, station updates and channel selection on top of the read-only
    /// device.
    /// </summary>
    public interface ICorrectionDeviceConfig : ICorrectionDevice, IStationUpdate, IChannelCollectionConfig
    {
        new string OperatingMode { get; set; }
    }

    /// <summary>
    /// A device that demodulates correction signals. Each status value has its own change event.
    /// </summary>
    public interface IDemodulator : ICorrectionDevice
    {
        /// <summary>
        /// SignalLock and FrameSync report receive status; AccessEnabled reports whether service
        /// access is granted.
        /// </summary>
        bool SignalLock { get; }
        event DataUpdateHandler SignalLockChanged;

        bool FrameSync { get; }
        event DataUpdateHandler FrameSyncChanged;

        bool AccessEnabled { get; }
        event DataUpdateHandler AccessEnabledChanged;

        string NewFormatCode { get; }
        event DataUpdateHandler NewFormatCodeChanged;

        /// <summary>
        /// Exposed as a mutable List; callers should treat it as device state and listen for
        /// RTCMMessageTypesChanged.
        /// </summary>
        List<int> RTCMMessageTypes { get; }
        event DataUpdateHandler RTCMMessageTypesChanged;

        string ServiceCode { get; }
        event DataUpdateHandler ServiceCodeChanged;

        /// <summary>
        /// The mode says whether gating expects onshore or offshore operation; the status reports
        /// the current check result.
        /// </summary>
        GeoGatingMode GeoGatingMode { get; }
        event DataUpdateHandler GeoGatingModeChanged;
        GeoGatingStatus GeoGatingStatus { get; }
        event DataUpdateHandler GeoGatingStatusChanged;

        // LBand correction messages
        event LBandMessageHandler LBandMessageReceived;

        // hardware info - not all devices will support this
        event DataUpdateHandler HardwareInfoChanged;

        // Requests
        void RequestDemodInfo();
        /// <summary>
        /// Requests ask the device for data, and the answers arrive through the matching change
        /// events.
        /// </summary>
        void RequestStatusInfo();
        void RequestAccessInfo();

        /// <summary>
        /// Starts periodic status reporting; pair it with StopStatusMonitor.
        /// </summary>
        void StartStatusMonitor();
        void StopStatusMonitor();

        // NB. Intending that this list is based solely upon what
        // the hardware supports, not a subset reflecting what the user
        // might want to actually use. Need to keep separate to ensure
        // xml created for virtual product covers full range rather than subset.
        ICollection<string> UserConfigurableBeams { get; }
    }

    public enum GeoGatingMode
    {
        Unknown,
        Onshore,
        Offshore
    }

    public enum GeoGatingStatus
    {
        Disabled,
        OnshoreBoundaryCheck,
        OnshoreIsOnshore,
        OffshoreBoundaryCheck,
        OffshoreIsOffshore,
        /// <summary>
        /// Gating cannot be judged because the position is too old.
        /// </summary>
        PositionTooOld,
        NoGeoGating,
        GeoGating
    }

    public delegate void LBandMessageHandler(object sender, ILBandMessage message);
}
