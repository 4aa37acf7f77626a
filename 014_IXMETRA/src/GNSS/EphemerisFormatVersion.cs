namespace IXMETRA.GNSS
{
    /// <summary>
    /// Indicates whether an ephemeris source is in the Old or in the New Format
    /// </summary>
    public enum EphemerisFormatVersion
    {
        /// <summary>
        /// The ephemeris source is in the old GAL format
        /// </summary>
        Old = 0,
        /// <summary>
        /// The ephemeris source is in the new Intermediary Service Format
        /// </summary>
        New = 1
    }
}
