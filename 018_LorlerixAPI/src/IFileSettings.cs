namespace Lorlerix.API
{
    /// <summary>
    /// Settings for Logging and file access.
    /// </summary>
    public interface IFileSettings : ILoggingSettings
    {
        #region Properties

        /// <summary>
        /// The filepath to save the almanac to when DLed from the device
        /// </summary>
        string AlmanacPath { get; }

        /// <summary>
        /// The filepath where the event logging is saved from the device
        /// </summary>
        string EventPath { get; }

        /// <summary>
        /// The Filepath where the station list is saved
        /// </summary>
        string StationListPath { get; }

        /// <summary>
        /// This is the file for the vessel shape
        /// </summary>
        string VesselShapeFile { get; }

        /// <summary>
        /// The Filepath where the log archives are saved.
        /// </summary>
        string ArchivePath { get; }

        /// <summary>
        /// The filepath to the main ini file
        /// </summary>
        string IniFilePath { get; }

        /// <summary>
        /// The filename of the main ini file
        /// </summary>
        string IniFileName { get; }

        /// <summary>
        /// Server address (url) of algorithm service
        /// </summary>
        string AlgorithmService { get; }

        /// <summary>
        /// Use the internal almanac or not
        /// </summary>
        bool UseInternalAlmanac { get; }

        #endregion

        /// <summary>
        /// Save the current state of this object to the file
        /// </summary>
        void SaveFile();
    }
}
