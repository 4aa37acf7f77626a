/*
 * Chooses between two start-up paths by the name of the running executable. One name runs a brief
 * UI timer start and stop, calls QuickFile.Closedown and returns; any other name hands a
 * TheService instance to the service control manager.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Reflection;
using System.IO;

using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.Device.VeltaVel;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Oem6
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            String exeName = Path.GetFileNameWithoutExtension(entryAssembly.Location);
            if (exeName == "Lorlerix.VeltaVel")
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                IXMETRA.Timer.InitUITimer(50);
                IXMETRA.Timer.StartUI();
                IXMETRA.Timer.StopUI();
                QuickFile.Closedown();
                return;
            }

            ServiceBase[] servicesToRun;
            servicesToRun = new ServiceBase[]
            {
                new TheService()
            };
            // Blocks until the service stops.
            ServiceBase.Run(servicesToRun);
        }
    }
}
