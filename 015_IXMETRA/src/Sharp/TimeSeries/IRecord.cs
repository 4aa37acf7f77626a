/*
 * A time-series sample: seconds, a value and one byte of flags.
 */
using System;

namespace IXMETRA.Sharp.TimeSeries
{
    public interface IRecord
    {
        double Seconds { get; }
        double Value { get; }
        byte Flags { get; }
    }
}
