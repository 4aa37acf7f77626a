/*
 * Parses one text field of a telegram into the most specific form it fits: empty, string, single
 * character, floating number or integer. Each later test that succeeds overrides the mode set by
 * an earlier one, so "7" ends as Integer while its character is still kept. The accessors and Is
 * properties let a telegram check a field's form before reading it.
 */
using System;
using System.Globalization;

namespace IXMETRA.IO.NMEA
{
   public class TelegramItem
   {
      TelegramMode mode;
      string text;
      char ch;
      int z;
      double r;
      int dp;
      
      public TelegramItem()
      {
         Reset();
      }

      public TelegramItem(TelegramItem item)
      {
         Copy(item);
      }

      public TelegramItem(string _text)
      {
         Reset();
         
         // Null or empty text leaves the item in the Empty mode set by Reset.
         if (string.IsNullOrEmpty(_text)) return;
         
         text = _text;
         
         mode = TelegramMode.String;
         
         if (text.Length == 1)
         {
            mode = TelegramMode.Char;
            ch =  text[0];
         }
         
         // Both TryParse calls use the invariant culture: NMEA numbers always use a decimal point.
         if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out r))
         {
            mode = TelegramMode.Number;
            int pos = text.IndexOf('.');
            // dp counts the digits after the point; for example, "4916.45" gives 2 and "12" gives
            // 0.
            if (pos >= 0) dp = text.Length - (pos + 1);
            else dp = 0;
         }
         
         if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out z))
         {
            mode = TelegramMode.Integer;
         }
      }  
      
      public TelegramItem Clone()
      {
         return new TelegramItem(this);
      }
      
      public void Reset()
      {
         mode = TelegramMode.Empty;
         text = string.Empty;
         ch = '\0';
         z = 0;
         r = 0;
         dp = 0;
      }
      
      public void Copy(TelegramItem item)
      {
         mode = item.mode;
         text = item.text;
         ch = item.ch;
         z = item.z;
         r = item.r;
         dp = item.dp;
      }
      
      /// <summary>
      /// Works only on single-character items; for example, "S" checked against "NS" gives true,
      /// and IndexOf would return 1.
      /// </summary>
      public bool IsOneOf(string charList)
      {
         if ( !IsChar ) return false;
         return -1 < charList.IndexOf(Char);
      }

      public int IndexOf(string charList)
      {
         if ( !IsChar ) return -1;
         return charList.IndexOf(Char);
      }

      public bool IsEmpty { get { return mode == TelegramMode.Empty; } }
      /// <summary>
      /// True for any non-empty text, numbers included.
      /// </summary>
      public bool IsString { get { return mode != TelegramMode.Empty; } }
      /// <summary>
      /// Tested on ch rather than on mode, so a one-digit item in Integer mode still counts as a
      /// character.
      /// </summary>
      public bool IsChar { get { return ch != '\0'; } }
      public bool IsNumber { get { return mode == TelegramMode.Number || mode == TelegramMode.Integer; } }
      public bool IsInteger { get { return mode == TelegramMode.Integer; } }

      public TelegramMode Mode
      {
         get { return mode; }
      }
      
      public string Text
      {
         get { return text; }
      }
      
      public char Char
      {
         get { return ch; }
      }
      
      public int Integer
      {
         get { return z; }
      }
      
      public double Number
      {
         get { return r; }
      }
      
      public int DP
      {
         get { return dp; }
      }
      
      public override string ToString()
      {
         return string.Format("{0} ({1})", text, mode);
      }
   }
}
