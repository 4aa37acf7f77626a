using System;
using System.Text;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Work.Ashtech
{
    /// <summary>
    /// Decode Ashtech GPS messages
    /// (could be EuroPOS/Javad or other GPSRxDecoder type)
    /// </summary>
    public class Decoder : GPSRxDecoder
    {
        /// <summary>
        /// The numeric values do not follow the order of the states, so compare states by name and
        /// never by range.
        /// </summary>
        public enum State
        {
            VaryLen = 10,   // in varying bytes message body
            FixedLen = 9,   //   in fixed bytes message body
            WordSynch = 7,  // There's a new message header somewhere...
            BitSynch = 6,   // Know we're in a good message but not sure where to
            Synching = 5,   // Not yet synced, but maybe we can
            Freeform = 4,   // Not interested in marketing drivel
            ID2 = 1,        // 2nd ID character
            NoSynch = 0,    //Normal
            MessageType = 8,// Got the start of a message, 1st attempt
            Body = 3,       // Normal decode of message body
            Length = 2,     // Fixed length message, checking it makes sense
            Text = 11,      // We're opening a receiver text mode - could do anything
        }

        public enum Status
        {
            NewText = 1,    // decoded first three chars of a new text message
            NewNMEA = 0     // Decoded an NMEA message
        }

        // Set of objects that have different headers and message lengths
        public static MessageTypeList     Type;

        // Decode state
        private Int32         count;
        private Int32         iType;       // Current type being decoded
        private Int32         length;      // expected length of complete message
        private State         state;
        private Bytes         buffer;
        private Message       message;
        private Boolean       inRestart;
        private Status        retRestart;
        private StringBuilder restart;
        private String        name;

        // Text Utility Decoding
        private Bytes           textBuffer;
        private List<String>    textMsg;

        /// <summary>
        /// Create an Ashtech GPS stream(Only holds Bytes somewhere, typically) decoder engine
        /// </summary>
        public Decoder()
        {
            // Create basic message types
            if (Decoder.Type == null)
                Decoder.Type = new MessageTypeList();

            // Create buffers
            this.message = new Message();
            this.buffer  = new Bytes();

            this.restart          = new StringBuilder();
            this.textBuffer       = new Bytes();
            this.textMsg          = new List<String>();

            this.buffer.Capacity  = 300;
            this.restart.Capacity = 300;

            // Text messages we know about
            this.textMsg.Add("DATE");        // Ashtech receivers
            this.textMsg.Add("SER#");

            // Wake up
            this.Reset();
        }

        // Working...
        public void Reset()
        {
            this.message.Reset();
            this.buffer.Empty();
            this.restart.Remove(0, this.restart.Length);
            this.textBuffer.Reset();
            // Because we don't do pre-synch byte deletion for a text message, we think
            // we've already seen enough bytes when we test no-synch bytes
            this.textBuffer.Length  = 4; // start of a message

            // returns a bit later when there might be something worth reading
            this.state      = State.NoSynch;
            this.inRestart  = false;
            this.name       = String.Empty;
            this.count      = 0;
            this.iType      = -1;
            this.length     = 0;
        }

        /// <summary>
        /// Tried in a fixed order. A type that matches but fails SetFrom falls through to the later
        /// checks and ends as null, as does an unknown type.
        /// </summary>
        public override GPSInfo DecodeMessage(GPSMessage message)
        {
            Message m = message as Message;
            if (m == null)
                return null;
			if (m.GetType() == SAL.RxType)
            {
                SAL sal = new SAL();
                if (sal.SetFrom(m))
                    return sal;
            }

            if (m.GetType() == ALM.RxType)
            {
                ALM alm = new ALM();
                if (alm.SetFrom(m))
                    return alm;
            }

            if (m.GetType() == MSB.RxType)
            {
                MSB msb = new MSB();
                if (msb.SetFrom(m))
                    return msb;
            }


            if (m.GetType() == PBN.RxType)
            {
                PBN pbn = new PBN();
                if (pbn.SetFrom(m))
                    return pbn;
            }


			if (m.GetType() == MCA.RxType)
            {
                MCA u = new MCA();
                if (u.SetFrom(m))
                    return u;
            }

			return null;
        }

        public override GPSMessage GetMessage()
        {
            return this.message;
        }

        // Deal with Receiver Text Information messages
        private Boolean IsText()
        {
            // Throws if the buffer holds fewer than four characters. This is a substring test, so
            // a partial window inside "DATE" or "SER#" also counts.
            String full = this.textBuffer.DirectString().Substring(0, 4); // first four characters of buffer;
            foreach (String text in this.textMsg)
                if (text.IndexOf(full) > -1)
                    return true;
            return false;
        }

        // At least the first few characters match a possible text message
        private Boolean AnyHopeOfText()
        {
            Int32 count = this.textMsg.Count;
            for (Int32 i = 0; i < count; i++)
            {
                String s = this.textMsg[i];

                // First letter only matters
                if (s[0] == textBuffer[3])
                    return true;

                // Second letter only matters
                if (s[0] == textBuffer[2] && s[1] == textBuffer[3]) 
                    return true;

                // Third letter only matters
                if (s[0] == textBuffer[1] && s[1] == textBuffer[2] && s[2] == textBuffer[3])
                    return true;
            }
            return false;
        }

        //  FindRestart

        // Look for a new messages start +2 characters further on (assuming it went the
        // other way...)
        // end is the start of the <CR><LF> that just appeared (or might as well have)
        private Int32 FindRestart()
        {
            // Looks back 2 to 9 bytes from the expected length for CR LF and returns its offset
            // minus one. -1 means no terminator in that span.
            for (Int32 i = 2; i<10; i++)
            {
                // *R (*Q)<CR><LF>   We've reached the end of the current message
                if ((this.buffer[this.length-i-1] == 13) &&
                    (this.buffer[this.length-i]   == 10))
                    return i-1;
            }
            return -1;
        }

        private Boolean WordChecksumOK(Int32 end)
        {
            // An end of zero means there is no body to sum, so the check passes.
            if (end == 0)
                return true;

            Bytes test = new Bytes();
            test.Add(this.buffer);
            BytesReader r = new BytesReader(test);
            OrderedBinaryReader reader = new OrderedBinaryReader(r, ByteOrder.Unix);
            Boolean retVal;

            try
            {
                UInt16 checkSum = 0;
                UInt16 current;

                // Get everything until the check sum and add it up
                Int32 nmrBytes = (end / 2);
                for (Int32 i = 0; i < nmrBytes; i++)
                {
                    current = reader.ReadUShort();
                    checkSum += current;
                }

                // Read checksum word
                r.Position = end;
                current = reader.ReadUShort();
                retVal =  (checkSum == current) ? true : false;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return false;
            }
            finally
            {
                reader.Dispose();
            }
            return retVal;
        }

        private Boolean ByteChecksumOK(Int32 end)
        {
            // Create proper checksum by XORing whatever we have so far
            // starting from the start *R/*Q.
            Byte check = (Byte)this.buffer[end];
            Byte checkSum = 0;

            for (Int32 i = 0; i<end; i++)
            {
                checkSum = (Byte)(checkSum ^ this.buffer[i]);
            }

            return (check == checkSum) ? true : false;
        }

        // $GPGGA,hhmmss.ss,IIII.III,N,GGGGG.G,E,F,SS,PPPP.P,HHHHU*CK
        // $GPRMC,hhmmss.ss,A,llll.ll,a,yyyyy.yy,a,x.x,x.x,ddmmyy,x.x,a*hh
        // $GPGSV,1,1,1,2,00,0,0,0,23,0,0,0,25,55,204,18,31*69
        // $PASHR,UBL,,,,,,,,,,,,,*4E
        private Boolean NMEAChecksumOK()
        {
            Int32 length = this.buffer.Length;
            if (length < 10)
                return false;  // Not a complete NMEA sentence
            // Expects the frame to end in "*HH\r\n", with '*' exactly five bytes from the end.
            Int32 start = length-5;
            if (this.buffer[start] != '*')
                return true;   // Not a complete NMEA sentence, but we can't tell yet

            Byte c = 0, checkSum= 0;
            // Starts at 1, so the leading '$' is left out of the NMEA XOR.
            for (Int32 i = 1; i < start; i++)
            {
                c = (Byte)(c ^ this.buffer[i]);
            }
            checkSum = c;

            // Create hex ascii of two digit check sum
            if (this.buffer[start+1] != this.HexChar((Byte)(checkSum >> 4)))
                return false;
            if (this.buffer[start+2] != this.HexChar((Byte)(checkSum)))
                return false;

            return true;
        }

        /// <summary>
        /// Gives uppercase hex only, so a lowercase checksum in a sentence fails to match.
        /// </summary>
        private SByte HexChar(Byte nibble)
        {
            Byte n = (Byte)(nibble & 0x0F);
            if (n > 9)
              return (SByte)((n-10)+65);
            else
              return (SByte)(n+48);
        }

        // Decode a NMEA message (start symbol is a $)
        private Boolean IsNMEAChar(SByte c)
        {
            // Printable ASCII and CR or LF are allowed; every other byte is not NMEA text.
            if (c < 32 || c > 126)
              if ((c != 13) && (c != 10))
                return false;

            return true;
        }
    }
}
