using IXMETRA.IO;

namespace Lorlerix.API
{
    /// <summary>
    /// Splits a receiver's byte stream into messages, one byte at a time through AddChar, or a
    /// block at a time where IsBlock is true, and turns complete messages into GPSInfo.
    /// </summary>
    public abstract class GPSRxDecoder
    {
        /// <summary>
        /// What AddChar made of the byte. Receivers' parsers name the same four outcomes
        /// differently, so each has its aliases:
        /// Complete: a whole message ends with this byte (GetMessage returns it);
        /// InProgress: the byte belongs to a message not yet complete;
        /// Rejected: the byte is outside any message, still searching for a start;
        /// Invalid: the message being built turned out bad and is dropped.
        /// </summary>
        public enum Status
        {
            Complete,
            InProgress,
            Rejected,
            Invalid,

            OK = Complete,
            MESSAGE_RXD = Complete,
            DECODER_COMPLETE = Complete,

            Unknown = InProgress,
            SYNCHED = InProgress,
            DECODER_INCOMPLETE = InProgress,

            Searching = Rejected,
            NOT_SYNCHED = Rejected,
            DECODER_SLIP = Rejected,

            Bad = Invalid,
            ERROR = Invalid,
            DECODER_GARBAGE = Invalid,
        }

        /// <summary>
        /// Called once before the first byte.
        /// </summary>
        public virtual void Initialise()
        {
        }

        /// <summary>
        /// Called periodically for anything that needs regular service.
        /// </summary>
        public virtual void Cycle()
        {
        }

        /// <summary>
        /// A decoder that does not work byte by byte rejects every byte.
        /// </summary>
        public virtual Status AddChar(sbyte ch)
        {
            return Status.Rejected;
        }

        /// <summary>
        /// True for a decoder that takes whole blocks through AddBlock instead of bytes.
        /// </summary>
        public virtual bool IsBlock()
        {
            return false;
        }

        public virtual void AddBlock(Bytes bytes)
        {
        }

        /// <summary>
        /// The message completed by the last AddChar that returned Complete.
        /// </summary>
        public abstract GPSMessage GetMessage();

        /// <summary>
        /// The information in a message, or null when it holds none this decoder knows.
        /// </summary>
        public abstract GPSInfo DecodeMessage(GPSMessage message);
    }
}
