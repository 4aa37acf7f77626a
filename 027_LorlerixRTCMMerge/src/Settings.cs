/*
 * Holds the RTCM switch configuration. LegacySettings carries file paths and logging values, which
 * Initialise fills with fixed defaults. Settings, built on LiveSettings, sets a host name and a
 * group of port numbers in its constructor and exposes them read-only. The static constructor
 * creates a LegacySettings and passes it to Construct<Settings>, and the object returned becomes
 * the shared instance read through Settings.App.
 */
using Lorlerix.API.Tools;

namespace Lorlerix.RTCMMerge
{
    public class LegacySettings : IXMETRA.SettingsBase, ILiveSettingsLocation
    {            
        string liveSettingsPath;     // The path to our settings file (live settings)

        // The current location of our logged files

        string configPath;           // The path to our config file (user config)
        string loggingPath;          // path to logging
        
        /// <summary>
        /// Every field keeps its type default (null paths, zero numbers, false) until Initialise
        /// assigns it.
        /// </summary>
        public LegacySettings()
        {
        }

        /// <summary>
        /// Fixed defaults: logging files under C:\Lorlerix\Logging, a write every 10 seconds, no UI
        /// and no disk space held in reserve.
        /// </summary>
        public override void Initialise()
        {
            liveSettingsPath = LiveSettings.DefaultSettingsPath;
            
            configPath = @"C:\Lorlerix\Logging\Logger.xml";  
            loggingPath = @"C:\Lorlerix\Logging\Archive";            
            
            reserveDiskSpaceGB = 0.0;
            writeEverySeconds = 10;
            hasUI = false;
            // LoggingIntervalMinutes returns this field, so the default gives a 30-minute
            // interval.
            loggingInterval = 30;
        }
		
		public void Validate()
		{
		}

        public string LiveSettingsPath
        {
            get { return liveSettingsPath; }
            set { liveSettingsPath = value; }
        }

        public string ConfigPath
        {
            get { return configPath; }
            set { configPath = value; }
        }

        public string LoggingPath
        {
            get { return loggingPath; }
            set { loggingPath = value; }
        }


        //Members
        private double reserveDiskSpaceGB;
        private int writeEverySeconds;
        private bool hasUI;
        private int loggingInterval;

        public double ReserveDiskSpaceGB
        {
            get { return reserveDiskSpaceGB; }
            set { reserveDiskSpaceGB = value; }
        }
        public int WriteEverySeconds
        {
            get { return writeEverySeconds; }
            set { writeEverySeconds = value; }
        }
        public bool HasUI
        {
            get { return hasUI; }
            set { hasUI = value; }
        }
        public int LoggingIntervalMinutes
        {
            get { return loggingInterval; }
            set { loggingInterval = value; }
        }
    }

    /// <summary>
    /// The host and the ports are assigned in the constructor, and no member of this class assigns
    /// them later; for example, MergedRtcmPort reads the mergedRtcmPort field that the constructor
    /// sets to 29014.
    /// </summary>
    public class Settings : LiveSettings
    {
        /// <summary>
        /// Set once by the static constructor and returned by App; the runtime runs that
        /// constructor before App is first read.
        /// </summary>
        private static Settings liveSettings;

        /// <summary>
        /// This field is separate from LegacySettings.HasUI, and the constructor never assigns it,
        /// so it reads false until something sets it.
        /// </summary>
        private bool hasUI;

        private string host = null;
        private int lbandPort = 0;
        private int ext1Port = 0;
        private int ext2Port = 0;
        private int ialaPort = 0;
        private int adlPort = 0;
        private int mergedRtcmPort = 0;
        private int gnssDataPort = 0;
        private string configPath;
        private string loggingPath;

        public Settings()
        {
            configPath = @"C:\Lorlerix\RTCMSwitch\RTCMSwitch.xml";
            loggingPath = @"C:\Lorlerix\RTCMSwitch\Archive";

            host = "localhost";

            lbandPort = 9001;
            ext1Port = 19013;
            ext2Port = 19014;
            ialaPort = 9031;
            adlPort = 9051;

            mergedRtcmPort = 29014;
            gnssDataPort = 29013;
        }

        public bool HasUI
        {
            get { return hasUI; }
            set { hasUI = value; }
        }

        public string Host
        {
            get { return host; }
        }

        public int LbandPort
        {
            get { return lbandPort; }
        }

        public int Ext1Port
        {
            get { return ext1Port; }
        }

        public int Ext2Port
        {
            get { return ext2Port; }
        }

        public int IalaPort
        {
            get { return ialaPort; }
        }

        public int AdlPort
        {
            get { return adlPort; }
        }

        public int MergedRtcmPort
        {
            get { return mergedRtcmPort; }
        }

        public int GNSSDataPort
        {
            get { return gnssDataPort; }
        }


        public static Settings App
        {
            get { return liveSettings; }
        }

        //The settings are loaded in the static ctor to make sure this is done before anyone uses Settings.App
        static Settings()
        {
            // Initialise is not called here before the object is passed on.
            LegacySettings legacy = new LegacySettings();
            // Construct<Settings> receives the legacy object and returns the instance stored for
            // App; a static constructor runs once per application domain, so every caller of App
            // gets this one object.
            liveSettings = Construct<Settings>(legacy);
        }
    }
}
