/*
 * Runs a table-driven state machine in which a dictionary maps each (state, condition) pair to the
 * next state. Callers queue conditions with RaiseCondition, and each call starts one thread-pool
 * worker that dequeues the oldest condition, looks up the transition from the current state,
 * switches state and fires OnNewState with a copy of the new state. Workers are serialized by a
 * dedicated lock, while _syncObj guards the queue, the current state and the timer. A one-shot
 * timer, cancelled on every transition, raises TimerCondition when it elapses, and Dispose drives
 * the machine toward its stop state before shutting the timer down.
 */
namespace Lorlerix.LD6.Infrastructure.StateEngine {

    #region Used Declarations

    #endregion

    public class StateMachine : System.IDisposable {
        #region Public Methods

        /// <summary>
        /// Transitions must be non-null; start and stop states may be null. With a null start the
        /// machine never moves, since processing needs a current state, and a null stop state makes
        /// Dispose skip its shutdown wait.
        /// </summary>
        public StateMachine(System.Collections.Generic.Dictionary<Pair<State, Condition>, State> aTransitions,
            State aStart,
            State aStop) {
            if (aTransitions == null) {
                throw new System.ArgumentNullException("aTransitions");
            }

            _started = false;
            _disposing = false;

            _transitions = aTransitions;
            _raisedConditions = new System.Collections.Generic.Queue<Condition>();

            _currentState = aStart;
            _stopState = aStop;

            _syncObj = new System.Object();
            _processRaisedConditionSyncObj = new System.Object();

            _stateChangeEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);

