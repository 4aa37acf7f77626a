#region Using


#endregion

namespace IXMETRA
{
    /// <summary>
    /// Gives a Timer based clock that will work for long periods.
    /// </summary>
    public class BlockTimer
    {
        #region Construction

        /// <summary>
        /// Creates a new instance of the BlockTimer.
        /// </summary>
        public BlockTimer()
        {
            Start();
        }

        #endregion

        #region Controls

        /// <summary>
        /// Starts the timer from the current time.
        /// </summary>
        public void Start()
        {
            // The zero point is the shared Timer clock, not this object's creation.
            msStart = Timer.AgeMS;
        }

        /// <summary>
        /// Steps the timer forwards to the current time.
        /// </summary>
        /// <returns>The number of milliseconds passed since last step.</returns>
        public double Step()
        {
            double msNow = Timer.AgeMS;
            // For example, with a start at 1000 ms and a step at 1250 ms, the step returns 250 and
            // the next step measures from 1250.
            double diff = msNow - msStart;
            msStart = msNow;
            return diff;
        }
        #endregion

        #region Members

        double msStart;

        #endregion
    }

}
