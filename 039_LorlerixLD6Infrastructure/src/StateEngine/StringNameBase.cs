namespace Lorlerix.LD6.Infrastructure.StateEngine {

    /// <summary>
    /// A value identified by its name: two instances with the same name are equal, so they can be
    /// used as keys of the transition table.
    /// </summary>
    public abstract class StringNameBase {

        private readonly string _stringName;

        protected StringNameBase(string aStringName) {
            _stringName = aStringName;
        }

        public string StringName {
            get { return _stringName; }
        }

        public abstract System.Object Clone();

        public override bool Equals(object obj) {
            StringNameBase other = obj as StringNameBase;
            return (other != null) && (other.GetType() == GetType()) && (other._stringName == _stringName);
        }

        public override int GetHashCode() {
            return (_stringName == null) ? 0 : _stringName.GetHashCode();
        }
    }

    /// <summary>
    /// A method without arguments or result.
    /// </summary>
    public delegate void VoidDelegate();
}
