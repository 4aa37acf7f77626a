/*
 * Provides a two-value key whose equality and hash depend on both components, which StateMachine
 * uses to look up the next state from a (state, condition) pair.
 */
namespace Lorlerix.LD6.Infrastructure.StateEngine {

    #region Pair<TFirst,TSecond>	

    public class Pair<TFirst, TSecond> {
        public Pair(TFirst aFirst, TSecond aSecond) {
            _first = aFirst;
            _second = aSecond;
        }

        private TFirst _first;
        private TSecond _second;

        private TFirst First {
            get {
                return _first;
            }
        }
        private TSecond Second {
            get {
                return _second;
            }
        }

        /// <summary>
        /// A null or differently typed object yields false; otherwise both components must be
        /// Equal.
        /// </summary>
        public override bool Equals(object obj) {
            bool result = false;

            if (obj is Pair<TFirst, TSecond>) {
                Pair<TFirst, TSecond> obj1 = obj as Pair<TFirst, TSecond>;
                result = (First.Equals(obj1.First) && Second.Equals(obj1.Second));
            }

            return result;
        }
        /// <summary>
        /// XOR of both component hashes, so pairs that compare Equal hash alike as long as each
        /// component type keeps Equals and GetHashCode consistent.
        /// </summary>
        public override int GetHashCode() {
            return First.GetHashCode() ^ Second.GetHashCode();
        }
        public override string ToString() {
            return "(" + First.ToString() + ", " + Second.ToString() + ")";
        }
    }

    #endregion
}
