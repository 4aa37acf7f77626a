/*
 * Starts either a Windows Forms UI or a Windows service, chosen by the running executable's file
 * name.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Configuration.Install;
using System.Reflection;
using System.Windows.Forms;
using IXMETRA;
using Lorlerix.API;
using Lorlerix.APISupport;

namespace VDPAux
{
	/// <summary>
	/// Summary description for Program.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			string name = Path.GetFileNameWithoutExtension(asm.Location);

			// Only an executable named VDPAux runs interactively; any other name runs as a
			// service.
			if (name == "VDPAux")
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				IXMETRA.Timer.InitUITimer(100);
				IXMETRA.Timer.StartUI();

				Application.Run(new VPDAuxForm());

				// Application.Run blocks until the form closes, so the UI timer stops only at
				// shutdown.
				IXMETRA.Timer.StopUI();
			}
			else
			{
				ServiceBase[] ServicesToRun = new ServiceBase[] { new TheService() };
				ServiceBase.Run(ServicesToRun);
			}
		}
	}
}
