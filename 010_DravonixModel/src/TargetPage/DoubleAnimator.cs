/*
 * Moves a value linearly from FromValue to ToValue over Duration milliseconds. Start records the
 * start time, and each Update call, given the current time, computes the value and raises
 * ValueChanged only when it differs from the last one.
 */
using System;

namespace Dravonix.Model.TargetPage
{
    public class DoubleAnimator
    {
        public DoubleAnimator()
        {
            this.Duration = 500.0;
            this.FromValue = 0.0;
            this.ToValue = 0.0;
        }

        public void Update(double timeMS)
        {
            double elapsedMS = timeMS - this.startTimeMS;
            double valueDiff = this.ToValue - this.FromValue;

            // Past the end, a zero duration, or equal endpoints all snap straight to ToValue. The
            // zero-duration check also keeps the division below from dividing by zero.
            if (elapsedMS >= this.Duration)
            {
                this.SetValue(this.ToValue);
                return;
            }

            if (this.Duration == 0.0)
            {
                this.SetValue(this.ToValue);
                return;
            }

            if (valueDiff == 0.0)
            {
                this.SetValue(this.ToValue);
                return;
            }

            //%age complete
            double completed = elapsedMS / this.Duration;
            double fromValue = this.FromValue;

            this.SetValue(fromValue + completed * valueDiff);
        }

        public void Start(double timeMS)
        {
            this.startTimeMS = timeMS;
        }

        public event EventHandler ValueChanged;

        public double Value { get { return this.value; } }

        //--------------------------------

        private void SetValue(double _value)
        {
            if (this.value == _value)
            {
                return;
            }

            this.value = _value;
            IXMETRA.Utility.FireHandler(this.ValueChanged, this);
        }

        //--------------------------------

        public double Duration { get; set; }//MS
        public double FromValue { get; set; }
        public double ToValue { get; set; }

        //--------------------------------
        double value;

        double startTimeMS;
    }
}
