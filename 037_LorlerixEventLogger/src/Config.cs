using System;

namespace Lorlerix.EventLogger
{
	/// <summary>
	/// User configuration of the event logger, kept as XML at Settings.ConfigPath. Every change
	/// raises Changed, which saves the file and lets LoggerApp move its server port.
	/// </summary>
	public class Config
	{
		public Config()
		{
			hasUI = true;
			loggingPath = @"C:\Lorlerix\EventLogging";
			loggingIntervalMinutes = 30;
			rollingIntervalDays = 2;
			host = "localhost";
			port = 9101;
		}

		public event EventHandler Changed;

		public bool HasUI					{ get { return hasUI; }					set { hasUI = value;					OnChanged(); } }
		public String LoggingPath			{ get { return loggingPath; }			set { loggingPath = value;				OnChanged(); } }
		public int LoggingIntervalMinutes	{ get { return loggingIntervalMinutes; }set { loggingIntervalMinutes = value;	OnChanged(); } }
		public int RollingIntervalDays		{ get { return rollingIntervalDays; }	set { rollingIntervalDays = value;		OnChanged(); } }
		public String Host					{ get { return host; }					set { host = value;						OnChanged(); } }
		public int Port						{ get { return port; }					set { port = value;						OnChanged(); } }

		protected void OnChanged()
		{
			EventHandler handler = Changed;
			if ( handler != null )
			{
				handler( this, EventArgs.Empty );
			}
		}

		private bool hasUI;
		private String loggingPath;
		private int loggingIntervalMinutes;
		private int rollingIntervalDays;
		private String host;
		private int port;
	}
}
