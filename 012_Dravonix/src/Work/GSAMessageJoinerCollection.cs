using System.Linq;
using IXMETRA;
using IXMETRA.IO.NMEA;

namespace Dravonix.Work
{
    /// <summary>
    /// Collection of objects that assist in creating a full 24 SV GSA
    /// message from two partial GSA messages.
    /// </summary>
    public class GSAMessageJoinerCollection
    {
        private GSAMessageJoiner gps;
        private GSAMessageJoiner glo;
        private GSAMessageJoiner gpsGlo;

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public GSAMessageJoinerCollection()
        {
            // One joiner per constellation mode; each message goes to all three, and each joiner
            // filters by mode itself.
            gps = new GSAMessageJoiner(ConstellationMode.GPS);
            glo = new GSAMessageJoiner(ConstellationMode.Glo);
            gpsGlo = new GSAMessageJoiner(ConstellationMode.GPSGlo);
        }

        /// <summary>
        /// Add a new message to this collection.
        /// </summary>
        public void AddMessage(GSAMessage gsa)
        {
            gps.AddGSA(gsa);
            glo.AddGSA(gsa);
            gpsGlo.AddGSA(gsa);
        }

        /// <summary>
        /// Get the GSA message joiner associated with a specific constellation.
        /// </summary>
        public GSAMessageJoiner GetMessageJoiner(ConstellationMode mode)
        {
            switch (mode)
            {
                case ConstellationMode.GPS:
                    return gps;
                case ConstellationMode.Glo:
                    return glo;
                case ConstellationMode.GPSGlo:
                    return gpsGlo;
                // Unrecognised modes fall back to the GPS joiner.
                default:
                    return gps;
            }
        }
    }
}
