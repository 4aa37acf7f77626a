/*
 * Shows the splash screen asynchronously and, once it reports open, moves to NextState; NextState
 * lives in the base failure target, which starts as the event logger service state.
 */
using System;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine
{
	public class StartSplashScreenState : LD6State
	{
		private StartSplashScreenState()
			: base("Starting Splash Screen", ServiceStartingState<EnsureEventLoggerState>.Instance)
		{
		}

		public static StartSplashScreenState Instance
		{
			get { return StartSplashScreenState.instance; }
		}

		public State NextState
		{
			get { return this.onFailure; }
			set { this.onFailure = value; }
		}

		protected override void OnExecute(Machine stateMachine)
		{
			SplashScreen.SplashScreenOpen += new EventHandler(SplashScreen_SplashScreenOpen);
			SplashScreen.ShowSplashScreenAsync();
		}

		private void SplashScreen_SplashScreenOpen(object sender, EventArgs e)
		{
			// The handler removes itself first so a later opening of the splash screen does not
			// cause another state change.
			SplashScreen.SplashScreenOpen -= new EventHandler(SplashScreen_SplashScreenOpen);
			ld6.ChangeStateAsync(this.NextState);
		}

		private static StartSplashScreenState instance = new StartSplashScreenState();
	}
}
