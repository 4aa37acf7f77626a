using System;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;

namespace Lorlerix.LD6.StateMachine.TTPState
{
    /// <summary>
    /// Disables message routing before the modules are queried.
    /// </summary>
    public class DisableRouting : LD6State
    {
        #region Member variables
        private static DisableRouting instance = new DisableRouting();

        /// <summary>
        /// Allows up to 5 further requests after the first while routing is still reported as
        /// enabled, 6 in all. After that the state sends nothing more and waits.
        /// </summary>
        private const int maxAttempts = 5;

        private int attemptCount = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an instance of the DisableRouting class.
        /// </summary>
        private DisableRouting()
            : base("Disabling Routing", QueryModulesState.Instance)
        {
        }
        #endregion

        #region Public interface
        /// <summary>
        /// Retrieves an instance of the DisableRouting class.
        /// </summary>
        public static DisableRouting Instance
        {
            get { return instance; }
        }
        #endregion

        protected override void OnExecute(Machine stateMachine)
        {
            // The first request is sent on the next UI cycle, not from inside OnExecute.
            IXMETRA.Timer.UI.FireNextCycle(new EventHandler(SendRequest));
        }

        /// <summary>
        /// Handles incoming DeviceTTP events.
        /// </summary>
        /// <param name="info">Detailis of DeviceTTP event.</param>
        public override void OnTTPEvent(ITTPInfo info)
        {
            Prompt ttpPrompt = info as Prompt;

            // Filter out everything else
            if (ttpPrompt == null)
                return;

            if (ttpPrompt.LastInfo.Count == 0)
                return;

            Routing routing = ttpPrompt.LastInfo[0] as Routing;

            if (routing == null)
                return;

            // Moves on only once the module confirms that routing is off.
            if (!routing.RoutingEnabled)
            {
                ld6.ChangeStateAsync(QueryModulesState.Instance);
                return;
            }
            else
            {
                if (attemptCount < maxAttempts)
                {
                    ++attemptCount;
                    IXMETRA.Timer.UI.FireNextCycle(new EventHandler(SendRequest));
                }
            }
        }

        private void SendRequest(object sender, EventArgs args)
        {
            // Disable routing
            ld6.TTP.EnableRouting(false);
        }
    }
}
