/*
 * The error state for a failed factory reset. It runs as the admin user and hides the splash
 * screen. What it does depends on the state at index 0 of the state history. If that state is
 * input verification, it shows a retry message and goes to StopSplashScreenState. If it is the
 * reset or permissions step, it puts the backed-up configuration back, and then goes to
 * EnsurePermissionsState. Any other earlier state only gets the dialog before
 * EnsurePermissionsState. A failure while putting files back is logged and shown, and execution
 * still goes on to EnsurePermissionsState.
 */
using System;
using System.IO;
using System.Windows;

using Lorlerix.API;
using Lorlerix.LD6.StateMachine.FactoryReset;
using Lorlerix.LD6.StateMachine.Upgrade;
using Lorlerix.Utils;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
    public class FactoryResetErrorState : LD6ErrorState
    {
        private static FactoryResetErrorState instance = new FactoryResetErrorState();
        /// <summary>
        /// These are kept in fields because DoRestore runs as a tree-walk callback with only a
        /// relative path. OnExecute must set them before RestoreBackup.
        /// </summary>
        private string backup;
        private string liveConfig;

        private FactoryResetErrorState()
            : base("Factory Reset Error", RebootLD6State.Instance)
        {
            Error = "An error occurred";
            thresholds = null;
        }

        public static FactoryResetErrorState Instance
        {
            get { return instance; }
        }

        protected override void OnExecute(Lorlerix.API.Tools.StateMachine.Machine stateMachine)
        {
            // This is null when ShutdownData is not a ResetConfiguration. It is only dereferenced
            // inside the try below, so the resulting exception goes to the catch there.
            ResetConfiguration reset = ld6.ShutdownData as ResetConfiguration;

            using (new Impersonator(Infrastructure.Settings.App.AdminUser, Environment.UserDomainName, Infrastructure.Settings.App.AdminPasswordClear))
            {
                SplashScreen.Hide();

                // Compared by reference with the singleton state instances to find which step of
                // the reset failed.
                Lorlerix.API.Tools.StateMachine.State lastState = ld6.StateHistory[0];

                // Nothing has changed on disk at this point, so no restore is attempted.
                if (lastState == VerifyResetInputState.Instance)
                {
                    new FatalErrorDialog(
                            "Factory Reset Error",
                            this.Error + "\r\n\r\nPlease retry and/or contact Lorlerix Help Desk.\r\n\r\nPress OK to continue.", true)
                    {
                        Topmost = true,
                        NoVisibility = System.Windows.Visibility.Collapsed,
                        YesLabel = "OK"
                    }.ShowDialog();

                    ld6.ChangeStateAsync(StopSplashScreenState.Instance);
                    return;
                }

                FatalErrorDialog dialog = new FatalErrorDialog(
                            "Factory Reset Error",
                            this.Error + "\r\n\r\nPlease contact Lorlerix Help Desk.\r\n\r\nPress OK to restart LD6 with existing configuration", true)
                {
                    Topmost = true,
                    NoVisibility = System.Windows.Visibility.Collapsed,
                    YesLabel = "OK"
                };

                dialog.ShowDialog();

                try
                {
                    // Only these two steps run after files have been moved into the backup, so
                    // only they need the restore.
                    if (lastState == ResetConfigurationState.Instance
                        || lastState == EnsurePermissionsState.Instance)
                    {
                        backup = reset.backupPath;
                        liveConfig = reset.liveConfigPath;

                        RestoreBackup(reset);
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text goes to the log. The dialog shows only the message.
                    ld6.Log(this, "An error occurred unwinding a failed factory restart: " + ex.ToString(), Lorlerix.API.Logging.EventType.Warning);
                                        
                    dialog = new FatalErrorDialog(
                            "Factory Reset Unwinding Error",
                            ex.Message + "\r\n\r\nPlease contact Lorlerix Help Desk.\r\n\r\nPress OK to retry unwinding.", true);                    
                    
                    dialog.Topmost = true;
                    dialog.NoVisibility = System.Windows.Visibility.Collapsed;
                    dialog.YesLabel = "OK";

                    dialog.ShowDialog();
                }
            }

            ld6.ChangeStateAsync(EnsurePermissionsState.Instance);
        }

        private void RestoreBackup(ResetConfiguration config)
        {
            // The Dravonix folder is deleted and copied back whole, because the backup holds a full
            // copy of it and not single files.
            Directory.Delete(config.DravonixConfigPath, true);

            FileUtils.CopyTree(Path.Combine(backup, "Dravonix"), config.DravonixConfigPath);
            // Every file in the backup, the Dravonix subfolder included, is also copied over the live
            // config by relative path.
            FileUtils.WalkTree(backup, DoRestore, null);
        }

        /// <summary>
        /// The live file is deleted first because File.Copy without the overwrite flag throws when
        /// the target exists. The path is treated as relative to both the backup and live roots.
        /// </summary>
        private void DoRestore(string path)
        {
            string backupSource = Path.Combine(backup, path);
            string liveDest = Path.Combine(liveConfig, path);

            if (File.Exists(liveDest))
            {
                File.Delete(liveDest);
            }

            File.Copy(backupSource, liveDest);
        }
    }
}
