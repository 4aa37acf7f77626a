namespace Lorlerix.API.Logging
{
    /// <summary>
    /// Remote logger message types
    /// </summary>
    public enum RemoteLoggerSetMessageType
    {
        /// <summary>
        /// Codes start at zero in declaration order, so only append new members.
        /// </summary>
        InitRequest,
        InitData,
        StayAlive
    }
}
