/*
 * Tracks two health levels, one for measurements and one for I/O traffic, and raises StateChanged
 * when either level or the measurement count changes. Update and HandleBlock receive fresh data
 * and record when it arrived. Cycle, an event handler, compares those times with Timer.AgeMS and
 * drops a level to RED once no data has come for longer than the check interval.
 */
using System;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Oem6
{
    public class RxState
    {
        public const int MeasCheckInterval = 5 * 1000;
        public const int IOCheckInterval = 5 * 1000;
        public const int MinChangeInterval = 1 * 1000;

        /// <summary>
        /// Both levels start at RED, so nothing reports healthy until data has arrived.
        /// </summary>
        public RxState()
        {
            ioError = ErrorLevelMode.RED;
            measError = ErrorLevelMode.RED;
            nMeas = 0;
            msMeas = 0;
            msIO = 0;
        }

        public void Cycle(object sender, EventArgs args)
        {
            double msDiff = Timer.AgeMS - msMeas;

            // A negative age difference means the timer reads earlier than the stored time, so the
            // stored time is reset instead of raising an error.
            if (msDiff < 0)             
	        {
                msMeas = Timer.AgeMS;
	        }
            else if (msDiff > MeasCheckInterval)
            {
                SetMeasError(ErrorLevelMode.RED);
            }

            msDiff = Timer.AgeMS - msIO;
            
            if (msDiff < 0)
            {
                msIO = Timer.AgeMS;
            }
            else if (msDiff > MeasCheckInterval )
            {
                SetIOError(ErrorLevelMode.RED);
            }
        }


        /// <summary>
        /// Maps the count to a level: 0 or 1 (or less) gives YELLOW, 2 to 4 gives GREEN, and 5 or
        /// more gives BLUE; for example, 3 gives GREEN. When both the level and the count change,
        /// StateChanged is raised twice.
        /// </summary>
        public void Update(int _nMeas)
        {
            msMeas = Timer.AgeMS;

            bool doUpdate = false;

            if (nMeas != _nMeas)
            {
                nMeas = _nMeas;
                doUpdate = true;
            }

            if (nMeas <= 1)
            {
                SetMeasError(ErrorLevelMode.YELLOW);
            }
            else if (nMeas < 5)
            {
                SetMeasError(ErrorLevelMode.GREEN);
            }
            else
            {
                SetMeasError(ErrorLevelMode.BLUE);
            }

            if (doUpdate)
            {
                OnStateChanged();
            }
        }


        public void HandleBlock(ParserBlock block)
        {
            switch (block.TheMode)
            {
                case Parser.Mode.Input:
                    SetIOError(ErrorLevelMode.BLUE);
                    break;

                case Parser.Mode.OutputToInput:
                    SetIOError(ErrorLevelMode.YELLOW);
                    break;

                // Control input only lifts the I/O level from RED to BLACK and leaves any other
                // level as it is.
                case Parser.Mode.InputCtrl:
                    if (ioError == ErrorLevelMode.RED)
                    {
                        SetIOError(ErrorLevelMode.BLACK);
                    }
                    break;

                default:
                    break;
            }

            // The arrival time is recorded for every block, including modes that leave the level
            // unchanged, so those blocks also hold off the RED timeout in Cycle.
            msIO = Timer.AgeMS;
        }


        /// <summary>
        /// Raises StateChanged only when the level actually changes, so repeated identical blocks
        /// do not flood listeners.
        /// </summary>
        private void SetIOError(ErrorLevelMode mode)
        {
            if (ioError == mode)
            {
                return;
            }

            ioError = mode;
            OnStateChanged();
        }


        private void SetMeasError(ErrorLevelMode mode)
        {
            if (measError == mode)
            {
                return;
            }

            measError = mode;
            OnStateChanged();
        }


        public ErrorLevelMode IOError
        {
            get { return ioError; }
        }

        public ErrorLevelMode MeasError
        {
            get { return measError; }
        }

        public int NmrMeas
        {
            get { return nMeas; }
        }

        public event System.EventHandler StateChanged;

        private void OnStateChanged()
        {
            System.EventHandler handler = StateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }


        private ErrorLevelMode ioError;
        private ErrorLevelMode measError;
        private int nMeas;
        private double msMeas;
        private double msIO;
    }
}
