namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Remote control configuration message types
    /// </summary>
    public enum PortsMessageType
    {
        //Initialisation messages
        StayAlive,
        /// <summary>
        /// Values are implicit, so the member order defines the wire codes and must match at both
        /// ends.
        /// </summary>
        Request,
        InitData,
        PortUpdate,
        CurrentPort
    }
}
