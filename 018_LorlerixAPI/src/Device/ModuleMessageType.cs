namespace Lorlerix.API.Device
{
    /// <summary>
    /// Message types exchanged with a module
    /// </summary>
    public enum ModuleMessageType
    {
        /// <summary>A request</summary>
        Request = 0,
        /// <summary>Data</summary>
        Data = 1,
        /// <summary>Keeps the connection alive</summary>
        StayAlive = 2,
    }
}
