/*
 * Latest receiver observations: constellation status, measurement set, position, almanac and GPS
 * and GLONASS ephemerides, each with an event when it changes or arrives, plus a GPS timer.
 * Positions arrive through PositionHandler, which passes the new position.
 */
using System;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;


namespace Lorlerix.API
{
    public interface IObservation
    {
        IConstellation Status { get; }
        event EventHandler StatusChanged;

        IGNSSMeasSet Meas { get; }
        event GNSSMeasSetHandler MeasChanged;

        IPosition Position { get; }
        event PositionHandler PositionReceived;

        IAlmanac Almanac { get; }
        event EventHandler AlmanacChanged;

        IGPSEphemeris GPSEphemeris { get; }
        event EventHandler GPSEphemerisChanged;

        IGlonassEphemeris GlonassEphemeris { get; }
        event EventHandler GlonassEphemerisChanged;

        IGPSTimer GPSTimer { get; }
    }
}
