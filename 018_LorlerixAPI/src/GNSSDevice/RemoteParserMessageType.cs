namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Remote raw GNSS parser message types
    /// </summary>
    public enum RemoteParserMessageType
    {
        /// <summary>
        /// Only two codes exist, State is zero and DataBlock is one.
        /// </summary>
        State,
        DataBlock
    }
}
