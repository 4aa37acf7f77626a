/*
 * Describes correction channels as read-only views. IChannel exposes a stream's identity,
 * reference station and all stations, band, frequency, rate and signal quality, plus free-form
 * string extras. IChannelCollection holds several channels addressed by index, reports which one
 * is active and raises events when that choice or any channel changes. IChannelCollectionConfig
 * adds setters for the active channel, a way to push channel updates, and a ChannelDeleted event
 * that passes a channel string.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
    public enum ChannelBandType { Unknown, HF, MF, LBand, UHF, OTHER }

    public delegate void ChannelDeletedHandler(string channel);

    /// <summary>
    /// Read only interface to an RTK/DGPS Correction Stream
    /// </summary>
    public interface IChannel : IFlattenable
    {
        bool IsPrimaryChannel { get; }
        String ChannelID { get; }

        IStation ReferenceStation { get; }
        ICollection<IStation> AllStations { get; }

        ChannelBandType Band { get; }
        string Name { get; }
        double Frequency { get; }
        int TransmissionRate { get; }
        double SignalStrength { get; }
        string SignalStrengthUnits { get; }
        double SNRatio { get; }
        String SNRatioUnits { get; }

        IKeyedDataItems<String, String> ChannelExtras { get; }
    }

    
    public interface IChannelCollection
    {
        int ChannelCount { get; }
        ICollection<string> StreamIDs { get; }

        int ActiveChannelIndex { get; }
        IChannel ActiveChannel { get; }
        event DataUpdateHandler ActiveChannelChanged;

        IChannel GetChannel(int channelIndex);

        void StartChannelMonitor(int channelIndex);
        void StartChannelMonitor(IChannel channel);
        void StopChannelMonitors();

        event IndexedDataUpdateHandler ChannelChanged;
    }

    public interface IChannelCollectionConfig : IChannelCollection
    {
        /// <summary>
        /// Because of new, callers holding the config type get a settable index, while callers
        /// holding IChannelCollection still see only the getter; one settable property in an
        /// implementation can satisfy both.
        /// </summary>
        new int ActiveChannelIndex { get; set; }
        new IChannel ActiveChannel { get; set; }

        void UpdateChannel(IChannel channel);
        event ChannelDeletedHandler ChannelDeleted;
    }
}
