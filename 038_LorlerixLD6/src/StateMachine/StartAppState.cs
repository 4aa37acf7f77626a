/*
 * Creates and runs the WPF application; on its first activation it hides the main window and
 * publishes it as this state's output, and once the window's host object exists it enables page
 * and host access and moves to the splash screen state.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.TTP;

namespace Lorlerix.LD6.StateMachine
{
	public class StartAppState : LD6State
	{
		private static StartAppState instance = new StartAppState();
		
		private StartAppState()
			: base("AppStartState")
		{
			this.Thresholds.Update(120, 300, 600);
		}

		public static StartAppState Instance
		{
			get { return StartAppState.instance; }
		}

		protected override void OnExecute(Machine stateMachine)
		{
			App app = new App();

			app.Activated += new EventHandler(app_Activated);
			// Run blocks until the application shuts down, so all later start-up work happens in
			// the event handlers.
			app.Run();
		}

		private void app_Activated(object sender, EventArgs e)
		{
			App app = (App)sender;
			// Removing a new delegate works because removal matches on target and method, so this
			// handler runs on the first activation only.
			app.Activated -= new EventHandler(app_Activated);
			this.mainWindow = (MainWindow)app.MainWindow;
			this.mainWindow.Hide();

			this.ld6.StateOutput[this] = this.mainWindow;
			if (Settings.App.DebugLogging)
				TTP.Instance.msgs.Show();

			if (this.mainWindow.HostObject == null)
				this.mainWindow.HostActivated += new EventHandler(this.HostActivated);
			else
			{
				this.ld6.EnableMainPageAccess(this.mainWindow.MainPage);
				this.ld6.EnableHostAccess(this.mainWindow.HostObject);
				this.ld6.ChangeStateAsync(StartSplashScreenState.Instance);
			}
		}

		private MainWindow mainWindow;

		private void HostActivated(Object sender, EventArgs args)
		{
			this.ld6.EnableMainPageAccess(this.mainWindow.MainPage);
			this.mainWindow.HostActivated -= new EventHandler(this.HostActivated);
			this.ld6.EnableHostAccess(this.mainWindow.HostObject);
			this.ld6.ChangeStateAsync(StartSplashScreenState.Instance);
		}
	}
}
