/*
 * Holds one logged event, with time, type, description, source, parameter and optional
 * config-change and subsystem-error records, and turns it into bytes and back. Every constructor
 * ends in Set; ReadFrom and WriteTo share one byte layout, and Encode and Decode wrap them around
 * a Bytes buffer in PC byte order.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    public delegate void EventReportHandler(IEventReport report);

    /// <summary>
    /// A plain event report. Without a source the report carries TheApp, the name of the program
    /// that raised it; without a time it takes the event log's clock.
    /// </summary>
    public class EventReport : IEventReport
    {
        /// <summary>
        /// Read when a report is built, so changing it later leaves earlier reports with the old
        /// source.
        /// </summary>
        public static string TheApp = string.Empty;

        public EventReport()
        {
            Set(string.Empty, DateTime.MinValue, EventType.Unknown, string.Empty, string.Empty, null);
        }
        public EventReport(string desc, EventType type)
            : this(desc, type, TheApp, string.Empty)
        { }
        public EventReport(string desc, EventType type, string param)
            : this(desc, type, TheApp, param)
        { }
        public EventReport(string desc, EventType type, string source, string param)
            : this(desc, EventLogger.TheEventLog.When, type, source, param, null)
        { }
        public EventReport(string desc, DateTime when, EventType type, string source, string param, string tag)
        {
            Set(desc, when, type, source, param, tag);
        }

        protected void Set(string desc, DateTime when, EventType type, string source, string param, string tag)
        {
            Desc = desc;
            When = when;
            Type = type;
            Source = source;
            Param = param;
            Tag = tag;
        }

        public string Desc { get; private set; }
        public DateTime When { get; private set; }
        public EventType Type { get; private set; }
        public string Source { get; private set; }
        /// <summary>
        /// Gives an empty string where Source is null, so callers need no null check.
        /// </summary>
        public string App { get { return Source ?? string.Empty; } }
        public string Param { get; private set; }
        /// <summary>
        /// Tag is neither written nor read back; ReadFrom passes the current Tag into Set, so
        /// decoding keeps whatever tag the object already had.
        /// </summary>
        public string Tag { get; set; }
        public IConfigChange ConfigChange { get; set; }
        public ISubsystemError SubsystemError { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", When, Type, Desc, Param);
        }

        #region IFlattenable Members

        public int BytesRequired
        {
            get
            {
                // 8 bytes for the ticks, 4 for the type and 1 for the flags byte, then each string
                // as its UTF-8 length plus 2. For Desc "Start" with empty Source and Param: 13 + 7
                // + 2 + 2 = 24, before any attached records.
                int bytes = 8 + 4 + 1;
                bytes += 2 + System.Text.Encoding.UTF8.GetByteCount(Desc ?? string.Empty);
                bytes += 2 + System.Text.Encoding.UTF8.GetByteCount(Source ?? string.Empty);
                bytes += 2 + System.Text.Encoding.UTF8.GetByteCount(Param ?? string.Empty);
                if (ConfigChange != null) bytes += ConfigChange.BytesRequired;
                if (SubsystemError != null) bytes += SubsystemError.BytesRequired;
                return bytes;
            }
        }

        public bool Decode(Bytes bytes)
        {
            Stream s = new BytesReader(bytes);
            // Encode uses the same ByteOrder.PC, so its output decodes here.
            OrderedBinaryReader reader = new OrderedBinaryReader(s, ByteOrder.PC);
            return ReadFrom(reader);
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            Stream s = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(s, ByteOrder.PC);
            WriteTo(writer);
            return bytes;
        }

        /// <summary>
        /// Layout: time (ticks), type, description, source, parameter, then a flags byte saying
        /// whether a config change (1) and a subsystem error (2) follow.
        /// </summary>
        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                DateTime when = new DateTime(reader.ReadInt64());
                EventType type = (EventType)reader.ReadInt32();
                Bytes desc = new Bytes();
                Bytes source = new Bytes();
                Bytes param = new Bytes();
                // If any string fails to read, this returns false before Set, leaving the report
                // unchanged.
                if (!desc.ReadFrom(reader) || !source.ReadFrom(reader) || !param.ReadFrom(reader))
                    return false;
                // Set runs before the flags byte is read, so a failure on the flags or a record
                // leaves the new text fields in place while ConfigChange and SubsystemError keep
                // their earlier values.
                Set(Text(desc), when, type, Text(source), Text(param), Tag);

                byte flags = reader.ReadByte();
                // Each record is built from the same reader and consumes the bytes after the
                // flags; with flags 3 the config change comes first, as WriteTo writes it.
                ConfigChange = (flags & 1) != 0 ? new ConfigChangeRecord(reader) : null;
                SubsystemError = (flags & 2) != 0 ? new SubsystemErrorRecord(reader) : null;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The strings are written as UTF-8 by Bytes(string), so they are read back the same way.
        /// </summary>
        static string Text(Bytes bytes)
        {
            // A null buffer falls back to an empty array, which gives an empty string while Length
            // is zero.
            return System.Text.Encoding.UTF8.GetString(bytes.GetData() ?? new byte[0], 0, bytes.Length);
        }

        public void WriteTo(BinaryWriter writer)
        {
            // Only the ticks are stored, so the DateTime kind is lost and ReadFrom rebuilds it as
            // unspecified.
            writer.Write(When.Ticks);
            writer.Write((int)Type);
            new Bytes(Desc).WriteTo(writer);
            new Bytes(Source).WriteTo(writer);
            new Bytes(Param).WriteTo(writer);
            byte flags = 0;
            if (ConfigChange != null) flags |= 1;
            if (SubsystemError != null) flags |= 2;
            writer.Write(flags);
            if (ConfigChange != null) ConfigChange.WriteTo(writer);
            if (SubsystemError != null) SubsystemError.WriteTo(writer);
        }

        #endregion
    }
}
