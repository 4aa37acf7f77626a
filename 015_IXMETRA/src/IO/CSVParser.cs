/*
 * Line parser that splits each accepted text line on commas and sends the pieces out as a Data
 * message. Line framing, length limits and byte classification come from TextParser, and the
 * nested Factory registers it under the name CSV.
 */
using System;
using System.Xml.Serialization;

namespace IXMETRA.IO
{
   //----------------------------------------------------------------------------------
   //  CSVParser
   //----------------------------------------------------------------------------------
   public class CSVParser : TextParser
   {
      public CSVParser() : 
            base()
      {
      }

      public override string GetMessageDesc() { return "CSV Text"; }
      public override object GetMessage() { return new Data(Text); }

      public class Factory : Parser.Factory
      {
         public Factory()
            : base("CSV", "Parses comma separated variables.")
         {
         }

         public override Type GetType() { return typeof(CSVParser); }

         public override Parser CreateParser() { return new CSVParser(); }
      }

      public class Data
      {
         string[] items;
         
         public Data(string text)
         {
            char[] sepChar = { ',' };

            // This is a plain split with no quoting or trimming: x,"y,z" gives three items, and
            // "a, b" gives "a" and " b".
            items = text.Split(sepChar);
         }

         public int Count { get { return items.Length; } }

         public string this[int i] { get { return items[i]; } }
      }

   }
}
