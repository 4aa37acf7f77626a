/*
 * Exercises the state machine with Step states that log their prepare, execute and cleanup calls.
 * On execute, a Step either reports a failure or queues a change to its next state. Queued changes
 * take effect only when the IXMETRA UI timer is cycled, so Pump cycles it until a condition holds
 * or 5 s pass. Each test creates the UI timer if the process has none yet, then checks call order,
 * the failure route, the state history and the thread a queued change runs on.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.Tools.StateMachine;
using Xunit;
using Timer = IXMETRA.Timer;

namespace LD6.Host.Tests
{
    public class MachineTests
    {
        private class Step : State
        {
            public readonly List<string> Log;
            public State Next;
            public string FailWith;
            public System.Threading.Thread RanOn;

            public Step(string name, State onFailure, List<string> log) : base(name, onFailure)
            {
                Log = log;
            }

            protected override void OnPrepare(Machine stateMachine) { Log.Add("prepare " + Name); }

            protected override void OnCleanup(Machine stateMachine) { Log.Add("cleanup " + Name); }

            /// <summary>
            /// FailWith takes precedence over Next; a state with neither stays current.
            /// </summary>
            protected override void OnExecute(Machine stateMachine)
            {
                Log.Add("execute " + Name);
                RanOn = System.Threading.Thread.CurrentThread;
                if (FailWith != null)
                    stateMachine.StateFailed(FailWith);
                else if (Next != null)
                    stateMachine.ChangeStateAsync(Next);
            }
        }

        private static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            // Cycling Timer.UI runs queued state changes on this thread; the loop stops after 5 s
            // even if done never holds.
            while (!done() && DateTime.Now < end)
                Timer.UI.Cycle();
        }

        [Fact]
        public void StatesRunInOrderAndAFailureGoesToTheFailureState()
        {
            if (!Timer.HasUI)
                Timer.InitUITimer(50);

            var log = new List<string>();
            var changes = new List<string>();
            var recovered = new Step("recovered", null, log);
            // second fails with "no reply", so the machine moves to its failure state, recovered.
            var second = new Step("second", recovered, log) { FailWith = "no reply" };
            var first = new Step("first", null, log) { Next = second };

            var machine = new Machine();
            machine.StateChanging += (from, to) => changes.Add((from == null ? "-" : from.Name) + ">" + to.Name);

            // Execute runs first's prepare and execute at once, but the change to second that
            // execute queues has to wait.
            machine.Execute(first);
            // A queued change waits for the timer: the first state is still the current one.
            Assert.Same(first, machine.CurrentState);
            Assert.Equal(new[] { "prepare first", "execute first" }, log);

            Pump(() => machine.CurrentState == recovered);

            Assert.Same(recovered, machine.CurrentState);
            Assert.Equal(new[] { "prepare first", "execute first", "cleanup first", "prepare second", "execute second",
                                 "cleanup second", "prepare recovered", "execute recovered" }, log);
            Assert.Equal(new[] { "->first", "first>second", "second>recovered" }, changes);
            // The history lists earlier states with the most recent first and leaves out the
            // current one.
            Assert.Equal(new State[] { second, first }, machine.StateHistory);
            Assert.False(machine.InTransition);
        }

        [Fact]
        public void AChangeAskedForOnAnotherThreadRunsOnTheTimersThread()
        {
            if (!Timer.HasUI)
                Timer.InitUITimer(50);

            var log = new List<string>();
            var first = new Step("first", null, log);
            var second = new Step("second", null, log);
            var machine = new Machine();
            machine.Execute(first);

            // As the splash screen's thread does when its window opens.
            var other = new System.Threading.Thread(() => machine.ChangeStateAsync(second));
            // The change is queued from another thread, and the state does not move until the UI
            // timer is cycled here.
            other.Start();
            Assert.True(other.Join(5000));
            Assert.Same(first, machine.CurrentState);

            Pump(() => machine.CurrentState == second);

            Assert.Same(second, machine.CurrentState);
            // second executed on the test thread that cycled the timer, not on the thread that
            // asked for the change.
            Assert.Same(System.Threading.Thread.CurrentThread, second.RanOn);
        }
    }
}
