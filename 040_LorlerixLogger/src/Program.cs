/*
 * Loads the input list from ConfigPath, falling back to an empty Config when loading gives null,
 * and writes it back on every change. It then runs the logger form between starting and stopping
 * the UI timer.
 */
using System;
using System.Windows.Forms;

namespace Lorlerix.Logger
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Settings settings = Settings.Create();
            Config config = IXMETRA.Utility.LoadFromXML<Config>(settings.ConfigPath) ?? new Config();
            config.Changed += (sender, args) => IXMETRA.Utility.WriteToXML(settings.ConfigPath, config);
            IXMETRA.Timer.InitUITimer(50.0);
            Application.Run(new LoggerForm(config, settings));
            IXMETRA.Timer.StopUI();
        }
    }
}
