using System.Collections.Generic;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.AlgoState
{
    /// <summary>
    /// Makes sure the live algorithms ini and calc files exist, copying them from the fallback
    /// set, before the algorithms service starts. What cannot be provided is reported.
    /// </summary>
    public class EnsureAlgorithmsINIState : LD6State
    {
        private static EnsureAlgorithmsINIState instance = new EnsureAlgorithmsINIState();

        private EnsureAlgorithmsINIState()
            : base("Ensuring Algorithms configuration")
        {
        }

        public static EnsureAlgorithmsINIState Instance
        {
            get { return instance; }
        }

        protected override void OnExecute(Machine stateMachine)
        {
            List<string> errors = new List<string>();
            if (!AlgorithmsINI.EnsureLiveConfiguration(errors))
            {
                foreach (string error in errors)
                {
                    ld6.Log(this, "Algorithms configuration: " + error, EventType.Warning);
                }
                ld6.ReportDetail("Algorithms configuration incomplete: " + string.Join(", ", errors.ToArray()));
            }
            ld6.ChangeStateAsync(ServiceStartingState<EnsureAlgorithmsServicesState>.Instance);
        }
    }
}
