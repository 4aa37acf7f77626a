/*
 * The first step of a factory reset. It clears any old backup, then walks the live configuration
 * tree with a folder filter from DirCheck. Files that the user may edit, or that have no factory
 * copy, are moved into the backup folder. The whole Dravonix folder is then copied to a Dravonix
 * subfolder of the backup, and the state goes on to ResetConfigurationState.
 * FactoryResetErrorState's restore reads this same layout back.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.Upgrade;
using Lorlerix.Utils;
using Lorlerix.API;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
    public class SaveLogsState : LD6State
    {
        #region Singleton Access
        private static SaveLogsState instance = new SaveLogsState();
        #endregion

        /// <summary>
        /// Holds lower-case relative paths, so the user-modifiable check in DoBackup ignores case.
        /// </summary>
        private HashSet<string> toBackup = new HashSet<string>();
        private string factoryDefaults;
        private string liveConfig;
        private string backup;

        #region Constructor
        private SaveLogsState()
            : base("Backup existing config", FactoryResetErrorState.Instance)
        {
            thresholds = new Thresholds(60, 120, 180);
        }
        #endregion

        public static SaveLogsState Instance
        {
            get { return instance; }
        }

        protected override void OnExecute(Lorlerix.API.Tools.StateMachine.Machine stateMachine)
        {
            ResetConfiguration reset = ld6.ShutdownData as ResetConfiguration;

            factoryDefaults = reset.factoryConfigPath;
            // Lowercased so that the walk root and the combined paths are built from the same
            // case-folded root.
            liveConfig = reset.liveConfigPath.ToLowerInvariant();
            backup = reset.backupPath;

            using (new Impersonator(Infrastructure.Settings.App.AdminUser, Environment.UserDomainName, Infrastructure.Settings.App.AdminPasswordClear))
            {
                // The old backup is deleted first, so files from an earlier reset cannot mix with
                // this one.
                if (Directory.Exists(reset.backupPath))
                {
                    Directory.Delete(reset.backupPath, true);
                }

                foreach (string file in reset.UserModifiableFiles)
                {
                    toBackup.Add(file.ToLowerInvariant());
                }

                FileUtils.WalkTree(liveConfig, DoBackup, DirCheck);
                FileUtils.CopyTree(reset.DravonixConfigPath, Path.Combine(reset.backupPath, "Dravonix"));
            }

            ld6.ChangeStateAsync(ResetConfigurationState.Instance);
        }

        /// <summary>
        /// For example, a user-modifiable file is always moved. A file with a factory copy that is
        /// not user-modifiable stays in the live tree.
        /// </summary>
        private void DoBackup(string path)
        {
            string liveSource = Path.Combine(liveConfig, path);
            string backupDest = Path.Combine(backup, path);
            string factoryFile = Path.Combine(factoryDefaults, path);

            // A file is moved when the user may edit it or when no factory version exists;
            // anything else stays in place, as the reset only fills in files that are missing.
            bool move = toBackup.Contains(path.ToLowerInvariant()) ||       // this file needs to be modified by user
                            !File.Exists(factoryFile);                      // cannot find factory version of this file


            if (move)
            {
                string backupDir = Path.GetDirectoryName(backupDest);

                // File.Move throws when the target folder is missing, so the mirrored folder is
                // created first.
                if (!Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                }

                File.Move(liveSource, backupDest);
            }
        }

        /// <summary>
        /// Returns false only for a folder named logs, in any letter case. This is the folder
        /// filter given to WalkTree alongside DoBackup.
        /// </summary>
        private bool DirCheck(string path)
        {
            return Path.GetFileName(path).ToLowerInvariant() != "logs";
        }
    }
}
