/*
 * Tracks the latest L-band message and derives two health indicators from it. Update stores each
 * message with its own timestamp, bumps a wrapping counter and, when the message is also an
 * ILBandStatus, maps its error and warning flags onto the status ErrorLevel. Cycle, called
 * periodically, grades the age of the last message against ErrorAge and WarningAge on the arrival
 * ErrorLevel. Both thresholds are static, so the settings given to the most recently constructed
 * instance apply to all instances.
 */
using System;

using Lorlerix.API.Logging;


namespace Lorlerix.API.CorrectionDevice
{
    public class LBandInputData : ILBandInputData
    {
        /// <summary>
        /// Defaults in seconds; every constructor overwrites both from its settings.
        /// </summary>
        public static double WarningAge = 12.0;
        public static double ErrorAge   = 20.0;


        private ErrorLevel lBandArriveState = new ErrorLevel();
        private ErrorLevel statusState = new ErrorLevel();
        //
        private DateTime messageInfoArrive;
        private ILBandMessage message;
        private DateTime statusArrive;
        private ILBandStatus status;
        private int lBandInfoCount = 0;



        //------------------------------

        public LBandInputData(ILBandSettings settings)
            : this(settings, EventLogger.TheEventLog) { }

        /// <summary>
        /// The one-argument overload passes the global event log here.
        /// </summary>
        public LBandInputData(ILBandSettings settings, IEventLog log)
        {
            WarningAge = settings.LBandWarningAge;
            ErrorAge = settings.LBandErrorAge;

            //
            SetLogging(log, "LBand Input");
        }

        public void SetLogging(IEventLog log, string logSource)
        {
            // Each ErrorLevel gets its own label but both share the log and source.
            lBandArriveState.InitReporting("Control Port", log, logSource);
            statusState.InitReporting("L-Band Status", log, logSource);
        }



        public int LBandInfoCount
        {
            get { return lBandInfoCount; }
        }

        public bool HasLBand
        {
            // True once Update has run; Reset does not clear message.
            get { return (message != null); }
        }

        public bool HasStatus
        {
            get { return (status != null); }
        }

        //--------------


        public ILBandMessage LBandMessage
        {
            get { return message; }
        }


        public IErrorLevel LBandArriveErrorLevel
        {
            get { return lBandArriveState; }
        }

        public IErrorLevel StatusErrorLevel
        {
            get { return statusState; }
        }



        //---------------------


        public TimeSpan LBandAge
        {
            // Current GPS UTC time minus the last message's own TimeStamp, not the moment Update
            // was called.
            get { return IXMETRA.GNSS.GPSTime.Now.UTC - messageInfoArrive; }
        }



        //------------------


        public bool Update(ILBandMessage _message)
        {
            // Arrival is taken from the message's TimeStamp, so a message delivered late can
            // already count as old.
            messageInfoArrive = _message.TimeStamp;
            message = _message;

            // additional expected information:
            if (message as ILBandStatus != null)
            {
                // A status message updates both message and status; the status ErrorLevel is
                // recomputed only on this path.
                status = (ILBandStatus)message;
                statusArrive = status.TimeStamp;
                OnStatusChanged();
            }

            OnLBandChanged();

            // Always reports success.
            return true;
        }


        public void Reset()
        {
            messageInfoArrive = IXMETRA.Timer.Now;
            // Status and its ErrorLevel are cleared but message stays, so HasLBand remains true
            // and Cycle keeps grading.
            lBandInfoCount = 0;

            //
            status = null;

            //
            statusState.Reset();
        }

        /// <summary>
        /// Does nothing until the first message arrives; after that, each call sets error, warning
        /// or good from the age.
        /// </summary>
        public void Cycle()
        {
            if (message != null)
            {
                // Example with thresholds 12 and 20: an age of 15 s sets a warning with text "
                // >12.00s"; 25 s sets an error with " >20.00s"; 5 s sets " OK".
                double age = LBandAge.TotalSeconds;
                if (age > ErrorAge)
                    lBandArriveState.SetError(string.Format(" >{0:0.00}s", ErrorAge));
                else if (age > WarningAge)
                    lBandArriveState.SetWarning(string.Format(" >{0:0.00}s", WarningAge));
                else
                    lBandArriveState.SetGood(" OK");
            }
        }



        //---------------

        void OnStatusChanged()
        {
            // Error wins over warning when a status reports both.
            if (status.IsError)
                statusState.SetError(" Error");
            else if (status.IsWarning)
                statusState.SetWarning(" Warning");
            else
                statusState.SetGood(" OK");
        }


        void OnLBandChanged()
        {
            // Pre-increment then modulo: 9999 becomes 10000 and wraps to 0, keeping the count in
            // 0..9999.
            lBandInfoCount = ++lBandInfoCount % 10000;
        }

    }
}
