using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using IXMETRA.Coord;

namespace IXMETRA.IO.NMEA
{
   public enum TelegramMode { Empty, String, Char, Number, Integer }

   /// <summary>
   /// The fields of one NMEA sentence: talker, sentence type and the comma-separated items.
   /// Sentence gives the text form "$TTSSS,items*CS"; TryParse reads it back and rejects a
   /// checksum that does not match.
   /// </summary>
   public class Telegram
   {
      string type;
      string talker;
      List<TelegramItem> items;

      public Telegram(string _type, string _talker, string _items)
      {
         type = _type ?? string.Empty;
         talker = _talker ?? string.Empty;
         items = new List<TelegramItem>();
         if (!string.IsNullOrEmpty(_items))
         {
            foreach (string item in _items.Split(','))
               items.Add(new TelegramItem(item));
         }
      }

      public Telegram(Telegram telegram)
      {
         type = telegram.type;
         talker = telegram.talker;
         items = new List<TelegramItem>();
         foreach (TelegramItem item in telegram.items)
            items.Add(item.Clone());
      }

      public Telegram Clone()
      {
         return new Telegram(this);
      }

      public string Type { get { return type; } }
      public string Talker { get { return talker; } }
      public int NmrItem { get { return items.Count; } }

      public TelegramItem this[int index]
      {
         get { return items[index]; }
      }

      public void AddItem(string text)
      {
         items.Add(new TelegramItem(text));
      }

      public void AddItem(string format, params object[] args)
      {
         items.Add(new TelegramItem(string.Format(CultureInfo.InvariantCulture, format, args)));
      }

      public void AddEmptyItem()
      {
         items.Add(new TelegramItem());
      }

      public bool IsEmpty(int index)
      {
         return !Has(index) || items[index].IsEmpty;
      }

      bool Has(int index)
      {
         return index >= 0 && index < items.Count;
      }

      public bool OKForText(int index) { return Has(index) && items[index].IsString; }
      public bool OKForChar(int index) { return Has(index) && items[index].IsChar; }
      public bool OKForChar(int index, string charList) { return Has(index) && items[index].IsOneOf(charList); }
      public bool OKForInteger(int index) { return Has(index) && items[index].IsInteger; }
      public bool OKForNumber(int index) { return Has(index) && items[index].IsNumber; }
      public bool OKForLatitude(int index) { return OKForNumber(index) && OKForChar(index + 1, "NS"); }
      public bool OKForLongitude(int index) { return OKForNumber(index) && OKForChar(index + 1, "EW"); }

      public string GetText(int index) { return items[index].Text; }
      public char GetChar(int index) { return items[index].Char; }
      public int GetInteger(int index) { return items[index].Integer; }
      public double GetNumber(int index) { return items[index].Number; }

      /// <summary>
      /// Reads ddmm.mmm from item index and the N/S letter from the item after it.
      /// </summary>
      public Latitude GetLatitude(int index)
      {
         double value = items[index].Number;
         int deg = (int)(value / 100);
         return new Latitude(deg, value - deg * 100, items[index + 1].Char);
      }

      /// <summary>
      /// Reads dddmm.mmm from item index and the E/W letter from the item after it.
      /// </summary>
      public Longitude GetLongitude(int index)
      {
         double value = items[index].Number;
         int deg = (int)(value / 100);
         return new Longitude(deg, value - deg * 100, items[index + 1].Char);
      }

      /// <summary>
      /// Address and items, the text between '$' and '*'.
      /// </summary>
      public string Body
      {
         get
         {
            var bob = new StringBuilder(talker + type);
            foreach (TelegramItem item in items)
            {
               bob.Append(',');
               bob.Append(item.Text);
            }
            return bob.ToString();
         }
      }

      public static byte CalcChecksum(string body)
      {
         byte sum = 0;
         foreach (char c in body)
            sum ^= (byte)c;
         return sum;
      }

      /// <summary>
      /// The whole sentence with its checksum, without the line end.
      /// </summary>
      public string Sentence
      {
         get
         {
            string body = Body;
            return string.Format("${0}*{1:X2}", body, CalcChecksum(body));
         }
      }

      public Bytes Encode()
      {
         return new Bytes(Sentence + "\r\n");
      }

      public override string ToString()
      {
         return Sentence;
      }

      /// <summary>
      /// Reads one sentence ("$GPGGA,...*hh", line end optional). A sentence without '*' is taken
      /// as it stands; one whose checksum differs gives false.
      /// </summary>
      public static bool TryParse(string text, out Telegram telegram)
      {
         telegram = null;
         if (string.IsNullOrEmpty(text))
            return false;
         text = text.Trim();
         if (text.Length < 2 || (text[0] != '$' && text[0] != '!'))
            return false;

         string body = text.Substring(1);
         int star = body.LastIndexOf('*');
         if (star >= 0)
         {
            string cs = body.Substring(star + 1);
            body = body.Substring(0, star);
            int given;
            if (!int.TryParse(cs, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out given))
               return false;
            if (given != CalcChecksum(body))
               return false;
         }

         int comma = body.IndexOf(',');
         string address = comma < 0 ? body : body.Substring(0, comma);
         string rest = comma < 0 ? string.Empty : body.Substring(comma + 1);
         if (address.Length < 2)
            return false;

         // Proprietary sentences carry "P" in place of a talker.
         int talkerLen = (address[0] == 'P') ? 1 : 2;
         telegram = new Telegram(address.Substring(talkerLen), address.Substring(0, talkerLen), string.Empty);
         if (comma >= 0)
         {
            foreach (string item in rest.Split(','))
               telegram.AddItem(item);
         }
         return true;
      }
   }
}
