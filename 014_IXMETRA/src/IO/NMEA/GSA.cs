using System;

namespace IXMETRA.IO.NMEA
{
    /// <summary>
    /// Describe the mode of NMEA.
    /// </summary>
    public enum ConstellationMode { Empty, GPS, Glo, GPSGlo };
    /// <summary>
    /// Describe the mode for acquisition.
    /// </summary>
    public enum GSASelectionMode { NotPresent, Automatic = 'A', Manual = 'M' };
    /// <summary>
    /// Describe the fix mode.
    /// </summary>
    public enum GSAFixMode { NotPresent, NoFix, Fix2D, Fix3D };
    
    /// <summary>
    /// Help to describe the available data in GSA NMEA Message.
    /// </summary>
    [Flags]
    public enum GSADOP { None = 0, PDOP = 1, HDOP = 2, VDOP = 4, All = 7 };
}
