/*
 * Connects to the configured host on AsteRxPositionInPort and passes telegrams that match
 * PositionSetFilter to OnPositionTelegramRx. It also tracks whether the current position is in
 * SBAS mode. Each matching telegram is decoded as a PositionSet, the first current position sets
 * SBASSolutionAvailable, and the time of that decode is stored. Cycle must be called regularly: it
 * services the socket and clears the flag after 2000 ms without a decoded telegram.
 */
using System;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
    class AsteRxPositionReceiver
    {
        public delegate void PositionTelegramRx(Telegram telegram);
        public delegate void SBASSolutionChange(bool sbasActive);

        public event SBASSolutionChange OnSBASSolutionChange;

        public event PositionTelegramRx OnPositionTelegramRx;

        private CheckedClientSocketDevice asterxIn;
        private TelegramDevice positionTele;

        private TelegramFilter PositionSetFilter = new TelegramFilter(4, 4, 1);

        private bool receivingSBASSolution = false;

        /// <summary>
        /// Timer.AgeMS reading at the last successful PositionSet decode. It starts at zero, so the
        /// 2000 ms timeout can clear the flag before any telegram has arrived.
        /// </summary>
        private double lastPositionTelegramTime;

        public AsteRxPositionReceiver()
        {
            asterxIn = new CheckedClientSocketDevice(
                Settings.App.Host,
                Settings.App.AsteRxPositionInPort);

            positionTele = new TelegramDevice();
            positionTele.Device = asterxIn;

            positionTele.TelegramReceived += new TelegramHandler(positionTele_TelegramReceived);
        }

        public void Cycle(object sender, EventArgs args)
        {
            asterxIn.Cycle();

            double t = Timer.AgeMS;
            double elapsedMS = t - lastPositionTelegramTime;

            // A negative gap means Timer.AgeMS is below the stored time, so the reference is reset
            // and no timeout is checked on this pass.
            if (elapsedMS < 0)
            {
                lastPositionTelegramTime = t;
                return;
            }

            // Example: last decode at 10000, now 12500, elapsed 2500 > 2000, so the flag is set
            // false. This repeats on every Cycle until a telegram decodes again.
            if (elapsedMS > 2000)
            {
                SBASSolutionAvailable = false;
            }
        }

        internal void Stop()
        {
            this.asterxIn.Close();
        }

        void positionTele_TelegramReceived(Telegram telegram)
        {
            if (!PositionSetFilter.Matches(telegram))
                return;

            checkForSBASPosition(telegram);

            this.OnPositionTelegramRx(telegram);
        }

        /// <summary>
        /// The flag is compared before it changes, so the setter runs whenever the SBAS state
        /// changes.
        /// </summary>
        private void checkForSBASPosition(Telegram telegram)
        {
            PositionSet ps = new PositionSet();
            if (ps.Decode(telegram.Body))
            {
                IPosition posn = null;

                // Only the first position whose FixInfo.IsCurrent is true is used. If none is
                // current, the else branch clears the flag.
                for (int n = 0; n < ps.NmrPosition; n++)
                {
                    IPosition pos = ps[n];

                    if (pos.FixInfo.IsCurrent)
                    {
                        posn = pos;
                        break;
                    }
                }

                if (posn != null)
                {
                    bool foundSBAS = posn.FixInfo.Mode == PositionMode.SBAS;

                    if (foundSBAS != receivingSBASSolution)
                    {
                        this.SBASSolutionAvailable = foundSBAS;
                    }
                }
                else
                {
                    SBASSolutionAvailable = false;
                }

                this.lastPositionTelegramTime = Timer.AgeMS;
            }
        }

        public bool SBASSolutionAvailable
        {
            get
            {
                return receivingSBASSolution;
            }
            private set
            {
                if (this.receivingSBASSolution != value)
                {
                    this.receivingSBASSolution = value;
                }

                // Raised on every assignment, including the unconditional ones from Cycle and from
                // the no-current-position branch, so it can fire while the value stays false.
                this.OnSBASSolutionChange(receivingSBASSolution);
            }
        }
    }
}
