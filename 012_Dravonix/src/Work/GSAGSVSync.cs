/*
 * Counts GSA and GSV messages for GPS and Glonass since the last reset so Constellation can detect
 * a skipped sentence of one system. AddGSA and AddGSV raise the counters according to the message
 * mode. The Missing properties report when one system's count leads the other's by two or more,
 * and Constellation calls the reset methods to start a new comparison.
 */
using IXMETRA.Coord;
using IXMETRA;
using IXMETRA.IO.NMEA;

namespace Dravonix.Work
{
    public class GSAGSVSync
    {
        int gsvGPSReceived;
        int gsvGloReceived;
        int gsaGPSReceived;
        int gsaGloReceived;

        public GSAGSVSync()
        {
            gsvGPSReceived = 0;
            gsvGloReceived = 0;
            gsaGPSReceived = 0;
            gsaGloReceived = 0;
        }

        /// <summary>
        /// An Empty mode adds nothing. GPSGlo raises both counters, so a combined message never
        /// widens a gap.
        /// </summary>
        public void AddGSA(ConstellationMode mode)
        {
            if (mode == ConstellationMode.Empty)
            { return; }

            if (mode == ConstellationMode.GPSGlo)
            {
                gsaGPSReceived++;
                gsaGloReceived++;
                return;
            }

            if (mode == ConstellationMode.GPS)
            {
                gsaGPSReceived++;
                return;
            }

            if (mode == ConstellationMode.Glo)
            {
                gsaGloReceived++;
                return;
            }
        }

        /// <summary>
        /// After any GSV that includes GPS, the Glonass count is capped at the GPS count, so only
        /// Glonass-only GSVs in a row can make it lead. For example, Glo 3 and GPS 1 followed by a
        /// GPS GSV gives GPS 2 and Glo 2.
        /// </summary>
        public void AddGSV(ConstellationMode mode)
        {
            bool both = false;

            if (mode == ConstellationMode.GPS)
            {
                gsvGPSReceived++;
                both = true;
            }
            else if (mode == ConstellationMode.Glo)
            {
                gsvGloReceived++;
            }
            else if (mode == ConstellationMode.GPSGlo)
            {
                gsvGPSReceived++;
                gsvGloReceived++;
                both = true;
            }
            else if (mode == ConstellationMode.Empty)
            {
                return;
            }

            if(both)
            {
                if(gsvGloReceived > gsvGPSReceived)
                {
                    gsvGloReceived = gsvGPSReceived;
                }
            }
        }

        /// <summary>
        /// Zeroes both GSV counters. The overload with a mode zeroes one or both, and Empty or any
        /// other mode leaves them unchanged.
        /// </summary>
        public void ResetGSVReceived()
        {
            ResetGSVReceived(ConstellationMode.GPSGlo);
        }

        public void ResetGSVReceived(ConstellationMode mode)
        {
            switch (mode)
            {
                case ConstellationMode.GPS:
                    gsvGPSReceived = 0;
                    break;
                case ConstellationMode.Glo:
                    gsvGloReceived = 0;
                    break;
                case ConstellationMode.GPSGlo:
                    gsvGPSReceived = 0;
                    gsvGloReceived = 0;
                    break;
                case ConstellationMode.Empty:
                default:
                    break;
            }
        }

        public void ResetGSAReceived()
        {
            gsaGPSReceived = 0;
            gsaGloReceived = 0;
        }

        /// <summary>
        /// True when Glonass GSAs lead GPS GSAs by at least two; Glo 3 and GPS 1 gives a difference
        /// of 2. A lead of one is tolerated, and GSAMissingGlo and the two GSV properties test the
        /// same way.
        /// </summary>
        public bool GSAMissingGPS
        {
            get 
            {
                int diff = gsaGloReceived - gsaGPSReceived;
                if (diff > 1)
                { return true; }
                return false;
            }
        }

        public bool GSAMissingGlo
        {
            get 
            {
                int diff = gsaGPSReceived - gsaGloReceived;
                if (diff > 1)
                { return true; }
                return false;
            }
        }

        /// <summary>
        /// True once the two GSV counters add up to two or more, for example after one GPS and one
        /// Glonass GSV or after a single GPSGlo GSV.
        /// </summary>
        public bool GSVReceived
        {
            get { return gsvGPSReceived + gsvGloReceived > 1; }
        }

        public bool GSVGPSReceived
        {
            get { return gsvGPSReceived > 0; }
        }

        public bool GSVGloReceived
        {
            get { return gsvGloReceived > 0; }
        }

        public bool GSVMissingGPS
        {
            get 
            {
                int diff = gsvGloReceived - gsvGPSReceived;
                if (diff > 1)
                { return true; }
                return false;
            }
        }

        public bool GSVMissingGlo
        {
            get 
            {
                int diff = gsvGPSReceived - gsvGloReceived;
                if (diff > 1)
                { return true; }
                return false;
            }
        }
    }
}
