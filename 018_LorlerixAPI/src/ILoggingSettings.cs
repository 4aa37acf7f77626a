namespace Lorlerix.API
{
    /// <summary>
    /// Decribes the log folder settings
    /// </summary>
    public interface ILoggingSettings
    {
        #region Properties
        /// <summary>
        /// The directory where the log is written to.
        /// </summary>
        string LoggingPath { get; }

        /// <summary>
        /// Setting of GB to reserve on the logging disk
        /// </summary>
        double ReserveDiskSpaceGB { get; }

        /// <summary>
        /// Define the number of seconds between writing log entries to disk.
        /// </summary>
        int WriteEverySeconds { get; }
        #endregion
    }
}
