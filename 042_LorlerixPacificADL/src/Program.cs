/*
 * Names the event-report source from the live settings before running TheService under the service
 * control manager; Main returns 0 once ServiceBase.Run returns.
 */
using System;
using System.ServiceProcess;

namespace Lorlerix.PacificADL
{
	internal static class Program
	{
		[STAThread]
		private static int Main()
		{
			Lorlerix.API.Logging.EventReport.TheApp = Settings.App.LogSource;
			ServiceBase.Run(new ServiceBase[] { new TheService() });
			return 0;
		}
	}

	/// <summary>The ways ADLDriver reaches the radio</summary>
	public enum RunMode
	{
		Direct,
		Threaded,
		Remote
	}
}
