/*
 * Restores the factory configuration under an impersonated admin account. It copies each file from
 * the factory defaults tree that is missing from the live tree, then replaces the Dravonix tree
 * wholesale. OnExecute sets factoryDefaults and liveConfig before the walk, and DoRestore, called
 * for each path by FileUtils.WalkTree, depends on them. An exception ends in StateFailed; success
 * moves to EnsurePermissionsState.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using static IXMETRA.Timer;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Alerts;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.StateMachine.TTPState;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.FactoryReset
{
	public class ResetConfigurationState : LD6State
	{
		private static ResetConfigurationState instance = new ResetConfigurationState();
		private string factoryDefaults;
		private string liveConfig;

		public static ResetConfigurationState Instance { get { return instance; } }
		private ResetConfigurationState() : base("Reset Configuration Files", FactoryResetErrorState.Instance)
		{
			thresholds = new Thresholds(60.0, 120.0, 180.0);
		}
		protected override void OnExecute(Machine stateMachine)
		{
			// Expects ShutdownData to hold a ResetConfiguration that carries the three paths.
			ResetConfiguration data = ld6.ShutdownData as ResetConfiguration;
			factoryDefaults = data.factoryConfigPath.ToLowerInvariant();
			liveConfig = data.liveConfigPath;
			using (Impersonator imp = new Impersonator(Settings.App.AdminUser, Environment.UserDomainName, Settings.App.AdminPasswordClear))
			{
				try
				{
					FileUtils.WalkTree(factoryDefaults, DoRestore, null);
					// The Dravonix tree is replaced completely, unlike the rest, which only fills in
					// files that are missing.
					Directory.Delete(data.DravonixConfigPath, true);
					FileUtils.CopyTree(System.IO.Path.Combine(factoryDefaults, "Dravonix"), data.DravonixConfigPath);
                }
				catch (Exception e)
				{
					ld6.Log(this, e.Message, EventType.Error | EventType.Debug);
					ld6.UpdateStatus(Name + ": config reset error");
					ld6.ReportDetail(Name + ": failed to restore factory configuration");
					Thread.Sleep(500);
					// The same text is stored on the singleton error state and passed to
					// StateFailed.
					FactoryResetErrorState.Instance.Error = "Failed to restore factory configuration";
					ld6.StateFailed(FactoryResetErrorState.Instance.Error);
					return;
				}
			}
			ld6.ChangeStateAsync(EnsurePermissionsState.Instance);
		}

        private void DoRestore(string path)
        {
            // Combining with both roots treats path as relative to each tree.
            string factory = System.IO.Path.Combine(factoryDefaults, path);
            string live = System.IO.Path.Combine(liveConfig, path);
            // Existing live files are left untouched. For a missing one, its parent directory is
            // created first, since File.Copy does not create directories.
            if (!File.Exists(live))
            {
                string dir = System.IO.Path.GetDirectoryName(live);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.Copy(factory, live);
            }
        }
	}
}
