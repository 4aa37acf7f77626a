/*
 * Declares what a decoded L-Band message and an L-Band status report expose: a description,
 * timestamp and raw content, plus signal quality, flags, alarms, tracker state and geo-gating
 * state. Severity is reported as three separate booleans.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Dravonix.LBandDecoder
{
    #region Interface Definitions

    public interface ILBandMessage
    {
        string Description { get; }
        DateTime TimeStamp { get; }
        Bytes Content { get; }
    }

    /// <summary>
    /// The first member is zero, so an unassigned TrackerStatus reads as Idle.
    /// </summary>
    public enum TrackerStatus
    {
        Idle,
        Search,
        FrameSearch,
        Locked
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
        PositionTooOld
    }
    
    public interface ILBandStatus : ILBandMessage
    {
        int NmrFlags { get; }
        int NmrAlarms { get; }
        double QualityPercent { get; }
        string QualityDescription { get; }
        bool IsError { get; }
        bool IsWarning { get; }
        bool IsGood { get; }

        /// <summary>
        /// Flag and alarm descriptions are looked up by an integer index, alongside the NmrFlags
        /// and NmrAlarms counts.
        /// </summary>
        string GetFlagDescription(int i);
        bool GetFlagIsSet(int i);
        string GetAlarmDescription(int i);

        TrackerStatus TrackerStatus { get; }
        bool FrameSynch { get; }
        bool SignalLock { get; }
        bool AccessEnabled { get; }
        GeoGatingMode GeoGatingMode { get; }
        GeoGatingStatus GeoGatingStatus { get; }
    }
    #endregion
}
