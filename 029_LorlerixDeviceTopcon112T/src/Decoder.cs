/*
 * Turns the receiver's byte stream into framed messages, one byte at a time. AddChar runs a state
 * machine that finds a start byte and reads a two-character identifier. It then either reads a
 * three-digit hex length and that many body bytes, or, for NMEA sentences starting "$G", reads up
 * to a CR LF pair. Bytes collect in one shared buffer along with the detected format. When AddChar
 * reports NewMessage or NewReply, the caller must call HasMessage and GetMessage before feeding
 * the next byte, because a following start byte empties the buffer. GetMessage trims header and
 * trailer by format and fills one reused Message instance.
 */
using System;
using System.Linq;
using System.Text;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using IXMETRA.IO;

namespace Lorlerix.Device.Topcon112T
{
    /// <summary>A decoder class</summary>
    /// <description>
    /// <para>1. NMEA formatted data collector.</para>
    /// <para>2. Decoder for the receiver's own messages and replies.</para>
    /// </description>
    public class Decoder
    {
        /// <summary>
        /// Result of feeding one byte: Searching while no frame start has been seen, Reading inside
        /// a frame, and the New values when a frame has just completed.
        /// </summary>
        public enum Return
        {
            Searching,
            Reading,
            Fail,
            NewMessage,
            NewFreeform,
            NewReply
        }

        /// <summary>
        /// Position inside the current frame, kept between calls to AddChar.
        /// </summary>
        public enum State
        {
            NoSync,
            ID2,
            Length,
            Body,
            Freeform,
            NMEA
        }

        public enum CRC16
        {
            WIDTH = 16,
            POLY = 0x1021,   // CCITT pol
            BYTE_BITS = 8,
            TABLE_SIZE = 256,

            // The most significant bit of a  word.
            MSB_MASK = 0x8000
        }

        #region Constant values
        /// <summary>
        /// Largest buffer length. The biggest accepted body, 0xFFA (4090) bytes, plus the 5-byte
        /// header fills it exactly, so a valid framed message never reaches this limit.
        /// </summary>
        private const int BUFSIZE = 4095;
        #endregion

        #region Variables
        private State state;
        private DateTime when;
        /// <summary>
        /// Body bytes still expected, loaded from the header length and counted down in Body state.
        /// </summary>
        private int toCome;

        /// <summary>
        /// Holds the whole current frame, header included; GetMessageBody relies on the fixed
        /// offsets of that header.
        /// </summary>
        private Bytes buffer = new Bytes();
        /// <summary>
        /// Format chosen from the identifier; it decides how the frame ends and how GetMessageBody
        /// trims it.
        /// </summary>
        private Message.Format format;

        private int[] table = new int[((int)CRC16.TABLE_SIZE)];
        /// <summary>
        /// Single Message object filled by GetMessage and returned on every call, so a returned
        /// message changes when the next one is read.
        /// </summary>
        private Message msg = new Message();

        bool CRC16TableSuccess = Int32.TryParse(CRC16.TABLE_SIZE.ToString(), out tmp);
        static int tmp = -1;

        #endregion

