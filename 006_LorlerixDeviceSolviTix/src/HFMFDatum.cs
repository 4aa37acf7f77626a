namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// Datum used for HFMF augmentations (from PDAS message).
    /// </summary>
    public enum HFMFDatum
    {
        /// <summary>
        /// Explicit values follow the datum codes carried in the PDAS message.
        /// </summary>
        WGS84 = 0,
        NAD83 = 1,
        NotDefined = 2
    }
}
