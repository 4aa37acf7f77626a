/*
 * Holds the application's configurable values in one process-wide Settings instance, reached
 * through Settings.App. Each setter stores its value and then calls the LiveSettings method
 * PropertyUpdated, so every change goes through that call, including changes SBX4App and
 * TheService make while running. The static constructor builds the instance with
 * LiveSettings.Construct and passes it a LegacySettings object. LegacySettings implements
 * ILiveSettingsLocation, and its Initialise sets LiveSettingsPath to the default path along with
 * the mode and the host and port values.
 */
using System.Net.Sockets;

using IXMETRA.IO;
using IXMETRA.AppDefn;
using Lorlerix.API.Tools;
using Lorlerix.API.Logging;

namespace Lorlerix.SBX4
{
	public class Settings : LiveSettings
	{
		#region Properties

		// RunMode - persistent
		public RunMode Mode
		{
			get { return mode; }
			set 
			{
				mode = value;
				// Every setter in this class assigns first and then calls PropertyUpdated, so the
				// call always comes after the new value is in place.
				PropertyUpdated();
			}
		}

        // HostName
        public string HostName
        {
            get { return hostName; }
            set
            {
                hostName = value;
                PropertyUpdated();
            }
        }

        // ControlPort
        public int ControlPort
        {
            get { return controlPort; }
            set
            {
                controlPort = value;
                PropertyUpdated();
            }
        }

        // Data1 Port (for MF)
        public int Data1Port
        {
            // SBX4App opens the MF log stream on localhost at this port.
            get { return data1Port; }
            set
            {
                data1Port = value;
                PropertyUpdated();
            }
        }

        // RemoteName
        public string RemoteName
        {
            get { return remoteName; }
            set
            {
                remoteName = value;
                PropertyUpdated();
            }
        }

        // RemotePort
        public int RemotePort
        {
            get { return remotePort; }
            set
            {
                remotePort = value;
                PropertyUpdated();
            }
        }

        // HasUI
        public bool HasUI
        {
            get { return hasUI; }
            set
            {
                hasUI = value;
                PropertyUpdated();
            }
        }

        /// <summary>
        /// SBX4App passes this port to LoggerSetStub.SetToDefault.
        /// </summary>
        public int LoggingPort
        {
            get { return loggingPort; }
            set
            {
                loggingPort = value;
                PropertyUpdated();
            }
        }

        // Position input host
        public string GGAHost
        {
            get { return ggaHost; }
            set
            {
                ggaHost = value;
                PropertyUpdated();
            }
        }

        public int GGAPort
        {
            get { return ggaPort; }
            set
            {
                ggaPort = value;
                PropertyUpdated();
            }
        }

        /// <summary>
        /// SBX4App loads a station database only if a file exists at this path; otherwise the
        /// controller gets no database.
        /// </summary>
        public string StationsPath
        {
            get { return stationsDBPath; }
            set
            {
                stationsDBPath = value;
                PropertyUpdated();
            }
        }

        /// <summary>
        /// Read by Program for EventReport.TheApp and by SBX4App for the controller's LogSource.
        /// </summary>
        public string LogSource
        {
            get { return logSource; }
            set
            {
                logSource = value;
                PropertyUpdated();
            }
        }
        
        /// <summary>
        /// TheService points its event logger proxy at this host, together with EventLogPort.
        /// </summary>
        public string EventLogHost
        {
            get { return eventLogHost; }
            set
            {
                eventLogHost = value;
                PropertyUpdated();
            }
        }

        public int EventLogPort
        {
            get { return eventLogPort; }
            set
            {
                eventLogPort = value;
                PropertyUpdated();
            }
        }

        /// <summary>
        /// Compared with the controller's mode string on its first report; the value "MANUAL" also
        /// triggers the saved channel to be restored. It is overwritten whenever the device mode
        /// later changes.
        /// </summary>
        public string StartupMode
        {
            get { return startupMode; }
            set
            {
                startupMode = value;
                PropertyUpdated();
            }
        }

        /// <summary>
        /// Restored only when it differs from the active channel by more than 0.2; it is rewritten
        /// whenever channel 0 changes.
        /// </summary>
        public double CurrentFrequency
        {
            get { return currentFrequency; }
            set
            {
                currentFrequency = value;
                PropertyUpdated();
            }
        }

        public int CurrentBitrate
        {
            get { return currentBitrate; }
            set
            {
                currentBitrate = value;
                PropertyUpdated();
            }
        }
		
		#endregion

		#region Construction

		public Settings()
		{
		}

        #endregion

		#region Accessors

		/// <summary>
		/// Returns the instance built in the static constructor; that constructor runs before the
		/// first use of any static member, so App is never read unassigned.
		/// </summary>
		public static Settings App
		{
			get { return liveSettings; }
		}
		
		#endregion

		#region Storage

		private RunMode	mode;									// the current run mode

		private string hostName = "localhost";
        private int controlPort = 9033;
        private int data1Port = 9031;
        private string remoteName = "localhost";
        private int remotePort = 7033;
        private bool hasUI = false;
        private int loggingPort = 7060;
        private string ggaHost = "localhost";
        private int ggaPort = 5600;
        private string stationsDBPath = "d:\\Lorlerix\\Common\\stations.dat";
        private string logSource = "MF SBX4";
        private string eventLogHost = "localhost";
        private int eventLogPort = 9101;
        /// <summary>
        /// Default is the string "AUTOMATIC".
        /// </summary>
        private string startupMode = "AUTOMATIC";
        private double currentFrequency = 283.5;
        private int currentBitrate = 100;

		#endregion

		#region Singleton

		static Settings()
		{
            LegacySettings legacy = new LegacySettings();
			liveSettings = LiveSettings.Construct<Settings>(legacy);
		}

		private static Settings liveSettings;

		#endregion
	} // class Settings (public)

    /// <summary>
    /// Holds the mode and the host and port values, plus the settings-file location. Initialise
    /// gives them defaults equal to the Settings field initialisers for host and ports, and sets
    /// Mode to Direct.
    /// </summary>
    public class LegacySettings : IXMETRA.SettingsBase, ILiveSettingsLocation
    {
       public override void Initialise()
        {
            LiveSettingsPath = LiveSettings.DefaultSettingsPath;
            Mode = RunMode.Direct;
            HostName = "localhost";
            ControlPort = 9033;
            Data1Port = 9031;
            RemoteName = "localhost";
            RemotePort = 7033;
            HasUI = false;
            LoggingPort = 7060;
            GGAHost = "localhost";
            GGAPort = 5600;
        }

        public string LiveSettingsPath { get; set; }

        public RunMode Mode { get; set; }

        public string HostName { get; set; }

        public int ControlPort { get; set; }

        public int Data1Port { get; set; }

        public string RemoteName { get; set; }

        public int RemotePort { get; set; }

        public bool HasUI { get; set; }
        
        public int LoggingPort { get; set; }

        public string GGAHost { get; set; }

	    public int GGAPort { get; set; }
    } // class LegacySettings
} // namespace Lorlerix.SBX4
