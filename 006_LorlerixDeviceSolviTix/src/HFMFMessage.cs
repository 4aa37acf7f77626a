namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// Message identifiers for additional status information provided by the HFMF
    /// </summary>
    internal static class HFMFMessage
    {
        // Position and Datum of the augmented position
        internal const string PDAS = "PDAS";

        // Station Identity
        internal const string IDENT = "IDENT";

        // Mode and location fix mask
        internal const string CRMSK = "CRMSK";

        // Solution status
        internal const string CRMSS = "CRMSS";
        
        // Link status
        internal const string PRCM = "PRCM";

    }
}
