using IXMETRA;
using Lorlerix.API.Tools;

namespace Lorlerix.SolviTix
{
	/// <summary>
	/// LegacySettings provides access to the settings for this application as defined before the introduction of
	/// live settings.
	/// </summary>
	public class LegacySettings : SettingsBase, ILiveSettingsLocation
	{
		/// <summary>
		/// Returns the file reference used for the persistent storage and retrieval of LiveSettings.
		/// </summary>
		public string LiveSettingsPath { get; set; }
		// the following specifies the running mode of this module - the modes are defined by the RunMode type
		public RunMode Mode { get; set; }
		/// <summary>
		/// These names and types match the Settings properties of the same names.
		/// </summary>
		public string HostName { get; set; }
		public int ControlPort { get; set; }
		public int Data1Port { get; set; }
		public string RemoteName { get; set; }
		public int RemotePort { get; set; }
		public int LoggingPort { get; set; }
		public string GGAHost { get; set; }
		public int GGAPort { get; set; }

		#region overriden
		public override void Initialise()
		{
			// Initialise sets the defaults for a fresh or missing legacy source; each value here
			// matches the field default in Settings.
			LiveSettingsPath = LiveSettings.DefaultSettingsPath;
			Mode = RunMode.Direct;
			HostName = "localhost";		// the remote host's name
			ControlPort = 9043;			// the port to use when acting as the client
			Data1Port = 9041;
			RemoteName = "localhost";	// the remote host's name
			RemotePort = 7043;			// the server's port number
			LoggingPort = 7065;			// the port to use for logging
			GGAHost = "localhost";		// the GGA host name
			GGAPort = 5600;				// the GGA port
		}
		#endregion
	}
}
