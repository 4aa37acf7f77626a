/*
 * Runs the ADL driver inside a Windows service on two timer threads: a service timer that runs
 * OnInit on its first cycle, and a comms thread held in the static Device.AsyncActionThread.
 * OnInit sets up event-log forwarding before building the driver. OnStop stops both threads, joins
 * both, then clears the references.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

using IXMETRA;
using Lorlerix.API.Logging;

namespace Lorlerix.PacificADL
{
	/// <summary>
	/// Formal service for the Pacific Crest ADL radio modem
	/// </summary>
	public class TheService : ServiceBase
	{
		public static string TheServiceName = "Lorlerix ADL Service";
		public static string TheServiceDesc = "Manages Lorlerix ADL Service";

		private TimerThread thread;
		private ADLDriver adl;
		private EventLoggerProxy eventLogProxy;

		public TheService()
		{
			ServiceName = TheServiceName;
			CanPauseAndContinue = true;
		}

		protected override void OnStart(String[] args)
		{
			// OnInit runs on the first cycle of the timer thread, not on the service control thread.
			thread = new TimerThread("ADL Service Timer", 203, 100.0d);
			thread.TheTimer.FireNextCycle(OnInit);
			thread.Start();

			// AsyncActionThread is static, so this comms thread is shared by the whole process
			// until OnStop clears it.
			IXMETRA.IO.Device.AsyncActionThread = new TimerThread("Comms Thread", 204, 100.0d);
			IXMETRA.IO.Device.AsyncActionThread.Start();
		}

		protected override void OnStop()
		{
			Trace.WriteLine("ADL SERVICE: STOPPED");
			thread.Stop();
			// Both threads are told to stop before either is joined, so they wind down together
			// rather than one after the other.
			IXMETRA.IO.Device.AsyncActionThread.Stop();
			thread.Join();
			IXMETRA.IO.Device.AsyncActionThread.Join();
			thread = null;
			adl = null;
			IXMETRA.IO.Device.AsyncActionThread = null;
		}

		private void OnInit(object sender, EventArgs args)
		{
			Trace.WriteLine(String.Format("ADL SERVICE: Connecting to host: {0}:{1}, serving on {2}",
				Settings.App.HostName, Settings.App.ControlPort, Settings.App.RemotePort));

			eventLogProxy = new EventLoggerProxy(false);
			// Only warnings and errors are forwarded, and the proxy is fully configured before
			// InitialiseAsProxy installs it.
			eventLogProxy.AcceptedTypes = EventLoggerProxy.AcceptedTypeMask.Warnings | EventLoggerProxy.AcceptedTypeMask.Errors;
			eventLogProxy.Buffer.HistoryLimit = 0;
			eventLogProxy.SetToDefault(Settings.App.EventLogHost, Settings.App.EventLogPort);
			EventLogger.InitialiseAsProxy(eventLogProxy);

			adl = new ADLDriver(Timer.Current);
			adl.Start(RunMode.Direct);
		}
	}
}
