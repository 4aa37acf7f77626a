/*
 * Declares the contract for objects filled from a receiver Message, plus the enumerations for PVT,
 * satellite and signal field values. Several flag enums use 0 for their first member, which is
 * then the value when no bit is set.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public interface ISeptentrioInfo
    {
        bool SetFrom(Message message);
    }
    public enum PVTError { NoError, NotEnoughMeasurements, NotEnoughEphemerides, DOPTooLarge, SumSqResidsTooLarge, NoConvergence, NotEnoughMeasAfterOutlierRejection, PositionOutputProhibited, NotEnoughDiffCorrections, BaseStnCoordsNotAvailable }

    public enum PVTMode { NotAvailable, StandAlone, Differential, FixedLocation, RTKFixedAmbiguities, RTKFloatAmbiguities, SBAS, RTKMovingBaseFixed, RTKMovingBaseFloat, PreciseFixed, PreciseFloat }

    public enum RAIMIntegrity { Successful, Failed, NotAvailable }

    public enum PVTSolutionType { ThreeD, TwoD }

    /// <summary>
    /// WGS84, Galileo and PZ9002 take 0, 1 and 2, and the user datums jump to 250 and 251.
    /// </summary>
    public enum PVTDatum : int { WGS84, Galileo, PZ9002, UserDatum1=250, UserDatum2 }

    public enum PVTTimeSystem { GPSTime, GalileoTime }

    public enum SVConstellation { Unknown, GPS, Glonass, Galileo, SBAS }

    /// <summary>
    /// SatVisibility's rise/set byte; 255 when the elevation rate is unknown.
    /// </summary>
    public enum SVDirection { Setting, Rising, Unknown = 255 }

    /// <summary>
    /// SatVisibility's source of the azimuth and elevation; 255 when unknown.
    /// </summary>
    public enum InfoSource { Almanac = 1, Ephemeris = 2, Unknown = 255 }

    /// <summary>
    /// IntegrityMonitored is 0, so HasFlag on it is always true; test the other bits instead.
    /// </summary>
    [Flags]
    public enum PVTAlertFlag { IntegrityMonitored = 0, IntegrityFailedRAIM = 1, IntegrityFailedHPCA = 2, GalileoIonoStormActive = 4 }

    [Flags]
    public enum PVTWACorrInfo { OrbitAndSatelliteClock = 0, Range = 1, IonosphericInfo = 2, OrbitAccuracyInfo = 4, DO229PrecisionApproachActive = 8 }

    /// <summary>
    /// Values are grouped in blocks of eight per constellation and count up within a block, for
    /// example GAL_E5a = 16 + 4 = 20.
    /// </summary>
    public enum SignalType { GPS_L1CA = 0, GPS_L1PY, GPS_L2PY, GPS_L2C, GPS_L5, GLO_L1CA = 8, GLO_L1P, GLO_L2P, GLO_L2CA, GAL_L1A = 16, GAL_L1BC, GAL_E6A, GAL_E6BC, GAL_E5a, GAL_E5b, GAL_E5, GEO_L1CA = 24 }

    [Flags]
    public enum SignalTypeFlag
    {
        GPS_L1CA = 0, GPS_L1PY = 1, GPS_L2PY = 2, GPS_L2C = 4, GPS_L5 = 8,
        /// <summary>
        /// GLO_L2CA is 2048, a bit of its own, so testing for it as a flag matches no other
        /// signal.
        /// </summary>
        GLO_L1CA = 256, GLO_L1P = 512, GLO_L2P = 1024, GLO_L2CA = 2048,
        GAL_L1A = 65536, GAL_L1BC = 131072, GAL_E6A = 262144, GAL_E6BC = 524288, GAL_E5a = 1048576, GAL_E5b = 2097152, GAL_E5 = 4194304,
        GEO_L1CA = 16777216
    }
}
