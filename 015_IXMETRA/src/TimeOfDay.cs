/*
 * A time of day held as a double count of seconds since midnight. It converts from
 * hours/minutes/seconds, HMS and DateTime, and supports comparison, text formatting and parsing,
 * and binary I/O. Add and Round wrap the value into one day of MaxSeconds and return the number of
 * whole days carried. Take and the ResolveTo methods choose the nearest occurrence across
 * midnight, treating differences of more than half a day as belonging to the neighbouring day.
 * Printing rounds or truncates a copy, then splits it through GetHMS.
 */
using System;
using System.Text;

namespace IXMETRA
{
    public struct TimeOfDay : IEditable
    {
        /// <summary>
        /// Day length in seconds (86400); MaxSeconds and HalfDay derive from it and are what the
        /// wrapping code uses.
        /// </summary>
        public const double SecondsInDay = 24 * 3600;
        public static double MaxSeconds = SecondsInDay;
        public static double HalfDay = SecondsInDay / 2;

        public double Seconds;

        /// <summary>
        /// Stores the value as given with no wrapping, so values outside a single day can be held.
        /// </summary>
        public TimeOfDay(double seconds) { Seconds = seconds; }
        /// <summary>
        /// Seconds must be assigned before an instance method can be called from a struct
        /// constructor.
        /// </summary>
        public TimeOfDay(int hours, int mins, double secs) { Seconds = 0; Set(hours, mins, secs); }
        public TimeOfDay(HMS hms) { Seconds = 0; Set(hms); }
        public TimeOfDay(DateTime when)
        {
            Seconds = 0; Set(when);
        }
        public static TimeOfDay Now { get { return new TimeOfDay(Timer.Now); } }
        

        /// <summary>
        /// Equality is an exact comparison of the double seconds, matching the hash and the
        /// operators below.
        /// </summary>
        public override bool Equals(object obj)
        {   TimeOfDay tod2 = (TimeOfDay)obj;
            return this.Seconds == tod2.Seconds;
        }

        public override int GetHashCode()
        {   return Seconds.GetHashCode();
        }

        public static bool operator ==(TimeOfDay time1, TimeOfDay time2) { return time1.Seconds == time2.Seconds; }
        public static bool operator !=(TimeOfDay time1, TimeOfDay time2) { return time1.Seconds != time2.Seconds; }
        public static bool operator <=(TimeOfDay time1, TimeOfDay time2) { return time1.Seconds <= time2.Seconds; }
        public static bool operator < (TimeOfDay time1, TimeOfDay time2) { return time1.Seconds <  time2.Seconds; }
        public static bool operator >=(TimeOfDay time1, TimeOfDay time2) { return time1.Seconds >= time2.Seconds; }
        public static bool operator > (TimeOfDay time1, TimeOfDay time2) { return time1.Seconds >  time2.Seconds; }

        /// <summary>
        /// Works on a copy so the operand is unchanged; the day carry from Add is dropped, e.g.
        /// 23:00 + 2h gives 01:00.
        /// </summary>
        public static TimeOfDay operator +(TimeOfDay timeOfDay, TimeSpan time)
        {   TimeOfDay lhs = timeOfDay;
            lhs.Add(time);
            return lhs;
        }
        public static TimeOfDay operator -(TimeOfDay timeOfDay, TimeSpan time)
        {   TimeOfDay lhs = timeOfDay;
            lhs.Add(-time);
            return lhs;
        }

        /// <summary>
        /// The result is the shortest signed span across midnight, computed by Take.
        /// </summary>
        public static TimeSpan operator -(TimeOfDay tod1, TimeOfDay tod2) { return tod1.Take(tod2); }

        public void Set(double _seconds) { Seconds = _seconds; }

        /// <summary>
        /// No range checks: (25, 0, 0) gives 90000 seconds.
        /// </summary>
        public void Set(int hours, int mins, double secs)
        {   Seconds = hours * 3600.0
                          + mins  * 60.0
                          + secs;
        }

        public void Set(HMS hms)
        {   Set(hms.Hour, hms.Minute, hms.Second);
        }

        public void Set(DateTime when)
        {
            TimeSpan tod = when.TimeOfDay;

            // Built from hours, minutes, seconds and milliseconds, so ticks finer than a
            // millisecond are not kept.
            Seconds = 3600.0 * tod.Hours +
                      60.0  * tod.Minutes +
                      tod.Seconds +
                      when.TimeOfDay.Milliseconds * 0.001;
        }

        /// <summary>
        /// When the rounded value reaches MaxSeconds, one day is subtracted and 1 is returned;
        /// otherwise the result is 0.
        /// </summary>
        public int Round(int prec)
        {   Seconds = Number.Round(Seconds,prec);
            if (Seconds < MaxSeconds) return 0;
            Seconds -= MaxSeconds;
            return 1;
        }

