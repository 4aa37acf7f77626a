/*
 * Keeps a running average that is the exact mean of all samples until Limit of them have been
 * seen, and then becomes an exponential average with weight 1/(Limit+1) per new sample. Like
 * LowPassFilter, it works on offsets from the first sample after Reset and adds that reference
 * back to every output. With CalcStats on, the filtered minus raw offset of each sample past Limit
 * is fed to a Stats object.
 */
namespace IXMETRA
{
    /// <summary>
    /// Provides a simple on-the-fly computation means
    /// for the moving average.
    /// </summary>
    public class MovingAverageFilter
    {
        //================================================================
        //--- Membership.

        private int count;
        private int limit;
        private double y;
        private double xRef;
        private Stats stats;

        //================================================================
        //--- Constructor.

        public MovingAverageFilter()
        {
            limit = 10;
            stats = null;
            Reset();
        }

        //================================================================
        //--- Management.

        public int Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        public bool CalcStats
        {
            set
            {
                if (value)
                {
                    // Turning statistics on again keeps the values already collected.
                    if (stats == null)
                    {
                        stats = new Stats();
                    }
                }
                else
                {
                    stats = null;
                }
            }
            get { return (stats != null); }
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

            if (stats != null)
            {
                // Reset keeps the statistics object but clears its values; Limit is unchanged.
                stats.Zero();
            }
        }

        public double Stuff(double x, int count)
        {
            double val = x;
            // The loop bound is the count parameter, not the field; a count of 0 returns x without
            // updating.
            for (int i = 0; i < count; i++)
            {
                val = Update(x);
            }
            return val;
        }

        public double Update(double x)
        {
            if (count == 0)
            {
                ++count;
                y = 0;
                xRef = x;
                // The first sample becomes the reference and is returned unchanged.
                return xRef;
            }

            double dx = x - xRef;
            double alpha;
            // For the k-th sample, alpha is 1/k while k is at most Limit and 1/(Limit+1)
            // afterwards, so the first Limit outputs are exact means. Example: samples 10, 20 and
            // 30 give 10, 15 and 20.
            if (count < limit)
            {
                //---
                //--- Fill the filter.
                //---

                alpha = 1.0 / (count + 1);
            }
            else
            {
                //---
                //--- Keep it at the limit.
                //---

                alpha = 1.0 / (limit + 1);
            }

            y = (alpha * dx) + (1 - alpha) * y;

            // Statistics start with sample Limit+1.
            if (++count > limit)
            {
                if (stats != null)
                {
                    double diff = y - dx;
                    stats.Update(diff);
                }
            }

            return y + xRef;
        }

        public double AdjustBy(double dx)
        {
            // Shifts the current average by dx without counting a sample; later samples keep
            // averaging from the shifted value.
            y += dx;
            return y + xRef;
        }
    }
}
