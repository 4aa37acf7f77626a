namespace Lorlerix.Device.HemisphereSBX4
{
    /// <summary>
    /// The operating modes of the SBX-4 beacon receiver
    /// </summary>
    public class SBX4Mode
    {
        /// <summary>
        /// The receiver picks the beacon itself ($GPMSK flags A).
        /// </summary>
        public const string Automatic = "AUTOMATIC";

        /// <summary>
        /// The receiver stays on the frequency and bit rate it is given ($GPMSK flags M).
        /// </summary>
        public const string Manual = "MANUAL";

        /// <summary>
        /// Manual tuning to the nearest MF station of the station database, following the
        /// position input.
        /// </summary>
        public const string Distance = "AUTODIST";
    }
}
