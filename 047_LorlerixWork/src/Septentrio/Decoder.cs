/*
 * Holds framing state for the receiver byte stream and turns a completed Message into a typed
 * GPSInfo. The static constructor sets the process-wide invalid sentinels used by ValidFloat,
 * ValidDouble and the integer mixins before any instance decodes. Reset returns the parser to
 * State.NoSynch with an empty buffer. The private checks decide whether a buffered frame is
 * complete and its checksum matches, and HandleReply stores a port name taken from a
 * GetCOMSettings reply.
 */
using System;
using System.Text;
using System.Diagnostics;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Work.Septentrio
{
	public class Decoder : GPSRxDecoder
	{
        #region Public Fields

        public static MessageTypeList Type;

        #endregion

        #region Private Constants

        private static int BUFSIZE = 2*1020;
        private static ByteOrder PC = new ByteOrder(ByteOrder.Type.tPC);
        private static string Synch         = "$@";
        private static string FreeFormSynch = "$P";
        private static string ReplySynch    = "$R";
        private static string FreeFormTerminator = "#EoL\r\n";

        #endregion

        #region Private Memeber Variables

        private State               state;
        private int                 synchCount;
        private Bytes               buffer;
        private Message             message;

        private ushort              crc;
        private int                 toCome;
		
        private int                 id;
        private int                 length;

        #endregion

        #region Construction

        static Decoder()
        {
            Type = new MessageTypeList();
            ShortMixin.Invalid = -32768;
            IntMixin.Invalid = int.MinValue;
            ValidFloat.Invalid = -2e10f;
            ValidDouble.Invalid = -2e10;
	}
	
	public Decoder()
	{
            message = new Message();
            buffer = new Bytes();
            buffer.Capacity = 300;
            Reset();
	}

        #endregion

        #region Public Functions

        /// <summary>
        /// Clears all partial-frame state so that the next byte is parsed as the start of a new
        /// frame.
        /// </summary>
        public void Reset()
        {
            message.Reset();
            buffer.Empty();
            state     = State.NoSynch;
            synchCount= 0;
            crc       = 0;
            toCome    = 0;
            id        = 0;
            length    = 0;
        }

        public override void Initialise()
	{
	}

        public override void Cycle()
	{
        }

		/// <summary>
		/// Picks the reply class whose Type string equals the type of the decoder's message; "Raw"
		/// maps to MeasEpoch. An unmatched type returns null. SetFrom fills the reply only when the
		/// argument is a Message and the reply implements ISeptentrioInfo, and otherwise an empty
		/// object is returned.
		/// </summary>
		public override GPSInfo DecodeMessage(GPSMessage message)
		{
            GPSInfo reply = null;

			string type = this.message.GetType();
			
			if (type == Reply.Type)
				reply = new Reply();
				
			if (type == FreeFormat.Type)
				reply = new FreeFormat();

			if (type == RxTime.Type)
				reply = new RxTime();

            if (type == RxSetup.Type)
                reply = new RxSetup();

			if (type == GPSNav.Type)
				reply = new GPSNav();

			if (type == GPSAlm.Type)
				reply = new GPSAlm();

			if (type == PVTCartesian.Type)
				reply = new PVTCartesian();

			if (type == "Raw")
				reply = new MeasEpoch();

			if (type == GloAlm.Type)
				reply = new GloAlm();

			if (type == GloNav.Type)
				reply = new GloNav();

			if (type == GPSIono.Type)
				reply = new GPSIono();

			if (type == GPSUtc.Type)
				reply = new GPSUtc();

			if (type == DOP.Type)
				reply = new DOP();

			if (type == Unknown.Type)
				reply = new Unknown();

            if (reply != null)
            {
                Message decoded = message as Message;
                ISeptentrioInfo info = reply as ISeptentrioInfo;

                if ((decoded != null) &&
                    (info != null))
                {
                    info.SetFrom(decoded);
                }
            }

            return reply;
		}

        public override GPSMessage GetMessage()
        {
            return message;
        }

        #endregion
        
        /// <summary>
        /// An empty buffer is never valid; otherwise the checksum result decides.
        /// </summary>
        private bool IsValid()
        {
            bool ok;

            int numberBytes = buffer.Length;

            if (numberBytes == 0)
                ok = false;
            else
                ok = ChecksumOK();

            return ok;
        }

        /// <summary>
        /// Runs the standard CCITT CRC on the buffer with arguments 4 and length+8 and compares it
        /// with the stored crc. Any exception counts as a mismatch.
        /// </summary>
        private bool ChecksumOK()
        {
            try
            {
                return (CRC.StdCCITT.Calculate(buffer, 4, length+8) == crc) ? true : false;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Compares the last six bytes with "#EoL\r\n" from the end backwards: i = 0 matches the
        /// final '\n' against terminator index 5, and i = 5 matches '#' against index 0.
        /// </summary>
        private bool IsFreeFormatComplete()
        {
            int nrBytes = buffer.Length - 1;

            if (nrBytes < 5) // #EoL, but not necessary to start testing before this...
                return false;

            for (int i = 0; i < 6; i++)
            {
                if (buffer[nrBytes - i] != FreeFormTerminator[5 - i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A reply frame is complete once its last byte is '&gt;'.
        /// </summary>
        private bool IsReplyComplete()
        {
            return (buffer[buffer.Length-1] == '>') ? true : false;
        }

        /// <summary>
        /// Takes the four characters before the last one, so text ending "ABCDE" yields "ABCD", and
        /// stores them in the shared Message.Port. Errors only reach debug output.
        /// </summary>
        private void HandleReply(Reply reply)
        {
            try
            {
                Bytes body = message.Data;
                body.RemoveFront(4);    // Remove Synch (4)

                string txt = body.DirectString();
                if (txt.Substring(0,Controller.GetCOMSettings.Length)==Controller.GetCOMSettings)
                {
                    string received = txt.Substring(txt.Length-5,4);
                    Message.Port = received;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }

        public enum State
        {
            NoSynch     = 0,
            Reply       = 3,
            FreeForm    = 2,
            CRC         = 1,
            ID          = 4,
            Length      = 5,
            Body        = 6
        }
	}
}
