using System;
using System.Globalization;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// GPS system time as a week number (from 6 Jan 1980, not rolled over at 1024) and seconds of
   /// the week. GPS time has no leap seconds: UTC converts through the GPS-UTC offset in force at
   /// that date.
   /// </summary>
   public class GPSTime : IComparable<GPSTime>, IEquatable<GPSTime>
   {
      public const double SecondsPerWeek = 604800.0;

      public static readonly DateTime Epoch = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);

      // UTC dates from which GPS time ran ahead of UTC by one more second.
      static readonly DateTime[] leapDates =
      {
         new DateTime(1981, 7, 1), new DateTime(1982, 7, 1), new DateTime(1983, 7, 1),
         new DateTime(1985, 7, 1), new DateTime(1988, 1, 1), new DateTime(1990, 1, 1),
         new DateTime(1991, 1, 1), new DateTime(1992, 7, 1), new DateTime(1993, 7, 1),
         new DateTime(1994, 7, 1), new DateTime(1996, 1, 1), new DateTime(1997, 7, 1),
         new DateTime(1999, 1, 1), new DateTime(2006, 1, 1), new DateTime(2009, 1, 1),
         new DateTime(2012, 7, 1), new DateTime(2015, 7, 1), new DateTime(2017, 1, 1),
      };

      int week;
      double seconds;

      public GPSTime()
      {
         week = 0;
         seconds = 0;
      }

      public GPSTime(int _week, double _seconds)
      {
         SetTo(_week, _seconds);
      }

      public GPSTime(GPSTime time)
      {
         week = time.week;
         seconds = time.seconds;
      }

      public static GPSTime Zero
      {
         get { return new GPSTime(); }
      }

      public static GPSTime Now
      {
         get { return FromUTC(DateTime.UtcNow); }
      }

      public bool IsZero
      {
         get { return week == 0 && seconds == 0; }
      }

      public int Week
      {
         get { return week; }
      }

      /// <summary>
      /// Seconds of the week, 0 to 604800.
      /// </summary>
      public double Seconds
      {
         get { return seconds; }
      }

      /// <summary>
      /// Seconds since the GPS epoch.
      /// </summary>
      public double TotalSeconds
      {
         get { return week * SecondsPerWeek + seconds; }
      }

      /// <summary>
      /// Sets the week and seconds, carrying seconds outside 0..604800 into the week.
      /// </summary>
      public void SetTo(int _week, double _seconds)
      {
         int carry = (int)Math.Floor(_seconds / SecondsPerWeek);
         week = _week + carry;
         seconds = _seconds - carry * SecondsPerWeek;
      }

      public void Copy(GPSTime time)
      {
         week = time.week;
         seconds = time.seconds;
      }

      public GPSTime Clone()
      {
         return new GPSTime(this);
      }

      /// <summary>
      /// GPS minus UTC, in whole seconds, at the given UTC time.
      /// </summary>
      public static int LeapSecondsAt(DateTime utc)
      {
         int n = 0;
         foreach (DateTime d in leapDates)
         {
            if (utc >= d)
               n++;
         }
         return n;
      }

      public static GPSTime FromUTC(DateTime utc)
      {
         double total = (utc - Epoch).Ticks / (double)TimeSpan.TicksPerSecond + LeapSecondsAt(utc);
         return new GPSTime(0, total);
      }

      /// <summary>
      /// This time on the GPS scale as a DateTime: the epoch plus the elapsed seconds, without
      /// the leap seconds that UTC takes off.
      /// </summary>
      public DateTime DateTime
      {
         get { return Epoch.AddTicks((long)Math.Round(TotalSeconds * TimeSpan.TicksPerSecond)); }
      }

      /// <summary>
      /// The UTC time of this GPS time (DateTimeKind.Utc).
      /// </summary>
      public DateTime UTC
      {
         get
         {
            DateTime gps = DateTime.SpecifyKind(Epoch.AddTicks((long)Math.Round(TotalSeconds * TimeSpan.TicksPerSecond)), DateTimeKind.Utc);
            DateTime utc = gps.AddSeconds(-LeapSecondsAt(gps));
            // Near a leap the count taken at the GPS date can be one too many; take it again at
            // the UTC date found.
            return gps.AddSeconds(-LeapSecondsAt(utc));
         }
      }

      /// <summary>
      /// The time nearest to this one whose position within period equals timeInPeriod, e.g. a
      /// time of hour resolved against now with period one hour.
      /// </summary>
      public GPSTime ResolveTo(TimeSpan timeInPeriod, TimeSpan period)
      {
         double p = period.TotalSeconds;
         double total = TotalSeconds;
         double start = Math.Floor(total / p) * p;
         double t = start + timeInPeriod.TotalSeconds;
         if (t - total > p / 2)
            t -= p;
         else if (total - t > p / 2)
            t += p;
         return new GPSTime(0, t);
      }

      /// <summary>
      /// The time with the given seconds of week nearest this one, in this week or the one before
      /// or after.
      /// </summary>
      public GPSTime GetClosest(double secondsOfWeek)
      {
         GPSTime closest = new GPSTime(week, secondsOfWeek);
         double diff = closest.TotalSeconds - TotalSeconds;
         if (diff > SecondsPerWeek / 2)
            closest.SetTo(week - 1, secondsOfWeek);
         else if (diff < -SecondsPerWeek / 2)
            closest.SetTo(week + 1, secondsOfWeek);
         return closest;
      }

      /// <summary>
      /// Time of the GPS day (seconds of week modulo one day).
      /// </summary>
      public TimeOfDay TimeOfDay
      {
         get { return new TimeOfDay(seconds % TimeOfDay.SecondsInDay); }
      }

      public static TimeSpan operator -(GPSTime one, GPSTime two)
      {
         return TimeSpan.FromTicks((long)Math.Round((one.TotalSeconds - two.TotalSeconds) * TimeSpan.TicksPerSecond));
      }

      public static GPSTime operator +(GPSTime time, TimeSpan span)
      {
         return new GPSTime(time.week, time.seconds + span.TotalSeconds);
      }

      public static GPSTime operator -(GPSTime time, TimeSpan span)
      {
         return new GPSTime(time.week, time.seconds - span.TotalSeconds);
      }

      public static int Compare(GPSTime one, GPSTime two)
      {
         return one.TotalSeconds.CompareTo(two.TotalSeconds);
      }

      public static bool operator ==(GPSTime one, GPSTime two)
      {
         if (ReferenceEquals(one, two)) return true;
         if (ReferenceEquals(one, null) || ReferenceEquals(two, null)) return false;
         return Compare(one, two) == 0;
      }

      public static bool operator !=(GPSTime one, GPSTime two) { return !(one == two); }
      public static bool operator <(GPSTime one, GPSTime two) { return Compare(one, two) < 0; }
      public static bool operator >(GPSTime one, GPSTime two) { return Compare(one, two) > 0; }
      public static bool operator <=(GPSTime one, GPSTime two) { return Compare(one, two) <= 0; }
      public static bool operator >=(GPSTime one, GPSTime two) { return Compare(one, two) >= 0; }

      public int CompareTo(GPSTime other) { return Compare(this, other); }
      public bool Equals(GPSTime other) { return this == other; }
      public override bool Equals(object obj) { return Equals(obj as GPSTime); }
      public override int GetHashCode() { return TotalSeconds.GetHashCode(); }

      public override string ToString()
      {
         return string.Format(CultureInfo.InvariantCulture, "{0}:{1:f3}", week, seconds);
      }
   }
}
