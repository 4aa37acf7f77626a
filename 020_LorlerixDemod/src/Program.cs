/*
 * Entry point that chooses its run mode from the executable's file name. "Lorlerix.Demod" starts
 * the desktop UI on a UI timer. Any other name hands control to the Windows service host running
 * TheService.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;

namespace Lorlerix.Demod
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // Location is a full path, so only the bare file name without extension is compared,
            // and the comparison is case-sensitive.
            string nameSansExtension = Path.GetFileNameWithoutExtension(entryAssembly.Location);

            if (nameSansExtension == "Lorlerix.Demod")
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                IXMETRA.Timer.InitUITimer(100.0);
                IXMETRA.Timer.StartUI();
                bool restart = true;
                DemodForm mw = null;
                // restart is cleared only after Application.Run returns normally, and an exception
                // returns at once, so the body runs once.
                while (restart)
                {
                    try
                    {
                        // Removing before adding keeps the handler from being subscribed twice.
                        Application.ThreadException -= MainWindow.HandleThreadException;
                        Application.ThreadException += MainWindow.HandleThreadException;
                        mw = new DemodForm();
                        Application.Run(mw);
                        restart = false;
                    }
                    catch (Exception)
                    {
                        // The UI timer is stopped on both exit paths, with exit code 1 here and 0
                        // after a normal close.
                        IXMETRA.Timer.StopUI();
                        return 1;
                    }
                }
                IXMETRA.Timer.StopUI();
                return 0;
            }
            else
            {
                ServiceBase[] ServicesToRun;

                ServicesToRun = new ServiceBase[]
                {
                    new TheService()
                };
                ServiceBase.Run(ServicesToRun);
                return 0;
            }
        }
    }
}
