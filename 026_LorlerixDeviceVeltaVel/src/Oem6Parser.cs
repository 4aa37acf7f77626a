/*
 * Splits each incoming chunk of receiver output into two paths. First, a text scan looks for the
 * command-acknowledgement trailer and keeps the text before it. Second, every byte goes through
 * the Decoder, which reports per-byte status. For each complete message the parser raises the
 * ack-command callback, publishes decoded GPSInfo, and forwards acknowledgement messages carrying
 * the kept command text to OnMessage. The acknowledgement state lives in static fields, so every
 * parser instance shares it.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// A Parser for the Oem6.
	/// Some messages are decoded as Information and passed to messageHandler's.
	/// </summary>
	public class Oem6Parser : Parser, IMessageParser
    {
        public delegate void AckCommandHandler(string cmd);
        private string parserName;
		
		private GPSInfoHandler gpsInfoHandler;
		public event GPSInfoHandler OnGPSInfo
		{
			[System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { gpsInfoHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { gpsInfoHandler -= value; }
		}
        /// <summary>
        /// Full acknowledgement trailer; sPartial is this string without its leading CRLF, so a
        /// chunk ending in CRLF followed by a chunk equal to sPartial rebuilds it.
        /// </summary>
        private const string sACK = "\r\n\r\n<OK\r\n[COM1]"; 
        /// <summary>
        /// A chunk ending in CRLF starts ack afresh and a chunk equal to this is appended to it, so
        /// that an acknowledgement split across chunks can still be matched.
        /// </summary>
        private const string sPartial = "\r\n<OK\r\n[COM1]"; 
        const string sCR = "\r\n";

        /// <summary>
        /// Static, so all Oem6Parser instances share one pending acknowledgement; cmdComplete stays
        /// true from a matched trailer until an acknowledgement message is forwarded to OnMessage.
        /// </summary>
        private static Bytes parsedBytes = new Bytes();
        private static bool cmdComplete = false;
        private static string ack = "";

        private AckCommandHandler ackCmdHandler;
        public event AckCommandHandler onAckCmd
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { ackCmdHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { ackCmdHandler -= value; }
        }

		private MessageHandler onMessage;
		public event MessageHandler OnMessage
		{
			add { onMessage += value; }
			remove { onMessage -= value; }
		}

		Decoder decoder;
        public Decoder Decoder { get { return decoder; } }
		Bytes messageBytes;
		
		public Oem6Parser(string parserName)
		{
            this.parserName = parserName;
			decoder = new Decoder();
			messageBytes = new Bytes();
			// One byte more than the decoder's maximum message size, so a whole message fits
			// without the buffer growing.
			messageBytes.Capacity = Decoder.MaxMessageSize+1;
			DecodeNBF = true;
			DecodeReplies = true;
		}

        bool decodeNBF;
        public bool DecodeNBF { get { return decodeNBF; } set { decodeNBF = value; } }

        bool decodeReplies;
        public bool DecodeReplies { get { return decodeReplies; } set { decodeReplies = value; } }

        public override void Parse(Bytes bytes)
		{
            var strBytes = bytes.DirectString();
            var test = "";

            // The text scan is skipped while an earlier match is still waiting to be forwarded, so
            // a second trailer cannot overwrite parsedBytes.
            if (cmdComplete == false)
            {
                if (strBytes.Contains(sACK))
                {
                    parsedBytes = new Bytes(strBytes.Remove(strBytes.IndexOf(sACK), sACK.Length));
                    cmdComplete = true;
                    test = parsedBytes.DirectString();

                }
                else if (strBytes.Equals(sPartial) || strBytes.EndsWith(sCR))
                {
                    // Example: chunk "CMD\r\n" sets ack to "CMD\r\n". The next chunk equals
                    // sPartial, so ack becomes "CMD\r\n\r\n<OK\r\n[COM1]", which contains sACK at
                    // index 3, and parsedBytes becomes "CMD". Any other chunk ending in CRLF
                    // discards what was collected.
                    ack = strBytes.Equals(sPartial) ? ack + strBytes : strBytes;
                    if (ack.Contains(sACK))
                    {
                        parsedBytes = new Bytes(ack.Remove(ack.IndexOf(sACK), sACK.Length));
                        cmdComplete = true;
                        test = parsedBytes.DirectString();
                        ack = "";
                    }
                }
            }
            

            // An exception resets the decoder's command count and drops the rest of this chunk;
            // the bytes already added stay in messageBytes.
            try
            {
                int len = bytes.Length;
				for (int i = 0; i < len; i++)
				{
					byte b = bytes[i];
					// The decoder is fed one byte at a time, and its status decides whether the
					// byte is kept in messageBytes or the buffer is cleared.
					switch (decoder.AddChar((sbyte)b))
					{
						case Decoder.Status.Unknown:
							messageBytes.Add(b);
							AddUnknown(b);
							break;
						case Decoder.Status.Searching:
							messageBytes.Empty();
							AddSearching(b);
							break;
						case Decoder.Status.Bad:
							messageBytes.Empty();
							AddBad(b);
							break;
						case Decoder.Status.OK:
							messageBytes.Add(b);
							GPSMessage message = decoder.GetMessage();
							SendMessage(message);
							
							ushort len1 = ByteOrder.PC.GetUShort(new byte[] {
                          messageBytes[4],
                          messageBytes[5],
                      });
							len1 &= 0x1FFF;
							
							string messageType = message.GetType ();
							
							if (messageType == Oem6Acknowledge.Type)
							{
                                // test is non-empty only when the trailer was matched during this
                                // same call. The callback fires when test has no "LOG", or when it
                                // has both "LOG" and "COM".
                                if (!test.Contains("LOG"))
                                {
                                    AckCommandHandler ackEvent = ackCmdHandler;
                                    if (ackEvent != null)
                                        ackEvent(test);
                                }
                                else if (test.Contains("COM"))
                                {
                                    AckCommandHandler ackEvent = ackCmdHandler;
                                    if (ackEvent != null)
                                        ackEvent(test);
                                }
							}
							
							AddMessage(b, messageType);

							GPSInfo gpsInfo = null;
							// Decoding is skipped only when both flags are false; the constructor
							// sets both true.
							if (DecodeReplies || DecodeNBF)
							{
								gpsInfo = decoder.DecodeMessage(message);
							}

							if (gpsInfo != null)
							{
								GPSInfoHandler handler = gpsInfoHandler;
								if (handler!=null)
									handler (gpsInfo);
                            }

                            MessageHandler messageEvent = onMessage;
							
							if (messageEvent != null)
							{
                                // This forwarding happens only if OnMessage has subscribers.
                                // Without them cmdComplete stays true and later text scans are
                                // skipped.
                                if (cmdComplete == true)
                                {
                                    if (messageType == Oem6Acknowledge.Type)
                                    {
                                        var test1 = parsedBytes.DirectString();
                                        var pb = new StdMessage(messageType, parsedBytes);

                                        messageEvent(pb);
                                        cmdComplete = false;
                                        ack = "";
                                        
                                    }
								}
							}							

                            messageBytes.Empty();
							break;
					}
				}
            }
            catch (Exception e) { decoder.CmdCount = 0; System.Diagnostics.Debug.WriteLine(e.StackTrace); }
			
            // Runs after every chunk, including one cut short by an exception.
            Flush();
		}

    }
}
