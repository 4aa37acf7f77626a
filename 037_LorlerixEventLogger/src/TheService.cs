using System;

using System.ServiceProcess;
using System.Configuration.Install;
using System.Diagnostics;
using System.Media;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.Tools;

namespace Lorlerix.EventLogger
{
	/// <summary>
	/// This is the actual service component that will operate on the
	/// computer when started by the operating system.
	/// </summary>
	public class TheService : ServiceBase
	{
		public static String TheServiceName = "Lorlerix Event Logger Service";
		public static String TheServiceDesc = "Manages Lorlerix Event Logger Service";

		/// <summary>
		/// Constructs the service with the configuration and settings it will run with.
		/// </summary>
		public TheService( Config _config, Settings _settings )
		{
			Trace.WriteLine( "Event log service created" );
			ServiceName = TheServiceName;
			// The service starts out paused, so OnTick does nothing until OnStart clears the flag.
			CanPauseAndContinue = true;
			isPaused = true;

			config = _config;
			settings = _settings;
		}

		// called to start up the service
		protected override void OnStart( string[] args )
		{
			Trace.WriteLine( "Event log service OnStart" );
			isPaused = false;

			// Create a thread to manage our worker - init it's state as follows
			thread = new TimerThread( "ServiceTimer", 201, 100.0 );

			// LoggerApp is created on the service timer thread in its first cycle, not in OnStart,
			// so the socket and the keep-alives all run on that thread.
			thread.TheTimer.FireNextCycle( OnInit );
			thread.Start();

			IXMETRA.IO.Device.AsyncActionThread = new TimerThread("Comms thread", 202, 100.0);
			IXMETRA.IO.Device.AsyncActionThread.Start();
			// logger is null until OnInit runs, and OnTick is registered only there, so Cycle
			// never sees a null logger.
			SystemSounds.Beep.Play();
		}

		// Called to shut down the service
		protected override void OnStop()
		{
			// Both threads are stopped before either is joined, so they wind down in parallel.
			thread.Stop();
			IXMETRA.IO.Device.AsyncActionThread.Stop();
			
			thread.Join();
			IXMETRA.IO.Device.AsyncActionThread.Join();

			thread = null;
			logger = null;
			IXMETRA.IO.Device.AsyncActionThread = null;
			isPaused = true;
		}

		// Pause the service, custom value
		protected override void OnPause()
		{
			Trace.WriteLine( "Event log service OnPause" );
			isPaused = true;
		}

		// Continue from being paused
		protected override void OnContinue()
		{
			Trace.WriteLine( "Event log service OnContinue" );
			// Unpausing is deferred to the timer thread, so isPaused is cleared in step with
			// OnTick.
			thread.TheTimer.FireNextCycle( OnReload );
		}

		/// <summary>
		/// Any custom command is treated as pause-then-reload. The command value is ignored.
		/// </summary>
		protected override void OnCustomCommand( int cmd )
		{
			Trace.WriteLine( "Event log service OnCustomCommand" );
			OnPause();
			OnContinue();
		}

		private void OnInit( object sender, EventArgs args )
		{
			Trace.WriteLine( "Event log service OnInit -> " + config.LoggingPath );
			logger = new LoggerApp(config, LoggerApp.Mode.Service, thread.TheTimer);
			Lorlerix.API.Logging.EventLogger.TheEventLog.History.HistoryLimit = settings.HistoryLimit;
			Lorlerix.API.Logging.EventLogger.TheEventLog.UseSystemLock(settings.SystemLockName);
			// Timer.Current is the service timer here, because OnInit runs on that thread.
			Timer.Current.AddCycle( OnTick );
		}

		private void OnTick( object sender, EventArgs args )
		{
			if ( isPaused == true )
				return;

			logger.Cycle();
		}

		private void OnReload( object sender, EventArgs args )
		{
			isPaused = false;
		}

		///******************************************************************
		/// <summary>Whether we should run or not</summary>
		///******************************************************************
		private bool isPaused;

		TimerThread thread;
		LoggerApp logger;
		Config config;
		Settings settings;
	}

	public class Settings : LiveSettings
	{
		public Settings()
		{
			configPath = @"C:\Lorlerix\EventLogging\EventLogger.cfg";
			// This is the default limit when no stored setting overrides it. The field initializer
			// sets the same value.
			historyLimit = 100;
		}

		public String ConfigPath	{ get { return configPath;	} set { configPath = value;			PropertyUpdated(); } }
		public Int32 HistoryLimit	{ get { return historyLimit;} set { historyLimit = value;		PropertyUpdated(); } }
		public String SystemLockName{ get { return systemLockName; } set { systemLockName = value; PropertyUpdated(); } }

		public static Settings Create( ILiveSettingsLocation settingsLocation )
		{
			return Construct<Settings>( settingsLocation );
		}

		private String configPath;
		private String systemLockName;
		private Int32 historyLimit = 100;
	}
}
