/*
 * Carries one typed message: a type string, a query flag, raw Data, a timestamp, week and tow
 * values, and a version. Parsers read Data through Reader. Encode turns the type into a one-line
 * text command aimed at the static ControlPort or DataPort. Both port strings are shared by every
 * instance and must be set before Encode is used.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    public class Message : Lorlerix.API.GPSMessage
    {
        private bool forDataPort;

        /// <summary>
        /// Static, so setting either port affects every Message; PortKnown reports only whether
        /// ControlPort is non-empty.
        /// </summary>
        public static string ControlPort = null;
        public static string DataPort = null;

        public Bytes Data;
        bool isQuery;
        string type;
        public DateTime When;
        public ushort wnc;
        public uint tow;
        uint version;
        private String _rsvp;

        /// <summary>
        /// The default is an empty type, marked as a query and aimed at the data port.
        /// </summary>
        public Message() : this(string.Empty, true, true) { }

        public Message(string type, bool isQuery) : this(type, isQuery, true) { }

        public Message(string _type, bool _isQuery, bool _forDataPort) 
        {
            type = _type;
            Data = null;
            isQuery = _isQuery;
            forDataPort = _forDataPort;
        }

        public bool IsQuery { get { return isQuery; } }
        /// <summary>
        /// Hides object.GetType and returns the type string, which is what the info classes compare
        /// against their Type.
        /// </summary>
        public string GetType() { return type; }
        public void Reset()
        {
            type = string.Empty;
            isQuery = true;
            Data = null;
        }

        public void SetType(string _type, bool _isQuery)
        {
            type = _type;
            isQuery = _isQuery;
        }

        /// <summary>
        /// The one-argument form always marks the message as not a query, which the SetFrom methods
        /// require.
        /// </summary>
        public void SetType(string type)
        {
            SetType(type, false);
        }

        public void setWnc(ushort _wnc)
        {
            wnc = _wnc;
        }
        /// <summary>
        /// The cast keeps only the low 16 bits, so 70000 becomes 4464.
        /// </summary>
        public void setWnc(int wnc)
        {
            setWnc((ushort)wnc);
        }

        public void setTow(uint _tow)
        {
            tow = _tow;
        }
        /// <summary>
        /// Negative input wraps around: -1 becomes 4294967295.
        /// </summary>
        public void setTow(int tow)
        {
            setTow((uint)tow);
        }

        public uint Version
        {
            get { return version; }
            set { version = value; }
        }

        public void SetFreeform(Bytes buffer)
        {
            Data = buffer;
            SetType(FreeFormat.Type);
        }

        public void SetReply(Bytes buffer)
        {
            Data = buffer;
            SetType(Reply.Type);
        }

        public void SetCommand(Bytes buffer)
        {
            Data = buffer;
            SetType(Oem6Acknowledge.Type);
        }

        public Bytes Encode()
        {
            Bytes message = new Bytes();
            message.Reserve(300);
            message.Add("exeSBFOnce");
            message.Add(",");

            string s = ControlPort;

            // DataPort is used only when the message targets the data port and DataPort is
            // non-empty. For example, with DataPort "X" the output is "exeSBFOnce,X,GPSEphem\r\n".
            if (forDataPort && !string.IsNullOrEmpty(DataPort))
            {
                s = DataPort;
            }

            message.Add(s);
            message.Add(",");
            message.Add(type);
            message.Add("\r\n");

            return message;
        }

        public OrderedBinaryReader Reader { get { return CreateReader(); } }

        /// <summary>
        /// Each access to Reader builds a new reader that starts at the first byte of Data, and
        /// returns null when Data is null.
        /// </summary>
        OrderedBinaryReader CreateReader() {
            if (Data == null) return null;
            BytesReader br = new BytesReader(Data);
            return new OrderedBinaryReader(br, ByteOrder.PC);
        }

        public static bool PortKnown { get { return !string.IsNullOrEmpty(ControlPort); } }
    }
}
