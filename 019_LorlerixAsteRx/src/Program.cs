using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Lorlerix.AsteRx
{
    static class Program
    {
        /// <summary>
        /// Under its own name the exe opens the AsteRx window on the UI timer; under any other name
        /// (the service copy) it runs the service.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string exeName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            if (exeName == "Lorlerix.AsteRx")
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                IXMETRA.Timer.InitUITimer(100.0);
                IXMETRA.Timer.StartUI();
                Application.Run(new AsteRxForm());
                IXMETRA.Timer.StopUI();
                IXMETRA.QuickFile.Closedown();
                return;
            }
            ServiceBase.Run(new ServiceBase[] { new TheService() });
        }
    }
}