        public void Truncate(int prec) { Seconds = Number.Truncate(this.Seconds, prec); }

        public int Round() { return Round(0); }
        public void Truncate() { Truncate(0); }

        /// <summary>
        /// The result is the whole days carried. For example, 86000 + 1000 gives 87000, so dDay is
        /// 1 and Seconds becomes 600. For 100 − 200 = −100, the cast gives dDay 0, so the negative
        /// branch adds a day (Seconds 86300) and returns −1.
        /// </summary>
        public int Add(TimeSpan time)
        {   Seconds += time.TotalSeconds;
            int dDay = (int)(Seconds / MaxSeconds);
            Seconds -= dDay * MaxSeconds;
            if (Seconds < 0)
            {   Seconds += MaxSeconds;
                dDay--;
            }
            return dDay;
        }

        /// <summary>
        /// Folds the difference into ±half a day: 100 − 86300 = −86200, which is below −43200, so
        /// it becomes 200 seconds. The earlier time just after midnight therefore counts as later.
        /// </summary>
        public TimeSpan Take(TimeOfDay tod)
        {   double seconds = Seconds - tod.Seconds;
            if (seconds > HalfDay) seconds -= MaxSeconds;
            else if (seconds < -HalfDay) seconds += MaxSeconds;
            return TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Hour and Minute are clamped, so any excess at or beyond a day goes into Second: 86400
        /// gives 23:59 and 60 seconds.
        /// </summary>
        public void GetHMS(ref HMS hms)
        {   hms.Hour = (int)(Seconds / 3600.0);
            if (hms.Hour >= 24) hms.Hour = 23;
            // we now need the remainder after the hours
            double rem = Seconds - (hms.Hour * 3600.0);
            hms.Minute = (int)(rem / 60.0);
            if (hms.Minute >= 60) hms.Minute = 59;
            hms.Second = rem - (hms.Minute * 60.0);
        }

        public IXMETRA.TimeOfDay.HMS GetHMS()
        {   HMS hms = new HMS();
            GetHMS(ref hms);
            return hms;
        }

        /// <summary>
        /// Treats input as a reading known only modulo range, for example a clock that wraps. v is
        /// the offset of this time from input. It is shifted by one range when it lies half a range
        /// or more on either side, so seconds = Seconds − v is the value nearest this time. The
        /// result is wrapped into one day, and the days crossed are reported in _dDay.
        /// </summary>
        public void  ResolveTo(double input, double range, ref TimeOfDay tod, ref int _dDay)
        {   // this input is in secs - MOD the range, than modify to see if we are within 1/2 range of it
            double v = Number.Modulo((this.Seconds - input), range);

            // v is now in seconds, check to see if we should modify it by a full range.
            double halfRange = 0.5 * range;

            if (v <= -halfRange) v += range;

            if (v > halfRange) v -= range;

            int dDay = 0;
            double seconds = this.Seconds - v;

            if (seconds < 0)
            {   seconds += TimeOfDay.MaxSeconds;
                dDay--;
            }
                
            if (seconds >= TimeOfDay.MaxSeconds)
            {   seconds -= TimeOfDay.MaxSeconds;
                dDay++;
            }

            _dDay = dDay;
            tod.Set(seconds);
        }

        /// <summary>
        /// Convenience form that drops the day carry.
        /// </summary>
        public TimeOfDay ResolveTo(double input, double range)
        {   TimeOfDay tod = new TimeOfDay();
            int dDay = 0;

            ResolveTo(input, range, ref tod, ref dDay);

            return tod;
        }
        
        public string PrintTrunc(int prec) { return Print(prec,true); }
        public string PrintRound(int prec) { return Print(prec,false); }

        public string PrintTrunc() { return PrintTrunc(0); }
        public string PrintRound() { return PrintRound(0); }

        /// <summary>
        /// prec &gt; 0 gives a fixed number of decimals, prec &lt; 0 gives up to eight optional
        /// ones. For example, 3723.456 seconds at prec 2, truncated, prints "01:02:03.45".
        /// </summary>
        public string Print(int prec, bool isTruncate)
        {   string suffix = string.Empty;
            if (prec > 0)
            {   string zeros = new string('0', prec);
                suffix = "." + zeros;
            }
            else if (prec < 0) suffix = ".########";

            TimeOfDay tod = this;
            // Round can wrap past midnight, so a value just under a day does not print as 24:00.
            if (isTruncate) tod.Truncate(prec);
            else            tod.Round(prec);
            TimeOfDay.HMS hms = tod.GetHMS();

            System.Text.StringBuilder sb = new StringBuilder();
            sb.Capacity = 20;
            sb.AppendFormat("{0:00}", hms.Hour);
            sb.Append(":");
            sb.AppendFormat("{0:00}", hms.Minute);
            sb.Append(":");
            sb.AppendFormat("{0:00"+suffix+"}", hms.Second);

            return sb.ToString();
        }

        public override string ToString() { return PrintTrunc(0); }

        /// <summary>
        /// Resolve our time to the closest appropriate date/time for reference
        /// </summary>
        /// <returns></returns>
        public DateTime ResolveToNow() { return ResolveTo(Timer.Now);  }

        /// <summary>
        /// Finds the DateTime nearest to when whose time of day equals this one. For example, with
        /// when at 23:50 and this at 00:10, span is 85200 − 600 = 85200 seconds, which Take folds
        /// to −1200. The result is when + 20 minutes, which is 00:10 on the next day.
        /// </summary>
        public DateTime ResolveTo(DateTime when)
        {   TimeSpan day = TimeSpan.FromDays(1);
            TimeOfDay todWhen = new TimeOfDay(when);
            TimeSpan span = todWhen - this;
            TimeSpan halfDay = TimeSpan.FromSeconds(0.5 * day.TotalSeconds);

            if (span < -halfDay) span += day;
            else if (span >= halfDay) span -= day;

            return when - span;
        }

        /// <summary>
        /// Reads one double, the counterpart of WriteTo; the catch rethrows unchanged.
        /// </summary>
        public void ReadFrom(System.IO.BinaryReader reader)
        {   try
            {   Seconds = reader.ReadDouble();
            }
            catch { throw; }
        }

        public void WriteTo(System.IO.BinaryWriter writer)
        {   try
            {   writer.Write(Seconds);
            }
            catch { throw; }
        }

        public static bool TryParse(string text, out TimeOfDay result)
        {   return TryParse(text, true, out result);
        }

        /// <summary>
        /// Accepts either four digits as HHMM ("1230" gives 12:30:00) or HH:MM:SS with optional
        /// decimal seconds. When close is true, only whitespace may follow.
        /// </summary>
        public static bool TryParse(string text, bool close, out TimeOfDay result)
        {   result = new TimeOfDay();

            TimeOfDay.HMS hms;

            IXMETRA.Sharp.Scanner scanner = new Sharp.Scanner(text);

            scanner.SkipWS();

            int x;

            if (scanner.ScanNDigits(4, out x))
            {
                hms.Hour = x / 100;
                hms.Minute = x % 100;
                hms.Second = 0;
            }
            else
            {
                if (!scanner.ScanNDigits(2, out hms.Hour)) return false;
                if (!scanner.SkipFixedChar(':')) return false;
                if (!scanner.ScanNDigits(2, out hms.Minute)) return false;
                if (!scanner.SkipFixedChar(':')) return false;
                if (!scanner.ScanRealDigits(out hms.Second, 2)) return false;
            }

            // Hour 24 is accepted only as exactly 24:00:00, which sets a full day of 86400
            // seconds.
            if (hms.Hour == 24)
            {   if (hms.Minute != 0 || hms.Second != 0)
                    return false;
            }
            else if (hms.Hour > 24) return false;

            if (hms.Minute > 59) return false;
            if (hms.Second >= 60) return false;

            if (close)
            {   scanner.SkipWS();
                if (!scanner.IsDone)
                    return false;
            }

            result.Set(hms);

            return true;
        }

        #region Implementation of IEditable

        public double Hours { get { return Seconds / 3600.0; } }
        public double Minutes { get { return Seconds / 60.0; } }

        /// <summary>
        /// A leading R selects rounding and T truncation. The remaining text, if it is an integer,
        /// becomes the precision, so "R3" rounds to three decimals. With no format, the time is
        /// truncated to whole seconds.
        /// </summary>
        string IEditable.Format(string format)
        {   int prec = 0;
            bool trunc = true;
            if (!string.IsNullOrEmpty(format))
            {   switch (format[0])
                {   case 'R': case 'r': format = format.Substring(1); trunc = false; break;
                    case 'T': case 't': format = format.Substring(1); trunc = true; break;
                    case 'S':
                    case 's':
                        break;
                }

                int prec0;
                if (format.Length > 0 && int.TryParse(format, out prec0))
                {   prec = prec0;
                }
            }

            return Print(prec, trunc);
        }

        /// <summary>
        /// Overwrites this instance's Seconds with the parsed value and returns it boxed; returns
        /// null and leaves the value unchanged when parsing fails.
        /// </summary>
        object IEditable.Parse(string format, string text)
        {   TimeOfDay tod;
            if (!TryParse(text, out tod))
                return null;
            Seconds = tod.Seconds;
            return this;
        }

        #endregion



        /// <summary>
        /// A plain split of a time into hour, minute and fractional second; no ranges are enforced
        /// here.
        /// </summary>
        public struct HMS
        {   public int Hour;
            public int Minute;
            public double Second;
            public HMS(int hour, int minute, double second)
            {   Hour = hour;
                Minute = minute;
                Second = second;
            }
        }
    }
}
