/*
 * Holds one channel's settings, extras and stations, and turns them to and from bytes. The copying
 * constructor fills the same fields from any IChannel. ReadFrom and WriteTo carry the fields in
 * one fixed order: the reference station and each heard station are written as StdStation records,
 * and the heard stations are preceded by their count. Encode, Decode and BytesRequired hand the
 * whole object to DataItemDictionary. The reference station falls back to an unknown station
 * wherever a null would arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// A correction channel with its tuning, signal values, extras, reference station and the
    /// stations heard on it. A copy shares the station objects of the original.
    /// </summary>
    public class StdChannel : IChannelConfig, IFlattenable
    {
        private List<IStation> stations = new List<IStation>();
        private DataItemDictionary extras = new DataItemDictionary();
        /// <summary>
        /// Starts as an unknown station, so ReferenceStation never reads null; the setter and the
        /// copying constructor keep that.
        /// </summary>
        private IStation referenceStation = StdStationInfo.CreateUnknown();

        public StdChannel()
            : this("")
        {
        }

        public StdChannel(string channelID)
        {
            // A null ID is stored as empty, and the other text properties also start empty rather
            // than null.
            ChannelID = channelID ?? "";
            Name = "";
            SignalStrengthUnits = "";
            SNRatioUnits = "";
        }

        public StdChannel(IChannel channel)
            : this()
        {
            // A null source keeps the defaults from the string constructor: an empty ID and texts,
            // no stations and an unknown reference station.
            if (channel == null)
            {
                return;
            }
            ChannelID = channel.ChannelID;
            IsPrimaryChannel = channel.IsPrimaryChannel;
            Band = channel.Band;
            Name = channel.Name;
            Frequency = channel.Frequency;
            TransmissionRate = channel.TransmissionRate;
            SignalStrength = channel.SignalStrength;
            SignalStrengthUnits = channel.SignalStrengthUnits;
            SNRatio = channel.SNRatio;
            SNRatioUnits = channel.SNRatioUnits;
            // The extras dictionary and the station list are new containers, so later adds or
            // removes on either channel don't reach the other.
            extras = new DataItemDictionary(channel.ChannelExtras);
            // A null reference station on the source keeps the unknown default.
            if (channel.ReferenceStation != null)
            {
                referenceStation = channel.ReferenceStation;
            }
            stations = new List<IStation>(channel.AllStations);
        }

        public bool IsPrimaryChannel { get; set; }
        public string ChannelID { get; set; }
        public string Name { get; set; }
        public ChannelBandType Band { get; set; }
        public double Frequency { get; set; }
        public int TransmissionRate { get; set; }
        public double SignalStrength { get; set; }
        public string SignalStrengthUnits { get; set; }
        public double SNRatio { get; set; }
        public string SNRatioUnits { get; set; }

        /// <summary>
        /// Sets the band as the device reports it.
        /// </summary>
        public void DeviceBand(ChannelBandType band)
        {
            Band = band;
        }

        public IStation ReferenceStation
        {
            get { return referenceStation; }
            set { referenceStation = value ?? StdStationInfo.CreateUnknown(); }
        }

        public virtual ICollection<IStation> AllStations
        {
            get { return stations; }
        }

        public void AddStation(IStation station)
        {
            // Null, and any station the list already contains (as List.Contains judges it), is
            // ignored, so adding twice keeps one entry.
            if (station != null && !stations.Contains(station))
            {
                stations.Add(station);
            }
        }

        public void RemoveStation(IStation station)
        {
            if (station == null)
            {
                return;
            }
            // List.Remove takes out an equal station first; only if none is found are all stations
            // with the same UID removed, so a separate object for the same station still takes out
            // the stored one.
            if (!stations.Remove(station))
            {
                stations.RemoveAll(s => s.UID == station.UID);
            }
        }

        public void ClearStations()
        {
            stations.Clear();
        }

        public IStation FindStation(int stationID)
        {
            // Searches through AllStations, so an override in a derived class is searched instead;
            // gives the first station with the ID, or null.
            foreach (IStation station in AllStations)
            {
                if (station.StationID == stationID)
                {
                    return station;
                }
            }
            return null;
        }

        /// <summary>
        /// This and ChannelExtrasConfig return the same dictionary, one through a read-only
        /// interface and one for editing.
        /// </summary>
        public IKeyedDataItems<string, string> ChannelExtras
        {
            get { return extras; }
        }

        public IKeyedDataItemsConfig<string, string> ChannelExtrasConfig
        {
            get { return extras; }
        }

        public int BytesRequired
        {
            // Recomputed on every read through CalcBytesRequired, which derived classes may
            // override.
            get { return CalcBytesRequired(); }
        }

        protected virtual int CalcBytesRequired()
        {
            return DataItemDictionary.Measure(this);
        }

        public bool Decode(Bytes bytes)
        {
            return DataItemDictionary.Decode(this, bytes);
        }

        public Bytes Encode()
        {
            return DataItemDictionary.Encode(this);
        }

        public virtual bool ReadFrom(BinaryReader reader)
        {
            // Reads the fields in exactly the order WriteTo writes them; any exception, such as a
            // stream that ends early, makes the result false.
            try
            {
                ChannelID = reader.ReadString();
                IsPrimaryChannel = reader.ReadBoolean();
                Band = (ChannelBandType)reader.ReadInt32();
                Name = reader.ReadString();
                Frequency = reader.ReadDouble();
                TransmissionRate = reader.ReadInt32();
                SignalStrength = reader.ReadDouble();
                SignalStrengthUnits = reader.ReadString();
                SNRatio = reader.ReadDouble();
                SNRatioUnits = reader.ReadString();
                // The extras, the reference station and the station list are each replaced only
                // once their own part has been read, but fields read before a failure keep their
                // new values.
                DataItemDictionary newExtras = new DataItemDictionary();
                newExtras.ReadFrom(reader);
                extras = newExtras;
                StdStation reference = new StdStation();
                if (!reference.ReadFrom(reader))
                {
                    return false;
                }
                referenceStation = reference;
                // The count written by WriteTo tells how many station records follow.
                int count = reader.ReadInt32();
                List<IStation> newStations = new List<IStation>();
                for (int i = 0; i < count; i++)
                {
                    StdStation station = new StdStation();
                    if (!station.ReadFrom(reader))
                    {
                        return false;
                    }
                    newStations.Add(station);
                }
                stations = newStations;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public virtual void WriteTo(BinaryWriter writer)
        {
            // Null strings are written as empty, so every field has a record and ReadFrom stays
            // aligned.
            writer.Write(ChannelID ?? "");
            writer.Write(IsPrimaryChannel);
            writer.Write((int)Band);
            writer.Write(Name ?? "");
            writer.Write(Frequency);
            writer.Write(TransmissionRate);
            writer.Write(SignalStrength);
            writer.Write(SignalStrengthUnits ?? "");
            writer.Write(SNRatio);
            writer.Write(SNRatioUnits ?? "");
            extras.WriteTo(writer);
            // The reference station and each heard station are written through StdStation copies,
            // the same type ReadFrom rebuilds them as.
            new StdStation(referenceStation).WriteTo(writer);
            ICollection<IStation> all = AllStations;
            writer.Write(all.Count);
            foreach (IStation station in all)
            {
                new StdStation(station).WriteTo(writer);
            }
        }

        public override string ToString()
        {
            // Gives ID, band, frequency and transmission rate separated by spaces; ID "2",
            // frequency 1545.5 and rate 1200 give "2", the band's enum text, then "1545.5 1200".
            return string.Format("{0} {1} {2} {3}", ChannelID, Band, Frequency, TransmissionRate);
        }
    }
}
