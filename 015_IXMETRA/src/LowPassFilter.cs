/*
 * Smooths a stream of samples with a first-order exponential low-pass filter whose weight per
 * sample depends on the elapsed time and on the time constant. The first sample after Reset
 * becomes a reference; the filter works on offsets from it and adds it back to every output. When
 * StatsLimit is positive, the difference between each filtered offset and its raw offset is fed to
 * a Stats object once more than that many samples have been seen.
 */
using System;

namespace IXMETRA
{
    public class LowPassFilter
    {
        //================================================================
        //--- Membership.

        private double tau;
        private int count;
        private double y;
        private double xRef;
        /// <summary>
        /// Timestamp of the previous DateTime sample; Reset leaves it alone.
        /// </summary>
        private DateTime refTime;
        private int statsLimit;
        /// <summary>
        /// Null whenever StatsLimit is zero.
        /// </summary>
        private Stats stats;

        //================================================================
        //--- Constructor.

        public LowPassFilter()
        {
            tau = 10.0; // Seconds.
            refTime = DateTime.MinValue;
            statsLimit = 0;
            stats = null;
            Reset();
        }

        //================================================================
        //--- Management.
        
        public double TimeConstant
        {
            get { return tau; }
            set { tau = value; }
        }

        public int StatsLimit
        {
            get { return statsLimit; }
            set { SetStatsLimit(value); }
        }

        private void SetStatsLimit(int value)
        {
            if (value > 0)
            {
                // Only a change from zero creates Stats. A different nonzero limit clears the
                // collected values, and setting the same limit changes nothing.
                if (statsLimit == 0)
                {
                    //---
                    //--- New record.
                    //---

                    stats = new Stats();
                }
                else if (statsLimit != value)
                {
                    //---
                    //--- New limit.
                    //---
                    //--- Invalidate the stats.
                    //---

                    stats.Zero();
                }

                statsLimit = value;
            }
            else
            {
                // Zero or a negative value turns statistics off and drops any that were collected.
                statsLimit = 0;
                stats = null;
            }
        }
        
        public Stats Stats
        {
            get { return stats; }
        }
        
        public int Count
        {
            get { return count; }
        }

        public double Value
        {
            get { return y + xRef; }
        }

        //================================================================
        //--- Filtering.

        public void Reset()
        {
            count = 0;
            y = 0;
            xRef = 0;
        }

        public double Update(double x)
        {
            // Without timing, each sample counts as one second.
            return Update(x, 1.0);
        }

        public double Update(double x, DateTime time)
        {
            if (count == 0)
            {
                // The first sample only stores its time; later ones use the time since the
                // previous call.
                refTime = time;
                return Update(x, 1.0);
            }

            TimeSpan dt = time - refTime;
            refTime = time;

            return Update(x, dt);
        }

        public double Update(double x, TimeSpan dt)
        {
            return Update(x, dt.TotalSeconds);
        }

        public double Update( double x, double dt )
        {
            if (count == 0)
            {
                ++count;
                // The first sample is returned unchanged and becomes the reference.
                xRef = x;
                y = 0;
                return x;
            }

            double dx = x - xRef;
            // Longer gaps give the new sample more weight. Example: tau 10 and dt 1 give alpha
            // 1/11; with reference 100 and input 111, the offset 11 moves y from 0 to 1, for an
            // output of 101.
            double alpha = dt / (tau + dt);
            y = alpha * dx + (1 - alpha) * (y);

            // count includes the first sample, so with StatsLimit 5 the residual is recorded from
            // the sixth sample on.
            if (++count > statsLimit)
            {
                if (stats != null)
                {
                    // Filtered minus raw offset, which is -10 in the example above.
                    double diff = y - dx;
                    stats.Update(diff);
                }
            }

            return y + xRef;
        }
    }
}
