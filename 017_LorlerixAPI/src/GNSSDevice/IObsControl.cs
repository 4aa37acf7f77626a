/*
 * Asks the receiver for almanac and ephemeris data, all at once or for one GPS PRN or GLONASS
 * slot, and prepares it for QC.
 */
using IXMETRA;

namespace Lorlerix.API.GNSSDevice
{
    public interface IObsControl
    {
        void InitForQC();
        void RequestAlmanac();
        void RequestEphemerides();
        void RequestGPSEphemeris(IXMETRA.GNSS.PRN prn);
        void RequestGlonassEphemeris(IXMETRA.GNSS.Slot slot);
        
    }


}
