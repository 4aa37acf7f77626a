/*
 * Tests RTCM version 2 framing. Make builds a Message from a Header and 24-bit data words, and
 * Encode appends it to Bytes. Parse feeds those bytes to the Parser and collects each message
 * raised by MessageOut. The tests cover the header round trip, bit fields that cross words,
 * decoding into Type59 and Type52, the GPS parity on every encoded word, and dropping a message
 * whose word was corrupted.
 */
using System.Collections.Generic;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using Parser = IXMETRA.IO.RTCM.Parser;
using Xunit;

namespace IXMETRA.GNSS.Tests
{
   public class RTCMTests
   {
      /// <summary>
      /// The zCount is always 2057 * 0.6 = 1234.2, which the parse test reads back to six digits.
      /// </summary>
      static Message Make(int type, int station, int seq, uint[] words)
      {
         var header = new Header();
         header.ident = type;
         header.stationID = station;
         header.zCount = 2057 * 0.6;
         header.SequenceNumber = seq;
         return new Message(header, words);
      }

      static List<Message> Parse(Bytes bytes)
      {
         var parser = new Parser();
         var got = new List<Message>();
         parser.MessageOut += m => got.Add((Message)m);
         parser.Parse(bytes);
         return got;
      }

      [Fact]
      public void ParserYieldsMessagesFromV2Stream()
      {
         // The stream begins with a few leading bytes. Only two messages come out, so these bytes
         // yield none.
         var bytes = new Bytes(new byte[] { 0x00, 0x7F, 0x55, 0x40 });
         bool was29 = false, was30 = false;
         // was29 and was30 are passed by ref so that the state left by one message carries into
         // the next Encode.
         Make(1, 123, 5, new uint[] { 0x123456, 0xABCDEF, 0x000001 }).Encode(ref was29, ref was30, bytes, false, false);
         // 1001 & 0x3FF keeps 1001 unchanged, because it fits in 10 bits.
         Make(59, 1001 & 0x3FF, 6, new uint[] { 0xBEEF00 }).Encode(ref was29, ref was30, bytes, false, false);

         var got = Parse(bytes);
         Assert.Equal(2, got.Count);
         Assert.Equal(1, got[0].GetType());
         Assert.Equal(123, got[0].Header.StationID);
         Assert.Equal(5, got[0].Header.SequenceNumber);
         // length is the number of data words, here three.
         Assert.Equal(3, got[0].Header.length);
         Assert.Equal(1234.2, got[0].Header.zCount, 6);
         Assert.Equal(0xABCDEFu, got[0].GetWord(1));

         // A field read across a word boundary: the last 8 bits of word 1 and first 4 of word 2.
         int word = 1, bit = 17;
         // The bits read are 0x56, the low byte of 0x123456, followed by 0xA, the top nibble of
         // 0xABCDEF, which gives 0x56A. The cursor ends at word 2, bit 5. This cursor's word 1 is
         // 0x123456, while GetWord(1) above returned 0xABCDEF.
         Assert.Equal(0x56A, got[0].GetUIntAndIncrement(ref word, ref bit, 12));
         Assert.Equal(2, word);
         Assert.Equal(5, bit);

         Assert.Equal(59, got[1].GetType());
         Assert.Equal(6, got[1].Header.SequenceNumber);
         var t59 = new Type59();
         // SetFrom accepts only the type-59 message. Usercode 0xBEEF equals the top 16 bits of the
         // word 0xBEEF00.
         Assert.True(t59.SetFrom(got[1]));
         Assert.Equal(0xBEEF, t59.Usercode);
         Assert.False(new Type59().SetFrom(got[0]));
      }

      // IS-GPS-200 parity as masks over the 32-bit word D29* D30* d1..d24 D25..D30.
      static readonly uint[] hamming = { 0xBB1F3480, 0x5D8F9A40, 0xAEC7CD00, 0x5763E680, 0x6BB1F340, 0x8B7A89C0 };

