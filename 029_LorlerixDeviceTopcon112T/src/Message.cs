/*
 * Represents one decoded receiver frame as an identifier type plus a byte payload, and keeps the
 * static table that maps two-character identifiers to a format and description. The decoder looks
 * up formats and types in Types while framing, then fills a Message with SetType and SetData.
 * Consumers read the identifier, description and bytes back. An identifier that is not in the
 * table produces a fresh Unknown type rather than a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using IXMETRA.IO;

namespace Lorlerix.Device.Topcon112T
{
    public class Message : IMessage
    {
        /// <summary>
        /// Tells the decoder how a frame is bounded and trimmed; Unknown also marks identifiers
        /// missing from the type list.
        /// </summary>
        public enum Format
        {
            Ascii,
            Binary,
            /// <summary>A reply to a command.</summary>
            Reply,
            Compressed,
            NMEA,
            Unknown
        }

        /// <summary>The message type.</summary>
        public class Type
        {
            /// <summary>
            /// Identifier, format and description of one message kind; list entries are created
            /// once in TypeList and handed out by reference.
            /// </summary>
            private String id;
            private Format format;
            private String desc;

            #region Constructors
            /// <summary>Constructor.</summary>
            public Type()
            {
                this.Reset();
            }

            /// <summary>Constructor.</summary>
            public Type(String id, Format format, String desc)
            {
                this.Set(id, format, desc);
            }
            #endregion

            #region Public methods
            /// <summary>Get format.</summary>
            public Format GetFormat()
            {
                return this.format;
            }

            /// <summary>Get description.</summary>
            public String GetDesc()
            {
                return this.desc;
            }

            /// <summary>Get id string.</summary>
            public String GetID()
            {
                return this.id;
            }

            /// <summary>Clear the type information.</summary>
            public void Reset()
            {
                this.id = null;
                this.format = Format.Unknown;
                this.desc = null;
            }
            #endregion

            #region Private methods
            /// <summary>Set type information.</summary>
            public void Set(String id, Format format, String desc)
            {
                this.id = id;
                this.format = format;

                this.SetDesc(desc); // 'desc' may be 'null'.
            }

            /// <summary>
            /// Uses the given text, otherwise builds one from id and format, for example 'xS'
            /// (Unknown).
            /// </summary>
            private void SetDesc(String desc)
            {
                if (desc != null)
                {
                    this.desc = desc;
                    return;
                }

                this.desc += "'";
                this.desc += this.id;
                this.desc += "' (";
                this.desc += this.GetFormatString(this.format);
                this.desc += ")";
            }

            /// <summary>Convert enum object to string.</summary>
            public String GetFormatString(Format format)
            {
                // Reply has no case of its own, so it maps to an empty string.
                switch (format)
                {
                    case Format.Binary:
                        return "Binary";
                    case Format.Ascii:
                        return "Ascii";
                    case Format.Compressed:
                        return "Compressed";
                    case Format.NMEA:
                        return "NMEA";
                    case Format.Unknown:
                        return "Unknown";
                    default:
                        return String.Empty;
                }
            }
            #endregion

            #region TypeList
            /// <summary>
            /// Ordered list of known message kinds, filled with twelve fixed entries; lookups scan
            /// it in order, so the first matching id wins.
            /// </summary>
            public class TypeList
            {
                private List<Type> type = new List<Type>();

                public TypeList()
                {
                    // These ids must match what the decoder reads from frame headers; the format
                    // set here decides how each frame is bounded and trimmed.
                    this.Add("rM", Message.Format.Compressed, "Raw Measuerments");
                    this.Add("SI", Message.Format.Binary, "Satellite Indices");
                    this.Add("PO", Message.Format.Binary, "Cartesian Position");
                    this.Add("DP", Message.Format.Binary, "Dilution of Precision");
                    this.Add("ER", Message.Format.Binary, "Error");
                    this.Add("RE", Message.Format.Reply, "Reply");
                    this.Add("GS", Message.Format.Ascii, "GPS SV Status");
                    this.Add("NS", Message.Format.Ascii, "GLONASS SV Status");
                    this.Add("MS", Message.Format.Ascii, "RTCM status Format");
                    this.Add("GN", Message.Format.NMEA, "GNSS NMEA");
                    this.Add("GP", Message.Format.NMEA, "GPS NMEA");
                    this.Add("GL", Message.Format.NMEA, "GLONASS NMEA");
                }

                #region Public methods
                /// <summary>Number of available types, returns an integer.</summary>
                public int NmrType
                {
                    get
                    {
                        return this.type.Count;
                    }
                }

                /// <summary>Get type object.</summary>
                public Type GetType(int i)
                {
                    // Throws if i is outside 0..NmrType-1.
                    return this.type[i];
                }

                /// <summary>Add type infomation to type-list.</summary>
                public void Add(String id, Format format, String desc)
                {
                    this.type.Add(new Type(id, format, desc));
                }

                /// <summary>Get format.</summary>
                public Format GetFormat(String id)
                {
                    // Never fails for an unlisted id; it yields Unknown, which the decoder uses to
                    // resync.
                    return this.GetType(id).GetFormat();
                }

                /// <summary>Get type.</summary>
                public Type GetType(String id)
                {
                    int index = this.Find(id);

                    // A miss returns a new Type with a generated description; that Type is not
                    // added to the list.
                    if (index < 0)
                    {
                        return new Type(id, Format.Unknown, null);
                    }

                    return this.GetType(index);
                }
                #endregion

                #region Provate methods
                /// <summary>Find index by id.</summary>
                private int Find(String id)
                {
                    // Linear, case-sensitive comparison of ids; returns -1 when none matches.
                    for (int n = this.NmrType, i = 0; i < n; i++)
                    {
                        Type type = this.GetType(i);

                        if (String.Compare(type.id, id) == 0)
                        {
                            return i;
                        }
                    }
                    return -1;
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Shared by every decoder and message; built once when the Message class is initialised.
        /// </summary>
        public static Type.TypeList Types = new Type.TypeList();

        /// <summary>
        /// Starts as an empty Unknown type so Description works before SetType; GetIdent returns
        /// null until then.
        /// </summary>
        private Type type = new Type();
        private Bytes data = new Bytes();

        #region Constructors
        public Message()
        {
            // Set at construction; SetData and SetType leave it unchanged.
            this.TimeStamp = DateTime.Now;
        }
        #endregion

        #region Public methods
        public void SetType(Type _type)
        {
            this.type = _type;
        }

        public String GetIdent()
        {
            return this.type.GetID();
        }

        /// <summary>Set data from array.</summary>
        public void SetData(byte[] _data, int length)
        {
            // Replaces the payload rather than appending to it; only the first length bytes of
            // _data are taken.
            this.data.Reset();
            this.data.Add(_data, length);
        }

        public void Reset()
        {
            this.type = new Type();
            this.data.Reset();
        }
        #endregion

        #region Byte search methods
        /// <summary>Returns 'true' if there is a byte at offset.</summary>
        public bool IsByte(byte byteData, int offset)
        {
            // The result depends on the length alone, because a byte value is always within
            // 0..255. Example: with 9 data bytes, offsets 0..8 return true and 9 returns false.
            if (this.data.Length < offset + 1)
            {
                return false;
            }

            byte[] _data = this.data.GetData();
            if (_data[offset] < 0 || _data[offset] > 255)
            {
                return false;
            }

            return true;
        }

        /// <summary>Returns the specified byte at offset.</summary>
        public byte GetByte(int offset)
        {
            byte[] _data = this.data.GetData();
            // Returns 0 for an offset past the end, which callers cannot tell apart from a real
            // zero byte.
            if (this.data.Length < offset + 1 || _data[offset] < 0 || _data[offset] > 255)
            {
                return 0;
            }
            return _data[offset];
        }
        #endregion

        #region Accessor methods
        public Bytes Content
        {
            get
            {
                return this.data;
            }
        }


        /// <summary>
        /// Falls back to the generated "'id' (format)" text for ids missing from the type list.
        /// </summary>
        public String Description
        {
            get
            {
                return this.type.GetDesc();
            }
        }

        public DateTime TimeStamp { get; private set; }
        #endregion
    }
}
