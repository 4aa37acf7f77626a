/*
 * Picks its mode from the entry assembly's file name: exactly "Lorlerix.RTCMMerge" runs the
 * IXMETRA UI timer start/stop then closes QuickFile, while any other name hosts TheService with
 * the shared settings.
 */
using System;
using System.Reflection;
using System.ServiceProcess;
using System.IO;
using Lorlerix.RTCMMerge;
using IXMETRA;

namespace Lorlerix.RTCMMerge
{
    static class Program
    {
        private static Settings settings;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Assembly ThisAssembly = Assembly.GetEntryAssembly();
            // "Lorlerix.RTCMMerge.exe" gives "Lorlerix.RTCMMerge"; the check at 26 is
            // case-sensitive.
            string AssemblyName = Path.GetFileNameWithoutExtension(ThisAssembly.Location);

            settings = Settings.App;

            if (AssemblyName == "Lorlerix.RTCMMerge")
            {
                IXMETRA.Timer.InitUITimer(50d);
                IXMETRA.Timer.StartUI();
                IXMETRA.Timer.StopUI();

               IXMETRA.QuickFile.Closedown();
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new TheService(settings) };
                // Blocks until the service control manager stops the service.
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
