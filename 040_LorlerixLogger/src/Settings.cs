/*
 * Defines the logger's persisted settings: the input-list and archive paths, the reserved disk
 * space, and the write, logging and rolling intervals that LoggerApp turns into its ALFWriter
 * setup.
 */
using System;
using Lorlerix.API.Tools;

namespace Lorlerix.Logger
{
    /// <summary>
    /// Logger settings, kept beside the exe as &lt;exe&gt;.cfg.
    /// </summary>
    public class Settings : LiveSettings
    {
        /// <summary>
        /// LoggerApp reads these values as whole seconds, minutes and days. The defaults therefore
        /// mean writes every 10 seconds, 30-minute logging intervals and a 2-day rolling interval,
        /// with a 0.0 GB reserve.
        /// </summary>
        public Settings()
        {
            configPath = @"C:\Lorlerix\Logging\Logger.xml";
            loggingPath = @"C:\Lorlerix\Logging\Archive";
            reserveDiskSpaceGB = 0.0;
            writeEverySeconds = 10;
            loggingIntervalMinutes = 30;
            rollingIntervalDays = 2;
        }

        public string ConfigPath { get { return configPath; } set { configPath = value; PropertyUpdated(); } }
        public string LoggingPath { get { return loggingPath; } set { loggingPath = value; PropertyUpdated(); } }
        public double ReserveDiskSpaceGB { get { return reserveDiskSpaceGB; } set { reserveDiskSpaceGB = value; PropertyUpdated(); } }
        public int WriteEverySeconds { get { return writeEverySeconds; } set { writeEverySeconds = value; PropertyUpdated(); } }
        public int LoggingIntervalMinutes { get { return loggingIntervalMinutes; } set { loggingIntervalMinutes = value; PropertyUpdated(); } }
        public int RollingIntervalDays { get { return rollingIntervalDays; } set { rollingIntervalDays = value; PropertyUpdated(); } }

        /// <summary>
        /// Program calls this once and passes the result to both Config loading and LoggerForm.
        /// </summary>
        public static Settings Create()
        {
            return Construct<Settings>();
        }

        private string configPath;
        private string loggingPath;
        private double reserveDiskSpaceGB;
        private int writeEverySeconds;
        private int loggingIntervalMinutes;
        private int rollingIntervalDays;
    }
}
