/*
 * Carries the state a StateMachine has just entered to OnNewState subscribers. The machine passes
 * a fresh copy made by State.Clone, not its own field.
 */
namespace Lorlerix.LD6.Infrastructure.StateEngine {

    #region Used Declarations

    #endregion

    public class NewStateEventArgs : System.EventArgs {
        public NewStateEventArgs(State aNewState) {
            _newState = aNewState;
        }

        private State _newState;

        public State NewState {
            get {
                return _newState;
            }
        }
    }
}
