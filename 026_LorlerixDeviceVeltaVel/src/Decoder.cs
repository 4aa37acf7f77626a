/*
 * Splits a receiver byte stream into binary log frames and text command replies, then turns frames
 * into typed info objects. AddChar takes one byte per call and drives a state machine. NoSynch
 * watches for either the three-byte binary sync or the reply byte sequence. After sync, each
 * header byte is copied into the buffer while the id, body length, week and milliseconds are
 * stored on the message. Body collects the payload plus four CRC bytes, checks the CRC, strips
 * header and CRC and returns MESSAGE_RXD. GetMessage exposes that message, and DecodeMessage picks
 * an info class by type name and fills it through SetFrom.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Decodes the VeltaVel binary logs and command replies
    /// from the receiver byte stream.
    /// </summary>

    public class Decoder : GPSRxDecoder
    {
        #region Public Types

        /// <summary>
        /// This enumerated type keeps track of the state of processing of
        /// individual bytes as we go.
        /// </summary>
        public enum State
        {
            FreeForm,
            CommandSynch,
            Acknowledge,
            NoSynch,
            HdrLen,
            MsgID,
            MsgType,
            PortAddress,
            MsgLen,
            Sequence,
            IdleTime,
            TimeStatus,
            Week,
            ms,
            ReceiverStatus,
            Reserved,
            ReceiverSWV,
            Body,
            CRC
        };
        #endregion

        #region Public Fields

        /// <summary>
        /// Table of message types; the MsgID state looks a numeric id up here and stores the
        /// matching name on the message, which DecodeMessage later compares.
        /// </summary>
        public static MessageTypeList Type;

        #endregion

        #region Private Members

        /// <summary>
        /// Current position within a frame; Reset and every completed frame or reply put it back to
        /// NoSynch.
        /// </summary>
        private Decoder.State state;
        /// <summary>
        /// Index of the next expected byte in Synch while hunting for a binary frame.
        /// </summary>
        private byte synchCount;
        /// <summary>
        /// Index of the next expected byte in responseSynch while matching a text reply.
        /// </summary>
        private byte  cmdCount;
        /// <summary>
        /// Holds the sync bytes, header, body and CRC of the frame in progress, or the bytes of a
        /// text reply; header fields are read back from it at fixed offsets.
        /// </summary>
        private Bytes buffer;
        private Message message;
        private uint crc;
        /// <summary>
        /// Bytes still expected for the current multi-byte field, or for body plus CRC once in
        /// Body.
        /// </summary>
        private ushort toCome;
        private int id;
        /// <summary>
        /// Holds the header-length byte first and is then overwritten by the two-byte body length,
        /// which is the value Body relies on.
        /// </summary>
        private ushort length;

        #endregion

        #region Private Static

        /// <summary>
        /// AddChar resets the decoder once the buffer grows past this many bytes.
        /// </summary>
        private static int BUFSIZE				 = 4538;// Enough for a decent lump of GPSiNFO 
        /// <summary>
        /// Byte order used for every header field the decoder extracts.
        /// </summary>
        private static IXMETRA.ByteOrder PC=IXMETRA.ByteOrder.PC;
        /// <summary>
        /// Matched one byte at a time in NoSynch; the sync bytes stay in the buffer, so header
        /// offsets count from them.
        /// </summary>
        private static byte[] Synch;
        private static byte[] commandSynch;
        private static byte[] SaveCfg={0x53,0x41,0x56,0x45,0x43,0x4F,0x4E,0x46,0x49,0x47};
        /// <summary>
        /// Matched one byte at a time in NoSynch to recognise a text reply.
        /// </summary>
        private static byte[] responseSynch;
        private static byte[] errorSynch;
        //
        // A match works if it contains COMn]
        private static Regex rePromptMatch = null;
		/// <summary>
		/// 28 is the sum of the header fields AddChar walks: 3 sync, 1 header length, 2 id, 1 type,
		/// 1 port, 2 length, 2 sequence, 1 idle, 1 time status, 2 week, 4 ms, 4 receiver status, 2
		/// reserved and 2 version bytes.
		/// </summary>
		private const int OEM6_HEADER_LEN = 28;//1-based index of payload start
        #endregion

        #region ctor
        /// <summary>
        /// Constructor 
        /// </summary>
        public Decoder()
            : base()
        {
            message = new Message();
            buffer = new Bytes();
            // One byte over BUFSIZE matches the overflow test in AddChar, which resets only after
            // the length exceeds BUFSIZE.
            buffer.Capacity = BUFSIZE + 1;
            Reset();
        }
		
        /// <summary>
        /// install message list
        /// </summary>
        static Decoder()
        {
			Synch			  = new byte[3]	{0xAA,0x44,0x12};
			commandSynch	  = new byte[3] {0x4C,0x4F,0x47};
			responseSynch	  = new byte[13]{0x0D,0x0A,0x3C,0x4F,0x4B,0x0D,0x0A,0x5B,0x43,0x4F,0x4D,0x31,0x5D};
			errorSynch		  = new byte[45]{0x0D,0x0A,0x3C,0x45,0x52,0x52,0x4F,0x52,0x3A,
											 0x52,0x65,0x71,0x75,0x65,0x73,0x74,0x65,0x64,
											 0x20,0x6C,0x6F,0x67,0x20,0x64,0x6F,0x65,0x73,
											 0x20,0x6E,0x6F,0x74,0x20,0x65,0x78,0x69,0x73,
											 0x74,0x0D,0x0A,0x5B,0x43,0x4F,0x4D,0x33,0x5D};//error message

			// Exactly one digit then a literal closing bracket; only the tail of a reply is tested
			// against it.
			rePromptMatch=new Regex("(COM|DSK|USB)\\d{1}]");
			Type=new MessageTypeList();			// Table of all message types
            // These sentinels are static and shared by every TypeHolder of the same type, so they
            // hold for all info classes once this constructor has run; before that Invalid is
            // default(T), zero. A float or double read as exactly -2e+10 then reports IsValid
            // false.
            TypeHolder<short>.Invalid	= short.MinValue;
            TypeHolder<int>.Invalid		= int.MinValue;
            TypeHolder<float>.Invalid	= -2e+10f;
            TypeHolder<double>.Invalid  = -2e+10;
		}
        #endregion

        #region Public Methods

        /// <summary>
        /// Reset 
        /// </summary>
        public void Reset()
        {
            // Returns to sync hunting with empty buffer and zeroed counters; called from the
            // constructor, on buffer overflow, on an out-of-range header length and on a failed
            // CRC.
            message.Reset();
            buffer.Empty();
            state = State.NoSynch;
            synchCount = 0;
            cmdCount = 0;
            crc = 0;
            toCome = 0;
            id = 0;
            length = 0;
        }
        /// <summary>
        /// Initialise 
        /// </summary>
        public override void Initialise()
        {
        }
        /// <summary>
        /// Periodic stuff
        /// </summary>
        public override void Cycle()
        {
        }
        /// <summary>
        /// This routine converts a simple GPSMessage into something
        /// usefull based on its message type.
        /// </summary>
        /// <param name="_message">The message to be converted</param>
        /// <returns>The converted version or null</returns>
        public override GPSInfo DecodeMessage(GPSMessage _message)
        {
            // Each test compares the name stored by the MsgID state; a name matching none of them
            // leaves info null, which is returned unchanged.
            GPSInfo info = null;
            string t = _message.GetType();
            if (t == BestXYZ.Type) info = new BestXYZ();
            if (t == DOP.Type) info = new DOP();
            if (t == ElevationCutoff.Type) info = new ElevationCutoff();
            if (t == FreeFormat.Type) info = new FreeFormat();
            if (t == GGAQuality.Type) info = new GGAQuality();
            if (t == GloAlmanac.Type) info = new GloAlmanac();
            if (t == GloRawEphem.Type) info = new GloRawEphem();
            if (t == GPSEphem.Type) info = new GPSEphem();
            if (t == GPSUtc.Type) info = new GPSUtc();
            if (t == Heading.Type) info = new Heading();
            if (t == HeadingOffset.Type) info = new HeadingOffset();
            if (t == IonUtc.Type) info = new IonUtc();
            if (t == LogList.Type) info = new LogList();
            if (t == NMEAFORMAT.Type) info = new NMEAFORMAT();
            if (t == Oem6Acknowledge.Type) info = new Oem6Acknowledge();
            if (t == PPPControl.Type) info = new PPPControl();
            if (t == PPPELEVMASK.Type) info = new PPPELEVMASK();
            if (t == PPSControl.Type) info = new PPSControl();
            if (t == PSRELEVMASK.Type) info = new PSRELEVMASK();
            if (t == PSRPOS.Type) info = new PSRPOS();
            if (t == Reply.Type) info = new Reply();
            if (t == RxVersion.Type) info = new RxVersion();
            if (t == RxTime.Type) info = new RxTime();
            if (t == "Range") info = new Range();
            if (t == "RangeCmp") info = new RangeCmp();
            if (t == "RangeCmp2") info = new RangeCmp2();
            if (t == RawAlm.Type) info = new RawAlm();
            if (t == SBASControl.Type) info = new SBASControl();
            if (t == "Raw") info = new TrackStat();
            if (t == Unknown.Type) info = new Unknown();
            if (t == ValidModel.Type) info = new ValidModel();
            if (t == LorlerixBestSolution.Type) info = new LorlerixBestSolution();
            if (t == LorlerixSolutions.Type) info = new LorlerixSolutions();
            if (t == LorlerixTrackStat.Type) info = new LorlerixTrackStat();
            // SetFrom runs only when the message is a Message and the info implements
            // IWelterexInfo; a false result discards the object and returns null, otherwise the
            // info is returned as it stands.
            if (info != null)
            {
                Message m = (_message as Message);
                IWelterexInfo i = (info as IWelterexInfo);
                if (m != null && i != null)
                {
                    if (!i.SetFrom(m)) return null;
                }
            }
            return info;
        }
        public override GPSRxDecoder.Status AddChar(sbyte _ch)
        {
            // The cast sign-extends: sbyte -100 becomes char 0xFF9C, so sync tests cast back to
            // byte (0x9C), while a negative input byte compared as char can never equal a
            // responseSynch entry.
            char ch = (char)_ch;
	        //
	        // look out for buffer overflow
	        if (buffer.Length > BUFSIZE) Reset();
	
	        switch (state)
            {
                /// -----------------
                /// Firstly we look for synch characters
                /// -----------------

                case State.NoSynch:                             // Start at square mext to synch
				   // A byte that does not continue the binary sync is tried against the text reply
				   // sequence instead.
				   if ((byte)ch != Synch[synchCount])
				   {
				      // OK, is it start of COM1]?
					  if (ch != responseSynch[cmdCount])
						 cmdCount = 0;
					  if (ch == responseSynch[cmdCount])
				      {
					     // The first reply byte discards whatever the buffer held.
					     if (cmdCount == 0)
						    buffer.Empty();
					     // yes, add char to buffer
					     buffer.Add(ch);      
					     // Only bytes matching responseSynch reach the buffer, so completion comes
					     // when the matched sequence ends in a bracketed prompt within its last 10
					     // bytes.
					     if (IsCommandComplete())		// End of message is COM1] or COM3]
					     {
					        // The reply text goes to the message through SetCommand with the
					        // acknowledge ident; state stays NoSynch so the next byte starts a
					        // fresh search.
					        state = State.NoSynch;
							cmdCount=0;
						    // change the message type
						    id = Oem6Acknowledge.Ident;
						    message.SetCommand(buffer);
						    return Status.MESSAGE_RXD;
					     }
					     // Next character
					     if (cmdCount < (responseSynch.Length-1))
						    cmdCount++;
					     else
						    cmdCount = 0;
					     return Status.NOT_SYNCHED;
				      }
				      // OK, not a command prompt so we assume that it is random mode.
					  synchCount = 0;
				      // The binary sync index was just reset, so a frame must restart from its
				      // first sync byte.
				      return Status.NOT_SYNCHED;
				   }
	
				   // We're synched on the start of a message
				   if ((++synchCount)==1)					// Keep track of the Timing
				   {
					  // The first sync byte empties the buffer and stamps the message with the
					  // local clock, so When marks the frame's start, not its completion.
					  buffer.Empty();
					  message.When=DateTime.Now;
				   }
				   buffer.Add(ch);
				   // Stays in NoSynch until all three sync bytes arrive in a row.
				   if (synchCount < (Synch.Length)) return Status.SYNCHED;
				   // Correctly synched so now move on to a message
				   state = State.HdrLen;
	               toCome=1;
	               length=0;
				   synchCount=0;
				   return Status.SYNCHED;

				/// -----------------
                /// HDR Length
                /// -----------------
			
	            case State.HdrLen:
                   buffer.Add(ch);
                   length=(byte)ch;
                   if (length<0 || length> BUFSIZE)
                   {
                       Reset();
						return Status.ERROR;
                   }

	               state = State.MsgID;
                   toCome=2;
                   return Status.SYNCHED;
				/// -----------------
                /// ID
                /// -----------------
			
	            case State.MsgID:
                   // Two-byte fields use toCome as a flag: 2 on the first byte, decremented, then
                   // the second byte completes the field.
                   if (toCome==2)
                   {
                      buffer.Add(ch);
                      toCome--;
                   }
                   else
                   {
                      buffer.Add(ch);
                      // Indices 4 and 5 hold the id because the buffer starts with the 3 sync
                      // bytes and the header-length byte.
                      byte[] idbits=new byte[2]{buffer[4],buffer[5]};
                      id=PC.GetUShort(idbits);
                      state = State.MsgType;
					  // The type name is set before the body arrives; DecodeMessage and each
					  // SetFrom compare against it.
					  int ix=Type.Find(id);
					  message.SetType(Type[ix].Name);	  
					  if (message.GetType()==Unknown.Type)
					  {
					  }
					  toCome=1;
                   }
                   return Status.SYNCHED;

	
				/// -----------------
                /// Type 
                /// -----------------
                case State.MsgType:
                   buffer.Add(ch);
                   state = State.PortAddress;
                   return Status.SYNCHED;

				/// -----------------
                /// PortAddress
                /// -----------------
                case State.PortAddress:
                   buffer.Add(ch);
                   toCome=2;
                   state = State.MsgLen;
                   return Status.SYNCHED;
				   
				/// -----------------
                /// Message Length 
                /// -----------------
                case State.MsgLen:
                   if (toCome==2)
                   {
                      buffer.Add(ch);
                      toCome--;
                   }
                   else
                   {
                      buffer.Add(ch);
                      byte[] lenbits=new byte[2]{buffer[8],buffer[9]};
                      // Body length from buffer indices 8 and 9, counting neither header nor CRC.
                      length=PC.GetUShort(lenbits);
                      state = State.Sequence;
                      toCome=2;
                   }
                   return Status.SYNCHED;
				/// -----------------
                /// Sequence No  
                /// -----------------
                case State.Sequence:
                   if (toCome==2)
                   {
                      buffer.Add(ch);
                      toCome--;
                   }
                   else
                   {
                      buffer.Add(ch);
                      state = State.IdleTime;
                      toCome=1;
                   }
                   return Status.SYNCHED;
				/// -----------------
                /// IdleTime  
                /// -----------------
                case State.IdleTime:
                   buffer.Add(ch);
                   toCome=1;
                   state = State.TimeStatus;
                   return Status.SYNCHED;

				/// -----------------
                /// Time Status  
                /// -----------------
                case State.TimeStatus:
                   buffer.Add(ch);
                   toCome=2;
                   state = State.Week;
                   return Status.SYNCHED;
				/// -----------------
                /// Week Number 
                /// -----------------
                case State.Week:
                   if (toCome==2)
                   {
                      buffer.Add(ch);
                      toCome--;
                   }
                   else
                   {
                      buffer.Add(ch);
                      byte[] wnc = new byte[2] {buffer[14],buffer[15]};
                      ushort week= PC.GetUShort(wnc);
                      // Stored on the message so that BestXYZ can copy it as its week number.
                      message.setWnc(week);
                      toCome=4;
                      state = State.ms;
                   }
                   return Status.SYNCHED;

				/// -----------------
                /// ms since 0000 8Sun
                /// -----------------
                case State.ms:
                   if (toCome>1)
                   {
                      buffer.Add(ch);
                      toCome--;
                   }
                   else
                   {
                      buffer.Add(ch);
                      byte[] cs=new byte[4]{buffer[16],buffer[17],buffer[18],buffer[19]};
                      uint tow=PC.GetULong(cs);
                      // Stored raw in milliseconds; BestXYZ scales it by 0.001.
                      message.setTow(tow);
                      toCome=4;
                      state = State.ReceiverStatus;
                   }
                   return Status.SYNCHED;

				/// -----------------
                /// Receiver status    
                /// -----------------
                case State.ReceiverStatus:
                   if (toCome>1)
                   {
                      buffer.Add(ch);
                      toCome--;
                   }
                   else
                   {
                      buffer.Add(ch);
                      toCome=2;
                      state = State.Reserved;
                   }
                   return Status.SYNCHED;
				/// -----------------
                /// Reserved      
                /// -----------------
                case State.Reserved:
                   if (toCome==2)
                   {
                      buffer.Add(ch);
                      toCome--;
                   }
                   else
                   {
                      buffer.Add(ch);
                      toCome=2;
                      state = State.ReceiverSWV;
                   }
                   return Status.SYNCHED;
				/// -----------------
                /// Receiver Version
                /// -----------------
                case State.ReceiverSWV:
                   if (toCome==2)
                   {
                      buffer.Add(ch);
                      toCome--;
                   }
                   else
                   {
                      buffer.Add(ch);
					  // Body length plus 4 CRC bytes: a length of 112 gives toCome 116.
					  toCome=length;
					  toCome+=4;					// Add 4 here for CRC number
                      state = State.Body;
                   }
                   return Status.SYNCHED;

				/// -----------------
                /// Message Body  
                /// -----------------
	            case State.Body:
                   buffer.Add(ch);
				   // When the count reaches zero the buffer holds 28 + length + 4 bytes, 144 for a
				   // 112-byte body.
				   if (--toCome == 0)
                   {
					  // A CRC failure discards the whole frame and hunts for sync again.
					  if (!IsValid())
					  {
						 Reset();
						 return Status.ERROR;
					  }
					  //
					  // Here we make the copy of the data 
					  buffer.RemoveFront(OEM6_HEADER_LEN);//IXMETRA index from 1 (last of header - add 1) 
					  buffer.ShortenBy(4);
					  state = State.NoSynch;
					  message.Data = buffer;
					  return Status.MESSAGE_RXD;
                   }
                   return Status.SYNCHED;				


				// -----------------
				// Distribute everything that is left
				// -----------------
				default:
                   // Any state without its own case returns NOT_SYNCHED and leaves state
                   // unchanged.
                   return Status.NOT_SYNCHED;
	        }
        }

        /// <summary>
        /// Does the string contain a prompt for COMn], DSKn], USBn]
        /// </summary>
        public static Match FindPrompt(string text)
        {
            return rePromptMatch.Match(text);
        }

        public override GPSMessage GetMessage()
        {
            // Returns the same message instance on every call; each new frame or reply refills it.
            return message;
        }
        #endregion

        #region Public Properties

        public static int MaxMessageSize
        {
            get
            {
                return BUFSIZE;
            }
        }
        /// <summary>
        /// the commands from the user :saveconfiguration)
        /// as iSpace has failed to respond to those commands
        /// </summary>
        public byte CmdCount
        {
            get
            {
                return cmdCount;
            }
            set
            {
                // Assigning any value resets cmdCount to zero, dropping a partly matched reply.
                cmdCount = 0;
            }
        }
        #endregion


        #region Private Methods

        /// Validate the message --for phase I this is the most primitive checks but
        /// should be good enough
        private bool IsValid()
        {					//  Are we valid? 
	        int n=buffer.Length;
            // An empty buffer fails before any CRC work.
            if (n==0) return false;
	        return (ChecksumOK());
        }

        /// <summary>
        /// This isn't really right. We seem to be in the bootloader so this is not a proper prompt
        /// </summary>
	    private bool IsReplyComplete()
        {
	        if (buffer.Length > 5 &&  buffer[buffer.Length-1] == (byte)'>')
	        {
		        string s=Encoding.ASCII.GetString(buffer.Data,buffer.Length-5,5);
		        return FindPrompt(s).Success;
	        }

	        return false;
        }
        /// <summary>
        /// Simple check for \n] or ]. Does n ot disguish between COMn],DSKn] or USBn],
        /// </summary>
        private bool IsCommandComplete()
        {
            // Only a closing bracket at the end triggers the regex test on the last 10 bytes; with
            // fewer than 10 bytes GetString throws and the catch returns false.
            if (buffer[buffer.Length - 1] == (byte)']')
            {
                try
                {
                    string s = Encoding.ASCII.GetString(buffer.Data, buffer.Length - 10, 10);
                    return FindPrompt(s).Success;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }	
        /// <summary>
        /// Implements a CRC32 checksum 
        /// </summary>
	    private bool ChecksumOK()
	    {
	        int n=buffer.Length;
			// Copies the buffer byte by byte into a plain array for Crc32.Compute.
			byte[] body=new byte[buffer.Length];
			int i=0;
			for (;i<buffer.Length;i++)
			{
				body[i]=buffer.GetByte(i);
			}

		    try
		    {
				// CRC-32 with the reflected polynomial 0xedb88320 and initial value 0 runs over
				// sync, header, body and the four trailing CRC bytes; the frame passes only when
				// the result is zero, and any exception counts as failure.
				uint checksum=Crc32.Compute(0xedb88320,0x00000000,body);
				return checksum==0;
			}
			catch(Exception err)
			{
			}
			return false; 		
		}
    #endregion
    }
}
