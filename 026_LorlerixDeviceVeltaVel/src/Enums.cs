using System;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Solution status field of the position and heading logs.
    /// </summary>
    public enum SolStatus
    {
        solComputed = 0,
        insufficientObs = 1,
        noConvergence = 2,
        singularity = 3,
        covTrace = 4,
        testDist = 5,
        coldStart = 6,
        vhLimit = 7,
        variance = 8,
        residuals = 9,
        integrityWarning = 13,
        pending = 18,
        invalidFix = 19,
        unauthorized = 20,
        invalidRate = 22
    }

    /// <summary>
    /// Position or velocity type field of the position logs.
    /// </summary>
    public enum PosType
    {
        none = 0,
        fixedPos = 1,
        fixedHeight = 2,
        dopplerVelocity = 8,
        single = 16,
        psrDiff = 17,
        waas = 18,
        propagated = 19,
        l1Float = 32,
        ionoFreeFloat = 33,
        narrowFloat = 34,
        l1Int = 48,
        wideInt = 49,
        narrowInt = 50,
        pppConverging = 68,
        ppp = 69,
        operational = 70,
        warning = 71,
        outOfBounds = 72
    }

    /// <summary>
    /// GPS and GLONASS signals used in a solution (bit mask of the position logs).
    /// </summary>
    [Flags]
    public enum eGpsGloSigMask
    {
        gpsL1 = 0x01,
        gpsL2 = 0x02,
        gpsL5 = 0x04,
        gloL1 = 0x10,
        gloL2 = 0x20
    }

    /// <summary>
    /// Constellation an elevation cut-off applies to.
    /// </summary>
    public enum eSatSystem
    {
        none = -1,
        gps = 0,
        glonass = 1,
        sbas = 2,
        galileo = 5,
        beidou = 6,
        qzss = 7,
        all = 32
    }

    /// <summary>
    /// Time system of the DOP log.
    /// </summary>
    public enum eDopTimeSystem
    {
        gps = 0,
        glonass = 1,
        galileo = 2,
        beidou = 3,
        auto = 99
    }

    /// <summary>
    /// Field an NMEA precision message applies to.
    /// </summary>
    public enum eGeoField
    {
        lat = 0,
        lon = 1,
        alt = 2
    }

    /// <summary>
    /// Receiver clock model status of the time log.
    /// </summary>
    public enum eClockStatus
    {
        valid = 0,
        converging = 1,
        iterating = 2,
        invalid = 3
    }

    /// <summary>
    /// Satellite system of a tracked or used satellite in the Lorlerix logs.
    /// </summary>
    public enum LorlerixSystemType
    {
        GPS = 0,
        GLONASS = 1,
        SBAS = 2,
        GALILEO = 5,
        BEIDOU = 6,
        QZSS = 7,
        INMARSAT = 8,
        NONE = 98,
        UNKNOWN = 99
    }

    /// <summary>
    /// Solution type of the Lorlerix solution logs.
    /// </summary>
    public enum LorlerixSolType
    {
        UNKNOWN,
        UNCORRECTED,
        STANDARD,
        DIFFERENTIAL,
        SBAS,
        APEX,
        ULTRA,
        RTK
    }

    /// <summary>
    /// Solution status of the Lorlerix solution logs.
    /// </summary>
    public enum LorlerixSolStatus
    {
        GOOD,
        BAD
    }

    /// <summary>
    /// Signal of a measurement in the tracking logs.
    /// </summary>
    public enum SignalType
    {
        UNKNOWN = 0,
        GPSL1CA = 33,
        GPSL2P = 65,
        GPSL2Y = 68,
        GPSL2C = 69,
        GPSL5 = 103,
        GLOL1CA = 2177,
        GLOL2CA = 2211,
        GLOL2P = 2212,
        GALE1 = 10433,
        GALE5B = 10499,
        BDSB1D1 = 12673,
        BDSB1D2 = 12674,
        BDSB2D1 = 12803,
        BDSB2D2 = 12804,
        QZSSL1CA = 14753,
        QZSSL2C = 14787,
        QZSSL5 = 14819
    }
}
