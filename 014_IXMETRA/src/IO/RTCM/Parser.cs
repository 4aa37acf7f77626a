using System;
using System.Collections.Generic;
using IXMETRA.GNSS;

namespace IXMETRA.IO.RTCM
{
   /// <summary>
   /// Finds RTCM SC-104 v2 messages in a 6-of-8 byte stream: it locks on a word whose data start
   /// with the preamble and whose parity holds, then gathers the second header word and the data
   /// words it announces. A parity failure drops the message and searching starts again. Each
   /// whole message goes out through MessageOut, its header time resolved against the clock.
   /// </summary>
   public class Parser : IXMETRA.IO.Parser
   {
      uint word;          // last 32 received bits; bits 31,30 are D29*, D30* of the word before
      int nmrBit;         // bits gathered for the current word
      bool inMessage;
      List<uint> data;    // data bits of the words of this message, header words first
      int nmrWordNeeded;

      public Parser()
         : base()
      {
         data = new List<uint>();
         Clear();
      }

      protected override void Clear()
      {
         inMessage = false;
         nmrBit = 0;
         data.Clear();
         nmrWordNeeded = 2;
      }

      public override void Parse(Bytes bytes)
      {
         int n = bytes.Length;
         for (int i = 0; i < n; i++)
         {
            byte b = bytes[i];
            // Each byte carries six bits in its low bits, first bit lowest, marked by 01 on top.
            if ((b & 0xC0) != 0x40)
            {
               if (inMessage) AddBad(b); else AddSearching(b);
               continue;
            }
            bool done = false;
            bool failed = false;
            for (int k = 0; k < 6; k++)
            {
               word = (word << 1) | (uint)((b >> k) & 1);
               if (ProcessBit(ref done))
                  continue;
               failed = true;
            }
            if (done) AddMessage(b); else if (failed) AddBad(b); else if (inMessage) AddUnknown(b); else AddSearching(b);
         }
         Flush();
      }

      /// <summary>
      /// Takes the bit just shifted into word; false when a word of a message failed parity.
      /// </summary>
      bool ProcessBit(ref bool done)
      {
         bool d29 = (word & 0x80000000) != 0;
         bool d30 = (word & 0x40000000) != 0;
         uint bits;
         if (!inMessage)
         {
            uint preamble = (word >> 22) & 0xFF;
            if (d30)
               preamble ^= 0xFF;
            if (preamble != Header.Preamble)
               return true;
            if (!Parity.Check(word & 0x3FFFFFFF, d29, d30, out bits))
               return true;
            data.Clear();
            data.Add(bits);
            inMessage = true;
            nmrBit = 0;
            nmrWordNeeded = 2;
            return true;
         }

         if (++nmrBit < 30)
            return true;
         nmrBit = 0;
         if (!Parity.Check(word & 0x3FFFFFFF, d29, d30, out bits))
         {
            Clear();
            return false;
         }
         data.Add(bits);
         if (data.Count == 2)
            nmrWordNeeded = 2 + (int)((bits >> 3) & 0x1F);
         if (data.Count < nmrWordNeeded)
            return true;

         Message message = CreateMessage();
         Clear();
         done = true;
         SendMessage(message);
         return true;
      }

      Message CreateMessage()
      {
         Header header = new Header();
         header.ident = (int)((data[0] >> 10) & 0x3F);
         header.stationID = (int)(data[0] & 0x3FF);
         header.zCount = ((data[1] >> 11) & 0x1FFF) * 0.6;
         header.sequenceNumber = (int)((data[1] >> 8) & 7);
         header.health = (int)(data[1] & 7);
         header.GPSTime = header.GetGPSTime(GPSTime.Now);
         return new Message(header, data.GetRange(2, data.Count - 2));
      }

      public new class Factory : IXMETRA.IO.Parser.Factory
      {
         public Factory()
            : base("RTCM", "Parses RTCM SC-104 version 2 messages.")
         {
         }

         public override Type GetType() { return typeof(Parser); }

         public override IXMETRA.IO.Parser CreateParser() { return new Parser(); }
      }
   }
}
