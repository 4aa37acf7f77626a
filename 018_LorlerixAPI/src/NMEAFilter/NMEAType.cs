/*
 * Lists NMEA sentence kinds that a subscriber can select, with None as the last member.
 */
namespace Lorlerix.API.NMEAFilter
{
    public enum NMEAType
    {
        GGA,
        GLL,
        VTG,
        ZDA,
        GST,
        GSA,
        GSV,
        GRS,
        RMC,
        UKOOA,
        HDT,
        GPGSV,
        GLGSV,
        None
    }
}
