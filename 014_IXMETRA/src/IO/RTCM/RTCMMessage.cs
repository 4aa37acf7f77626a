using System;
using System.Collections.Generic;
using IXMETRA.GNSS;

namespace IXMETRA.IO.RTCM
{
   /// <summary>
   /// The two header words of an RTCM SC-104 v2 message: type, reference station id, modified
   /// Z-count (time of hour in 0.6 s units), sequence number, length in data words and station
   /// health.
   /// </summary>
   public class Header
   {
      public const int Preamble = 0x66;

      public int ident;
      public int stationID;
      /// <summary>
      /// Time of hour, seconds (modified Z-count times 0.6).
      /// </summary>
      public double zCount;
      public int sequenceNumber;
      /// <summary>
      /// Number of 30-bit data words after the header.
      /// </summary>
      public int length;
      public int health;
      GPSTime gpsTime;

      public Header()
      {
         gpsTime = GPSTime.Zero;
      }

      public Header(Header header)
      {
         ident = header.ident;
         stationID = header.stationID;
         zCount = header.zCount;
         sequenceNumber = header.sequenceNumber;
         length = header.length;
         health = header.health;
         gpsTime = new GPSTime(header.gpsTime);
      }

      public int TypeID { get { return ident; } set { ident = value; } }
      public int StationID { get { return stationID; } set { stationID = value; } }
      public int SequenceNumber { get { return sequenceNumber; } set { sequenceNumber = value & 7; } }
      public int Length { get { return length; } }
      public int Health { get { return health; } set { health = value; } }

      /// <summary>
      /// The time the header stands for; the parser resolves the Z-count against the clock when
      /// the message arrives.
      /// </summary>
      public GPSTime GPSTime
      {
         get { return gpsTime; }
         set { gpsTime = value; }
      }

      /// <summary>
      /// The Z-count resolved to the hour nearest now.
      /// </summary>
      public GPSTime GetGPSTime(GPSTime now)
      {
         return now.ResolveTo(TimeSpan.FromSeconds(zCount), TimeSpan.FromHours(1));
      }

      public string Desc
      {
         get
         {
            return string.Format("Type {0} Station {1} Seq {2} Z {3:f1}s Len {4} Health {5}",
               ident, stationID, sequenceNumber, zCount, length, health);
         }
      }

      public override string ToString()
      {
         return Desc;
      }
   }

   /// <summary>
   /// One RTCM SC-104 v2 message: the header and its data words (24 data bits each, parity
   /// removed). Bit fields are read with 1-based word and bit indices, bit 1 being the first
   /// (most significant) bit of a word.
   /// </summary>
   public class Message
   {
      Header header;
      List<uint> words;

      public Message()
      {
         header = new Header();
         words = new List<uint>();
      }

      public Message(Header _header, IEnumerable<uint> dataWords)
      {
         header = _header;
         words = new List<uint>();
         foreach (uint w in dataWords)
            words.Add(w & 0xFFFFFF);
         header.length = words.Count;
      }

      public Header Header { get { return header; } }
      public Header TheHeader { get { return header; } }

      /// <summary>
      /// The RTCM message type number.
      /// </summary>
      public new int GetType()
      {
         return header.ident;
      }

      public int NmrWord { get { return words.Count; } }

      public uint GetWord(int index)
      {
         return words[index];
      }

      public void AddWord(uint word)
      {
         words.Add(word & 0xFFFFFF);
         header.length = words.Count;
      }

      /// <summary>
      /// Reads nBits (up to 32) unsigned from word byteIdx, bit bitIdx (both 1-based), moving the
      /// indices past them.
      /// </summary>
      public int GetUIntAndIncrement(ref int byteIdx, ref int bitIdx, int nBits)
      {
         uint value = 0;
         for (int i = 0; i < nBits; i++)
         {
            if (byteIdx < 1 || byteIdx > words.Count)
               throw new ArgumentOutOfRangeException("byteIdx", "RTCM data word out of range");
            uint bit = (words[byteIdx - 1] >> (24 - bitIdx)) & 1;
            value = (value << 1) | bit;
            if (++bitIdx > 24)
            {
               bitIdx = 1;
               byteIdx++;
            }
         }
         return (int)value;
      }

      /// <summary>
      /// As GetUIntAndIncrement, read as two's complement of nBits.
      /// </summary>
      public int GetSIntAndIncrement(ref int byteIdx, ref int bitIdx, int nBits)
      {
         uint value = (uint)GetUIntAndIncrement(ref byteIdx, ref bitIdx, nBits);
         if (nBits < 32 && (value & (1u << (nBits - 1))) != 0)
            value |= ~0u << nBits;
         return (int)value;
      }

