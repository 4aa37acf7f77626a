/*
 * Models an NMEA GGA fix sentence and converts it in both directions. Builder.Construct reads a
 * Telegram's items by position into a message and records the decimal places each number had.
 * CreateTelegram writes the fields back using those places, so a parsed sentence is re-emitted
 * close to its input precision. Every field is paired with a has-flag, and an absent field is
 * written as an empty item so that every later field keeps its position. Reset also restores the
 * default decimal places, so a reused message does not carry precision over from an earlier parse.
 */
using System;
using System.Globalization;
using System.Text;
using IXMETRA.Coord;

namespace IXMETRA.IO.NMEA
{
   /// <summary>
   /// GGA sentence: time, position, fix quality, number of satellites, HDOP, height above the
   /// geoid, geoid separation, age of corrections and reference station id. Each part is optional
   /// and has a has-flag that its setter raises and only Reset clears.
   /// </summary>
   public class GGAMessage : IMessage
   {
      /// <summary>
      /// A public static field that Type and Builder.Accepts both read.
      /// </summary>
      public static string Name = "GGA";

      /// <summary>
      /// Decimal places of the minutes when written; SetPosition takes the precision parsed from
      /// input.
      /// </summary>
      public int GeogDP = 5;
      /// <summary>
      /// These defaults are overwritten by Construct with the precision found in the input.
      /// </summary>
      public int TimeDP = 2;
      public int HeightDP = 3;
      public int DOPDP = 1;

      string talker;

      bool hasTime;
      TimeOfDay time;

      bool hasPosition;
      Latitude latitude;
      Longitude longitude;

      bool hasQuality;
      int quality;

      bool hasNmrSV;
      int nmrSV;

      bool hasDOP;
      double dop;

      bool hasHeight;
      double height;

      bool hasGeoid;
      double geoid;

      bool hasAge;
      double age;

      bool hasRefID;
      int refID;

      public GGAMessage()
      {
         Reset();
      }

      public GGAMessage(GGAMessage message)
      {
         Copy(message);
      }

      public GGAMessage Clone()
      {
         return new GGAMessage(this);
      }

      public void Reset()
      {
         talker = string.Empty;
         // Clearing every flag makes CreateTelegram write all fields as empty items.
         hasTime = hasPosition = hasQuality = hasNmrSV = hasDOP = hasHeight = hasGeoid = hasAge = hasRefID = false;
         time = new TimeOfDay();
         latitude = Latitude.Zero;
         longitude = Longitude.Zero;
         quality = nmrSV = refID = 0;
         dop = height = geoid = age = 0;
         // Same values as the field initialisers, so a reset message formats like a new one.
         GeogDP = 5;
         TimeDP = 2;
         HeightDP = 3;
         DOPDP = 1;
      }

      public void Copy(GGAMessage gga)
      {
         talker = gga.talker;
         hasTime = gga.hasTime; time = gga.time;
         hasPosition = gga.hasPosition; latitude = gga.latitude.Clone(); longitude = gga.longitude.Clone();
         hasQuality = gga.hasQuality; quality = gga.quality;
         hasNmrSV = gga.hasNmrSV; nmrSV = gga.nmrSV;
         hasDOP = gga.hasDOP; dop = gga.dop;
         hasHeight = gga.hasHeight; height = gga.height;
         hasGeoid = gga.hasGeoid; geoid = gga.geoid;
         hasAge = gga.hasAge; age = gga.age;
         hasRefID = gga.hasRefID; refID = gga.refID;
         GeogDP = gga.GeogDP; TimeDP = gga.TimeDP; HeightDP = gga.HeightDP; DOPDP = gga.DOPDP;
      }

      public virtual string Talker
      {
         get { return talker; }
         set { talker = value; }
      }

      public virtual string Type
      {
         get { return Name; }
      }

      public bool HasTime { get { return hasTime; } }
      public TimeOfDay Time { get { return time; } set { time = value; hasTime = true; } }

      public bool HasPosition { get { return hasPosition; } }
      public Latitude TheLatitude { get { return latitude; } }
      public Longitude TheLongitude { get { return longitude; } }

      /// <summary>
      /// The precision travels with the position, because CreateTelegram formats the minutes with
      /// GeogDP.
      /// </summary>
      public void SetPosition(Latitude _latitude, Longitude _longitude, int dp)
      {
         GeogDP = dp;
         latitude = _latitude;
         longitude = _longitude;
         hasPosition = true;
      }

