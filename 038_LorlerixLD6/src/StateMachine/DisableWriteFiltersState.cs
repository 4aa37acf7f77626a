/*
 * Runs as a state in the LD6 state machine: it asks WriteFilterManager to commit and disable the
 * write filter, then tries to enable it again, logging each outcome to the machine. After either
 * result, or after an InvalidOperationException, it moves on to StopSplashScreenState.
 */
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;
using System;

namespace Lorlerix.LD6.StateMachine
{
    public class DisableWriteFiltersState : LD6State
    {
        /// <summary>
        /// Single shared instance, created when the class is first used; the private constructor
        /// keeps other code from making more.
        /// </summary>
        private static DisableWriteFiltersState instance = new DisableWriteFiltersState();

        private DisableWriteFiltersState()
            : base("Disabling Write Filters", StopSplashScreenState.Instance)
        { }

        public static DisableWriteFiltersState Instance
        {
            get { return instance; }
        }

        protected override void OnExecute(Machine stateMachine)
        {
            try
            {
                // Enable is tried only after Disable(true) returns true; a false result skips it
                // and logs an error instead.
                if (WriteFilterManager.Disable(true))
                {
                    stateMachine.Log(this, "Write filter was committed and disabled", EventType.InformationUpdate);
                    if (WriteFilterManager.Enable())
                        stateMachine.Log(this, "Write filter was enabled", EventType.InformationUpdate);
                    else
                        stateMachine.Log(this, "Failed to enable write filter", EventType.Error);
                }
                else
                    stateMachine.Log(this, "Failed to commit and disable write filter", EventType.Error);
            }
            catch (InvalidOperationException exception)
            {
                // Only InvalidOperationException is caught here, so the state change below still
                // runs after that error.
                stateMachine.Log(this, "DisableWriteFiltersState: " + exception.Message, EventType.Error);
            }
            // Go straight to StopSplashScreenState
            ld6.ChangeStateAsync(StopSplashScreenState.Instance);
        }
    }
}