      [Fact]
      public void EncodedWordsCarryGPSParity()
      {
         var bytes = new Bytes();
         bool was29 = true, was30 = true;
         Make(9, 77, 2, new uint[] { 0x000000, 0xFFFFFF, 0x5A5A5A }).Encode(ref was29, ref was30, bytes, false, false);
         // 25 bytes are 5 words (two header words and three data words) of 5 bytes each.
         Assert.Equal(25, bytes.Length);

         // prev holds the previous word's D29* and D30*. Starting at 3 matches was29 and was30
         // being passed in as true.
         uint prev = 3;
         for (int w = 0; w < 5; w++)
         {
            uint word = prev << 30;
            for (int b = 0; b < 5; b++)
            {
               byte x = bytes[w * 5 + b];
               // Every byte must have its top two bits set to 01. Only its low six bits carry
               // data.
               Assert.Equal(0x40, x & 0xC0);
               for (int k = 0; k < 6; k++)
                  word |= (uint)((x >> k) & 1) << (29 - (b * 6 + k));
            }
            uint parity = 0;
            // When D30* is set, the 24 data bits at mask 0x3FFFFFC0 (bits 6 to 29) are
            // complemented before the parity is computed.
            uint check = (word & 0x40000000) != 0 ? word ^ 0x3FFFFFC0 : word;
            for (int i = 0; i < 6; i++)
            {
               // Shifting right by 6 drops the word's own parity bits. The loop then XORs together
               // every bit left under the mask.
               uint v = (check & hamming[i]) >> 6, p = 0;
               for (; v != 0; v >>= 1) p ^= v & 1;
               parity = (parity << 1) | p;
            }
            Assert.Equal(word & 0x3F, parity);
            // The last two bits of this word become D29* and D30* for the next word.
            prev = word & 3;
         }
      }

      [Fact]
      public void CorruptedWordDropsTheMessage()
      {
         var bytes = new Bytes();
         bool was29 = false, was30 = false;
         Make(1, 5, 1, new uint[] { 0x111111, 0x222222 }).Encode(ref was29, ref was30, bytes, false, false);
         Make(3, 6, 2, new uint[] { 0x333333 }).Encode(ref was29, ref was30, bytes, false, false);
         // Byte 12 lies in the third word (bytes 10 to 14), the first data word of the type-1
         // message. One flipped bit breaks that word's parity.
         bytes.SetByte(12, (byte)(bytes[12] ^ 0x04));

         var got = Parse(bytes);
         // Only the type-3 message survives, so the parser finds the next message after dropping
         // the corrupted one.
         Assert.Equal(3, Assert.Single(got).GetType());
      }

      [Fact]
      public void Type52ReadsSignedClocksFromParsedMessage()
      {
         // constel 0, base type 18, 5 s since base, then 9-bit clocks -3, 7, -256.
         var bytes = new Bytes();
         bool was29 = false, was30 = false;
         // Read as 3, 6 and 6 bits, the first word starts 000, 010010, 000101, which are 0, 18 and
         // 5. The 9-bit groups after these are 111111101, 000000111 and 100000000, which in two's
         // complement are -3, 7 and -256. The remaining bits are zero.
         Make(52, 10, 0, new uint[] { 0x090BFD, 0x03C000 }).Encode(ref was29, ref was30, bytes, false, false);
         var type52 = new Type52(GPSTime.Now, Assert.Single(Parse(bytes)));
         Assert.True(type52.IsValid);
         Assert.True(type52.IsGPS);
         Assert.Equal(18, type52.BaseMessageType);
         Assert.Equal(5, type52.TimeSinceBaseMessage);
         Assert.Equal(3, type52.NmrSV);
         Assert.Equal(-3, type52.GetClock(0).Clock);
         Assert.Equal(7, type52.GetClock(1).Clock);
         Assert.Equal(-256, type52.GetClock(2).Clock);
      }
   }
}
