/*
 * Holds the ADL service's settings as one shared instance, App. These include the host and ports
 * the service connects to and serves on, the stations file path, the event-report source name read
 * by Main, and the event-log endpoint used when the service initialises.
 */
using Lorlerix.API.Tools;

namespace Lorlerix.PacificADL
{
	/// <summary>
	/// The live settings of the ADL service, kept in the exe's .cfg file; the defaults are the
	/// LD6 UHF port mapping.
	/// </summary>
	public class Settings : LiveSettings
	{
		/// <summary>
		/// A static field initializer runs once before the type is first used, so every caller of
		/// App shares this object.
		/// </summary>
		private static Settings liveSettings = LiveSettings.Construct<Settings>();

		private string hostName = "localhost";
		private int controlPort = 9053;
		private int data1Port = 9051;
		private string remoteName = "localhost";
		private int remotePort = 7053;
		private int loggingPort = 9055;
		private string stationsDBPath = @"d:\Lorlerix\Common\stations.dat";
		private string logSource = "UHF ADL";
		private string eventLogHost = "localhost";
		private int eventLogPort = 9101;

		public string HostName { get { return hostName; } set { hostName = value; PropertyUpdated(); } }
		/// <summary>
		/// OnInit reports connecting to HostName on ControlPort while serving on RemotePort.
		/// </summary>
		public int ControlPort { get { return controlPort; } set { controlPort = value; PropertyUpdated(); } }
		public int Data1Port { get { return data1Port; } set { data1Port = value; PropertyUpdated(); } }
		public string RemoteName { get { return remoteName; } set { remoteName = value; PropertyUpdated(); } }
		public int RemotePort { get { return remotePort; } set { remotePort = value; PropertyUpdated(); } }
		public int LoggingPort { get { return loggingPort; } set { loggingPort = value; PropertyUpdated(); } }
		/// <summary>
		/// The property is named StationsPath while its field is stationsDBPath; code that refers
		/// to the setting by name must use StationsPath.
		/// </summary>
		public string StationsPath { get { return stationsDBPath; } set { stationsDBPath = value; PropertyUpdated(); } }
		public string LogSource { get { return logSource; } set { logSource = value; PropertyUpdated(); } }
		public string EventLogHost { get { return eventLogHost; } set { eventLogHost = value; PropertyUpdated(); } }
		public int EventLogPort { get { return eventLogPort; } set { eventLogPort = value; PropertyUpdated(); } }

		public static Settings App { get { return liveSettings; } }
	}
}
