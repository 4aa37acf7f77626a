/*
 * Holds the driver's configuration with its defaults, and every setter stores the value and then
 * calls PropertyUpdated from LiveSettings. By default the driver runs Threaded, with the remote
 * endpoint at localhost:7013, position output on port 6788, logging on 7060, a watchdog timeout of
 * 30 and a second data port 9012 on COM2 with its listener on. Oem6Driver reads Mode, RemoteName,
 * RemotePort and PositionOutPort.
 */
using Lorlerix.API.Tools;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Oem6Driver builds Oem6App for Direct, ThreadedOem6App for Threaded and RemoteOem6App for
    /// Remote.
    /// </summary>
    public enum RunMode { Direct, Threaded, Remote }

    public class Settings : LiveSettings
    {
        public Settings()
        {
            // Fields not set here keep their initializers, and unset bools default to false
            // (CommissionAtStartup, OutputLorlerixPositionService).
            mode = RunMode.Threaded;

            hostName = "localhost";
            hostPort = 9013;

            remoteName = "localhost";
            remotePort = 7013;

            positionOutPort = 6788;

            hasUI = false;

            loggingPort = 7060;

            wdTimeout = 30;

            data2Port = 9012;
            data2PortName = "COM2";
            data2Listener = true;
        }

        #region properties

        private RunMode mode;
        public RunMode Mode
        {
            get { return mode; }
            // The value is stored before PropertyUpdated is called; setting the same value again
            // still calls it.
            set { mode = value; PropertyUpdated(); }
        }

        private string hostName;
        public string HostName
        {
            get { return hostName; }
            set { hostName = value; PropertyUpdated(); }
        }
        private int hostPort;
        public int HostPort
        {
            get { return hostPort; }
            set { hostPort = value; PropertyUpdated(); }
        }

        private string remoteName;
        public string RemoteName
        {
            get { return remoteName; }
            set { remoteName = value; PropertyUpdated(); }
        }
        private int remotePort;
        /// <summary>
        /// In Direct and Threaded mode this is the port of the GNSS output server socket; in Remote
        /// mode it is the port of the remote app at RemoteName.
        /// </summary>
        public int RemotePort
        {
            get { return remotePort; }
            set { remotePort = value; PropertyUpdated(); }
        }

        private int positionOutPort;
        /// <summary>
        /// Used only in Direct and Threaded mode, where a server socket for position telegrams is
        /// opened on it.
        /// </summary>
        public int PositionOutPort
        {
            get { return positionOutPort; }
            set { positionOutPort = value; PropertyUpdated(); }
        }

        private bool hasUI;
        public bool HasUI
        {
            get { return hasUI; }
            set { hasUI = value; PropertyUpdated(); }
        }

        private int loggingPort;
        public int LoggingPort
        {
            get { return loggingPort; }
            set { loggingPort = value; PropertyUpdated(); }
        }

        /// <summary>
        /// The initializer and the constructor both give 30, so either one alone gives the same
        /// default.
        /// </summary>
        private int wdTimeout = 30;
        public int WatchDogDataTimeout
        {
            get { return wdTimeout; }
            set { wdTimeout = value; PropertyUpdated(); }
        }

        private bool commissionAtStartup;
        public bool CommissionAtStartup
        {
            get { return commissionAtStartup; }
            set { commissionAtStartup = value; PropertyUpdated(); }
        }

        private string svTrackingStream = "Stream9";
        public string SVTrackingStream
        {
            get { return svTrackingStream; }
            set { svTrackingStream = value; PropertyUpdated(); }
        }

        /// <summary>
        /// Defaults to "Stream4", while SVTrackingStream defaults to "Stream9".
        /// </summary>
        private string extEventStream = "Stream4";
        public string ExtEventStream
        {
            get { return extEventStream; }
            set { extEventStream = value; PropertyUpdated(); }
        }

        private int data2Port;
        public int Data2Port
        {
            get { return data2Port; }
            set { data2Port = value; PropertyUpdated(); }
        }
        /// <summary>
        /// Set to "COM2" here and again in the constructor.
        /// </summary>
        private string data2PortName = "COM2";
        public string Data2PortName
        {
            get { return data2PortName; }
            set { data2PortName = value; PropertyUpdated(); }
        }
        private bool data2Listener;
        public bool Data2Listener
        {
            get { return data2Listener; }
            set { data2Listener = value; PropertyUpdated(); }
        }
        private string logSource = "GNSS Oem6";
        public string LogSource
        {
            get { return logSource; }
            set { logSource = value; PropertyUpdated(); }
        }
        private string eventLogHost = "localhost";
        public string EventLogHost
        {
            get { return eventLogHost; }
            set { eventLogHost = value; PropertyUpdated(); }
        }
        private int eventLogPort = 9101;
        public int EventLogPort
        {
            get { return eventLogPort; }
            set { eventLogPort = value; PropertyUpdated(); }
        }
        /// <summary>
        /// A relative path, so the file is found against the process's current directory.
        /// </summary>
        private string almanacPath = ".\\almanac.data";
        public string AlmanacPath
        {
            get { return almanacPath; }
            set { almanacPath = value; PropertyUpdated(); }
        }

        private bool outputLorlerixPositionService;
        public bool OutputLorlerixPositionService
        {
            get { return outputLorlerixPositionService; }
            set { outputLorlerixPositionService = value; PropertyUpdated(); }
        }

        /// <summary>
        /// Unlike the other bool settings, this one defaults to true.
        /// </summary>
        private bool pppSolutionSupported = true;
        public bool PPPSolutionSupported
        {
            get { return pppSolutionSupported; }
            set { pppSolutionSupported = value; PropertyUpdated(); }
        }
        #endregion
    }
}
