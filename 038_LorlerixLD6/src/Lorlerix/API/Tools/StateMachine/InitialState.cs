/*
 * A placeholder start state with no next state; executing it throws InvalidOperationException, so
 * a machine must leave it before running any state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lorlerix.API.Tools.StateMachine;

namespace Lorlerix.API.Tools.StateMachine
{
    public class InitialState : State
    {        
        public InitialState() : base("Initial state", null)
        {
        }

        protected override void OnExecute(Machine stateMachine)
        {
            throw new InvalidOperationException("Initial state should not be executed");
        }
    }
}
