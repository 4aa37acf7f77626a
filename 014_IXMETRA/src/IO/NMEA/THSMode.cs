namespace IXMETRA.IO.NMEA
{
    /// <summary>
    /// Describe the mode for THS.
    /// </summary>
    public enum THSMode { NotValid, Autonomous, Estimated, ManualInput, Simulator };
}
