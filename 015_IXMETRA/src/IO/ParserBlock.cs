/*
 * Pairs a parser mode with a byte payload and serialises the pair as one mode byte followed by the
 * payload's own encoding, with ByteOrder.PC on both read and write. Decode and Encode wrap a Bytes
 * object in a reader or writer stream and then call ReadFrom and WriteTo, which define the layout.
 */
using System;
using System.IO;

namespace IXMETRA.IO
{
    public class ParserBlock : IFlattenable
    {
        private Parser.Mode mode;
        private Bytes bytes;

        public ParserBlock(Parser.Mode _mode, Bytes _bytes)
        {
            mode = _mode;
            bytes = _bytes;
        }

        public ParserBlock(Parser.Mode _mode, string text)
        {
            mode = _mode;
            bytes = new Bytes();
            bytes.Add(text);
        }

        public ParserBlock(string text)
        {
            mode = Parser.Mode.Text;
            bytes = new Bytes();
            bytes.Add(text);
        }

        /// <summary>
        /// The copy clones the payload, so it does not share its Bytes object with the source
        /// block.
        /// </summary>
        public ParserBlock(ParserBlock block)
        {
            mode = block.mode;
            bytes = block.bytes.Clone();
        }

        //---

        public int BytesRequired
        {
            get
            {
                // The leading 1 counts the single mode byte that is written before the payload.
                int n = 1;
                n += bytes.BytesRequired;
                return n;
            }
        }

        public bool Decode(Bytes bytes)
        {
            Stream s = new BytesReader(bytes);
            OrderedBinaryReader r = new OrderedBinaryReader(s, ByteOrder.PC);
            return ReadFrom(r);
        }

        /// <summary>
        /// Writes through a stream over a new Bytes object and returns that object.
        /// </summary>
        public Bytes Encode()
        {
            Bytes result = new Bytes();
            Stream s = new BytesWriter(result);
            OrderedBinaryWriter w = new OrderedBinaryWriter(s, ByteOrder.PC);
            WriteTo(w);
            return result;
        }

        //---

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // A failure to read the mode byte, such as at end of input, is reported as false
                // rather than thrown; errors after this point are left to Bytes.ReadFrom.
                mode = (Parser.Mode)reader.ReadByte();
            }
            catch (Exception)
            {
                return false;
            }

            return bytes.ReadFrom(reader);
        }

        public void WriteTo(BinaryWriter writer)
        {
            // The order must match ReadFrom: mode byte first, then payload.
            writer.Write((byte)mode);
            bytes.WriteTo(writer);
        }

        public ParserBlock Clone()
        {
            return new ParserBlock(this);
        }

        public Parser.Mode TheMode
        {
            get { return mode; }
        }

        public Bytes TheBytes
        {
            // Returns the held Bytes object itself, so changes made through it alter this block.
            get { return bytes; }
        }
    }
}
