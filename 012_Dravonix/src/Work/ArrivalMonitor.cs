/*
 * Tracks when data last arrived and moves through NotReceived, OK, Incomplete and TimedOut states.
 * It raises StateChanged only when the state really changes. The caller passes in all times, so
 * the class reads no clock of its own.
 */
using System;

namespace Dravonix.Work
{
    public class ArrivalMonitor
    {
        private double msArrival;
        private ArrivalState state;

        public ArrivalMonitor()
        {
            msArrival = 0;
            state = ArrivalState.NotReceived;
        }

        public void Reset()
        {
            msArrival = 0;
            SetState(ArrivalState.NotReceived);
        }

        public void Updated(double msArrival, bool isComplete)
        {
            this.msArrival = msArrival;

            SetState((isComplete ?
                ArrivalState.OK : ArrivalState.Incomplete));
        }

        public void Check(double msNow, double msLimit)
        {
            Check(msNow, msLimit, false);
        }

        /// <summary>
        /// Only OK or Incomplete can time out unless ignoreCurrentState is set. For example,
        /// arrival at 1000, now 4500 and limit 3000 give an age of 3500, which makes it TimedOut.
        /// An age equal to the limit does not time out.
        /// </summary>
        public void Check(double msNow, double msLimit, bool ignoreCurrentState)
        {
            if (!ignoreCurrentState)
            {
                if (state != ArrivalState.OK
                && state != ArrivalState.Incomplete)
                {
                    return;
                }
            }

            double age = GetAge(msNow);
            if (age <= msLimit) return;

            SetState(ArrivalState.TimedOut);
        }

        public double GetAge(double msNow)
        {
            return msNow - msArrival;
        }

        public ArrivalState State
        {
            get
            {
                return state;
            }
        }

        public event EventHandler StateChanged;

        public void SetState(ArrivalState value)
        {
            if (state == value) return;
            state = value;

            // Copies the handler to a local before the null check, so a subscriber removed at the
            // same moment doesn't cause a null call.
            EventHandler eh = StateChanged;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }
    }
}
