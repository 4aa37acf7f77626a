/*
 * Splits a byte stream into NMEA-style sentences and the binary data between them, keeping state
 * across calls so a sentence may span several Parse calls. A sentence starts at '$' and ends at CR
 * or LF. A control byte, a non-ASCII byte or going past MaxSentenceLength turns the partial
 * sentence back into binary data. Binary data is raised whenever a sentence starts and at the end
 * of every Parse call, so events follow the order of the stream.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// Splits a stream into NMEA-style sentences ('$' to end of line), raised as StdNMEAMessage
    /// through OnMessage, and the bytes between them, raised through BinaryDataReceived. A
    /// sentence with a wrong checksum is dropped.
    /// </summary>
    public class StdStreamParser : IMessageParser
    {
        public delegate void BinaryDataHandler(Bytes data);

        public event MessageHandler OnMessage;
        public event BinaryDataHandler BinaryDataReceived;

        /// <summary>
        /// A sentence longer than this is taken as binary data.
        /// </summary>
        public const int MaxSentenceLength = 256;

        private Bytes sentence = new Bytes();
        private Bytes binary = new Bytes();
        private bool inSentence;
        /// <summary>
        /// Set when a sentence ends, so the one CR or LF right after it, such as the LF of a CR LF
        /// pair, is swallowed instead of becoming binary.
        /// </summary>
        private bool sentenceJustEnded;

        public void Parse(Bytes bytes)
        {
            if (bytes == null)
            {
                return;
            }
            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = bytes[i];
                if (!inSentence)
                {
                    // Only the first byte after a sentence end can be swallowed; any further
                    // line-end bytes go into binary.
                    bool lineEnd = sentenceJustEnded && (b == (byte)'\r' || b == (byte)'\n');
                    sentenceJustEnded = false;
                    if (lineEnd)
                    {
                        continue;
                    }
                    // Pending binary is raised before the sentence starts, so listeners see data
                    // in stream order.
                    if (b == (byte)'$')
                    {
                        FlushBinary();
                        inSentence = true;
                        sentence.Reset();
                        sentence.Add(b);
                    }
                    else
                    {
                        binary.Add(b);
                    }
                    continue;
                }

                if (b == (byte)'\r' || b == (byte)'\n')
                {
                    CompleteSentence();
                }
                else if (b == (byte)'$')
                {
                    // A '$' inside a sentence makes the unfinished sentence binary data and starts
                    // a new sentence.
                    binary.Add(sentence);
                    FlushBinary();
                    sentence.Reset();
                    sentence.Add(b);
                }
                else if (b < 0x20 || b > 0x7e || sentence.Length >= MaxSentenceLength)
                {
                    binary.Add(sentence);
                    binary.Add(b);
                    sentence.Reset();
                    inSentence = false;
                }
                else
                {
                    sentence.Add(b);
                }
            }
            // Binary data is raised at the end of each call, but an unfinished sentence is held
            // back for the next call.
            FlushBinary();
        }

        private void CompleteSentence()
        {
            inSentence = false;
            sentenceJustEnded = true;
            Bytes text = sentence;
            // A fresh buffer is used, so later parsing cannot change the bytes handed to the
            // message.
            sentence = new Bytes();
            // A bare "$" and any sentence with a wrong checksum are dropped and are not raised as
            // binary either.
            if (text.Length < 2 || !StdNMEAMessage.ChecksumValid(text.DirectString()))
            {
                return;
            }
            MessageHandler handler = OnMessage;
            if (handler != null)
            {
                handler(new StdNMEAMessage(text));
            }
        }

        private void FlushBinary()
        {
            if (binary.Length == 0)
            {
                return;
            }
            Bytes data = binary;
            // A fresh buffer is used, so listeners keep the raised bytes unchanged.
            binary = new Bytes();
            BinaryDataHandler handler = BinaryDataReceived;
            if (handler != null)
            {
                handler(data);
            }
        }
    }
}
