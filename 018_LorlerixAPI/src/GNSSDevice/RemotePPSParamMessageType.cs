namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Remote ppsParameter configuration message types
    /// </summary>
    public enum RemotePPSParamMessageType
    {
        //Initialisation messages
        Init,
        /// <summary>
        /// Init is zero; appending new members keeps the existing codes unchanged.
        /// </summary>
        RequestInit,
        //Update settings
        DataUpdate,
        UpdateMethodCall
    }
}