      /// <summary>
      /// Appends the message as 6-of-8 bytes (two header words, then the data words, each with
      /// its six parity bits). was29/was30 carry the last two parity bits of the previous word
      /// in and out. clearFirst empties bytes first; msbFirst sends each six bits unreversed.
      /// </summary>
      public void Encode(ref bool was29, ref bool was30, Bytes bytes, bool clearFirst, bool msbFirst)
      {
         if (clearFirst)
            bytes.Empty();

         uint w1 = ((uint)Header.Preamble << 16) | ((uint)(header.ident & 0x3F) << 10) | (uint)(header.stationID & 0x3FF);
         int z = (int)Math.Round(header.zCount / 0.6) % 6000;
         uint w2 = ((uint)(z & 0x1FFF) << 11) | ((uint)(header.sequenceNumber & 7) << 8)
            | ((uint)(words.Count & 0x1F) << 3) | (uint)(header.health & 7);

         EncodeWord(w1, ref was29, ref was30, bytes, msbFirst);
         EncodeWord(w2, ref was29, ref was30, bytes, msbFirst);
         foreach (uint w in words)
            EncodeWord(w, ref was29, ref was30, bytes, msbFirst);
      }

      static void EncodeWord(uint data, ref bool was29, ref bool was30, Bytes bytes, bool msbFirst)
      {
         uint parity = Parity.Calc(data, was29, was30);
         uint sent = was30 ? (~data & 0xFFFFFF) : data;
         uint word = (sent << 6) | parity;
         for (int i = 0; i < 5; i++)
         {
            uint six = (word >> (24 - 6 * i)) & 0x3F;
            if (!msbFirst)
               six = Parity.Reverse6(six);
            bytes.Add((byte)(0x40 | six));
         }
         was29 = (parity & 2) != 0;
         was30 = (parity & 1) != 0;
      }

      public override string ToString()
      {
         return header.Desc;
      }
   }

   /// <summary>
   /// The GPS (ICD-200) word parity that RTCM v2 uses.
   /// </summary>
   public static class Parity
   {
      // Data bits d1..d24 (1-based) in each of the parity equations D25..D30; the first two
      // also take D29* of the previous word, the others D30* as marked.
      static readonly int[][] bitsOf =
      {
         new[] { 1, 2, 3, 5, 6, 10, 11, 12, 13, 14, 17, 18, 20, 23 },
         new[] { 2, 3, 4, 6, 7, 11, 12, 13, 14, 15, 18, 19, 21, 24 },
         new[] { 1, 3, 4, 5, 7, 8, 12, 13, 14, 15, 16, 19, 20, 22 },
         new[] { 2, 4, 5, 6, 8, 9, 13, 14, 15, 16, 17, 20, 21, 23 },
         new[] { 1, 3, 5, 6, 7, 9, 10, 14, 15, 16, 17, 18, 21, 22, 24 },
         new[] { 3, 5, 6, 8, 9, 10, 11, 13, 15, 19, 22, 23, 24 },
      };
      static readonly bool[] uses29 = { true, false, true, false, false, true };

      /// <summary>
      /// The six parity bits D25..D30 (D25 most significant) of the 24 data bits as they are
      /// before complementing.
      /// </summary>
      public static uint Calc(uint data, bool d29, bool d30)
      {
         uint parity = 0;
         for (int p = 0; p < 6; p++)
         {
            uint bit = (uses29[p] ? d29 : d30) ? 1u : 0u;
            foreach (int d in bitsOf[p])
               bit ^= (data >> (24 - d)) & 1;
            parity = (parity << 1) | bit;
         }
         return parity;
      }

      /// <summary>
      /// Checks a received 30-bit word (bits 29..0: d1..d24 as sent, then D25..D30) against the
      /// previous word's D29*/D30*, and gives the data bits, complemented back when D30* is set.
      /// </summary>
      public static bool Check(uint word, bool d29, bool d30, out uint data)
      {
         data = (word >> 6) & 0xFFFFFF;
         if (d30)
            data = ~data & 0xFFFFFF;
         return Calc(data, d29, d30) == (word & 0x3F);
      }

      public static uint Reverse6(uint six)
      {
         uint r = 0;
         for (int i = 0; i < 6; i++)
         {
            r = (r << 1) | (six & 1);
            six >>= 1;
         }
         return r;
      }
   }
}