        #region Constructors, Destructors
        public Decoder()
        {
            this.buffer.Reserve(BUFSIZE);
            this.Reset();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Drops any partial frame and goes back to searching; always returns Fail.
        /// </summary>
        public Return Reset()
        {
            // Removes all of the elements from this set of bytes.

            this.buffer.Empty();

            this.when = DateTime.Now;

            this.state = State.NoSync;
            format = Message.Format.Unknown;
            this.toCome = 0;

            return Return.Fail;
        }

        /// <summary>
        /// Consumes one byte and advances the state machine; the result tells the caller whether a
        /// complete frame is now in the buffer. _when is recorded only when a new frame starts.
        /// </summary>
        public Return AddChar(byte ch, DateTime _when)
        {
            Return result = Return.Searching;
            // Forces a resync if a frame has run on too long, for example an NMEA line with no CR
            // LF; the current byte is then examined as a possible start byte.
            if (this.buffer.Length >= BUFSIZE)
            {  // Not needed normally

                this.state = State.NoSync;
            }

            switch (this.state)
            {
                case State.NoSync:
                {
                    // Any byte from '0' to '~', or '$', can start a frame; all other bytes are
                    // skipped.
                    if (this.IsStandardTag(ch) || this.IsDollar(ch))
                    {
                        buffer.Empty();
                        buffer.Add(ch);
                        this.state = State.ID2;
                        this.when = _when;
                        result = Return.Reading;
                    }
                    else
                    {
                        this.state = State.NoSync;
                        result = Return.Searching;
                    }
                    break;
                }
                case State.ID2:
                {
                    // '$' is below '0', so as a second character it is rejected and causes a
                    // resync.
                    if (this.IsStandardTag(ch))
                    {
                        buffer.Add(ch);
                        this.state = State.Length;
                        result = Return.Reading;

                        Bytes tmpIdent = new Bytes();
                        tmpIdent.Add(buffer[0]);
                        tmpIdent.Add(buffer[1]);

                        // NMEA sentences are recognised only by the "$G" prefix; other pairs are
                        // looked up in the shared type list.
                        if (tmpIdent[0] == '$' && tmpIdent[1] == 'G')
                        {
                            this.state = State.NMEA;
                            format = Message.Format.NMEA;
                        }
                        else
                        {
                            format = Message.Types.GetFormat(tmpIdent.DirectString());
                        }

                        // An unknown pair is not thrown away whole: its second byte is kept as the
                        // new first byte, so a frame starting one byte later is still found.
                        // Example: bytes 'x','S','I' give unknown "xS", then 'I' completes "SI".
                        if (format == Message.Format.Unknown)
                        {
                            this.state = State.ID2;
                            buffer.Empty();
                            buffer.Add(tmpIdent[1]);
                        }
                    }
                    else
                    {
                        this.state = State.NoSync;
                    }

                    break;
                }
                case State.Length:
                {
                    // The length is three hex characters after the identifier; '{' and '}' are
                    // accepted here but AsciiHexToInt skips them, so they add no digit.
                    if (this.IsUpperHex(ch))
                    {
                        buffer.Add(ch);
                        result = Return.Reading;
                        // The header is 2 identifier bytes plus 3 length bytes. Example: "SI00A"
                        // gives toCome = 10, so the frame ends after 10 more bytes, 15 in total.
                        if (this.buffer.Length == 3 + 2)
                        {
                            this.toCome = this.AsciiHexToInt(this.buffer.Data, 2, 3);
                            // A length of zero or above 0xFFA ends the frame at once; a Reply
                            // header is then still reported as a reply holding only its 5 header
                            // bytes.
                            if (this.toCome <= 0 || this.toCome > 0xFFA)
                            {
                                this.state = State.NoSync;

                                // Reply message can have longer length.

                                result = format == Message.Format.Reply ? Return.NewReply : Return.Fail;
                            }
                            else
                            {
                                this.state = State.Body;
                            }
                        }
                    }
                    else
                    {
                        this.state = State.NoSync;
                    }

                    break;
                }
                case State.Body:
                {
                    buffer.Add(ch);

                    // The frame completes exactly when the counted-down length reaches zero; no
                    // trailer is checked here.
                    if (--this.toCome == 0)
                    {
                        this.state = State.NoSync;
                        result = format == Message.Format.Reply ? Return.NewReply : (format == Message.Format.Unknown ? Return.Fail : Return.NewMessage);
                    }
                    else
                    {
                        result = Return.Reading;
                    }
                    break;
                }
                case State.NMEA:
                {
                    buffer.Add(ch);

                    // In NMEA state the buffer already has at least three bytes, so looking back
                    // one byte stays in range; the frame ends at the first CR LF.
                    if (ch == '\n' && buffer[buffer.Length - 2] == '\r')
                    {
                        this.state = State.NoSync;
                        result = format == Message.Format.Unknown ? Return.Fail : Return.NewMessage;
                    }
                    else
                    {
                        result = Return.Reading;
                    }
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a new array holding str from offset to its end; when offset is at or past the
        /// end, the original array itself is returned.
        /// </summary>
        private byte[] GetSubString(byte[] str, int offset)
        {
            int length;

            if (offset < str.Length)
            {
                length = str.Length - offset;
            }
            else
            {
                return str;
            }

            byte[] _str = new byte[length];

            for (int i = 0; i < str.Length - offset; i++)
            {
                _str[i] = str[i + offset];
            }

            return _str;
        }

        private bool IsStandardTag(byte ch)
        {
            return ('0' <= ch && ch <= '~');
        }

        private bool IsUpperHex(byte ch)
        {
            return (('0' <= ch && ch <= '9') || ('A' <= ch && ch <= 'F') || ch == '{' || ch == '}');
        }

        private bool IsDollar(byte ch)
        {
            return ch == '$';
        }

        /// <summary>Convert buffer to integer number treating the buffer as Hexadeciaml format.</summary>
        private int AsciiHexToInt(byte[] buf, int offset, int numChar)
        {
            // Collects only hex digits from the range and parses them base 16; a '-' is kept only
            // at index 0 of the array. If no digit is found the result is 0, which the Length
            // state treats as invalid.
            StringBuilder str = new StringBuilder();

            for (int i = offset; i < offset + numChar; i++)
            {
                char x = (char)buf[i];
                if ((x >= '0' && x <= '9') || (i == 0 && x == '-') || (x >= 'a' && x <= 'f') || (x >= 'A' && x <= 'F'))
                {
                    str.Append(x);
                }
            }
            if (str.Length == 0)
            {
                return 0;
            }
            return Convert.ToInt32(str.ToString(), 16);
        }

        /// <summary>
        /// Returns true whenever the buffer holds bytes, since every declared Format value is
        /// listed; only a value outside the enum gives false.
        /// </summary>
        public bool HasMessage()
        {
            if (this.buffer.IsEmpty)
            {
                return false;
            }

            switch (format)
            {
                case Message.Format.Ascii:
                case Message.Format.Binary:
                case Message.Format.Reply:
                case Message.Format.Compressed:
                case Message.Format.NMEA:
                case Message.Format.Unknown:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the two-character identifier, skipping a leading '$': "$GPGGA" gives "GP" and
        /// "SI00A..." gives "SI". The type comes from the shared type list, and is Unknown with a
        /// generated description when the identifier is absent.
        /// </summary>
        public Message GetMessage()
        {
            Bytes tmpBuffer = new Bytes();
            if (this.buffer[0] == '$')
            {
                tmpBuffer.Add(this.buffer[1]);
                tmpBuffer.Add(this.buffer[2]);
            }
            else
            {
                tmpBuffer.Add(this.buffer[0]);
                tmpBuffer.Add(this.buffer[1]);
            }
            this.msg.SetType(Message.Types.GetType(tmpBuffer.DirectString()));

            this.GetMessageBody();

            return this.msg;
        }

        /// <summary>
        /// Copies the body into msg, dropping the 5-byte header and a trailer whose size depends on
        /// the format: 1 byte for Binary, 2 for Compressed, 3 for Ascii, none for Reply. NMEA keeps
        /// the whole sentence including '$' and drops only CR LF. Example: a 15-byte Binary frame
        /// yields 9 data bytes.
        /// </summary>
        public void GetMessageBody()
        {
            switch (format)
            {
                case Message.Format.Binary:
                    {
                        this.msg.SetData(this.GetSubString(buffer.Data, 5), buffer.Length - 6);
                        break;
                    }
                case Message.Format.Compressed:
                    {
                        this.msg.SetData(this.GetSubString(buffer.Data, 5), buffer.Length - 7);
                        break;
                    }
                case Message.Format.Ascii:
                    {
                        this.msg.SetData(this.GetSubString(buffer.Data, 5), buffer.Length - 8);
                        break;
                    }
                case Message.Format.NMEA:
                    {
                        this.msg.SetData(buffer.Data, buffer.Length - 2);
                        break;
                    }
                case Message.Format.Reply:
                case Message.Format.Unknown:
                    {
                        this.msg.SetData(this.GetSubString(buffer.Data, 5), buffer.Length - 5);
                        break;
                    }
            }
        }
        #endregion
    }
}
