using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.Upgrade;
using Xunit;
using Timer = IXMETRA.Timer;

namespace LD6.Host.Tests
{
    public class UpgradeInstallerTests
    {
        [Fact]
        public void InstallerIsStartedWithTheBatchUpgradeArgumentsAndThisProcessAsLive()
        {
            if (!Timer.HasUI)
                Timer.InitUITimer(50);
            // The state's timeout runs on the calling thread's timer.
            Timer.Register(Thread.CurrentThread, Timer.UI);

            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string argsFile = Path.Combine(dir, "args.txt");
            try
            {
                // Stands in for 008's Install.exe: records the arguments it was started with.
                string installer = Path.Combine(dir, "install.sh");
                File.WriteAllText(installer, "#!/bin/sh\necho \"$@\" > \"" + argsFile + ".tmp\"\nmv \"" + argsFile + ".tmp\" \"" + argsFile + "\"\n");
                Process.Start("chmod", "+x " + installer).WaitForExit();

                // Logged in as the admin user, so no credentials are passed.
                Settings.App.AdminUser = Environment.UserName;
                ExecuteInstallerState.Instance.InstallerPath = installer;
                Lorlerix.LD6.StateMachine.LD6.Instance.ChangeState(ExecuteInstallerState.Instance);

                DateTime end = DateTime.Now.AddSeconds(10);
                while (!File.Exists(argsFile) && DateTime.Now < end)
                    Thread.Sleep(50);

                Assert.Equal("--reboot --top --frameless --verbosity verbose --archive d:\\Lorlerix\\Logs\\Upgrades --live "
                             + Process.GetCurrentProcess().Id, File.ReadAllText(argsFile).Trim());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