            // Infinite due time and period keep the timer idle until SetTimer arms it.
            _timer = new System.Threading.Timer(TimeoutHandler, null,
                System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// The body runs once; later calls do nothing. It only announces the start state to
        /// subscribers: processing does not check _started, so conditions raised before Start are
        /// still applied.
        /// </summary>
        public void Start() {
            if (_started == false) {
                try {
                    _started = true;
                    // Copying the delegate to a local makes the null check and the call see the
                    // same subscriber list even if one unsubscribes concurrently.
                    System.EventHandler<NewStateEventArgs> handler = _onNewState;
                    if (handler != null) {
                        handler(this, new NewStateEventArgs(CloneCurrentState()));
                    }
                } catch (System.Exception e) {
                    System.Diagnostics.Trace.Fail(e.ToString());
                }
            }
        }

        /// <summary>
        /// Conditions are consumed in FIFO order. Whichever worker takes the processing lock first
        /// dequeues the oldest entry, so the order holds even if workers start out of order. A
        /// condition with no transition from the then-current state is discarded.
        /// </summary>
        public void RaiseCondition(Condition aCondition) {
            lock (_syncObj) {
                _raisedConditions.Enqueue(aCondition);
            }

            AsyncProcessRaisedCondition();
        }
        public State CurrentState {
            get {
                return CloneCurrentState();
            }
        }

        /// <summary>
        /// Transition tables must key their built-in transitions with Conditions named by these
        /// strings; the properties below build a new instance on each access.
        /// </summary>
        public static string StopConditionStringName = "__STOP__";
        public static string ProceedConditionStringName = "__PROCEED__";
        public static string TimerConditionStringName = "__TIMER__";

        public static Condition StopCondition {
            get {
                return new Condition(StopConditionStringName);
            }
        }
        public static Condition ProceedCondition {
            get {
                return new Condition(ProceedConditionStringName);
            }
        }
        public static Condition TimerCondition {
            get {
                return new Condition(TimerConditionStringName);
            }
        }


        /// <summary>
        /// Arms a one-shot timeout: after aIntervalMsec milliseconds TimeoutHandler raises
        /// TimerCondition. Calling it again restarts the countdown. Every transition cancels it, so
        /// a timeout meant for a new state must be armed after the transition, for example from an
        /// OnNewState handler.
        /// </summary>
        public void SetTimer(int aIntervalMsec) {
            lock (_syncObj) {
                if (_timer != null) {
                    _timer.Change(aIntervalMsec, System.Threading.Timeout.Infinite);
                }
            }
        }
        public void StopTimer() {
            lock (_syncObj) {
                if (_timer != null) {
                    _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                }
            }
        }

        #endregion

        #region Event Handling

        private System.EventHandler<NewStateEventArgs> _onNewState;

        public event System.EventHandler<NewStateEventArgs> OnNewState {
            // Synchronized accessors lock on the instance, so concurrent subscriptions do not lose
            // updates to the delegate field.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                _onNewState += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                _onNewState -= value;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Does nothing unless Start was called. With a stop state, it raises StopCondition and
        /// then polls every 200 ms, for at most 10 seconds, until the current state equals the stop
        /// state or is null. The table needs a (state, StopCondition) transition for this to finish
        /// early. Setting _disposing afterwards makes any workers still waiting skip their
        /// condition.
        /// </summary>
        public void Dispose() {
            if (_started) {
                if (_stopState != null) {
                    RaiseCondition(StopCondition);

                    State currentState = CloneCurrentState();
                    System.DateTime start = System.DateTime.Now;

                    while (!((System.DateTime.Now.Subtract(start) >= new System.TimeSpan(0, 0, 10)) ||
                        currentState == null || currentState.Equals(_stopState))) {
                        _stateChangeEvent.WaitOne(200, true);
                        currentState = CloneCurrentState();
                    }
                }

                _disposing = true;

                // Held under _syncObj so SetTimer and StopTimer, which check _timer for null under
                // the same lock, never touch a disposed timer.
                lock (_syncObj) {
                    StopTimer();
                    if (_timer != null) {
                        _timer.Dispose();
                        _timer = null;
                    }
                }
            }
        }


        #endregion

        #region Private Members

        /// <summary>
        /// Returns null when there is no current state; otherwise a fresh copy taken under
        /// _syncObj.
        /// </summary>
        private State CloneCurrentState() {
            State result = null;

            lock (_syncObj) {
                if (_currentState != null)
                    result = _currentState.Clone() as State;
            }

            return result;
        }

        private void AsyncProcessRaisedCondition() {
            VoidDelegate worker = new VoidDelegate(ProcessRaisedCondition);

            // The delegate is passed as the async state so the callback can call EndInvoke on it
            // and report any exception.
            worker.BeginInvoke(new System.AsyncCallback(ProcessRaisedConditionCallback), worker);
        }
        private void ProcessRaisedCondition() {
            lock (_processRaisedConditionSyncObj) {
                if (_disposing == false) {
                    Condition raisedCondition = null;
                    State destinationState = null;
                    State currentState;

                    lock (_syncObj) {
                        if (_raisedConditions.Count > 0) {
                            raisedCondition = _raisedConditions.Dequeue();
                        }
                        currentState = CloneCurrentState();
                    }

                    // The key pairs a cloned state with the raised condition, so a match relies on
                    // State and Condition treating the copy as equal to the key stored in the
                    // table.
                    if ((raisedCondition != null) &&
                        (currentState != null) &&
                        (_transitions.TryGetValue(new Pair<State, Condition>(currentState, raisedCondition), out destinationState))) {
                        // The timer is stopped in the same locked step as the state change, so a
                        // pending timeout armed for the old state is cancelled on every
                        // transition.
                        lock (_syncObj) {
                            StopTimer();
                            _currentState = destinationState;
                        }

                        // The handler runs outside _syncObj but still inside the processing lock,
                        // so subscribers may call RaiseCondition, SetTimer or CurrentState; a
                        // condition they raise waits until this worker finishes.
                        try {
                            System.EventHandler<NewStateEventArgs> handler = _onNewState;
                            if (handler != null) {
                                handler(this, new NewStateEventArgs(destinationState.Clone() as State));
                            }
                        } catch (System.Exception e) {
                            System.Diagnostics.Trace.Fail(e.ToString());
                        }
                    }
                }
            }
        }

        private void ProcessRaisedConditionCallback(System.IAsyncResult ar) {
            try {
                VoidDelegate worker = ar.AsyncState as VoidDelegate;

                worker.EndInvoke(ar);
            } catch (System.Exception e) {
                System.Diagnostics.Trace.Fail(e.ToString());
            }
        }

        private void TimeoutHandler(System.Object state) {
            RaiseCondition(TimerCondition);
        }
        #endregion

        #region Private Members

        private System.Collections.Generic.Dictionary<Pair<State, Condition>, State> _transitions;
        private System.Collections.Generic.Queue<Condition> _raisedConditions;
        private State _currentState;
        private State _stopState;

        private System.Object _syncObj;
        private System.Object _processRaisedConditionSyncObj;

        private System.Threading.EventWaitHandle _stateChangeEvent;
        private bool _disposing;
        private bool _started;
        private System.Threading.Timer _timer;

        #endregion
    }
}
