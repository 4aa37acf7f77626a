/*
 * Runs the upgrade installer found at InstallerPath, as the admin user when the current user is
 * not admin, passing it this process ID and fixed options. The splash screen is hidden only while
 * launching. A missing path, a launch exception, an early installer exit or the 10-second timeout
 * each fail the state into the upgrade error state, with the message set on that state first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.Upgrade
{
	public class ExecuteInstallerState : LD6State
	{
		private ExecuteInstallerState()
			: base("Executing Upgrade Installer", UpgradeErrorState.Instance)
		{
			this.InstallerPath = null;
		}

		public static ExecuteInstallerState Instance
		{
			get { return ExecuteInstallerState.instance; }
		}

		public String InstallerPath { get; set; }
		public String Error { get; set; }

		protected override void OnExecute(Machine stateMachine)
		{
			if (this.InstallerPath == null)
			{
				ld6.StateFailed("No installer path defined");
				return;
			}

			try
			{
				// If this state is still active 10 seconds from here, TimedOut fails it with the
				// "has not closed" message.
				this.SetTimeout(TimeSpan.FromSeconds(10));

                SplashScreen.Hide();

				AppLauncher launcher = new AppLauncher(LD6Screens.LD6 != LD6Screens.Apps ? LD6Screens.Apps : LD6Screens.LD6);

				bool loggedInAsAdmin = String.Compare(Environment.UserName, Settings.App.AdminUser, true) == 0;

				if (!loggedInAsAdmin)
				{
					SecureString password = new SecureString();
					foreach (char c in Settings.App.AdminPasswordClear)
						password.AppendChar(c);
					password.MakeReadOnly();

					launcher.User = Settings.App.AdminUser;
					launcher.Password = password;
				}

				int currentProcessId = Process.GetCurrentProcess().Id;
				// All options and the process ID go in one array element; for process 1234 the
				// string ends with "--live 1234".
				launcher.CommandLineArguments = new string[] { "--reboot --top --frameless --verbosity verbose --archive d:\\Lorlerix\\Logs\\Upgrades --live " + currentProcessId.ToString() };
				launcher.ApplicationExited += new AppLauncher.ApplicationHandler(this.launcher_ApplicationExited);
				launcher.WorkingDirectory = Path.GetDirectoryName(this.InstallerPath);

				ExternalApp installer = new ExternalApp("Installer",
					new string[] { this.InstallerPath },
					false, false, false, false, false, false, null);

				launcher.Launch(installer);
			}
			catch (ExternalAppException ex)
			{
				ld6.Log(this, "Application exception starting installer: " + ex.InnerException.ToString(), API.Logging.EventType.Critical);
				UpgradeErrorState.Instance.Error = "Upgrade failed to start: " + ex.InnerException.Message;
				ld6.StateFailed(UpgradeErrorState.Instance.Error);
			}
			catch (Exception ex)
			{
				ld6.Log(this, "Caught unknown exception starting installer: " + ex.Message, API.Logging.EventType.Critical);
				UpgradeErrorState.Instance.Error = "Upgrade failed to start: " + ex.Message;
				ld6.StateFailed(UpgradeErrorState.Instance.Error);
			}
			finally
			{
				// Runs after every launch attempt, success or failure, undoing the Hide above.
				SplashScreen.Show();
			}
		}

		/// <summary>
		/// Cleanup shows the splash screen again as well, for any path that leaves the state after
		/// launch.
		/// </summary>
		protected override void OnCleanup(Machine stateMachine)
		{
			SplashScreen.Show();
			base.OnCleanup(stateMachine);
		}

		protected override void TimedOut(object sender, EventArgs args)
		{
			UpgradeErrorState.Instance.Error = "Installer has not closed MMI";
			ld6.Log(this, UpgradeErrorState.Instance.Error, API.Logging.EventType.Error);
			ld6.StateFailed(UpgradeErrorState.Instance.Error);
		}

		private static ExecuteInstallerState instance = new ExecuteInstallerState();

		/// <summary>
		/// Any installer exit seen while this handler is attached counts as premature and fails the
		/// state.
		/// </summary>
		private void launcher_ApplicationExited(AppLauncher launcher, String appID)
		{
			UpgradeErrorState.Instance.Error = "Installer has exited prematurely";
			ld6.Log(this, UpgradeErrorState.Instance.Error, API.Logging.EventType.Error);
			ld6.StateFailed(UpgradeErrorState.Instance.Error);
		}
	}
}
