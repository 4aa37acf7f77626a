/*
 * Defines Condition, a named trigger fed to the state machine; Clone returns a new Condition
 * carrying the same StringName from the base class.
 */
namespace Lorlerix.LD6.Infrastructure.StateEngine {

    #region Used Declarations

    #endregion

    public class Condition : StringNameBase {
        #region Constructors

        public Condition(string aStringName) :
            base(aStringName) {
        }

        #endregion

        #region Public methods

        public override System.Object Clone() {
            return new Condition(StringName);
        }

        #endregion
    }
}
