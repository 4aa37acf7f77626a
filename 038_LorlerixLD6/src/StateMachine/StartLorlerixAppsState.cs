/*
 * Makes sure an application launcher exists, restores earlier apps on the first execution only,
 * and then moves to NextState. In QC mode it splices StartQCAppState in front of the current
 * NextState and launches VerifyQC. In Standard mode it relaunches Dravonix only while
 * Settings.App.DravonixRunning is still set; ApplicationsWindow clears that flag when Dravonix
 * exits.
 */
using Lorlerix.API.Device;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.QCMode;

using System.Windows.Forms;
using System.IO;

namespace Lorlerix.LD6.StateMachine
{
    public class StartLorlerixAppsState : StartExternalAppState
    {
        static StartLorlerixAppsState instance = new StartLorlerixAppsState();

        // Only want to trigger restore apps at system startup,
        // not if app subsequently forced exit due to overrun
        bool systemStartup;

        StartLorlerixAppsState()
        {
            stateName = "Starting Lorlerix Apps";

            // Both failure and success lead to StartUSBWatcherState unless RestoreApplications
            // changes NextState.
            onFailure = StartUSBWatcherState.Instance;
            NextState = StartUSBWatcherState.Instance;
            systemStartup = true;
        }

        public static StartLorlerixAppsState Instance
        {
            get
            {
                return instance;
            }
        }
        
        protected override void OnExecute(API.Tools.StateMachine.Machine stateMachine)
        {
            EnsureAppLauncher(LD6Screens.Apps);

            if (systemStartup)
            {
                RestoreApplications();
                systemStartup = false;
            }

            ld6.ChangeStateAsync(NextState);
        }

        void RestoreApplications()
        {
            if (Settings.App.Mode == LD6Mode.QC)
            {
                StartQCAppState.Instance.NextState = NextState;
                // After this splice, NextState stays StartQCAppState on later executions as well,
                // because systemStartup is cleared and nothing resets NextState.
                NextState = StartQCAppState.Instance;
                checkLaunch("VerifyQC");
            }
            else
            {
                if (Settings.App.DravonixRunning)
                {
                    checkLaunch("Dravonix");
                }
            }
        }

        void checkLaunch(string appID)
        {
            ExternalApp app = ExternalApps.App(appID);

            if (app == null)
            {
                ld6.Log(this, "No details for app '" + appID + "'", Lorlerix.API.Logging.EventType.Error);
                return;
            }

			// Without the development marker file, a launcher placed on the LD6 screen means there
			// is no separate apps screen, so the app is not launched; the marker file bypasses
			// this check.
			if (!File.Exists(@"C:\Lorlerix.dev") &&
                (ld6.Launcher.LaunchScreen == LD6Screens.LD6))
            {
                ld6.Log(this, "No second screen to launch " + app.AppID, Lorlerix.API.Logging.EventType.Error);
                return;
            }

            LaunchApp(app);
        }

        void EnsureAppLauncher(Screen appScreen)
        {
            // Creates the launcher only once; later calls keep the first launcher and its screen,
            // even when a different screen is passed.
            if (null == ld6.Launcher)
            {
                AppLauncher launcher = new AppLauncher(appScreen);

                ld6.EnableLauncherAccess(launcher);
            }
        }
    }
}
