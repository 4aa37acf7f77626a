/*
 * Picks the vertical scale for the horizontal-error graph from per-mode limits, counting only the
 * position modes reported recently. OnReceived stamps the IXMETRA.Timer.AgeMS time of the latest
 * report for its mode. The Has* properties compare each stamp's age with the duration given at
 * construction. GetGraphScale passes those three flags to GetErrorGraphScale, which returns the
 * largest limit among the active modes. A mode that was never reported, or was last reported a
 * full duration or more ago, drops out of the scale.
 */
using System;
using IXMETRA;
using Dravonix.Work;

namespace Dravonix.Model
{
    public class GraphScaleCalc
    {
        public GraphScaleCalc(TimeSpan graphDuration)
        {
            // -1 marks a mode as never received; each Has* property tests for a negative stamp
            // before it computes an age.
            this.lastPrecise = -1;
            this.lastDiff = -1;
            this.lastStandAlone = -1;
            this.graphDuration = graphDuration;
        }

        //graph scale calc
        private static double GetErrorGraphScale(PositionMode positionMode, ICalcLimits errorGraphLimits, bool hasPrecise, bool hasDiff, bool hasStandAlone)
        {
            //0 - get max
            PositionMode maxMode = PositionMode.NoSolution;
            // Each check uses strict greater-than against the running maximum, so only a positive
            // limit can win. Example: Precise and Differential are active with limits 0.1 and 0.5
            // and StandAlone is inactive; 0.1 is taken first, then replaced by 0.5, and 0.5 is
            // returned.
            double graphScale = 0;
            if (hasPrecise && errorGraphLimits.Precise > graphScale)
            {
                maxMode = PositionMode.Precise;
                graphScale = errorGraphLimits.Precise;
            }

            if (hasDiff && errorGraphLimits.Differential > graphScale)
            {
                maxMode = PositionMode.Differential;
                graphScale = errorGraphLimits.Differential;
            }

            if (hasStandAlone && errorGraphLimits.StandAlone > graphScale)
            {
                maxMode = PositionMode.StandAlone;
                graphScale = errorGraphLimits.StandAlone;
            }

            // This branch is reached when no active mode has a positive limit, which includes the
            // case where no mode is active at all.
            if (maxMode == PositionMode.NoSolution)
            {
                //all are invalid, use selected mode as its irrelevant since graph is empty
                if (positionMode == PositionMode.Precise)
                {
                    return errorGraphLimits.Precise;
                }
                else if (positionMode == PositionMode.Differential)
                {
                    return errorGraphLimits.Differential;
                }
                else
                {
                    return errorGraphLimits.StandAlone;
                }
            }

            return graphScale;
        }


        public void OnReceived(PositionMode mode)
        {
            // Modes other than the three listed, such as NoSolution, leave every stamp unchanged.
            switch (mode)
            {
                case PositionMode.Precise:
                    this.lastPrecise = IXMETRA.Timer.AgeMS;
                    break;

                case PositionMode.Differential:
                    this.lastDiff = IXMETRA.Timer.AgeMS;
                    break;

                case PositionMode.StandAlone:
                    this.lastStandAlone = IXMETRA.Timer.AgeMS;
                    break;
            }
        }

        public double GetGraphScale(PositionMode positionMode, ICalcLimits errorGraphLimits)
        {
            return GetErrorGraphScale(positionMode, errorGraphLimits, HasPrecise, HasDifferential, HasStandAlone);
        }

        public bool HasPrecise
        {
            get
            {
                if (this.lastPrecise < 0)
                {
                    return false;
                }

                // Example with a 10-minute duration: a stamp at 100000 ms read at 650000 ms gives
                // an age of 550 s, under 600 s, so the result is true. Read at 700000 ms, the age
                // equals the duration and the result is false.
                TimeSpan age = TimeSpan.FromMilliseconds(IXMETRA.Timer.AgeMS - this.lastPrecise);
                return age < this.graphDuration;
            }
        }

        public bool HasDifferential
        {
            get
            {
                if (this.lastDiff < 0)
                {
                    return false;
                }

                TimeSpan age = TimeSpan.FromMilliseconds(IXMETRA.Timer.AgeMS - this.lastDiff);
                return age < this.graphDuration;
            }
        }

        public bool HasStandAlone
        {
            get
            {
                if (this.lastStandAlone < 0)
                {
                    return false;
                }

                TimeSpan age = TimeSpan.FromMilliseconds(IXMETRA.Timer.AgeMS - this.lastStandAlone);
                return age < this.graphDuration;
            }
        }

        private double lastPrecise;
        private double lastDiff;
        private double lastStandAlone;
        private TimeSpan graphDuration;
    }
}
