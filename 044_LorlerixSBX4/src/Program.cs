/*
 * Starts the program either as a desktop window or as a Windows service, choosing by the entry
 * executable's file name. Window mode starts a 100 ms UI timer before showing SBX4Form. Service
 * mode hands a single TheService instance to the service control manager.
 */
using System;
using System.Windows.Forms;

namespace Lorlerix.SBX4
{
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            // Set before the branch, so event reports in both modes carry the configured log
            // source name.
            Lorlerix.API.Logging.EventReport.TheApp = Settings.App.LogSource;
            if (RunAsGUI())
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Initialise();
                RunApp(new SBX4Form());
            }
            else
            {
                System.ServiceProcess.ServiceBase[] servicesToRun;
                servicesToRun = new System.ServiceProcess.ServiceBase[] 
				{ 
					new TheService() 
				};
                System.ServiceProcess.ServiceBase.Run(servicesToRun);
            }
            return 0;
        }
        

        private static void RunApp(Form startupForm)
        {
            Application.Run(startupForm);

            // Reached only after the form closes, because Application.Run blocks until its message
            // loop ends; the UI timer is then stopped and QuickFile closed.
            IXMETRA.Timer.StopUI();
            IXMETRA.QuickFile.Closedown();
        }

        private static void Initialise()
        {
            IXMETRA.Timer.InitUITimer(100.0);
            IXMETRA.Timer.StartUI();
        }

        /// <summary>
        /// GUI mode only when the entry executable is named "lorlerix.sbx4" (case-insensitive). Any
        /// other name, such as a renamed copy, starts as a service.
        /// </summary>
        private static bool RunAsGUI()
        {
            System.Reflection.Assembly callingAssembly = System.Reflection.Assembly.GetEntryAssembly();
            string assemblyName = System.IO.Path.GetFileNameWithoutExtension(callingAssembly.Location);
            return assemblyName.ToLower() == "lorlerix.sbx4";
        }
    }
}
