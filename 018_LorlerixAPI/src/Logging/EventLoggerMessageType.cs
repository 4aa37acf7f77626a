namespace Lorlerix.API.Logging
{
    /// <summary>
    /// EventLogger message types
    /// </summary>
    public enum EventLoggerMessageType
    {
        //server to client
        AddEvent = 1,
        /// <summary>
        /// NewEvent is implicitly two, so these codes run one to five, skipping none.
        /// </summary>
        NewEvent,
        History = 4,
        //client to server
        RequestHistory = 3,
        //both ways
        KeepAlive = 5
    }
}
