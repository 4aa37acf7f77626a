namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// NMEA precision as shown on the status pages (Decimeter..Millimeter) and as offered on the
    /// edit page, where the digits after the letter are the receiver's value (P5..P8).
    /// </summary>
    public enum NMEAPrecision { P5, P6, P7, P8, Decimeter, Centimeter, HalfCentimeter, Millimeter }

    /// <summary>
    /// PPP data quality indicator, shown (op980cm, op2095cm) and offered (Q2, Q5: receiver value after the letter).
    /// </summary>
    public enum NMEAPPPDQI { Q2, Q5, op980cm, op2095cm }

    /// <summary>
    /// SBAS state as shown (Enabled/Disabled) and as offered on the edit page (Enable/Disable).
    /// </summary>
    public enum SBASStatus { Enable, Disable, Enabled, Disabled }
}
