/*
 * Checks the telegram wire format by encoding log rollover telegrams, feeding the bytes one at a
 * time into a decoder and collecting every telegram it raises. The cases cover a round trip after
 * leading noise, a telegram with a wrong CRC being dropped without losing the next one, and a body
 * long enough to make the length field negative. The last case covers the two ways of calling
 * Crc32.
 */
using System.Collections.Generic;
using System.Text;
using Lorlerix;
using Lorlerix.API;
using Lorlerix.PE;
using Xunit;

namespace Tools.Tests
{
    public class TelegramTests
    {
        /// <summary>
        /// The body is the ThriftUtil form of a LogRollover; for frequency 60 and age 2880 it is
        /// the ASCII text "60,2880," checked in the first test.
        /// </summary>
        static byte[] EncodeRollover(int freq, int maxAge)
        {
            LogRollover r = new LogRollover();
            r.CheckFrequency = freq;
            r.MaxAge = maxAge;
            Telegram t = new Telegram(TelegramCategory.DataLoggerTelegram, DataLogger_Telegrams.LogRollover, 0,
                                      new Bytes(ThriftUtil.ToBytes(r)));
            return t.Encode().Data;
        }

        static List<Telegram> Decode(byte[] wire)
        {
            List<Telegram> got = new List<Telegram>();
            TelegramDecoder decoder = new TelegramDecoder();
            decoder.TelegramReceived += t => got.Add(new Telegram((sbyte)t.One, (sbyte)t.Two, (sbyte)t.Three, t.Body));
            foreach (byte b in wire)
                decoder.AddByte(b);
            return got;
        }

        // The stream decodes to one telegram only: a log rollover with this maximum age.
        static void AssertOnlyRollover(List<byte> stream, int maxAge)
        {
            List<Telegram> got = Decode(stream.ToArray());

            // Single also fails if the damaged or oversized telegram came through as well as the
            // good one.
            Assert.Single(got);
            LogRollover back = new LogRollover();
            ThriftUtil.FromBytes(got[0].Body.Data, ref back);
            Assert.Equal(maxAge, back.MaxAge);
        }

        [Fact]
        public void EncodedTelegramDecodesBack()
        {
            byte[] wire = EncodeRollover(60, 2880);
            string text = Encoding.ASCII.GetString(wire);
            uint crc = Crc32.Compute(Encoding.ASCII.GetBytes("60,2880,"), 8);
            // After the two leading marker fields come the header fields 10,0,0, the body length 8
            // (the length of "60,2880,"), the CRC printed as a signed int, and then the body.
            Assert.Equal("64,-87,10,0,0,8," + (int)crc + ",60,2880,", text);

            // Leading noise is skipped while searching for the marker.
            List<byte> stream = new List<byte>(Encoding.ASCII.GetBytes("6x,"));
            stream.AddRange(wire);
            List<Telegram> got = Decode(stream.ToArray());

            Assert.Single(got);
            Assert.True(got[0].Matches(TelegramCategory.DataLoggerTelegram, DataLogger_Telegrams.LogRollover, 0));
            LogRollover back = new LogRollover();
            ThriftUtil.FromBytes(got[0].Body.Data, ref back);
            Assert.Equal(60, back.CheckFrequency);
            Assert.Equal(2880, back.MaxAge);
        }

        [Fact]
        public void TelegramWithBadCrcIsDroppedAndNextOneDecodes()
        {
            byte[] bad = EncodeRollover(60, 2880);
            bad[bad.Length - 2] = (byte)'1';   // "2880" -> "2810": same length, wrong CRC
            List<byte> stream = new List<byte>(bad);
            // A good telegram after the bad one shows that the decoder picks up again after
            // dropping a frame.
            stream.AddRange(EncodeRollover(30, 1440));

            AssertOnlyRollover(stream, 1440);
        }

        [Fact]
        public void TelegramAfterOneOver32767BytesDecodes()
        {
            // The length field is a short, so a 40000-byte body goes out with a negative length.
            Telegram big = new Telegram(TelegramCategory.DataLoggerTelegram, DataLogger_Telegrams.LogRollover, 0,
                                        new Bytes(new byte[40000]));
            // 40000 is above short's 32767, so the length goes out as 40000 - 65536 = -25536; the
            // rollover after it must still be found.
            List<byte> stream = new List<byte>(big.Encode().Data);
            stream.AddRange(EncodeRollover(30, 1440));

            AssertOnlyRollover(stream, 1440);
        }

        // 026 checks a frame by running the raw CRC (poly 0xedb88320, init 0) over the data followed by
        // its own little-endian CRC, which must leave 0; telegrams use standard CRC-32.
        [Fact]
        public void Crc32StandardValueAndRawResidue()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            // 0xCBF43926 is the standard CRC-32 check value for "123456789".
            Assert.Equal(0xCBF43926u, Crc32.Compute(check, check.Length));

            // The raw CRC of the data is appended after it, and the same raw CRC over data plus
            // CRC must then come out as 0.
            uint raw = Crc32.Compute(0xedb88320, 0, check);
            byte[] frame = new byte[check.Length + 4];
            check.CopyTo(frame, 0);
            System.BitConverter.GetBytes(raw).CopyTo(frame, check.Length);
            Assert.Equal(0u, Crc32.Compute(0xedb88320, 0, frame));
        }
    }
}
