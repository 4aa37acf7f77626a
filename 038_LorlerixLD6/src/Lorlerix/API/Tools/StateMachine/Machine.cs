using System;
using System.Collections.Generic;
using System.Diagnostics;
using IXMETRA;
using Lorlerix.API.Logging;

namespace Lorlerix.API.Tools.StateMachine
{
    /// <summary>
    /// Runs one state at a time. A transition cleans up the old state, prepares the new one and
    /// then executes it; ChangeStateAsync defers the transition to the next cycle of the UI timer,
    /// so it may be called from any thread. A state that overruns its thresholds is logged when
    /// it is left.
    /// </summary>
    public class Machine
    {
        /// <summary>
        /// Signature for the notification sent before each transition.
        /// </summary>
        public delegate void StateChangeHandler(State from, State to);

        /// <summary>
        /// Raised before the old state is cleaned up.
        /// </summary>
        public event StateChangeHandler StateChanging;

        private readonly Dictionary<State, object> stateOutput = new Dictionary<State, object>();
        private readonly List<State> stateHistory = new List<State>();
        private DateTime stateEntered;

        /// <summary>
        /// The state now running, or null before Execute.
        /// </summary>
        public State CurrentState { get; private set; }

        /// <summary>
        /// True while the old state is cleaned up and the new one prepared.
        /// </summary>
        public bool InTransition { get; private set; }

        /// <summary>
        /// Values a state leaves for later states, keyed by the state that left them.
        /// </summary>
        public IDictionary<State, object> StateOutput
        {
            get { return stateOutput; }
        }

        /// <summary>
        /// States left so far, the most recent first.
        /// </summary>
        public IList<State> StateHistory
        {
            get { return stateHistory; }
        }

        /// <summary>
        /// Runs the first state on the calling thread.
        /// </summary>
        public virtual void Execute(State startState)
        {
            ChangeState(startState);
        }

        /// <summary>
        /// Leaves the current state for the given one at once, on the calling thread.
        /// </summary>
        public void ChangeState(State newState)
        {
            State oldState = CurrentState;
            InTransition = true;
            try
            {
                if (StateChanging != null)
                {
                    StateChanging(oldState, newState);
                }
                if (oldState != null)
                {
                    LogDuration(oldState);
                    oldState.Cleanup(this);
                    stateHistory.Insert(0, oldState);
                }
                CurrentState = newState;
                stateEntered = DateTime.Now;
                newState.Prepare(this);
            }
            finally
            {
                InTransition = false;
            }
            newState.Execute(this);
        }

        /// <summary>
        /// Queues the change on the UI timer; the current call returns first.
        /// </summary>
        public void ChangeStateAsync(State newState)
        {
            Timer.UI.FireNextCycle(delegate(object sender, EventArgs args) { ChangeState(newState); });
        }

        /// <summary>
        /// Logs the failure of the current state and moves to its failure state.
        /// </summary>
        public virtual void StateFailed(string message)
        {
            State failed = CurrentState;
            Log(failed, "State failed: " + message, EventType.Error);
            if (failed != null && failed.OnFailure != null)
            {
                ChangeStateAsync(failed.OnFailure);
            }
        }

        /// <summary>
        /// A state that ran past its thresholds (seconds) is logged as a warning, an error, or past
        /// the limit as critical.
        /// </summary>
        private void LogDuration(State state)
        {
            Thresholds limits = state.Thresholds;
            if (limits == null)
            {
                return;
            }
            double seconds = (DateTime.Now - stateEntered).TotalSeconds;
            string message = string.Format("State took {0:0.0} s ({1})", seconds, limits);
            if (seconds > limits.Limit)
            {
                Log(state, message, EventType.Critical);
            }
            else if (seconds > limits.Error)
            {
                Log(state, message, EventType.Error);
            }
            else if (seconds > limits.Warning)
            {
                Log(state, message, EventType.Warning);
            }
        }

        /// <summary>
        /// Logs a message for a state.
        /// </summary>
        public void Log(State state, string message)
        {
            Log(state, message, EventType.Info);
        }

        /// <summary>
        /// Logs a message of the given type for a state to the trace and the event log.
        /// </summary>
        public void Log(State state, string message, EventType type)
        {
            string source = state == null ? "State machine" : state.Name;
            Trace.WriteLine(source + ": " + message);
            EventLogger.TheEventLog.Add(new EventReport(message, type, "System", source));
        }
    }
}
