using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;
using System.Configuration.Install;
using System.Reflection;
using IXMETRA;

namespace Lorlerix.EventLogger
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application. Depending on the name of the
		/// entry assembly, it either runs as a windowed application or as a service.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Assembly assembly = Assembly.GetEntryAssembly();
			String assemblyName = Path.GetFileNameWithoutExtension( assembly.Location );

			settings = Settings.Create( new LegacySettings() );
			config = new Config();
			ReadConfig();
			// This is attached after ReadConfig, so loading or creating the default config never
			// triggers a save.
			config.Changed += SaveConfig;

			// The executable name selects the mode: this name runs the windowed app, and any other
			// name runs as a Windows service.
			if ( assemblyName == "Lorlerix.EventLogger" )
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault( false );

				IXMETRA.Timer.InitUITimer( 50.0 );	// For run-time purposes, we need a UI-based timer going.
				IXMETRA.Timer.StartUI();			// Make sure it starts generating events right away
	
				// In service mode the same limit is applied later, in TheService.OnInit.
				Lorlerix.API.Logging.EventLogger.TheEventLog.History.HistoryLimit = settings.HistoryLimit;
				// The comms thread must be set as the device async thread before any form opens
				// sockets. It is stopped and joined only after Run returns.
				TimerThread threadComms = new TimerThread( 202, 100.0 );
				threadComms.Start();
				IXMETRA.IO.Device.AsyncActionThread = threadComms;

				if ( config.HasUI == true )
				{
					// Application mode ... we have a user interface and serve things ..
					LoggerForm form = new LoggerForm( config );
					Application.Run( form );
				}
				else
				{
					// No user interface, must run actively .. e.g., for the validation server.
					LoggerFormNoUI form = new LoggerFormNoUI(config);
					Application.Run( form );
				}

				// Finish up
				threadComms.Stop();
				
				threadComms.Join();
				IXMETRA.IO.Device.AsyncActionThread = null;

				// The timer is stopped after the comms thread has finished, so no pending device
				// work still needs it.
				IXMETRA.Timer.StopUI();				// Kill the UI timer
				QuickFile.Closedown();		// Make sure all our QuickFile streams are closed down
			}
			else
			{
				try
				{
					// In version 4, we have slightly difference semantics - it's best 
					// for regular runs if we merely start up the service - but best to
					// run as an app if we're expected to.

					System.Diagnostics.Trace.WriteLine( "Event logger: preparing to run service" );
					ServiceBase[] services = new ServiceBase[] { new TheService( config, settings ) };
					ServiceBase.Run( services );
				}
				catch ( Exception ex )
				{
					System.Diagnostics.Trace.WriteLine( "Event logger: caught " + ex.Message + ex.StackTrace );
				}
			}
		}

		/// <summary>
		/// Reads in the configuration from the XML file, if possible
		/// </summary>
		static void ReadConfig()
		{
			// A null result means the file is missing or unreadable. In that case a default config
			// is created and written out so the next start finds one.
			config = Utility.LoadFromXML<Config>( settings.ConfigPath );
			if ( config != null )
			{
				return;
			}

			// Construct a default one and write it out
			config = new Config();

			String path = Path.GetDirectoryName( settings.ConfigPath );
			if ( !Directory.Exists( path ) )
			{
				Directory.CreateDirectory( path );
			}

			Utility.WriteToXML( settings.ConfigPath, config );

		}

		//******************************************************************
		/// Saves the config out to file
		//******************************************************************
		static void SaveConfig( object sender, EventArgs args )
		{
			// Only a Config sender is saved. Any other sender is ignored.
			Config c = sender as Config;
			if ( c == null )
				return;

			String path = Path.GetDirectoryName( settings.ConfigPath );
			if ( !Directory.Exists( path ) )
			{
				Directory.CreateDirectory( path );
			}

			Utility.WriteToXML( settings.ConfigPath, c );
		}

		// Final settings
		private static Config config;
		private static Settings settings;
	}
}
