/*
 * Describes the quality of a position fix. Each optional reading in IFixInfo has a Has flag, so a
 * consumer checks HasDOP before using HDOP and PDOP, HasUTC before UTCTime, and so on. Mode,
 * service and constellation are enum values with no such flag. PositionService names correction
 * services in declared order from Unknown as 0.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    public enum PositionService
    {
        Unknown,
        Extra,
        Ultra,
        StandardPlus,
        Standard,
        External,
        Glonass,
        PVT2D,
        PVT3D,
        Apex,
        MF,
        HF,
        UHF,
        Standalone,
        Apex2,
        Ultra2,
        VerifyDP,
        Reserved1,
        Reserved2,
        FreeToAir,
        GPSOnly,
        TerraStar,
        TerraPOS1,
        TerraPOS2,
        TerraPOS3,
        GlideSlope,
        SLC2,
        IHR,
        EHR,
        HighSpeed,
        InertiaPlusGPS,
        DGPS,
        GNSS,
        VBS,
        Invalid,
        Apex3,
        ErrorEstimator,
        PPPwithRTCM,
        PPPWithFallback,
        pppglobal,
        pppregional
    }

    public interface IFixInfo
    {
        bool HasNmrSV { get; }
        int NmrSV { get; }
        bool HasUTC { get; }
        DateTime UTCTime { get; }

        bool HasIsCurrent { get; }
        bool IsCurrent { get; }

        bool HasMask { get; }
        Int16 Mask { get; }
        bool HasDOP { get; }
        double HDOP { get; }
        double PDOP { get; }

        PositionMode Mode { get; }
        PositionService Service { get; }
        PositionConstellation Constellation { get; }
    }

    /// <summary>
    /// Values are fixed explicitly, so 0 to 3 keep their meaning if members are reordered.
    /// </summary>
    public enum PositionConstellation
    {
        NotApplicable = 0,
        GPSOnly = 1,
        GPSGlonass = 2,
        GlonassOnly = 3
    }
}
