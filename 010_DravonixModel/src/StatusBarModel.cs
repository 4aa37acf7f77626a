/*
 * Turns a worker's live status and configured thresholds into traffic-light states for a status
 * bar: Age, DOP, Error, Corrected, Heading, LBandLock and LBandStatus. The constructor keeps the
 * worker and calls Update once, and any later refresh needs a caller to invoke Update again.
 * Update first picks the latency and horizontal-error limits for the current position mode, then
 * grades each reading against them. A reading at or above its red limit gives Alarm, one above its
 * amber limit gives Warning, and the rest give OK.
 */
namespace Dravonix.Model
{
    public class StatusBarModel : StatusBarBase
    {
        #region Constructors

        public StatusBarModel(Dravonix.Work.IWorker worker)
            : base()
        {
            this.worker = worker;

            // The first Update runs here so the lights show real states as soon as the model is
            // built.
            Update();
        }

        #endregion

        #region Methods

        public void Update()
        {
            // The amber setting serves as the Good boundary and the red setting as the Medium
            // boundary. With amber 40 and red 30, a signal of 45 is Good, 35 or exactly 30 is
            // Medium, and 29 is Poor.
            double lbandGood = worker.LorlerixConfig.LBandSignalToAmber;
            double lbandMedium = worker.LorlerixConfig.LBandSignalToRed;

            double lagRed;
            double lagAmber;
            double errorRed;
            double errorAmber;

            // Latency and error limits differ by position mode. Any mode other than Precise or
            // Differential, including Unknown and NoSolution, falls back to the StandAlone limits.
            if (worker.Status.PositionMode == Dravonix.Work.PositionMode.Precise)
            {
                lagRed = worker.LorlerixConfig.AgeStatusToRed.Precise;
                lagAmber = worker.LorlerixConfig.AgeStatusToAmber.Precise;
                errorRed = worker.LorlerixConfig.Error2DToRed.Precise;
                errorAmber = worker.LorlerixConfig.Error2DToAmber.Precise;
            }
            else if (worker.Status.PositionMode == Dravonix.Work.PositionMode.Differential)
            {
                lagRed = worker.LorlerixConfig.AgeStatusToRed.Differential;
                lagAmber = worker.LorlerixConfig.AgeStatusToAmber.Differential;
                errorRed = worker.LorlerixConfig.Error2DToRed.Differential;
                errorAmber = worker.LorlerixConfig.Error2DToAmber.Differential;
            }
            else
            {
                lagRed = worker.LorlerixConfig.AgeStatusToRed.StandAlone;
                lagAmber = worker.LorlerixConfig.AgeStatusToAmber.StandAlone;
                errorRed = worker.LorlerixConfig.Error2DToRed.StandAlone;
                errorAmber = worker.LorlerixConfig.Error2DToAmber.StandAlone;
            }

            // The four position lights are graded only when GGA data has arrived OK. Any other
            // arrival state sets all four to NOTSET.
            if (worker.Status.GGA == Dravonix.Work.ArrivalState.OK)
            {
                // The red test includes its limit and the amber test does not. With red 10 and
                // amber 5, a latency of 10 gives Alarm, 7 gives Warning, and exactly 5 goes on to
                // the mode check.
                if (worker.Status.Latency >= lagRed)
                    Age = TrafficLightStatus.Alarm;
                else if (worker.Status.Latency > lagAmber)
                    Age = TrafficLightStatus.Warning;
                else
                {
                    // In StandAlone mode, even data with low latency gives Alarm. Age can be OK
                    // only in a corrected mode.
                    if (worker.Status.PositionMode == Dravonix.Work.PositionMode.StandAlone)
                        Age = TrafficLightStatus.Alarm;
                    else
                        Age = TrafficLightStatus.OK;
                }

                // The DOP limits come from one configuration pair and do not vary by position
                // mode.
                if (worker.Status.PDOP >= worker.LorlerixConfig.PDOPStatusToRed)
                    DOP = TrafficLightStatus.Alarm;
                else if (worker.Status.PDOP > worker.LorlerixConfig.PDOPStatusToAmber)
                    DOP = TrafficLightStatus.Warning;
                else
                    DOP = TrafficLightStatus.OK;

                if (worker.Status.HorizontalError >= errorRed)
                    Error = TrafficLightStatus.Alarm;
                else if (worker.Status.HorizontalError > errorAmber)
                    Error = TrafficLightStatus.Warning;
                else
                    Error = TrafficLightStatus.OK;

                // Corrected is OK for every position mode except these three.
                if (worker.Status.PositionMode == Dravonix.Work.PositionMode.Unknown ||
                    worker.Status.PositionMode == Dravonix.Work.PositionMode.StandAlone ||
                    worker.Status.PositionMode == Dravonix.Work.PositionMode.NoSolution)
                    Corrected = TrafficLightStatus.Alarm;
                else
                    Corrected = TrafficLightStatus.OK;
            }
            else
            {
                Age = TrafficLightStatus.NOTSET;
                DOP = TrafficLightStatus.NOTSET;
                Error = TrafficLightStatus.NOTSET;
                Corrected = TrafficLightStatus.NOTSET;
            }

            // Heading is graded only when heading input is enabled in the user configuration.
            // NotReceived and any unlisted state both give NOTSET.
            if (worker.UserConfig.HeadingInputEnabled)
            {
                if (worker.Status.HeadingArrival == Dravonix.Work.ArrivalState.OK)
                    Heading = TrafficLightStatus.OK;
                else if (worker.Status.HeadingArrival == Dravonix.Work.ArrivalState.Incomplete)
                    Heading = TrafficLightStatus.Warning;
                else if (worker.Status.HeadingArrival == Dravonix.Work.ArrivalState.TimedOut)
                    Heading = TrafficLightStatus.Alarm;
                else if (worker.Status.HeadingArrival == Dravonix.Work.ArrivalState.NotReceived)
                    Heading = TrafficLightStatus.NOTSET;
                else
                    Heading = TrafficLightStatus.NOTSET;
            }
            else
            {
                Heading = TrafficLightStatus.NOTSET;
            }

            // hasLock becomes true only on the path where L-Band data arrived OK and the tracker
            // reports Locked. It decides whether signal strength is graded at all.
            bool hasLock = false;

            // The branches run in this order. If L-Band data arrived OK, the tracker state
            // decides. NotReceived gives NOTSET whatever the GGA state. Any other arrival state
            // gives Alarm only while GGA is OK, and NOTSET otherwise.
            Dravonix.Work.ArrivalState a = worker.Status.LBandStatus;

                if (a == Dravonix.Work.ArrivalState.OK)
                {
                    if (worker.Status.LBandTrackerStatus == Dravonix.LBandDecoder.TrackerStatus.Locked)
                    {
                        LBandLock = TrafficLightStatus.OK;      // Locked to L-Band signal.
                        hasLock = true;
                    }
                    else
                    {
                        LBandLock = TrafficLightStatus.Alarm;   // No signal found.
                    }
                }
                else if (a == Dravonix.Work.ArrivalState.NotReceived)
                {
                    LBandLock = TrafficLightStatus.NOTSET;      // L-Band not configured.
                }
                else if (worker.Status.GGA == Dravonix.Work.ArrivalState.OK)
                {
                    LBandLock = TrafficLightStatus.Alarm;       // L-Band not operational.
                }
                else
                {
                    LBandLock = TrafficLightStatus.NOTSET;
                }

            // Without a lock the signal strength is ignored, so LBandStatus cannot be Good, Medium
            // or Poor while LBandLock is anything but OK.
            if (hasLock)
            {
                double signalLevel = worker.Status.LBandSignalStrength;

                if (signalLevel > lbandGood)
                {
                    LBandStatus = LBandLightStatus.Good;
                }
                else if (signalLevel >= lbandMedium)
                {
                    LBandStatus = LBandLightStatus.Medium;
                }
                else
                {
                    LBandStatus = LBandLightStatus.Poor;
                }
            }
            else
            {
                LBandStatus = LBandLightStatus.NoLock;        // No L-Band signal configured or available.
            }
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// This field is set only by the constructor. Update dereferences it without a null check,
        /// so the constructor needs a non-null worker.
        /// </summary>
        private Dravonix.Work.IWorker worker;

        #endregion
    }
}
