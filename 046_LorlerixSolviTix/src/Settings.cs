using Lorlerix.API.Tools;

namespace Lorlerix.SolviTix
{
	/// <summary>
	/// Provides access to and the live persistence of all the settings needed for the runtime of this SOLVITIX
	/// process.
	/// </summary>
	public class Settings : LiveSettings
	{
		static Settings()
		{
			#region conversion for old live settings
			LegacySettings oldsettings = new LegacySettings();	// the legacy settings source
			// The single instance is built once here by LiveSettings.Construct from a
			// LegacySettings source, so App is set before any member is read; older settings are
			// converted through that source.
			liveSettings = Lorlerix.API.Tools.LiveSettings.Construct<Settings>(oldsettings);
			#endregion
		}

		#region members
		/// <summary>
		/// These field values are the defaults and match those set in LegacySettings.Initialise;
		/// change both together.
		/// </summary>
		private string hostName = "localhost";		// the remote host's name
		private int controlPort = 9043;				// the port to use when acting as the client
		private int data1Port = 9041;
		private string remoteName = "localhost";	// the remote host's name
		private int remotePort = 7043;				// the server's port number
		private int loggingPort = 7065;				// the port to use for logging
		private string ggaHost = "localhost";		// GGA host name
		private int ggaPort = 5600;					// GGA port number
		// The following is the location of the stations database file.
		private string stationsDBPath = @"d:\Lorlerix\Common\stations.dat";
		private string logSource = "HF HFMF";		// the genus for logging events
		private string eventLogHost = "localhost";
		private int eventLogPort = 9101;
		private static Settings liveSettings;
		/// <summary>
		/// Mode has no default here, so it holds the enum's zero value until the construction step
		/// sets it.
		/// </summary>
		private RunMode mode;
		public RunMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}
		#endregion

		public string HostName { get { return hostName; } set { hostName = value; } }
		public int ControlPort { get { return controlPort; } set { controlPort = value; } }
		public int Data1Port { get { return data1Port; } set { data1Port = value; } }
		public string RemoteName { get { return remoteName; } set { remoteName = value; } }
		public int RemotePort { get { return remotePort; } set { remotePort = value; } }
		public int LoggingPort { get { return loggingPort; } set { loggingPort = value; } }
		public string GGAHost { get { return ggaHost; } set { ggaHost = value; } }
		public int GGAPort { get { return ggaPort; } set { ggaPort = value; } }
		/// <summary>
		/// Only these four setters call PropertyUpdated; the connection settings above change in
		/// memory without it.
		/// </summary>
		public string StationsPath { get { return stationsDBPath; } set { stationsDBPath = value; PropertyUpdated(); } }
		public string LogSource { get { return logSource; } set { logSource = value; PropertyUpdated(); } }
		public string EventLogHost { get { return eventLogHost; } set { eventLogHost = value; PropertyUpdated(); } }
		public int EventLogPort { get { return eventLogPort; } set { eventLogPort = value; PropertyUpdated(); } }

		/// <summary>
		/// App returns the instance created by the static constructor, and every caller shares it.
		/// </summary>
		public static Settings App { get { return liveSettings; } }
	}
}
