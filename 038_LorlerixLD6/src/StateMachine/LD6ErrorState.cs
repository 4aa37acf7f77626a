namespace Lorlerix.LD6.StateMachine
{
    /// <summary>
    /// Base for the states that show an error to the operator; Error holds the text, set by the
    /// state that failed.
    /// </summary>
    public abstract class LD6ErrorState : LD6State
    {
        protected LD6ErrorState(string name, LD6State onNextState)
            : base(name, onNextState)
        {
        }

        public string Error { get; set; }
    }
}