      /// <summary>
      /// 0 no fix, 1 autonomous, 2 differential, 4 RTK fixed, 5 RTK float, 6 estimated, ...
      /// </summary>
      public bool HasQuality { get { return hasQuality; } }
      public int Quality { get { return quality; } set { quality = value; hasQuality = true; } }

      public bool HasNmrSV { get { return hasNmrSV; } }
      public int NmrSV { get { return nmrSV; } set { nmrSV = value; hasNmrSV = true; } }

      /// <summary>
      /// Horizontal dilution of precision.
      /// </summary>
      public bool HasDOP { get { return hasDOP; } }
      public double DOP { get { return dop; } set { dop = value; hasDOP = true; } }

      /// <summary>
      /// Antenna height above the geoid (mean sea level), metres.
      /// </summary>
      public bool HasHeight { get { return hasHeight; } }
      public double TheHeight { get { return height; } set { height = value; hasHeight = true; } }

      /// <summary>
      /// Geoid separation: ellipsoid height minus geoid height, metres.
      /// </summary>
      public bool HasGeoid { get { return hasGeoid; } }
      public double Geoid { get { return geoid; } set { geoid = value; hasGeoid = true; } }

      /// <summary>
      /// Age of the differential corrections, seconds.
      /// </summary>
      public bool HasAge { get { return hasAge; } }
      public double Age { get { return age; } set { age = value; hasAge = true; } }

      public bool HasRefID { get { return hasRefID; } }
      public int RefID { get { return refID; } set { refID = value; hasRefID = true; } }

      public override string ToString()
      {
         var bob = new StringBuilder();
         if (hasTime)
            bob.Append(time.ToString());
         if (hasPosition)
            bob.Append(string.Format(" {0} {1}", latitude, longitude));
         if (hasHeight)
            bob.Append(string.Format(CultureInfo.InvariantCulture, " {0}m", height));
         if (hasQuality)
            bob.Append(string.Format(" Q{0}", quality));
         if (hasNmrSV)
            bob.Append(string.Format(" {0}SV", nmrSV));
         // Trim removes the leading space left when there is no time.
         return bob.ToString().Trim();
      }

