/*
 * Pass-through parser that tags every incoming byte Good, so each Parse call emits at most one
 * Good block for the whole chunk, with no messages or line framing. The static TheFactory and the
 * nested Factory expose it under the name None.
 */
using System;

namespace IXMETRA.IO
{
   //----------------------------------------------------------------------------------
   //  NullParser
   //----------------------------------------------------------------------------------
   public class NullParser : Parser
   {
      static public NullParser.Factory TheFactory = new NullParser.Factory();

      public NullParser() : 
            base()
      {
      }

      public override void Parse(Bytes bytes)
      {
         int n = bytes.Length;
         for (int i = 0; i < n; i++)
         {
            byte _byte = bytes[i];
            AddGood(_byte);
         }
         // Flushing here emits the chunk at once instead of holding it until the next call.
         Flush();
      }

      public class Factory : Parser.Factory
      {
         public Factory()
            : base("None", "Passes input data straight through.")
         {
         }

         public override Type GetType() { return typeof(NullParser); }

         public override Parser CreateParser() { return new NullParser(); }
      }
   }
}
