namespace Lorlerix.API.Logging
{
    /// <summary>
    /// Logger message type
    /// </summary>
    public enum LoggerMessage
    {
        //server specific
        StayAlive = 1,
        //client specific
        RequestStatic,
        //sent both ways
        StaticData,
        /// <summary>
        /// LiveData is implicitly four; the Logic Viewer codes start at eleven to leave a gap.
        /// </summary>
        LiveData,
        //Logic Viewer
        RequestDefinitions = 11,
        Definitions
    }
}
