using System;

namespace IXMETRA.IO.NMEA
{
    /// <summary>
    /// Describe the available data in GST NMEA Message.
    /// </summary>
    [Flags]
    public enum GSTAvailable { None = 0, Time = 1, RMS = 2, SemiMajor = 4, SemiMinor = 8, Orientation = 16, Ellipse = 28, SDLatitude = 32, SDLongitude = 64, SDHeight = 128, SDs=224, All = 255};
}
