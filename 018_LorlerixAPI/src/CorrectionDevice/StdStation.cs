/*
 * Holds one station's identity, its overall and per-stream selection, and a set of text data items
 * through which the frequencies, bit rate, position and encrypted flag are read and written.
 * Numbers are stored as invariant-culture text and parsed again on each read, giving 0 for a
 * missing or unparsable entry. A stream without its own selection falls back to the overall
 * Selected flag. The station can be copied from any IStation, flattened through the static helpers
 * of DataItemDictionary, or written and read with a BinaryWriter and BinaryReader in a fixed field
 * order that both sides must keep in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// A reference station. Frequencies, bit rate, position and the encrypted flag are kept as
    /// data items ("frequency", "frequency2", "bitrate", "latitude", "longitude", "encrypted"),
    /// so they travel and display with the other extras.
    /// </summary>
    public class StdStation : IStationConfig, IFlattenable
    {
        /// <summary>
        /// Holds every extra, including the values behind the typed properties; CopyFrom and
        /// ReadFrom replace it with a new instance.
        /// </summary>
        private DataItemDictionary dataItems = new DataItemDictionary();
        /// <summary>
        /// Per-stream selection keyed by stream ID; a null stream ID is stored and looked up as the
        /// empty string.
        /// </summary>
        private Dictionary<string, bool> streamSelection = new Dictionary<string, bool>();

        public StdStation()
        {
            UID = "";
            Name = "";
        }

        /// <summary>
        /// A station known only by its ID; the UID is the ID as text.
        /// </summary>
        public StdStation(int stationID, bool selected)
            : this()
        {
            // For example, ID 42 gives both UID and Name "42"; the invariant culture keeps the
            // text independent of the current number format.
            UID = stationID.ToString(CultureInfo.InvariantCulture);
            StationID = stationID;
            Name = UID;
            Selected = selected;
        }

        public StdStation(IStation station)
            : this()
        {
            CopyFrom(station);
        }

        public void CloneFrom(IStation station)
        {
            CopyFrom(station);
        }

        private void CopyFrom(IStation station)
        {
            // A null source leaves the station as it was.
            if (station == null)
            {
                return;
            }
            UID = station.UID;
            StationID = station.StationID;
            Name = station.Name;
            Selected = station.Selected;
            // A fresh dictionary drops the entries from before the copy; each stream takes the
            // source's effective selection, which may be the source's overall flag.
            streamSelection = new Dictionary<string, bool>();
            foreach (string stream in station.StreamIDs)
            {
                streamSelection[stream] = station.SelectionForStream(stream);
            }
            // Built from the source's items, so the earlier extras are discarded.
            dataItems = new DataItemDictionary(station.DataItems);
        }

        public string UID { get; set; }
        public int StationID { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }

        public double Frequency1
        {
            get { return GetDouble("frequency"); }
            set { SetDouble("frequency", value); }
        }

        public double Frequency2
        {
            get { return GetDouble("frequency2"); }
            set { SetDouble("frequency2", value); }
        }

        public int Bitrate
        {
            // The value is parsed as a double, then truncated toward zero; a missing entry gives
            // 0.
            get { return (int)GetDouble("bitrate"); }
            set { dataItems["bitrate"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public double Latitude
        {
            get { return GetDouble("latitude"); }
            set { SetDouble("latitude", value); }
        }

        public double Longitude
        {
            get { return GetDouble("longitude"); }
            set { SetDouble("longitude", value); }
        }

        public bool Encrypted
        {
            get
            {
                string text;
                // Only the exact text "y" counts as true; a missing entry or any other text, such
                // as "Y", reads as false.
                return dataItems.TryGet("encrypted", out text) && text == "y";
            }
            set { dataItems["encrypted"] = value ? "y" : "n"; }
        }

        /// <summary>
        /// True once a position has been given.
        /// </summary>
        public bool HasPosition
        {
            // Checks only that both keys exist, not that they parse; an unparsable value still
            // counts and reads as 0.0.
            get { return dataItems.Contains("latitude") && dataItems.Contains("longitude"); }
        }

        private double GetDouble(string key)
        {
            double value;
            string text;
            // Float style with the invariant culture accepts text such as "1.5E3" with a period
            // separator; a missing key or failed parse yields 0.0, so zero and absent look the
            // same through the getters.
            return dataItems.TryGet(key, out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
        }

        private void SetDouble(string key, double value)
        {
            // The "R" round-trip format makes the parsed value equal the stored double.
            dataItems[key] = value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A stream with no selection of its own follows the overall selection.
        /// </summary>
        public bool SelectionForStream(string streamID)
        {
            bool selected;
            // For example, with Selected true and no entry for "B" the result is true; after
            // SetSelectionForStream("B", false) it is false.
            return streamSelection.TryGetValue(streamID ?? "", out selected) ? selected : Selected;
        }

        public void SetSelectionForStream(string streamID, bool selection)
        {
            streamSelection[streamID ?? ""] = selection;
        }

        /// <summary>
        /// Gives the station a selection of its own for each stream, equal to its overall one.
        /// </summary>
        public void ResetStreams(ICollection<string> streamIDs)
        {
            // Streams not listed are dropped, and later changes to Selected no longer reach the
            // listed ones because each now has its own entry.
            streamSelection = new Dictionary<string, bool>();
            foreach (string stream in streamIDs)
            {
                streamSelection[stream] = Selected;
            }
        }

        public ICollection<string> StreamIDs
        {
            // A copy, so callers cannot change the dictionary through it.
            get { return new List<string>(streamSelection.Keys); }
        }

        public IKeyedDataItems<string, string> DataItems
        {
            get { return dataItems; }
        }

        public IKeyedDataItemsConfig<string, string> DataItemsConfig
        {
            get { return dataItems; }
        }

        public int BytesRequired
        {
            get { return DataItemDictionary.Measure(this); }
        }

        public bool Decode(Bytes bytes)
        {
            return DataItemDictionary.Decode(this, bytes);
        }

        public Bytes Encode()
        {
            return DataItemDictionary.Encode(this);
        }

        public bool ReadFrom(BinaryReader reader)
        {
            // Any exception while reading is caught and reported as false; fields read before the
            // failure keep their new values.
            try
            {
                UID = reader.ReadString();
                StationID = reader.ReadInt32();
                Name = reader.ReadString();
                Selected = reader.ReadBoolean();
                // The read order must mirror WriteTo: UID, ID, Name, Selected, stream count, the
                // stream pairs, then the data items.
                int streams = reader.ReadInt32();
                streamSelection = new Dictionary<string, bool>();
                for (int i = 0; i < streams; i++)
                {
                    string stream = reader.ReadString();
                    streamSelection[stream] = reader.ReadBoolean();
                }
                dataItems = new DataItemDictionary();
                dataItems.ReadFrom(reader);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            // A null UID or Name is written as empty text, because BinaryWriter.Write(string)
            // throws on null.
            writer.Write(UID ?? "");
            writer.Write(StationID);
            writer.Write(Name ?? "");
            writer.Write(Selected);
            writer.Write(streamSelection.Count);
            foreach (KeyValuePair<string, bool> stream in streamSelection)
            {
                writer.Write(stream.Key);
                writer.Write(stream.Value);
            }
            dataItems.WriteTo(writer);
        }

        public override string ToString()
        {
            // For example, the unknown station prints as "Unknown (-1) unknown".
            return string.Format("{0} ({1}) {2}", Name, StationID, UID);
        }
    }
}
