using System;
using System.Windows.Forms;

namespace Lorlerix.SolviTix
{
	internal static class Program
	{
		[STAThread]
		private static int Main()
		{
			Lorlerix.API.Logging.EventReport.TheApp = Settings.App.LogSource;
			if (RunAsGUI())
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				IXMETRA.Timer.InitUITimer(100.0);
				IXMETRA.Timer.StartUI();
				Application.Run(new HFMFForm());
				IXMETRA.Timer.StopUI();
				IXMETRA.QuickFile.Closedown();
			}
			else
			{
				System.ServiceProcess.ServiceBase.Run(new System.ServiceProcess.ServiceBase[] { new TheService() });
			}
			return 0;
		}

		/// <summary>
		/// The window opens only when the exe runs under its own name; any other name starts the service.
		/// </summary>
		private static bool RunAsGUI()
		{
			string assemblyName = System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
			return assemblyName.ToLower() == "lorlerix.solvitix";
		}
	}

	public enum RunMode
	{
		Direct,
		Threaded,
		Remote
	}
}
