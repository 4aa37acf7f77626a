/*
 * Defines State, a named node of the state machine; Clone builds a new State with the same
 * StringName, which StateMachine uses to hand out copies.
 */
namespace Lorlerix.LD6.Infrastructure.StateEngine {

    #region Used Declarations

    #endregion

    public class State : StringNameBase {
        #region Constructor

        public State(string aStringName) :
            base(aStringName) {
        }

        #endregion

        #region Public Methods

        public override System.Object Clone() {
            return new State(StringName);
        }

        #endregion
    }
}
