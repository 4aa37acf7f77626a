using System.IO.Ports;
using System.Xml.XPath;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Descriptions of Remote message types applicable to a Demodulator
    /// </summary>
    public enum RemoteDemodulatorMessageType
    {
        /// <summary>The sender is asking to get all available info</summary>
        InitRequest = 0,
        /// <summary>Reply carrying all available info</summary>
        InitData = 1,
        /// <summary>LBand Message received</summary>
        LBandMessageReceived = 2,
        /// <summary>A status value has changed</summary>
        StatusValueChanged = 3,
        /// <summary>Request the demodulator info</summary>
        RequestDemodInfo = 4,
        /// <summary>Request the access info</summary>
        RequestAccessInfo = 5,
        /// <summary>Request the status info</summary>
        RequestStatusInfo = 6,
        /// <summary>The active channel has changed</summary>
        ActiveChannelChanged = 7,
        /// <summary>A channel has been updated</summary>
        ChannelUpdated = 8,
        /// <summary>A station has been updated</summary>
        StationUpdate = 9,
        /// <summary>A station has been updated for a stream</summary>
        StationUpdateWithStream = 10,
        /// <summary>A channel has been deleted</summary>
        ChannelDeleted = 11,
        /// <summary>Start monitoring the status</summary>
        StartStatusMonitor = 12,
        /// <summary>Stop monitoring the status</summary>
        StopStatusMonitor = 13,
        /// <summary>Start monitoring a channel by index</summary>
        StartChannelMonitorWithIndex = 14,
        /// <summary>Start monitoring a given channel</summary>
        StartChannelMonitorWithChannel = 15,
        /// <summary>Stop all channel monitors</summary>
        StopChannelMonitors = 16,
        InitInfo = InitData,
        LBandMessage = LBandMessageReceived,
        StatusInfo = StatusValueChanged,
        ChangeActiveChannel = ActiveChannelChanged,
        RemovedChannel = ChannelDeleted,
        StartChannelMonitor = StartChannelMonitorWithIndex,
    }

    /// <summary>
    /// Descriptions of Remote message types applicable to a Correction Device
    /// </summary>
    public enum RemoteCorrectionDeviceMessageType
    {
        /// <summary>The sender is asking to get all available info</summary>
        InitRequest = 0,
        /// <summary>Reply carrying all available info</summary>
        InitData = 1,
        /// <summary>A status value has changed</summary>
        StatusValueChanged = 2,
        /// <summary>The active channel has changed</summary>
        ActiveChannelChanged = 3,
        /// <summary>A channel has changed</summary>
        ChannelChanged = 4,
        /// <summary>The access code has been updated</summary>
        AccessCodeUpdate = 5,
        /// <summary>The operating mode has changed</summary>
        OperatingModeChanged = 6,
        /// <summary>A channel has been deleted</summary>
        ChannelDeleted = 7,
        /// <summary>Start monitoring a channel</summary>
        StartChannelMonitor = 8,
        /// <summary>Start monitoring a given channel</summary>
        StartChannelMonitorWithChannel = 9,
        /// <summary>Stop all channel monitors</summary>
        StopChannelMonitors = 10,
        /// <summary>A station has been updated</summary>
        StationUpdate = 11,
        /// <summary>A station has been updated for a stream</summary>
        StationUpdateWithStream = 12,
        /// <summary>A channel update</summary>
        ChannelUpdate = 13,
        /// <summary>An operation mode update</summary>
        OperationModeUpdate = 14,
    }
}
