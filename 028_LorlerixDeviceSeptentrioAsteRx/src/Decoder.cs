/*
 * Turns the receiver's byte stream into messages one character at a time, then into typed info
 * objects. AddChar runs a state machine over three framings. Binary blocks start with "$@" and
 * carry CRC, ID, length and body. Free-form text starts with "$P" and ends with
 * FreeFormTerminator. Replies start with "$R" and end with a port prompt. Each call returns
 * InProgress, Rejected, Invalid or Complete; after Complete, GetMessage hands out the Message, and
 * DecodeMessage picks a GPSInfo class by its type string and fills it through
 * ISeptentrioInfo.SetFrom. Reset puts every per-frame field back to its start value and runs after
 * each framing or checksum failure.
 */
using System;
using System.Text;
using IXMETRA;
using Lorlerix.API;
using IXMETRA.IO;
using System.Text.RegularExpressions;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class Decoder : GPSRxDecoder
    {
        /// <summary>
        /// Shared table of known block IDs; the ID state looks an incoming ID up here and copies
        /// the matching name into the message type.
        /// </summary>
        public static MessageTypeList Type;

        /// <summary>
        /// CCITT CRC used by ChecksumOK to check a binary frame against the CRC read from its
        /// header.
        /// </summary>
        private static CRC NonReverseCCITT;

        /// <summary>
        /// Upper bound both for the working buffer and for a declared body length; AddChar resets
        /// once the buffer has grown past it, and MaxMessageSize exposes it.
        /// </summary>
        private static int BUFSIZE;

        /// <summary>
        /// Byte order used to turn the two-byte CRC, ID and length header fields into numbers.
        /// </summary>
        private static ByteOrder PC;

        /// <summary>
        /// Compared one character at a time at index synchCount, as are the other two synch
        /// strings.
        /// </summary>
        private static string Synch;

        private static string FreeFormSynch;

        /// <summary>
        /// The byte sequence denoting the start of a 'Reply'-type message.
        /// </summary>
        private static string ReplySynch;

        /// <summary>
        /// We don't actually know the input stream in 'freeformat' is terminated by this string - but
        /// is expected to be after each record to make it (the freeformat) human-readable.
        /// </summary>
        private static string FreeFormTerminator;

        /// <summary>
        /// The binary path runs NoSynch, CRC, ID, Length, Body and back to NoSynch; FreeForm and
        /// Reply are entered from NoSynch and return to it.
        /// </summary>
        public enum State : int
        {
            /// <summary>
            /// Waiting for '$' and the second synch character that selects the framing.
            /// </summary>
            NoSynch,

            /// <summary>
            /// Reading the two CRC bytes, which land at buffer offsets 2 and 3.
            /// </summary>
            CRC,

            /// <summary>
            /// All bulleted messages in the PolaRx5 Profile Program Reference
            /// Guide for are sent in an interactive, human-readable form.
            /// </summary>
            FreeForm,

            /// <summary>
            /// Multiline messages -- of undefined length and string length.
            /// </summary>
            Reply,


            /// <summary>
            /// Reading the block ID word at buffer offsets 4 and 5.
            /// </summary>
            ID,

            /// <summary>
            /// Reading the total frame length at buffer offsets 6 and 7.
            /// </summary>
            Length,

            /// <summary>
            /// Counting down toCome body bytes until the frame can be checked.
            /// </summary>
            Body
        }

        /// <summary>
        /// Matches a port prompt of "COM", "DSK" or "USB", one digit and '&gt;', such as
        /// "COM1&gt;"; used to end replies and, through FindPrompt, by Reply.GetXML.
        /// </summary>
        private static System.Text.RegularExpressions.Regex rePromptMatch = null;

        private State state;

        /// <summary>
        /// Number of "$@" characters already matched; between calls it is 0 or 1.
        /// </summary>
        private Int32 synchCount;

        private Bytes buffer;

        private Message message;

        /// <summary>
        /// CRC value taken from the frame header, compared with the computed one in ChecksumOK.
        /// </summary>
        private UInt16 crc;

        /// <summary>
        /// Bytes still expected for the current field: 2 for each header field, the body length in
        /// Body.
        /// </summary>
        private Int32 toCome;

        /// <summary>
        /// Block number from the low 13 bits of the ID word.
        /// </summary>
        private Int32 id;

        /// <summary>
        /// Body length, meaning the header's length field minus the 8 header bytes.
        /// </summary>
        private Int32 length;

        static Decoder()
        {
            // Don't change NonReverseCCITT
            NonReverseCCITT = new CRC(CRC.CCITT, false, 0, false);

            rePromptMatch = null;

            BUFSIZE = 4538; // magic!
            PC = ByteOrder.PC;

            // These "types" will be enumerated in the list of string
            // files sent to the device when the service is configured.
            Type = new MessageTypeList();
            
            Synch = "$@"; // start of binary message
            FreeFormSynch = "$P"; // start of "freeform, human-readable" message
            ReplySynch = "$R"; // start of 'reply'-type message
            FreeFormTerminator = "#EoL\r\n";

            rePromptMatch = new Regex(@"(COM|DSK|USB)\d{1}\>");

            // These sentinels are what TypeHolder.IsValid treats as "not available" for each
            // element type; they exist only once this static constructor has run.
            TypeHolder<short>.Invalid = short.MinValue;
            TypeHolder<int>.Invalid = int.MinValue;
            TypeHolder<float>.Invalid = -2e+10f;
            TypeHolder<double>.Invalid = -2e+10;
        }

        public Decoder()
        {
            message = new Message();
            buffer = new Bytes();
            buffer.Capacity = BUFSIZE + 1;

            // Reset also clears message and buffer, which the constructor has just created.
            Reset(); // to make sure that the other vars have well defined values
        }

        public void Reset()
        {
            message.Reset();
            buffer.Empty();
            state = State.NoSynch;

            synchCount = 0;

            crc = 0;
            toCome = 0;
            id = 0;
            length = 0;
        }

        public override void Initialise()
        {
        }

        /// <summary>
        /// Called periodically so that anything that requires regular
        /// service can be carried out.
        /// </summary>
        public override void Cycle()
        {
        }

        /// <summary>
        /// The tests are independent ifs on the type string; a string matching none leaves info
        /// null, so null is returned. SetFrom runs only when the message is this assembly's Message
        /// and the info implements ISeptentrioInfo, and a false result makes the whole call return
        /// null.
        /// </summary>
        public override Lorlerix.API.GPSInfo DecodeMessage(GPSMessage _message)
        {
            GPSInfo info = null;

            string type = _message.GetType();
            
            // provide the mechanism to decode each of the message
            // types to which we are subscribed.
            if (type == Reply.Type)
            {
                info = new Reply();
            }

            if (type == FreeFormat.Type)
            {
                info = new FreeFormat();
            }

            if (type == RxTime.Type)
            {
                info = new RxTime();
            }

            if (type == GPSNav.Type)
                info = new GPSNav();
            if (type == GPSAlm.Type)
                info = new GPSAlm();

            if (type == PVTCartesian.Type)
                info = new PVTCartesian();

            if (type == PosCovCartesian.Type)
                info = new PosCovCartesian();
            if (type == PosCovGeodetic.Type)
                info = new PosCovGeodetic();

            if (type == PVTResiduals.Type)
                info = new PVTResiduals();

            if (type == DOP.Type)
                info = new DOP();

            if (type == RAIMStatistics.Type)
                info = new RAIMStatistics();

            if (type == EndOfPVT.Type)
                info = new EndOfPVT();

            // "Raw" is the name MessageTypeList gives to MeasEpoch's ID, so raw measurement blocks
            // decode as MeasEpoch.
            if (type == "Raw")
            {
                info = new MeasEpoch();
            }
            
            if (type == GloAlm.Type)
                info = new GloAlm();
            if (type == GloNav.Type)
                info = new GloNav();
            if (type == GPSIono.Type)
                info = new GPSIono();
            if (type == GPSUtc.Type)
                info = new GPSUtc();

            if(type == Unknown.Type)
                info = new Unknown();

            //
            // provisional types
            //
            if(type == "SatVisibility")
                info = new SatVisibility();

            if(type == "PVTSatCartesian")
                info = new PVTSatCartesian();

            if(type == "BaseVectorCart")
                info = new BaseVectorCart();

            if (info != null)
            {
                // hackish and dangerous, but effective for most of the cases.
                Message m = _message as Message;
                ISeptentrioInfo iinfo = info as ISeptentrioInfo;
                if (m != null && iinfo != null)
                    if (!iinfo.SetFrom(m))
                        return null;
            }
            return info;
        }

        public override Lorlerix.API.GPSRxDecoder.Status AddChar(sbyte _ch)
        {
            char ch = (char)_ch;
            // check out the buffer size invariant
            if (buffer.Length > BUFSIZE)
                this.Reset();

            int theType;
            UInt16 uvalue;
            switch (state)
            {
                case State.NoSynch:
                    // Need to check both normal and FreeFormat.
                    if ((byte)ch != Synch[synchCount])
                    {   // Check for start of freeformat
                        if ((byte)ch == FreeFormSynch[synchCount])
                        {
                            buffer.Add(ch);
                            state = State.FreeForm;
                            synchCount = 0;
                            message.When = DateTime.Now;
                            return GPSRxDecoder.Status.InProgress;

                        }
                        else if ((byte)ch == ReplySynch[synchCount])
                        {
                            buffer.Add(ch);
                            state = State.Reply;
                            synchCount = 0;
                            message.When = DateTime.Now;
                            return GPSRxDecoder.Status.InProgress;
                        }
                        else
                        {
                            // Any other character drops a half-matched "$" and starts the search
                            // again.
                            if (buffer.Length > 0)
                                buffer.Empty();
                            synchCount = 0;
                        }

                        return GPSRxDecoder.Status.Rejected;
                    }

                    synchCount++;
                    // The first synch character starts a new frame: the old buffer is cleared and
                    // the receive time stamped here.
                    if (synchCount == 1)
                    {
                        buffer.Empty();
                        message.When = DateTime.Now;
                    }

                    buffer.Add(ch);

                    if (synchCount < 2)
                        return GPSRxDecoder.Status.InProgress;

                    // Both synch bytes are now at buffer offsets 0 and 1, which fixes the header
                    // offsets used below.
                    state = State.CRC;
                    toCome = 2;
                    crc = 0;

                    synchCount = 0;

                    return GPSRxDecoder.Status.InProgress;

                case State.CRC:
                    if (toCome == 2)
                    {
                        buffer.Add(ch);
                        toCome--;
                        return GPSRxDecoder.Status.InProgress;
                    }

                    buffer.Add(ch);
                    // Only after the second CRC byte is stored can offsets 2 and 3 be read.
                    crc = PC.GetUShort(new byte[] { buffer[2], buffer[3] });

                    state = State.ID;
                    toCome = 2;
                    id = 0;

                    return GPSRxDecoder.Status.InProgress;

                case State.ID:
                    if (toCome == 2)
                    {
                        buffer.Add(ch);
                        toCome--;
                    }
                    else
                    {
                        buffer.Add(ch);
                        // The ID word packs a 13-bit block number and a 3-bit version; for example
                        // 0x2FA4 gives id 0x2FA4 & 0x1FFF = 4004 and version (0x2FA4 & 0xE000) >>
                        // 13 = 1.
                        uvalue = PC.GetUShort(new byte[] { buffer[4], buffer[5] });

                        id = uvalue & ((1 << 13) - 1);
                        theType = Type.Find(id);

                        // A negative index from Find drops the frame as Invalid.
                        if (theType < 0)
                        {
                            this.Reset();
                            return GPSRxDecoder.Status.Invalid;
                        }

                        message.SetType(Type[theType].Name);
                        message.Version = (uint)((uvalue & (7 << 13)) >> 13);

                        state = State.Length;
                        toCome = 2;
                        length = 0;
                    }
                    return GPSRxDecoder.Status.InProgress;

                case State.Length:
                    if (toCome == 2)
                    {
                        buffer.Add(ch);
                        toCome--;
                    }
                    else
                    {
                        buffer.Add(ch);
                        uvalue = PC.GetUShort(new byte[] { buffer[6], buffer[7] });

                        // The length field counts the 8 header bytes too; a field of 80 leaves 72
                        // body bytes to read.
                        length = (int)uvalue;
                        length = length - 8;

                        // Values below 8 or a body larger than BUFSIZE are rejected before any
                        // body byte is read.
                        if ((length < 0) || (length > BUFSIZE))
                        {
                            this.Reset();
                            return GPSRxDecoder.Status.Invalid;
                        }

                        state = State.Body;
                        toCome = length;
                    }
                    return GPSRxDecoder.Status.InProgress;

                case State.Body:
                    buffer.Add(ch);

                    toCome--;
                    if (toCome == 0)
                    {
                        // The CRC is checked only once the full body has arrived, so a corrupt
                        // frame costs its full length before it is dropped.
                        if (!IsValid())
                        {
                            this.Reset();
                            return GPSRxDecoder.Status.Invalid;
                        }

                        // Dropping the 8 header bytes leaves only the body in Data, which is where
                        // the SetFrom readers start reading.
                        buffer.RemoveFront(8);
                        state = State.NoSynch;

                        message.Data = buffer;

                        return GPSRxDecoder.Status.Complete;
                    }

                    return GPSRxDecoder.Status.InProgress;

                case State.FreeForm:
                    // Free-form text is collected until the buffer ends with the terminator.
                    buffer.Add(ch);
                    if (IsFreeFormatComplete())
                    {
                        state = State.NoSynch;
                        // id is set so that it names the kind of message just completed, the same
                        // as for a binary block.
                        id = FreeFormat.Ident;
                        message.SetFreeform(buffer);
                        return GPSRxDecoder.Status.Complete;
                    }
                    return GPSRxDecoder.Status.InProgress;

                case State.Reply:
                    // Reply text is collected until the buffer ends with a port prompt.
                    buffer.Add(ch);
                    if (IsReplyComplete())
                    {
                        state = State.NoSynch;
                        id = Reply.Ident;
                        message.SetReply(buffer);
                        return GPSRxDecoder.Status.Complete;
                    }
                    return GPSRxDecoder.Status.InProgress;
            }

            return GPSRxDecoder.Status.Rejected;
        }

        /// <summary>
        /// Shared with Reply.GetXML so both use the same prompt pattern.
        /// </summary>
        public static Match FindPrompt(string text)
        {
            return rePromptMatch.Match(text);
        }

        /// <summary>
        /// Returns the decoder's own Message object; its contents change with the next frame and
        /// with Reset.
        /// </summary>
        public override GPSMessage GetMessage()
        {
            return message;
        }

        private bool IsValid()
        {
            int n = buffer.Length;
            // An empty buffer fails before the CRC is computed.
            if (n == 0)
                return false; // just in case

            return ChecksumOK();
        }

        private bool ChecksumOK()
        {
            try
            {
                // The CRC is computed from offset 4, the ID field, so the synch and CRC bytes stay
                // out of their own check; any exception from Calculate counts as a mismatch.
                UInt16 check = NonReverseCCITT.Calculate(this.buffer, 4, length + 8);
                return (check == crc);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Compares the last six buffer bytes with "#EoL\r\n" from the end backwards: buffer[end]
        /// with '\n', buffer[end-1] with '\r', and so on. At least six bytes are needed, hence the
        /// end &lt; 5 test.
        /// </summary>
        private bool IsFreeFormatComplete()
        {
            // the decoder is aware of a *specific* string of (6) characters that are parsed as a terminator
            // to the record.
            int end = buffer.Length - 1;

            if (end < 5)
                return false;

            for (int i = 0; i < 6; i++)
            {
                // look at the string template
                if (buffer[end - i] != FreeFormTerminator[5 - i])
                    return false;
            }

            // It is the end of the messages being decoded
            return true;
        }


        private bool IsReplyComplete()
        {
            // The cheap last-byte test on '>' runs first; the regex only runs on the final five
            // bytes, enough for a prompt such as "COM1>".
            if (buffer.Length <= 5 || buffer[buffer.Length - 1] != '>')
                return false;

            string tmp = System.Text.Encoding.ASCII.GetString(buffer.Data, buffer.Length - 5, 5);
            var m = FindPrompt(tmp);
            return m.Success;
        }

        /// <summary>
        /// Largest frame or body size the decoder accepts.
        /// </summary>
        public static int MaxMessageSize
        {
            get { return BUFSIZE; }
        }
    }
}
