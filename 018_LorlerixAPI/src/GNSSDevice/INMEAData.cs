/*
 * Describes read-only access to received NMEA sentences. INMEAMessageData<T> holds one sentence
 * type's latest message with its validity, arrival time, count, age and a change event. INMEAData
 * groups four such holders: GGA, VTG, HDT and GSV.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;

namespace Lorlerix.API.GNSSDevice
{
    public interface INMEAMessageData<T> : IRegularClass<INMEAMessageData<T>>, ICloneable, IFlattenable
    {
        bool IsValid { get; }
        T Message { get; }

        DateTime Arrival { get; }

        int Count { get; }

        double Age { get; }

        event EventHandler MessageChanged;
    }

    public interface INMEAData : IRegularClass<INMEAData>, ICloneable, IFlattenable
    {
        INMEAMessageData<GGAMessage> GGA { get; }
        INMEAMessageData<VTGMessage> VTG { get; }
        INMEAMessageData<HDTMessage> HDT { get; }
        INMEAMessageData<GSVMessage> GSV { get; }
    }
}
