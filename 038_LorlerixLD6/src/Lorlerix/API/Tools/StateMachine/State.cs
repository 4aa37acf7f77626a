using System;
using System.Collections.Generic;
using IXMETRA;
using Lorlerix.API;

namespace Lorlerix.API.Tools.StateMachine
{
    /// <summary>
    /// Abstract base class for state machine states.
    /// </summary>
    public abstract class State
    {
        /// <summary>
        /// Signature for state transition event handler.
        /// </summary>
        /// <param name="state">State which is transitioning.</param>
        public delegate void StateTransitionHandler(State state);

        /// <summary>
        /// Event notification for state prepare event.
        /// </summary>
        public event StateTransitionHandler StateInitialising;

        /// <summary>
        /// Event notification for state execute event.
        /// </summary>
        public event StateTransitionHandler StateStarting;

        /// <summary>
        /// Event notification for state cleanup event.
        /// </summary>
        public event StateTransitionHandler StateFinishing;

        /// <summary>
        /// Event notification for state transition complete event.
        /// </summary>
        public event StateTransitionHandler StateComplete;

        /// <summary>
        /// Human readable state name.
        /// </summary>
        protected string stateName;

        /// <summary>
        /// State transition to use when exiting through failure.
        /// </summary>
        protected State onFailure;

        /// <summary>
        /// Thresholds to use when state is executing.
        /// </summary>
        protected Thresholds thresholds;

        /// <summary>
        /// Timer for state timeout handling.
        /// </summary>
        protected Timer timeoutTimer;

        /// <summary>
        /// Creates a new instance of the State object.
        /// </summary>
        /// <param name="name">Human readable format of the state name.</param>
        /// <param name="onFailure">State transition to use when state execution does not succeed.</param>
        public State(string name, State onFailure)
        {
            // Names the state and records the failure transition; every state starts with the
            // default thresholds of 30, 60 and 90, which subclasses may replace.
            stateName = name;
            this.onFailure = onFailure;

            // Create default thresholds
            thresholds = new Thresholds(30.0, 60.0, 90.0);
        }

        /// <summary>
        /// Retrieves the name of the current state.
        /// </summary>
        /// <value>Name of the current state.</value>
        public virtual string Name
        {
            get { return stateName; }
        }

        /// <summary>
        /// Retrieves the thresholds defined for the state.
        /// </summary>
        /// <value>Thresholds defined for the state.</value>
        public Thresholds Thresholds
        {
            get { return thresholds; }
        }

        /// <summary>
        /// Retrieves the failure state transition defined for this state.
        /// </summary>
        /// <value>State transition to use when execution fails.</value>
        public State OnFailure
        {
            get { return onFailure; }
        }

        /// <summary>
        /// Internal method to perform actual state execution.
        /// </summary>
        /// <param name="stateMachine">State machine executing state.</param>
        protected abstract void OnExecute(Machine stateMachine);

        /// <summary>
        /// Executes the current state.
        /// </summary>
        /// <param name="stateMachine">State machine executing state.</param>
        public void Execute(Machine stateMachine)
        {
            // Starting handlers run before OnExecute, so they see the state before any of its work
            // is done.
            FireTransition(StateStarting, this);
            OnExecute(stateMachine);
        }

        /// <summary>
        /// Invokes the prepare event to prepare for state execution.
        /// </summary>
        /// <param name="stateMachine">State machine executing state.</param>
        public void Prepare(Machine stateMachine)
        {
            FireTransition(StateInitialising, this);
            OnPrepare(stateMachine);
        }

        /// <summary>
        /// Invokes the cleanup event to clean up after state execution.
        /// </summary>
        /// <param name="stateMachine">State machine executing state.</param>
        public void Cleanup(Machine stateMachine)
        {
            FireTransition(StateFinishing, this);

            // A state that never called SetTimeout has no timer to detach from.
            if (timeoutTimer != null)
            {
                // Detaching the TimedOut handler here keeps a timeout from firing into a state
                // that has already finished.
                timeoutTimer.Remove(new EventHandler(TimedOut));
            }
            
            // Completion is announced only after the subclass cleanup has run.
            OnCleanup(stateMachine);
            FireTransition(StateComplete, this);
        }

        /// <summary>
        /// Begins the timeout period for the state.
        /// </summary>
        /// <param name="timeout">Timeout period to wait before timing out the state.</param>
        protected void SetTimeout(TimeSpan timeout)
        {
            // Binds to whichever timer is current when this is called; Cleanup later removes the
            // handler from that same timer.
            timeoutTimer = Timer.Current;
            timeoutTimer.SetToFireAfter(new EventHandler(TimedOut), timeout);
        }

        /// <summary>
        /// Called before the state is executed.
        /// </summary>
        /// <param name="stateMachine">State machine executing state.</param>
        protected virtual void OnPrepare(Machine stateMachine)
        {
            // Do nothing
        }

        /// <summary>
        /// Called after the state has finished execution, whether succesfully or otherwise.
        /// </summary>
        /// <param name="stateMachine">State machine executing state.</param>
        protected virtual void OnCleanup(Machine stateMachine)
        {
            // Do nothing
        }

        /// <summary>
        /// Called when timeout event occurs.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Timeout event arguments.</param>
        protected virtual void TimedOut(object sender, EventArgs args)
        {
            // Do nothing
        }

        /// <summary>
        /// Fires a state transition event.
        /// </summary>
        /// <param name="handler">Event handler to call.</param>
        /// <param name="state">State which is transitioning.</param>
        private void FireTransition(StateTransitionHandler handler, State state)
        {
            // Copies the delegate into a local before the null check, so a handler removed between
            // the check and the call cannot cause a null call.
            StateTransitionHandler currHandler = handler;

            if (currHandler != null)
            {
                currHandler(state);
            }
        }
    }
}
