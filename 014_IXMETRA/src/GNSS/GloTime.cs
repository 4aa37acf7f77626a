using System;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Glonass time as day within a four-year leap cycle and seconds of day
	/// </summary>
	public class GloTime
	{
		private int leapYear;
		private int day;
		private double seconds;

		public GloTime()
		{
			Reset();
		}

		public GloTime(int day, double seconds)
		{
			// A leap year of -1 marks the four-year cycle as unresolved. Subtract and
			// ResolveLeapYear treat it that way.
			Set(day, seconds, -1);
		}

		public GloTime(int day, double seconds, int leapYear)
		{
			Set(day, seconds, leapYear);
		}

		public GloTime(GPSTime gpsTime)
		{
			SetFromGPS(gpsTime);
		}

		/// <summary>
		/// Comparisons use elapsed seconds from Subtract, so a null operand throws.
		/// </summary>
		public static bool operator ==(GloTime one, GloTime two)
		{
			return one.Subtract(two) == 0.0;
		}

		public static bool operator !=(GloTime one, GloTime two)
		{
			return one.Subtract(two) != 0.0;
		}

		public static bool operator <=(GloTime one, GloTime two)
		{
			return one.Subtract(two) <= 0.0;
		}

		public static bool operator <(GloTime one, GloTime two)
		{
			return one.Subtract(two) < 0.0;
		}

		public static bool operator >(GloTime one, GloTime two)
		{
			return one.Subtract(two) > 0.0;
		}

		public static bool operator >=(GloTime one, GloTime two)
		{
			return one.Subtract(two) >= 0.0;
		}

		/// <summary>
		/// Subtract two Times to return the difference in seconds.
		/// </summary>
		public static double operator -(GloTime one, GloTime two)
		{
			return one.Subtract(two);
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public void Reset()
		{
			leapYear = -1;
			day = 0;
			seconds = 0.0;
		}

		/// <summary>
		/// Places day in the four-year cycle that puts it within 730 days of refDate. It then
		/// normalises day into 1..1461 and moves leapYear by 4 for each wrap. For example, an
		/// offset of 1459 becomes -2.
		/// </summary>
		public void ResolveLeapYear(Date refDate)
		{
			int year = refDate.Year;
			// Start of the four-year cycle containing the year, for example 2021 becomes 2020.
			leapYear = year - year % 4;
			Date lhs = new Date(1, Month.January, leapYear);
			int refDay = refDate - lhs;
			int dayOffset = day - refDay;
			while (dayOffset < -730)
			{
				dayOffset += 1461;
			}
			for (; dayOffset > 730; dayOffset -= 1461)
			{
			}
			day = refDay + dayOffset;
			while (day <= 0)
			{
				leapYear -= 4;
				day += 1461;
			}
			while (day > 1461)
			{
				leapYear += 4;
				day -= 1461;
			}
		}

		public Date GetDate()
		{
			return new Date(1, Month.January, leapYear) + (day - 1);
		}

		public int LeapYear
		{
			get
			{
				return leapYear;
			}
		}

		public int Day
		{
			get
			{
				return day;
			}
		}

		public double Seconds
		{
			get
			{
				return seconds;
			}
		}

		/// <summary>
		/// Set a Time as day count with an unresolved leap year.
		/// </summary>
		public void Set(int _day, double _seconds)
		{
			leapYear = -1;
			day = _day;
			seconds = _seconds;
		}

		/// <summary>
		/// Set a Time as day count within the cycle starting at the given leap year.
		/// </summary>
		public void Set(int _day, double _seconds, int _leapYear)
		{
			leapYear = _leapYear;
			day = _day;
			seconds = _seconds;
		}

		/// <summary>
		/// Set from a UTC wall clock datetime
		/// </summary>
		/// <param name="utc"></param>
		public void SetFromUTC(DateTime utc)
		{
			// GLONASS time runs three hours ahead of UTC, so the day and seconds of day follow
			// that shifted clock.
			DateTime now = utc + new TimeSpan(3, 0, 0);
			Date day = new Date(now);
			int year = day.Year;
			leapYear = year - year % 4;
			// Day is 1-based, so 1 January of the leap year is day 1.
			this.day = day - new Date(1, Month.January, leapYear) + 1;
			seconds = now.TimeOfDay.TotalSeconds;
		}

		/// <summary>
		/// Set from a GPSTime
		/// </summary>
		/// <param name="when"></param>
		public void SetFromGPS(GPSTime when)
		{
			SetFromUTC(when.UTC);
		}

		public static GloTime operator +(GloTime gloTime, TimeSpan dt)
		{
			// Seconds are not wrapped into the day. They may exceed 86400 or go negative, and
			// Subtract still handles them because it combines days and seconds linearly.
			return new GloTime(gloTime.day, gloTime.seconds + dt.TotalSeconds, gloTime.leapYear);
		}

		public static GloTime operator -(GloTime gloTime, TimeSpan dt)
		{
			return new GloTime(gloTime.day, gloTime.seconds - dt.TotalSeconds, gloTime.leapYear);
		}

		public double Subtract(GloTime time)
		{
			if (leapYear == -1 && time.leapYear == -1)
			{
				// With both cycles unresolved, the two times are taken to lie in the same cycle.
				return (double)(day - time.day) * 24.0 * 3600.0 + (seconds - time.seconds);
			}
			if (leapYear == -1)
			{
				GloTime gloTime = new GloTime(day, seconds);
				gloTime.ResolveLeapYear(time.GetDate());
				return gloTime.Subtract(time);
			}
			if (time.leapYear == -1)
			{
				GloTime gloTime2 = new GloTime(time.day, time.seconds);
				gloTime2.ResolveLeapYear(GetDate());
				return Subtract(gloTime2);
			}
			// Cycles are counted from 2004, so a leap year of 2012 gives 2 × 1461 days before the
			// day number. Only the difference is used, so the base year does not affect the
			// result.
			int cycle = (leapYear - 2004) / 4;
			int otherCycle = (time.LeapYear - 2004) / 4;
			int totalDays = cycle * 1461 + day;
			int otherTotalDays = otherCycle * 1461 + time.day;
			return (double)(totalDays - otherTotalDays) * 24.0 * 3600.0 + (seconds - time.seconds);
		}

		/// <summary>
		/// Returns mean sidereal time for the start of the given day, in seconds. It uses a cubic
		/// in Julian centuries counted from J2000.0 (1 January 2000, 12h), so 0h of a day is half
		/// a day before its Julian day number.
		/// </summary>
		public static double CalcSiderealTime(Date day)
		{
			int julianDayNumber = new Date(1, Month.January, 2000).GetJulianDayNumber();
			int daysSinceEpoch = day.GetJulianDayNumber() - julianDayNumber;
			double centuries = (daysSinceEpoch - 0.5) / 36525.0;
			double centuriesSquared = centuries * centuries;
			double sidereal = new TimeOfDay(6, 41, 50.54841).Seconds + 8640184.812866 * centuries + 0.093104 * centuriesSquared - 6.2E-06 * centuriesSquared * centuries;
			// Reduced to hours and wrapped into a single 24-hour day before being converted back
			// to seconds.
			sidereal = Number.Modulo(sidereal / 3600.0, 24.0);
			return sidereal * 3600.0;
		}
	}
}
