/*
 * Writable view of a correction channel: the station, band, frequency, rate and signal readings
 * gain setters and the extras map becomes editable, while name, ID and units stay read-only.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Overridable interface to an RTK/DGPS Correction Stream
    /// </summary>
    public interface IChannelConfig : IChannel, IFlattenable
    {
        new IStation ReferenceStation { get; set; }

        new ChannelBandType Band { get; set; }
        new double Frequency { get; set; }
        new int TransmissionRate { get; set; }
        new double SignalStrength { get; set; }
        new double SNRatio { get; set; }

        IKeyedDataItemsConfig<String, String> ChannelExtrasConfig { get; }
    }
}
