namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// The operating modes of the HF/MF device
    /// </summary>
    public class HFMFMode
    {
        /// <summary>
        /// These strings are compared directly with operatingMode, so they must match the mode
        /// names used elsewhere exactly.
        /// </summary>
        public const string MFManual = "MF MANUAL";
        public const string HF = "HF";
        public const string Distance = "MF AUTODIST";
    }
}
