using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Media;
using System.Configuration.Install;

using IXMETRA;
using Lorlerix.API.Tools;
using Lorlerix.API.Logging;

namespace Lorlerix.SolviTix
{
	/// <summary>
	/// Formal service for SolviTix
	/// </summary>
	public class TheService : ServiceBase
	{
		#region service parameters
		/// <summary>
		/// The name displayed in the Service API
		/// </summary>
		public static string TheServiceName = "Lorlerix HFMF Service";
		/// <summary>
		/// The description text shown in the Service API
		/// </summary>
		public static string TheServiceDesc = "Manages Lorlerix HFMF Service";
		#endregion

		#region members
		private TimerThread thread;
		private HFMFDriver hfmf;
		private EventLoggerProxy eventLogProxy;
		#endregion

		#region constructor
		public TheService()
		{
			// Set the name as this is what the service is referred to as
			ServiceName = TheServiceName;
			// This can be paused and continued
			CanPauseAndContinue = true;
		}
		#endregion

		#region start and stop
		protected override void OnStart(String[] args)
		{
			// The timer thread is started only after OnInit is queued, so OnInit runs on its first
			// cycle and not on the service control thread.
			thread = new TimerThread("HFMF Service Timer", 203, 100.0d);
			thread.TheTimer.FireNextCycle(OnInit);
			thread.Start();
			
			// Create an asynchronous Thread that will be used for all HFMF action.
			IXMETRA.IO.Device.AsyncActionThread = new TimerThread("Comms Thread", 204, 100.0d);
			IXMETRA.IO.Device.AsyncActionThread.Start();
		}

		// A command sent reserved for termination and cleaning up used oppon external requests
		// for a stop of this service.
		protected override void OnStop()
		{
			Trace.WriteLine("HFMF SERVICE: STOPPED");
			// Both threads are told to stop before either is joined, so they wind down together;
			// Join then waits for both to finish.
			thread.Stop();
			IXMETRA.IO.Device.AsyncActionThread.Stop();
			thread.Join();
			IXMETRA.IO.Device.AsyncActionThread.Join();
			thread = null;
			hfmf = null;
			// If OnStart did not run to the end, these fields are null and OnStop throws.
			IXMETRA.IO.Device.AsyncActionThread = null;
		}
		#endregion

		#region pausing and continuing
		protected override void OnPause()
		{
			Trace.WriteLine("HFMF SERVICE: PAUSED");
		}

		protected override void OnContinue()
		{
			Trace.WriteLine("HFMF SERVICE: CONTINUE");
			// OnReload is queued on the timer thread, so a continue reloads on that thread; it
			// needs thread set by OnStart.
			thread.TheTimer.FireNextCycle(OnReload);
		}
		#endregion

		protected override void OnCustomCommand(Int32 cmd)
		{
			Trace.WriteLine("HFMF SERVICE: CUSTOM COMMAND");
			// Every custom command code is handled the same way, as a pause followed by a
			// continue, which queues a reload.
			OnPause();
			OnContinue();
		}

		#region thread function callbacks
		// initialisation - reads settings and creates the type required for the mode of this RIF
		// Parameters
		// - args is the parameter for the timer module (null, in this case)
		private void OnInit(object sender, EventArgs args)
		{
			SystemSounds.Beep.Play();
			Trace.WriteLine(String.Format("HFMF SERVICE: Connecting to host: {0}:{1}, serving on {2}",
				Settings.App.HostName, Settings.App.ControlPort, Settings.App.RemotePort));

			// The proxy forwards only warnings and errors to the event log host and port taken
			// from Settings, with a history limit of zero.
			eventLogProxy = new EventLoggerProxy(false);
			eventLogProxy.AcceptedTypes = EventLoggerProxy.AcceptedTypeMask.Warnings | EventLoggerProxy.AcceptedTypeMask.Errors;
			eventLogProxy.Buffer.HistoryLimit = 0;
			eventLogProxy.SetToDefault(Settings.App.EventLogHost, Settings.App.EventLogPort);
			EventLogger.InitialiseAsProxy(eventLogProxy);

			// The driver always starts in Direct mode; Settings.App.Mode is not read here.
			hfmf = new HFMFDriver(Timer.Current, null);
			hfmf.Start(RunMode.Direct);
		}

		private void OnReload(object sender, EventArgs args)
		{
			Trace.WriteLine("HFMF SERVICE: RELOAD");
		}
		#endregion
	}
}
