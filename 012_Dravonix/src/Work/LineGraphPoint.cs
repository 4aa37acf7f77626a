/*
 * An immutable pairing of a timestamp and a numeric value. A default instance holds
 * DateTime.MinValue and 0.
 */
using System;

namespace Dravonix.Work
{
    public struct LineGraphPoint
    {
        private DateTime time;
        private double value;

        public LineGraphPoint(DateTime time, double value)
        {
            this.time = time;
            this.value = value;
        }

        public DateTime Time
        {
            get
            {
                return time;
            }
        }

        public double Value
        {
            get
            {
                return value;
            }
        }
    }
}
