using Lorlerix.API.Tools.StateMachine;

namespace Lorlerix.LD6.StateMachine
{
    /// <summary>
    /// Ends a splash screen sequence: the main page lists the add-ins loaded so far, the splash
    /// screen closes and the machine goes on to NextState (PreRunState at start-up).
    /// </summary>
    public class StopSplashScreenState : LD6State
    {
        private static StopSplashScreenState instance = new StopSplashScreenState();

        private StopSplashScreenState()
            : base("Stopping Splash Screen")
        {
            NextState = PreRunState.Instance;
        }

        public static StopSplashScreenState Instance
        {
            get { return instance; }
        }

        public State NextState { get; set; }

        protected override void OnExecute(Machine stateMachine)
        {
            MainWindow window = (MainWindow)stateMachine.StateOutput[StartAppState.Instance];
            window.LoadUI();
            SplashScreen.CloseSplashScreen();
            ld6.ChangeStateAsync(NextState);
        }
    }
}
