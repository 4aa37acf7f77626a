using System;
using System.Windows;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

using IXMETRA;
using Lorlerix.API.Tools;
using Lorlerix.Device.SeptentrioAsteRx;

namespace Lorlerix.AsteRx
{
	/// <summary>
	/// the current application settings layout
	/// </summary>
	public class LegacySettings : SettingsBase, ILiveSettingsLocation
	{
		public LegacySettings() {}


		#region PRIVATE MEMBERS

		private string liveSettingsPath;

		private RunMode mode;

		private string hostName;
		private int hostPort;

		private string remoteName;
		private int remotePort;

		private int positionOutPort;

		private bool hasUI;

		private int loggingPort;

		/// <summary>
		/// Used in seconds; the initialiser gives the same value, so a settings object that is
		/// never initialised still has this timeout.
		/// </summary>
		private int wdTimeout = 30;

		#endregion


		#region INITIALIZATION

		/// <summary>
		/// initialize the settings to their default values
		/// </summary>
		public override void Initialise()
		{
			// Initialise restores every field, so it can be called again to reset settings that
			// were already changed.
			this.liveSettingsPath = LiveSettings.DefaultSettingsPath;

			// Fresh settings run threaded, with no UI, talking to the local host on the ports set
			// below.
			this.mode = RunMode.Threaded;

			this.hostName = "localhost";		
			this.hostPort = 9013;

			this.remoteName = "localhost";		
			this.remotePort = 7013;
			
			this.positionOutPort = 6788;

			this.hasUI = false;

			this.loggingPort = 7060;

			// Matches the field initialiser; the two values must be changed together.
			this.wdTimeout = 30;
		}


		/// <summary>
		/// check the validity/consistency of the settings
		/// and correct where detected/possible
		/// </summary>
		public void Validate()
		{

		}

		#endregion


		#region ILiveSettingsLocation IMPLEMENTATION

		/// <summary>
		/// obtain or set the path to the file that contains this engine's live settings
		/// </summary>
		public String LiveSettingsPath
		{
			get { return this.liveSettingsPath; }
			set	{		this.liveSettingsPath = value; }
		}

		#endregion


		#region PUBLIC PROPERTIES

		/// <summary>
		/// obtain or set the program run mode
		/// </summary>
		public RunMode Mode
		{
			get { return this.mode; }
			set	{ this.mode = value; }
		}

		/// <summary>
		/// obtain or set the name of the receiver's host IP address
		/// </summary>
		public String HostName
		{
			get { return this.hostName; }
			set { this.hostName = value; }
		}

		/// <summary>
		/// obtain or set the receiver's host network port number 
		/// </summary>
		public Int32 HostPort
		{
			get { return this.hostPort; }
			set {	this.hostPort = value; }
		}

		/// <summary>
		/// obtain or set the name of the engine's remote IP address
		/// </summary>
		public String RemoteName
		{
			get { return this.remoteName; }
			set { this.remoteName = value; }
		}

		/// <summary>
		/// obtain or set engine's remote network port number 
		/// </summary>
		public Int32 RemotePort
		{
			get { return this.remotePort; }
			set {	this.remotePort = value; }
		}

		/// <summary>
		/// obtain or set the network port number 
		/// </summary>
		public Int32 PositionOutPort
		{
			get { return this.positionOutPort; }
			set	{ this.positionOutPort = value; }
		}

		/// <summary>
		/// obtain or set whether the appliction has a UI
		/// </summary>
		public Boolean HasUI
		{
			get { return this.hasUI; }
			set { this.hasUI = value; }
		}

		/// <summary>
		/// obtain or set the logging port number
		/// </summary>
		public Int32 LoggingPort
		{
			get { return this.loggingPort; }
			set { this.loggingPort = value; }
		}

		/// <summary>
		/// obtain or set the incoming data timeout in seconds
		/// </summary>
		public Int32 WatchDogDataTimeout
		{
			// The value is in seconds, not milliseconds like the intervals in RxState, and no
			// range is checked here.
			get { return this.wdTimeout; }
			set { this.wdTimeout = value; }
		}
		#endregion
	}
}
