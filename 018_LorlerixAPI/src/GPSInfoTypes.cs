using System;
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    /// <summary>
    /// 3-D or 2-D fix, in the order receivers number them.
    /// </summary>
    public enum PVTSolutionType { ThreeD, TwoD }

    /// <summary>
    /// A receiver message carrying a position; InfoType "Position", Description the message type.
    /// </summary>
    public class GPSPositionInfo : GPSInfo
    {
        public const string PositionInfoType = "Position";

        public GPSPositionInfo(string type)
            : base(0, PositionInfoType, type)
        {
        }

        /// <summary>
        /// The position the message reports, or null when it reports none.
        /// </summary>
        public virtual Position GetPosition()
        {
            return null;
        }
    }

    /// <summary>
    /// A receiver message carrying raw measurements; InfoType "Raw".
    /// </summary>
    public class GPSRawInfo : GPSInfo
    {
        public const string RawInfoType = "Raw";

        public GPSRawInfo(string type)
            : base(0, RawInfoType, type)
        {
        }
    }

    /// <summary>
    /// One GPS satellite's almanac entry (InfoID 1); Extract fills an almanac record.
    /// </summary>
    public abstract class GPSAlmanacSVInfo : GPSInfo
    {
        public const int AlmanacInfoID = 1;

        protected GPSAlmanacSVInfo(string type)
            : base(AlmanacInfoID, "Almanac", type)
        {
        }

        public abstract bool Extract(AlmanacGPSSV sv);
    }

    /// <summary>
    /// One GLONASS satellite's almanac entry (InfoID 11); Extract fills an almanac record.
    /// </summary>
    public abstract class GlonassAlmanacSVInfo : GPSInfo
    {
        public const int GlonassAlmanacInfoID = 11;

        protected GlonassAlmanacSVInfo(string type)
            : base(GlonassAlmanacInfoID, "GlonassAlmanac", type)
        {
        }

        public abstract bool Extract(AlmanacGlonassSV sv);
    }

    /// <summary>
    /// A receiver message carrying RTCM corrections; InfoType "RTCM".
    /// </summary>
    public class RTCMMessageInfo : GPSInfo
    {
        public RTCMMessageInfo(string type)
            : base(0, "RTCM", type)
        {
        }
    }

    /// <summary>
    /// Time of the receiver clock, as a GPS time, taken when the message arrived.
    /// </summary>
    public class TimeSynchInfo : IGPSTimer
    {
        public TimeSynchInfo(GPSTime gpsTime)
        {
            GPSTime = gpsTime;
            When = DateTime.UtcNow;
        }

        public GPSTime GPSTime { get; private set; }
        /// <summary>
        /// The local UTC clock when the receiver time was taken.
        /// </summary>
        public DateTime When { get; private set; }
    }

    #region Per-log bases of receiver messages

    public class NMEAFORMATInfo : GPSInfo
    {
        public NMEAFORMATInfo(string type) : base(type) { }
    }

    public class ElevationCutoffInfo : GPSInfo
    {
        public ElevationCutoffInfo(string type) : base(type) { }
    }

    public class GGAQualInfo : GPSInfo
    {
        public GGAQualInfo(string type) : base(type) { }
    }

    public class HeadInfo : GPSInfo
    {
        public HeadInfo(string type) : base(type) { }
    }

    public class HeadOffsetInfo : GPSInfo
    {
        public HeadOffsetInfo(string type) : base(type) { }
    }

    public class LorlerixSolutionsInfo : GPSInfo
    {
        public LorlerixSolutionsInfo(string type) : base(type) { }
    }

    public class LorlerixTrackStatInfo : GPSRawInfo
    {
        public LorlerixTrackStatInfo(string type) : base(type) { }
    }

    public class PPPControlInfo : GPSInfo
    {
        public PPPControlInfo(string type) : base(type) { }
    }

    public class PPPELEVMASKInfo : GPSInfo
    {
        public PPPELEVMASKInfo(string type) : base(type) { }
    }

    public class PPSControlInfo : GPSInfo
    {
        public PPSControlInfo(string type) : base(type) { }
    }

    public class PSRELEVMASKInfo : GPSInfo
    {
        public PSRELEVMASKInfo(string type) : base(type) { }
    }

    public class RangeInfo : GPSRawInfo
    {
        public RangeInfo(string type) : base(type) { }
    }

    public class RangeCmpInfo : GPSRawInfo
    {
        public RangeCmpInfo(string type) : base(type) { }
    }

    public class RangeCmp2Info : GPSRawInfo
    {
        public RangeCmp2Info(string type) : base(type) { }
    }

    public class SBASControlInfo : GPSInfo
    {
        public SBASControlInfo(string type) : base(type) { }
    }

    public class SERIALCFGInfo : GPSInfo
    {
        public SERIALCFGInfo(string type) : base(type) { }
    }

    #endregion
}
