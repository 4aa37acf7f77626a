/*
 * Prepares an upgrade package for installation. Under impersonation of the configured admin
 * account, it recreates d:\Upgrade and fills it from the Manifest held in ld6.ShutdownData, either
 * by extracting it from a source directory or by copying a single package file, then unzips the
 * package into that same folder. If the first subdirectory holds Install.exe, that path is handed
 * to ExecuteInstallerState and the machine moves to StopExternalApps; otherwise UpgradeErrorState
 * receives an error message and the state fails.
 */
using System;
using System.IO;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Ionic.Zip;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.Upgrade
{
    public class UnpackUpgradeState : LD6State
    {
        private const string upgradeOutput = @"d:\Upgrade";

        private static UnpackUpgradeState instance = new UnpackUpgradeState();

        private UnpackUpgradeState()
            : base("Unpacking upgrade software", UpgradeErrorState.Instance)
        {
        }

        public static UnpackUpgradeState Instance { get { return instance; } }

        protected override void OnExecute(Machine stateMachine)
        {
            // ShutdownData must hold a Manifest with at least one entry, because m and
            // m.Entries[0] are used below without a check.
            Manifest m = ld6.ShutdownData as Manifest;
            string outputfolder = upgradeOutput;

            using (new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
            {
                // Old contents are cleared so that leftover subfolders from an earlier run cannot
                // be picked up as the install target.
                if (Directory.Exists(outputfolder))
                    ForceDeleteDirectory(outputfolder);
                Directory.CreateDirectory(outputfolder);

                // The zip is opened from this path after either branch below.
                string upgradefile = Path.Combine(outputfolder, Path.GetFileName(m.Entries[0].Location));
                if (Directory.Exists(m.SourcePath))
                {
                    // Restore installation file to the temp upgrade directory
                    Manifest.ExtractFromManifest(m, outputfolder);
                }
                else
                    File.Copy(m.SourcePath, upgradefile, true);

                using (ZipFile zip = ZipFile.Read(upgradefile))
                {
                    zip.ExtractProgress += zip_ExtractProgress;
                    // The package is unpacked next to itself in the output folder, overwriting any
                    // file that has the same name.
                    zip.ExtractAll(outputfolder, ExtractExistingFileAction.OverwriteSilently);
                    zip.ExtractProgress -= zip_ExtractProgress;
                }

                string[] targets = Directory.GetDirectories(outputfolder);
                // The unpacked package must contain at least one subfolder, and the first one
                // returned must hold Install.exe.
                if (targets.Length == 0 || !File.Exists(Path.Combine(targets[0], "Install.exe")))
                {
                    UpgradeErrorState.Instance.Error = "Installer package is not in correct format";
                    ld6.StateFailed(UpgradeErrorState.Instance.Error);
                    return;
                }

                ExecuteInstallerState.Instance.InstallerPath = Path.Combine(targets[0], "install.exe");
                ld6.ChangeStateAsync(StopExternalApps.Instance);
            }
        }

        /// <summary>
        /// Refreshes the status with this state's name on each progress event whose extract
        /// location already exists.
        /// </summary>
        void zip_ExtractProgress(object sender, Ionic.Zip.ExtractProgressEventArgs e)
        {
            if (Directory.Exists(e.ExtractLocation))
                ld6.UpdateStatus(Name);
        }

        private static void ForceDeleteDirectory(string path)
        {
            // Attributes are reset on the root, on its direct entries and on every entry in all
            // subdirectories, so read-only files do not make the recursive Delete fail.
            var directory = new DirectoryInfo(path) { Attributes = FileAttributes.Normal };

            foreach (var file in directory.GetFileSystemInfos("*"))
            {
                file.Attributes = FileAttributes.Normal;
            }

            foreach (var info in directory.GetDirectories("*", SearchOption.AllDirectories))
            {
                foreach (var file in info.GetFileSystemInfos("*"))
                {
                    file.Attributes = FileAttributes.Normal;
                }
            }

            directory.Delete(true);
        }
    }
}
