/*
 * Stores text extras in a SortedDictionary, so WriteTo emits the pairs in sorted key order, and
 * ReadFrom reads that same layout back. The static helpers write and read any IFlattenable in the
 * PC byte order: Encode first calls Measure to size the buffer and then writes into it, and Decode
 * reads from a Bytes buffer.
 */
using System.Collections.Generic;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Text key/value extras of a station or channel; reading a missing key throws
    /// KeyNotFoundException. Flattens as a
    /// count followed by key/value pairs.
    /// </summary>
    public class DataItemDictionary : IKeyedDataItemsConfig<string, string>
    {
        /// <summary>
        /// Null keys throw from the sorted dictionary; null values set through the indexer are
        /// stored as "".
        /// </summary>
        private readonly SortedDictionary<string, string> items = new SortedDictionary<string, string>();

        public DataItemDictionary()
        {
        }

        public DataItemDictionary(IKeyedDataItems<string, string> source)
        {
            // A null source leaves the dictionary empty.
            if (source == null)
            {
                return;
            }
            foreach (string key in source.Keys)
            {
                items[key] = source[key];
            }
        }

        public ICollection<string> Keys
        {
            // Returns a copy, so a caller can remove keys while looping over the result.
            get { return new List<string>(items.Keys); }
        }

        public string this[string key]
        {
            get { return items[key]; }
            set { items[key] = value ?? ""; }
        }

        public bool TryGet(string key, out string value)
        {
            return items.TryGetValue(key, out value);
        }

        public bool Contains(string key)
        {
            return items.ContainsKey(key);
        }

        public void Remove(string key)
        {
            // Removing a key that is not present does nothing.
            items.Remove(key);
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(items.Count);
            foreach (KeyValuePair<string, string> item in items)
            {
                writer.Write(item.Key);
                writer.Write(item.Value);
            }
        }

        public void ReadFrom(BinaryReader reader)
        {
            // Clearing first means no earlier entries survive; if a key appears twice in the
            // stream, the later value wins.
            items.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                items[key] = reader.ReadString();
            }
        }

        /// <summary>
        /// Measures what an IFlattenable writes, in the telegram byte layout.
        /// </summary>
        internal static int Measure(IXMETRA.IFlattenable flattenable)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
                flattenable.WriteTo(writer);
                writer.Flush();
                // Writes to a throwaway MemoryStream only to learn the length; the bytes
                // themselves are discarded.
                return (int)stream.Length;
            }
        }

        internal static bool Decode(IXMETRA.IFlattenable flattenable, Bytes bytes)
        {
            return flattenable.ReadFrom(new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC));
        }

        internal static Bytes Encode(IXMETRA.IFlattenable flattenable)
        {
            Bytes bytes = new Bytes();
            // Setting the capacity in advance means the buffer does not need to grow while WriteTo
            // runs.
            bytes.Capacity = Measure(flattenable);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC);
            flattenable.WriteTo(writer);
            return bytes;
        }
    }
}
