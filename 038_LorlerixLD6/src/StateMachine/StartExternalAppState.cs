/*
 * Launches the external application named by AppToLaunch, as the admin user when the app requires
 * it and the current user is not admin, then moves to NextState on every path. NextState is stored
 * in the base failure target, so success and failure lead to the same state. Launch failures are
 * logged, and an ExternalAppException also raises ApplicationFailed.
 */
using System;
using System.Security;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine
{
	public class StartExternalAppState : LD6State
	{
		protected StartExternalAppState()
			: base("Starting External App", RunState.Instance)
		{
			this.NextState = RunState.Instance;
		}

		public static StartExternalAppState Instance
        {
            get { return StartExternalAppState.instance; }
        }

		public State NextState
		{
			get { return this.onFailure; }
			set { this.onFailure = value; }
		}

		public String AppToLaunch { get; set; }

        protected override void OnExecute(Machine stateMachine)
        {
			if (this.AppToLaunch == null)
			{
				ld6.Log(this, "No application to start", API.Logging.EventType.Error);
				ld6.ChangeStateAsync(this.NextState);
				return;
			}

			ExternalApp app = ExternalApps.App(this.AppToLaunch);
			if (app == null)
			{
				ld6.Log(this, "Unrecognised application request: " + this.AppToLaunch, API.Logging.EventType.Error);
				ld6.ChangeStateAsync(this.NextState);
				return;
			}

			this.LaunchApp(app);

			ld6.ChangeStateAsync(this.NextState);
        }

		protected void LaunchApp(ExternalApp app)
		{
			ld6.ReportDetail("Starting application: " + app.AppID);

			try
			{
				// The user name comparison ignores case.
				bool loggedInAsAdmin = String.Compare(Environment.UserName, Settings.App.AdminUser, true) == 0;
				this.ld6.Launcher.CommandLineArguments = app.CommandLines;

				if (!loggedInAsAdmin && app.AdminLoginRequired)
				{
					// The configured password is copied into a read-only SecureString because
					// LaunchAs takes the credential in that form.
					SecureString clear = new SecureString();
					foreach (char c in Settings.App.AdminPasswordClear)
						clear.AppendChar(c);
					clear.MakeReadOnly();

					this.ld6.Launcher.LaunchAs(app, Settings.App.AdminUser, clear);
				}
				else
					this.ld6.Launcher.Launch(app);
			}
			catch (ExternalAppException ex)
			{
				ld6.Log(this,
						"Application exception starting " + app.AppID + ": " + ex.InnerException.ToString(),
						API.Logging.EventType.Critical);
				this.ApplicationFailed(ld6.Launcher, app.AppID);
			}
			catch (Exception ex)
			{
				ld6.Log(this,
					"Caught unknown exception starting " + app.AppID + ": " + ex.Message,
					API.Logging.EventType.Critical);
			}
		}

		public delegate void ApplicationHandler(AppLauncher launcher, String appID);
		public event ApplicationHandler ApplicationFailed;

		/// <summary>
		/// Logs every state change reported for an external app; for the one app ID checked below,
		/// matched case-insensitively, it also sets a shared running flag that is true only while
		/// the last reported state is Started.
		/// </summary>
		public override void OnExternalAppEvent(LD6.ExternalAppInfo info, String appID)
		{
			ld6.Log(this, "External application " + appID + " now in state: " + info, API.Logging.EventType.Debug);
			if (appID.ToLower() == "dravonix")
			{
				Settings.App.DravonixRunning = info == LD6.ExternalAppInfo.Started;
			}
		}

		private static StartExternalAppState instance = new StartExternalAppState();

	}
}
