/*
 * Holds a position, time of day, status and mode, each part tracked by its own has-flag, and
 * converts them to and from a Telegram of seven fields: latitude, N/S, longitude, E/W, time,
 * status and mode. Absent parts are written as empty fields so that later parts keep their
 * positions. GeogDP and TimeDP carry the decimal places read from the input, so CreateTelegram
 * writes the same precision back. The Builder creates a new message per telegram and fills only
 * the parts whose fields parse.
 */
using System;
using System.Linq;
using System.Text;
using IXMETRA.Coord;

namespace IXMETRA.IO.NMEA
{
   public class GLLMessage : IMessage
   {
      /// <summary>
      /// These are public fields. Reset restores them to 5 and 0, while SetPosition and the Builder
      /// overwrite them.
      /// </summary>
      public int GeogDP = 5;
      public int TimeDP = 0;
      
      string talker;

      bool hasPosition;
      Latitude latitude;
      Longitude longitude;

      TimeOfDay time;
      bool hasTime;
      
      string status;
      bool hasStatus;

      string mode;
      bool hasMode;
      
      public GLLMessage()
      {
         Reset();
      }

      public void Reset()
      {
         talker = string.Empty;
         hasPosition = hasStatus = hasMode = hasTime = false;
         latitude = Latitude.Zero;
         longitude = Longitude.Zero;
         time = new TimeOfDay();
         GeogDP = 5;
         TimeDP = 0;
         status = string.Empty;
         mode = string.Empty;
      }
      
      public string Talker
      {
         get { return talker; }
         set { talker = value; }
      }
      
      public static string Name = "GLL";

      public virtual string Type
      {
         get { return Name; }
      }
      
      /// <summary>
      /// Present parts are joined with single spaces and missing ones are left out, so when there
      /// is no position the text starts with a space, and with nothing set it is empty.
      /// </summary>
      public override string ToString()
      {
         var bob = new StringBuilder();
         if (hasPosition)
            bob.Append( string.Format("{0} {1}", latitude, longitude) );

         if (hasTime)
            bob.Append( string.Format(" {0}", time.ToString()) );

         if (hasStatus)
            bob.Append( string.Format(" {0}", status) );

         if (hasMode)
            bob.Append( string.Format(" {0}", mode) );

         return bob.ToString();
      }
      
      public bool HasPosition { get { return hasPosition; } }
      public Latitude TheLatitude { get { return latitude; } }
      public Longitude TheLongitude { get { return longitude; } }

      public bool HasStatus { get { return hasStatus; } }
      public string Status { get { return status; } set { status = value; hasStatus = true; } }

      public bool HasMode { get { return hasMode; } }
      public string Mode { get { return mode; } set { mode = value; hasMode = true; } }
      
      public bool HasTime {  get { return hasTime; } }
      public TimeOfDay Time { get { return time; } set { time = value; hasTime = true; } }

      private static Selection.ISource CreateModes()
      {
         return null;
      }
      public static Selection.ISource Modes = CreateModes();
      
      public void SetPosition(Latitude _latitude, Longitude _longitude, int dp)
      {
         GeogDP = dp;
         latitude = _latitude;
         longitude = _longitude;
         hasPosition = true;
      }
      
      public virtual Telegram CreateTelegram()
      {
         var telegram = new Telegram(Type, Talker, string.Empty);
         
         // Without a position, the loop adds four empty fields, one each for latitude, its
         // hemisphere, longitude and its hemisphere.
         if (hasPosition)
         {
            // GeogDP is passed by ref, so each CalcDM call may change it; the format string built
            // next uses whatever value is left after both calls.
            var latdm = latitude.AsDegree.CalcDM(ref GeogDP);
            var londm = longitude.AsDegree.CalcDM(ref GeogDP);
            
            var dpfmt = Utility.CreateFormatString(1, 2, GeogDP);
            // Latitude degrees take two digits and longitude degrees three, each followed by the
            // minutes formatted to GeogDP decimals.
            var latfmt = "{0:00}" + dpfmt;
            var lonfmt = "{0:000}" + dpfmt;

            var latstr = string.Format(latfmt, latdm.Degree, latdm.Minute);
            var lonstr = string.Format(lonfmt, londm.Degree, londm.Minute);
            
            telegram.AddItem(latstr);
            // The hemisphere letters come from the sign of each degree-minute value.
            telegram.AddItem(latdm.IsPositive ? "N" : "S");
            telegram.AddItem(lonstr);
            telegram.AddItem(londm.IsPositive ? "E" : "W");
         }
         else for (int i = 1; i < 5; i++)
            telegram.AddEmptyItem();

         if (hasTime)
         {
            var lclTime = time;
            // Time is rounded to TimeDP decimals before being split into hours, minutes and
            // seconds, so the written seconds match the stored precision.
            lclTime.Round(TimeDP);
            var hms = lclTime.GetHMS();
            
            var timFmt = "{0:00}{1:00}" + Utility.CreateFormatString(2, 2, TimeDP);
            
            var timeStr = string.Format(timFmt, hms.Hour, hms.Minute, hms.Second);
            telegram.AddItem(timeStr);
         }
         else
            telegram.AddEmptyItem();
         
         if (hasStatus)
            telegram.AddItem(status);
         else
            telegram.AddEmptyItem();

         if (hasMode)
            telegram.AddItem(mode);
         else
            telegram.AddEmptyItem();

         return telegram;
      }

      public class Builder : IMessageBuilder
      {
         #region
         
         public Builder()
         {
         }
         
         public virtual bool Accepts(string type)
         {
            return 0 == string.Compare(type, GLLMessage.Name, true);
         }
         
         public virtual IMessage Construct(Telegram telegram)
         {
            var telegramlen = telegram.NmrItem;
            // With fewer than six fields there is no status field, and the sentence is rejected
            // with null; the mode field at index 6 stays optional.
            if (telegramlen < 6) return null;
            GLLMessage message = new GLLMessage();
            message.Talker = telegram.Talker;
            
            if (telegram.OKForLatitude(0) && telegram.OKForLongitude(2))
            {
               Latitude latitude = telegram.GetLatitude(0);
               Longitude longitude = telegram.GetLongitude(2);
               
               int latdp = telegram[0].DP;
               int londp = telegram[2].DP;
               
               // Both coordinates share one precision, the larger of the two; for example, 4 and 3
               // decimals give 4.
               int dp = (latdp > londp) ? latdp : londp;
               
               message.SetPosition( latitude, longitude, dp);
            }
            
            if ( telegram.OKForNumber(4) )
            {
               // Field 4 holds hhmmss with optional fractional seconds. For example, 123456.5
               // gives ipMS 1234, mm 34 and hh 12, while Number.Modulo supplies the seconds part.
               double tim = telegram.GetNumber(4);
               double ss = Number.Modulo(tim, 100);
               
               int ipMS = (int)( tim / 100 );
               int mm = ipMS % 100;
               int hh = ipMS / 100;
               message.Time = new TimeOfDay(hh, mm, ss);
               // Keeps the decimals of the time field so that CreateTelegram writes it back with
               // the same precision.
               message.TimeDP = telegram[4].DP;
            }
            
            if ( telegram.OKForText(5) )
            {
               message.Status = telegram.GetText(5);
            }
            
            if ( telegram.OKForText(6) )
            {
               message.Mode = telegram.GetText(6);
            }
            
            return message;
         }
         #endregion

      }
      
   }
   
}