      static string Fixed(double value, int dp)
      {
         // A negative dp is clamped, so -1 becomes format "F0" rather than an invalid "F-1".
         return value.ToString("F" + Math.Max(0, dp), CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Minutes as two integer digits and dp decimals, e.g. 07.038.
      /// </summary>
      static string Minutes(double minutes, int dp)
      {
         // With dp 3, 7.0383 gives "07.038"; with dp 0 the format "00" gives whole minutes only.
         string fmt = dp > 0 ? "00." + new string('0', dp) : "00";
         return minutes.ToString(fmt, CultureInfo.InvariantCulture);
      }

      public virtual Telegram CreateTelegram()
      {
         var telegram = new Telegram(Type, Talker, string.Empty);

         if (hasTime)
         {
            var lclTime = time;
            lclTime.Round(TimeDP);
            var hms = lclTime.GetHMS();
            // Seconds are padded to two integer digits. 12:07:05.5 with TimeDP 2 gives "05.50" and
            // the item "120705.50".
            string secs = hms.Second.ToString(TimeDP > 0 ? "00." + new string('0', TimeDP) : "00", CultureInfo.InvariantCulture);
            telegram.AddItem(string.Format("{0:00}{1:00}{2}", hms.Hour, hms.Minute, secs));
         }
         else
            telegram.AddEmptyItem();

         if (hasPosition)
         {
            // CalcDM takes dp by reference and may change it, so dp is reset before the longitude
            // call; the minutes are then formatted with GeogDP.
            int dp = GeogDP;
            var latdm = latitude.AsDegree.CalcDM(ref dp);
            dp = GeogDP;
            var londm = longitude.AsDegree.CalcDM(ref dp);
            // Latitude degrees use two digits and longitude degrees three. 5° 7.038' at dp 3 gives
            // "0507.038".
            telegram.AddItem(string.Format("{0:00}", latdm.Degree) + Minutes(latdm.Minute, GeogDP));
            // The hemisphere letter comes from the sign of the degree-minute value, not from the
            // digits.
            telegram.AddItem(latdm.IsPositive ? "N" : "S");
            telegram.AddItem(string.Format("{0:000}", londm.Degree) + Minutes(londm.Minute, GeogDP));
            telegram.AddItem(londm.IsPositive ? "E" : "W");
         }
         else for (int i = 0; i < 4; i++)
            telegram.AddEmptyItem();

         if (hasQuality) telegram.AddItem(quality.ToString(CultureInfo.InvariantCulture));
         else telegram.AddEmptyItem();

         // Two digits, so 8 satellites are written as "08".
         if (hasNmrSV) telegram.AddItem(string.Format("{0:00}", nmrSV));
         else telegram.AddEmptyItem();

         if (hasDOP) telegram.AddItem(Fixed(dop, DOPDP));
         else telegram.AddEmptyItem();

         // The value and its unit letter are two items; when the height is absent, both are left
         // empty.
         if (hasHeight) { telegram.AddItem(Fixed(height, HeightDP)); telegram.AddItem("M"); }
         else { telegram.AddEmptyItem(); telegram.AddEmptyItem(); }

         if (hasGeoid) { telegram.AddItem(Fixed(geoid, HeightDP)); telegram.AddItem("M"); }
         else { telegram.AddEmptyItem(); telegram.AddEmptyItem(); }

         // Age is always written with one decimal, whatever its input precision.
         if (hasAge) telegram.AddItem(Fixed(age, 1));
         else telegram.AddEmptyItem();

         // Four digits, so station 23 is written as "0023".
         if (hasRefID) telegram.AddItem(string.Format("{0:0000}", refID));
         else telegram.AddEmptyItem();

         return telegram;
      }

      public class Builder : IMessageBuilder
      {
         public Builder()
         {
         }

         public virtual bool Accepts(string type)
         {
            // The comparison ignores case, so "gga" is also accepted.
            return 0 == string.Compare(type, GGAMessage.Name, true);
         }

         /// <summary>
         /// Needs the nine fields up to the height (index 0 to 8); the geoid, age and station id
         /// that follow are optional. A field present but of the wrong kind gives null.
         /// </summary>
         public virtual IMessage Construct(Telegram telegram)
         {
            // Items 0 to 8 must exist even when empty; shorter sentences are rejected.
            if (telegram.NmrItem < 9)
               return null;

            GGAMessage message = new GGAMessage();
            message.Talker = telegram.Talker;

            // An empty item leaves the field's flag false, so it is written back as empty.
            if (!telegram.IsEmpty(0))
            {
               if (!telegram.OKForNumber(0))
                  return null;
               double tim = telegram.GetNumber(0);
               // The time is read as the number hhmmss.ss. For 123519.5, hh = 12, mm = 1235 % 100
               // = 35 and ss = 123519.5 - 120000 - 3500 = 19.5.
               int hh = (int)(tim / 10000);
               int mm = (int)(tim / 100) % 100;
               double ss = tim - hh * 10000 - mm * 100;
               message.Time = new TimeOfDay(hh, mm, ss);
               message.TimeDP = telegram[0].DP;
            }

            // If either coordinate is present, both must parse, or the whole sentence is rejected.
            if (!telegram.IsEmpty(1) || !telegram.IsEmpty(3))
            {
               if (!telegram.OKForLatitude(1) || !telegram.OKForLongitude(3))
                  return null;
               int latdp = telegram[1].DP;
               int londp = telegram[3].DP;
               // The larger precision is used for both coordinates: latitude at 4 and longitude at
               // 5 write both with 5.
               message.SetPosition(telegram.GetLatitude(1), telegram.GetLongitude(3), Math.Max(latdp, londp));
            }

            if (!telegram.IsEmpty(5))
            {
               if (!telegram.OKForInteger(5))
                  return null;
               message.Quality = telegram.GetInteger(5);
            }

            if (!telegram.IsEmpty(6))
            {
               if (!telegram.OKForInteger(6))
                  return null;
               message.NmrSV = telegram.GetInteger(6);
            }

            if (!telegram.IsEmpty(7))
            {
               if (!telegram.OKForNumber(7))
                  return null;
               message.DOP = telegram.GetNumber(7);
               message.DOPDP = telegram[7].DP;
            }

            if (!telegram.IsEmpty(8))
            {
               if (!telegram.OKForNumber(8))
                  return null;
               message.TheHeight = telegram.GetNumber(8);
               message.HeightDP = telegram[8].DP;
            }

            // These trailing fields are checked without IsEmpty, so one that fails is skipped
            // instead of rejecting the sentence. Their precision is not recorded, so geoid is
            // written with HeightDP.
            if (telegram.OKForNumber(10))
               message.Geoid = telegram.GetNumber(10);

            if (telegram.OKForNumber(12))
               message.Age = telegram.GetNumber(12);

            if (telegram.OKForInteger(13))
               message.RefID = telegram.GetInteger(13);

            return message;
         }
      }
   }
}
