namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Observation data fetching control message types
    /// </summary>
    public enum ObsControlMessageType
    {
        /// <summary>
        /// Implicit values start at zero, so reordering these members changes the codes sent.
        /// </summary>
        RequestGPSEphem,
        RequestGlonassEphem,
        RequestAlm,
        RequestEphemerides
    }
}
