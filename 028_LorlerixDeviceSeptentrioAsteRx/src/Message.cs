using System;
using IXMETRA.IO;
using IXMETRA;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// Serves both as a received frame, where Data holds the payload, and as an outgoing request,
    /// where Encode builds the command text.
    /// </summary>
    public class Message : Lorlerix.API.GPSMessage
    {

        /// <summary>
        /// Shared by every message. When it is empty, PortKnown is false.
        /// </summary>
        public static string ControlPort;

        /// <summary>
        /// Used for data-port requests only when it is set. Otherwise requests fall back to the
        /// control port.
        /// </summary>
        public static string DataPort;

        public IXMETRA.IO.Bytes Data;

        public System.DateTime When;

        private bool forDataPort;

        private bool isQuery;

        private string type;

        private uint version;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Message()
            : this(string.Empty, true, true)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">Type of message, like NMEA etc.</param>
        /// <param name="isQuery">True if a query.</param>
        public Message(string type, bool isQuery)
            : this(type, isQuery, true)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_type">Type of message, like NMEA etc.</param>
        /// <param name="_isQuery">True if a query.</param>
        /// <param name="_forDataPort">True if the message is intended for the data port</param>
        public Message(string _type, bool _isQuery, bool _forDataPort)
        {
            type = _type;
            Data = null;
            isQuery = _isQuery;
            forDataPort = _forDataPort;
        }

        /// <summary>
        /// True if this is a query telegram
        /// </summary>
        public bool IsQuery
        {
            get
            {
                return isQuery;
            }
        }

        /// <summary>
        /// Used to get the message type
        /// </summary>
        /// <returns>Message type</returns>
        public string GetType()
        {
            return type;
        }

        /// <summary>
        /// Reset to initial values
        /// </summary>
        public void Reset()
        {
            type = string.Empty;
            // A reset message counts as a query, which matches the default constructor.
            isQuery = true;
            Data = null;
        }

        /// <summary>
        /// Set the message type
        /// </summary>
        /// <param name="_type">Type of message, like NMEA etc.</param>
        /// <param name="_isQuery">True if a query telegram is to be sent</param>
        public void SetType(string _type, bool _isQuery)
        {
            type = _type;
            isQuery = _isQuery;
        }


        /// <summary>
        /// Set the message type
        /// </summary>
        /// <param name="type">Type of message, like NMEA etc.</param>
        public void SetType(string type)
        {
            // A message whose type is set this way is never a query, so the block decoders will
            // accept it.
            SetType(type, false);
        }

        public uint Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }


        public void SetFreeform(IXMETRA.IO.Bytes buffer)
        {
            this.Data = buffer;
            this.SetType(FreeFormat.Type);
        }

        public void SetReply(IXMETRA.IO.Bytes buffer)
        {
            this.Data = buffer;
            this.SetType(Reply.Type);
        }

        /// <summary>
        /// Encodes the attributes of this message into the given 'Command' message
        /// </summary>
        public IXMETRA.IO.Bytes Encode()
        {
            IXMETRA.IO.Bytes command = new IXMETRA.IO.Bytes();
            // Reserves space ahead of time, since the command is built from several short pieces.
            command.Reserve(300);

            // Builds "exeSBFOnce,<port>,<type>\r\n", which asks for a single output of the block
            // named by type.
            command.Add("exeSBFOnce"); // the command
            command.Add(",");
            string port = Message.ControlPort;

            // if the reciever's data port is known, then use it
            if (forDataPort)
                if (!string.IsNullOrEmpty(Message.DataPort))
                    port = Message.DataPort;

            command.Add(port); // target stream
            command.Add(",");

            command.Add(type); // the requested data blocks/records

            // The CRLF ends the command line for the receiver.
            command.Add("\r\n");

            return command;
        }

        public IXMETRA.IO.OrderedBinaryReader Reader
        {
            get
            {
                return create_reader();
            }
        }

        /// <summary>
        /// Returns null when there is no payload, so callers must check the result before reading.
        /// </summary>
        private IXMETRA.IO.OrderedBinaryReader create_reader()
        {
            // this is the wrong way round... the constructor for the Reader should take stream, not the other
            // way round.
            if (Data == null)
                return null;

            // Every call creates a fresh reader that starts at offset 0.
            IXMETRA.IO.BytesReader stream = new IXMETRA.IO.BytesReader(Data);
            IXMETRA.IO.OrderedBinaryReader reader = new IXMETRA.IO.OrderedBinaryReader(stream, ByteOrder.PC);
            return reader;
        }

        public static bool PortKnown
        {
            get
            {
                return !string.IsNullOrEmpty(ControlPort);
            }
        }
    }
}
