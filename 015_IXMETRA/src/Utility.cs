using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace IXMETRA
{
   /// <summary>
   /// Shared functions for text, events, drawing and XML files.
   /// </summary>
   public static class Utility
   {
      /// <summary>Raises the handler, if any, with empty arguments.</summary>
      public static void FireHandler(EventHandler handler, object sender)
      {
         if (handler != null)
         {
            handler(sender, EventArgs.Empty);
         }
      }

      /// <summary>Ordinal comparison; less than, equal to or greater than 0.</summary>
      public static int Compare(string one, string two)
      {
         return string.CompareOrdinal(one, two);
      }

      /// <summary>Comparison ignoring case.</summary>
      public static int CompareNoCase(string one, string two)
      {
         return string.Compare(one, two, StringComparison.OrdinalIgnoreCase);
      }

      public static char ToUpper(char c)
      {
         return char.ToUpperInvariant(c);
      }

      /// <summary>
      /// Splits a camel-case name into words joined by the separator: "ComPortNumber" gives
      /// "Com_Port_Number" with '_', and "IOType" gives "IO Type" with ' '.
      /// </summary>
      public static string RemoveCamelCase(string text, char separator)
      {
         if (string.IsNullOrEmpty(text)) return text;
         StringBuilder sb = new StringBuilder(text.Length + 8);
         for (int i = 0; i < text.Length; i++)
         {
            char c = text[i];
            if (i > 0 && char.IsUpper(c))
            {
               char prev = text[i - 1];
               bool nextLower = (i + 1 < text.Length) && char.IsLower(text[i + 1]);
               if (char.IsLower(prev) || char.IsDigit(prev) || (char.IsUpper(prev) && nextLower))
               {
                  sb.Append(separator);
               }
            }
            sb.Append(c);
         }
         return sb.ToString();
      }

      public static string RemoveCamelCase(string text)
      {
         return RemoveCamelCase(text, ' ');
      }

      /// <summary>
      /// The text cut or padded with spaces to exactly the given length; padLeft puts the spaces
      /// in front.
      /// </summary>
      public static string PaddedString(string text, int length, bool padLeft)
      {
         if (text == null) text = string.Empty;
         if (text.Length > length) return text.Substring(0, length);
         return padLeft ? text.PadLeft(length) : text.PadRight(length);
      }

      /// <summary>
      /// A composite format item for argument <paramref name="index"/> with at least intDigits
      /// integer digits and dp decimals: (1, 2, 4) gives "{1:00.0000}". With fixedDP false the
      /// decimals are optional ('#').
      /// </summary>
      public static string CreateFormatString(int index, int intDigits, int dp, bool fixedDP)
      {
         if (intDigits < 1) intDigits = 1;
         StringBuilder sb = new StringBuilder();
         sb.Append('{').Append(index).Append(':');
         sb.Append('0', intDigits);
         if (dp > 0)
         {
            sb.Append('.');
            sb.Append(fixedDP ? '0' : '#', dp);
         }
         sb.Append('}');
         return sb.ToString();
      }

      public static string CreateFormatString(int index, int intDigits, int dp)
      {
         return CreateFormatString(index, intDigits, dp, true);
      }

      public static string CreateFormatString(int index, int dp)
      {
         return CreateFormatString(index, 1, dp, true);
      }

      public static SizeF MeasureString(Graphics g, string text, Font font)
      {
         return g.MeasureString(text, font);
      }

      public static void DrawString(Graphics g, string text, Font font, Brush brush, double x, double y)
      {
         g.DrawString(text, font, brush, (float)x, (float)y);
      }

      /// <summary>
      /// Breaks the text into lines no wider than width pixels, at spaces where possible; line
      /// breaks in the text are kept.
      /// </summary>
      public static List<string> TextSplit(Graphics g, string text, int width, Font font)
      {
         List<string> lines = new List<string>();
         if (string.IsNullOrEmpty(text)) return lines;
         foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
         {
            string line = string.Empty;
            foreach (string word in paragraph.Split(' '))
            {
               string trial = line.Length == 0 ? word : line + " " + word;
               if (line.Length > 0 && g.MeasureString(trial, font).Width > width)
               {
                  lines.Add(line);
                  line = word;
               }
               else
               {
                  line = trial;
               }
            }
            lines.Add(line);
         }
         return lines;
      }

      /// <summary>Reads an object from an XML file; null (default) when it is missing or unreadable.</summary>
      public static T LoadFromXML<T>(string path)
      {
         try
         {
            if (!File.Exists(path)) return default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
               return (T)serializer.Deserialize(stream);
            }
         }
         catch (Exception)
         {
            return default(T);
         }
      }

      /// <summary>Writes an object to an XML file; false when it cannot be written.</summary>
      public static bool WriteToXML<T>(string path, T value)
      {
         try
         {
            XmlSerializer serializer = new XmlSerializer(value == null ? typeof(T) : value.GetType());
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
               serializer.Serialize(stream, value);
            }
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }
   }
}
