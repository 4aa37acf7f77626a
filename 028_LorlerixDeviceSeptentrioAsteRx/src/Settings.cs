/*
 * Holds the configuration of the AsteRx device module: run mode, host and remote endpoints,
 * output, logging and data ports, stream names, event log, almanac and station paths, polling and
 * PPP options. Every setter stores the value and then calls PropertyUpdated from LiveSettings.
 * Defaults come from field initializers and then the constructor, which runs after them and wins
 * where both assign. Create builds an instance through LiveSettings.Construct with the path
 * wrapped in a SettingsLocation. AsterRxReceiverControl reads PPPSolutionSupported from an
 * instance when it is constructed.
 */
using Lorlerix.API.Tools;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// The constructor picks Threaded as the default.
    /// </summary>
    public enum RunMode { Direct, Threaded, Remote }

    public class Settings : LiveSettings
    {
        /// <summary>
        /// Some of these fields also have initializers, for example wdTimeout, data2PortName and
        /// pppType. The constructor assigns the same values, so the defaults agree either way.
        /// Fields not set here keep their initializer or the language default, so
        /// commissionAtStartup and outputLorlerixPositionService start false.
        /// </summary>
        public Settings()
        {
            mode = RunMode.Threaded;

            hostName = "localhost";
            hostPort = 9013;

            remoteName = "localhost";
            remotePort = 7013;

            positionOutPort = 6788;
            
            hasUI = false;

            loggingPort = 7060;

            wdTimeout = 30;

            data1Port = 9011;
            data2Port = 9012;
            data2PortName = "COM2";
            data2Listener = true;

            pollForData = false;

            pppType = Lorlerix.API.GNSSDevice.PPPSolutionType.PALM3;
            pppSolutionSupported = true;

            stationsDBPath = "\\Application\\Lorlerix\\Config\\COMMON\\stations.dat";
        }

        #region properties

        private RunMode mode;
        public RunMode Mode
        {
            get { return mode; }
            // Every property uses this setter pattern: assign, then call PropertyUpdated, even
            // when the new value equals the old one.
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
        public int RemotePort
        {
            get { return remotePort; }
            set { remotePort = value; PropertyUpdated(); }
        }

        private int positionOutPort;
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

        /// <summary>
        /// This and the following stream, log and path fields get their defaults only from
        /// initializers, because the constructor does not touch them.
        /// </summary>
        private string svTrackingStream = "Stream9";
        public string SVTrackingStream
        {
            get { return svTrackingStream; }
            set { svTrackingStream = value; PropertyUpdated(); }
        }

        private string extEventStream = "Stream4";
        public string ExtEventStream
        {
            get { return extEventStream; }
            set { extEventStream = value; PropertyUpdated(); }
        }

        private int data1Port;
        public int Data1Port
        {
            get { return data1Port; }
            set { data1Port = value; PropertyUpdated(); }
        }
        private int data2Port;
        public int Data2Port
        {
            get { return data2Port; }
            set { data2Port = value; PropertyUpdated(); }
        }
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
        private string logSource = "GNSS AsteRx2";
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
        private string almanacPath = ".\\almanac.data";
        public string AlmanacPath
        {
            get { return almanacPath; }
            set { almanacPath = value; PropertyUpdated(); }
        }

        private bool pollForData;
        public bool PollForData
        {
            get { return pollForData; }
            set { pollForData = value; PropertyUpdated(); }
        }

        private bool outputLorlerixPositionService;
        public bool OutputLorlerixPositionService
        {
            get { return outputLorlerixPositionService; }
            set { outputLorlerixPositionService = value; PropertyUpdated(); }
        }

        /// <summary>
        /// This is separate from AsterRxReceiverControl.InitialPPPType, although both default to
        /// PALM3.
        /// </summary>
        private Lorlerix.API.GNSSDevice.PPPSolutionType pppType = Lorlerix.API.GNSSDevice.PPPSolutionType.PALM3;
        public Lorlerix.API.GNSSDevice.PPPSolutionType PPPType
        {
            get { return pppType; }
            set { pppType = value; PropertyUpdated(); }
        }

        /// <summary>
        /// Read by AsterRxReceiverControl's constructor. Setting it false there stops the PPP query
        /// and PPP reply handling.
        /// </summary>
        private bool pppSolutionSupported = true;
        public bool PPPSolutionSupported
        {
            get { return pppSolutionSupported; }
            set { pppSolutionSupported = value; PropertyUpdated(); }
        }

        private string stationsDBPath = "\\Application\\Lorlerix\\Config\\COMMON\\stations.dat";
        public string StationsPath
        {
            get { return stationsDBPath; }
            set
            {
                stationsDBPath = value;
                PropertyUpdated();
            }
        }
        #endregion

        /// <summary>
        /// Returns whatever Construct&lt;Settings&gt; yields for that location. This method itself
        /// only wraps the path.
        /// </summary>
        public static Settings Create(string path)
        {
            return Construct<Settings>(new SettingsLocation(path));
        }

    }
    /// <summary>
    /// Carries the live-settings path given to Construct. The path is fixed at construction and
    /// exposed read-only.
    /// </summary>
    public class SettingsLocation : Lorlerix.API.Tools.ILiveSettingsLocation
    {
        private string liveSettingsPath;

        public SettingsLocation(string path)
        {
            liveSettingsPath = path;
        }

        #region ILiveSettingsLocation Members

        public string LiveSettingsPath
        {
            get { return liveSettingsPath; }
        }
        #endregion
    }
}
