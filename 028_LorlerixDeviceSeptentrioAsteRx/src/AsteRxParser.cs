/*
 * Turns a raw byte stream into receiver messages by feeding each byte to a Decoder and acting on
 * the status it returns. Bytes of a message in progress collect in messageBytes, and a slip or
 * garbage status discards them. On a complete message the parser reports it to the base Parser,
 * may decode it into a GPSInfo for OnGPSInfo subscribers, and passes a copy of the raw bytes to
 * OnMessage subscribers.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using System.Runtime.CompilerServices;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class AsteRxParser : Parser, IMessageParser
    {
        private string parserName;
        private MessageHandler onMessage;
        private Decoder decoder;
        private Bytes messageBytes;

        public AsteRxParser(string parserName)
        {
            this.parserName = parserName;

            this.decoder = new Decoder();

            this.messageBytes = new Bytes();
            // Room for a full message; the buffer is emptied after each complete, slip or garbage
            // status.
            this.messageBytes.Capacity = Decoder.MaxMessageSize + 1;

            this.DecodeSBF = true;
            this.DecodeReplies = true;
        }

        public bool DecodeSBF { get; set; } //Decode SBF messages?

        public bool DecodeReplies { get; set; } //Decode Reply Messages

        public override void Parse(Bytes bytes)
        {
            // An exception from any step abandons the rest of this chunk without being rethrown;
            // Flush below still runs.
            try
            {
                foreach (byte abyte in bytes)
                {
                    GPSRxDecoder.Status decoderStatus = decoder.AddChar((sbyte)abyte);

                    switch (decoderStatus)
                    {
                        case GPSRxDecoder.Status.DECODER_INCOMPLETE:
                            messageBytes.Add(abyte);
                            AddUnknown(abyte);
                            break;
                        case GPSRxDecoder.Status.DECODER_SLIP:
                            messageBytes.Empty();
                            AddSearching(abyte);
                            break;
                        case GPSRxDecoder.Status.DECODER_GARBAGE:
                            messageBytes.Empty();
                            AddBad(abyte);
                            break;
                        case GPSRxDecoder.Status.DECODER_COMPLETE:

                            messageBytes.Add(abyte);
                            GPSMessage msg = decoder.GetMessage();
                            SendMessage(msg);

                            // Bytes 4 and 5 of the collected message hold the block number field,
                            // and the mask keeps its low 13 bits; for example, 0xFFA7 becomes
                            // 0x1FA7.
                            byte[] idArray = { messageBytes[4], messageBytes[5] };
                            //convert to unsigned short.
                            int blockId = ByteOrder.PC.GetUShort(idArray);
                            // remove the first 3 bits (2^13 -1)
                            blockId = blockId & 0x1fff;
                            string messageType = msg.GetType();

                            AddMessage(abyte, messageType);

                            GPSInfo info = null;
                            // By operator precedence, this decodes every message when DecodeSBF is
                            // set. Replies alone are decoded only when DecodeSBF is off and
                            // DecodeReplies is on.
                            if (messageType == Reply.Type && DecodeReplies || DecodeSBF)
                                info = decoder.DecodeMessage(msg);

                            if (info != null)
                                gpsInfoHandler?.Invoke(info);

                            // Cloned because messageBytes is emptied right after and reused for
                            // the next message.
                            onMessage?.Invoke(new StdMessage(messageType, messageBytes.Clone()));
                            messageBytes.Empty();
                            break;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            Flush();
        }

        public Decoder Decoder
        {
            get { return decoder; }
        }

        public event MessageHandler OnMessage
        {
            add
            {
                this.onMessage += value;
            }
            remove
            {
                this.onMessage -= value;
            }
        }

        public event GPSInfoHandler OnGPSInfo
        {
            // These synchronized accessors lock on the parser instance while changing the GPS info
            // handler list; OnMessage has no such lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.gpsInfoHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.gpsInfoHandler -= value;
            }
        }

        GPSInfoHandler gpsInfoHandler;
    }

}
