using System;
using System.IO;
using System.Text;

namespace IXMETRA
{
  /// <summary>
  /// Represents a calendar date.
  /// </summary>
  public class Date : IComparable<Date>, IEquatable<Date>, IRegularClass<Date>, ICloneable, IEditable
  {
    public int Day;
    public Month Month;
    public int Year;

    /// <summary>
    /// Reference date used as the default.
    /// </summary>
    public static Date Acclaimed = new Date(23, Month.February, 2004);

    /// <summary>
    /// The zero date for GPS week counting.
    /// </summary>
    public static Date GPSZero = new Date(6, Month.January, 1980); 

    /// <summary>
    /// Default constructor - set to the Acclaimed date
    /// </summary>
    public Date()
    {
      Set(23, Month.February, 2004, true);
    }

    /// <summary>
    /// Copy one date to another.
    /// </summary>
    public Date(Date d)
    {
      Day = d.Day;
      Month = d.Month;
      Year = d.Year;
    }

    /// <summary>
    /// Construct from the parts of a date.
    /// </summary>
    public Date(int day, Month month, int year, bool adjustYear)
    {
      Set(day, month, year, adjustYear);
    }

    public Date(int day, Month month, int year)
    {
      Set(day, month, year, true);
    }

    /// <summary>
    /// Construct from a system datetime.
    /// </summary>
    public Date(DateTime dt)
    {
      Set(dt);
    }

    /// <summary>
    /// Construct from Julian Day Number.
    /// </summary>
    public Date(int jd)
    {
      SetFromJulianDayNumber(jd);
    }

    /// <summary>
    /// Allow implicit conversion from System.DateTime
    /// </summary>
    public static implicit operator Date(DateTime dt)
    {
      return new Date(dt);
    }

    /// <summary>
    /// Implement IRegularClass by returning a new object
    /// </summary>
    public Date CreateDefault()
    {
      return new Date();
    }

    /// <summary>
    /// Implement IRegularClass by returning a clone of this object.
    /// </summary>
    public Date Clone()
    {
      return new Date(Day, Month, Year);
    }

    #region Operators

    /// <summary>
    /// Test for equality.
    /// </summary>
    public static bool operator ==(Date date1, Date date2)
    {
      // We can't compare null objects
      if (object.ReferenceEquals(date1, null))
        return object.ReferenceEquals(date2, null);

      if (object.ReferenceEquals(date2, null))
        return object.ReferenceEquals(date1, null);

      return date1.Compare(date2) == 0;
    }

    /// <summary>
    /// Test for in-equality.
    /// </summary>
    public static bool operator !=(Date date1, Date date2)
    {
      // We can't compare null objects
      if (object.ReferenceEquals(date1, null))
        return !object.ReferenceEquals(date2, null);

      if (object.ReferenceEquals(date2, null))
        return !object.ReferenceEquals(date1, null);

      return date1.Compare(date2) != 0;
    }

    /// <summary>
    /// Test for less than or equal to.
    /// </summary>
    public static bool operator <=(Date date1, Date date2)
    {
      // If either side is null, every ordering operator returns false.
      if (object.ReferenceEquals(date1, null) || object.ReferenceEquals(date2, null))
        return false;

      return date1.Compare(date2) <= 0;
    }

    /// <summary>
    /// Test for less than.
    /// </summary>
    public static bool operator <(Date date1, Date date2)
    {
      if (object.ReferenceEquals(date1, null) || object.ReferenceEquals(date2, null))
        return false;

      return date1.Compare(date2) < 0;
    }

    /// <summary>
    /// Test for greater than or equal to.
    /// </summary>
    public static bool operator >=(Date date1, Date date2)
    {
      if (object.ReferenceEquals(date1, null) || object.ReferenceEquals(date2, null))
        return false;

      return date1.Compare(date2) >= 0;
    }

    /// <summary>
    /// Test for greater than.
    /// </summary>
    public static bool operator >(Date date1, Date date2)
    {
      if (object.ReferenceEquals(date1, null) || object.ReferenceEquals(date2, null))
        return false;

      return date1.Compare(date2) > 0;
    }

    /// <summary>
    /// The result orders by year, then month, then day. Only the sign of the result is meaningful,
    /// not its size.
    /// </summary>
    public int Compare(Date date)
    {
      if (Year != date.Year)
        return Year - date.Year;

      if (Month != date.Month)
        return (int)Month - (int)date.Month;

      return Day - date.Day;
    }


    #endregion

    #region IComparable<T> Members

    int IComparable<Date>.CompareTo(Date other)
    {
      return Compare(other);
    }

    #endregion

    #region IEquatable<T> Members

    bool IEquatable<Date>.Equals(Date other)
    {
      return Compare(other) == 0;
    }

    #endregion



    public void SetToDefault()
    {
      Set(IXMETRA.Date.Acclaimed.AsDateTime);
    }

    public void Copy(Date t)
    {
      Set(t.Day, t.Month, t.Year, false); // Copying an exact value, no year adjustment required
    }

    #region ICloneable Members

    object ICloneable.Clone()
    {
      return new Date(Day, Month, Year);
    }

    #endregion

    public static int operator -(Date date1, Date date2)
    {
      return date1.Difference(date2);
    }

    public static Date operator +(Date date, int days)
    {
      Date d = new Date(date);

      d.Add(days);

      return d;
    }

    public static Date operator -(Date date, int days)
    {
      Date d = new Date(date);

      d.Add(-days);

      return d;
    }

    public override bool Equals(object obj)
    {
      Date d = obj as Date;

      if (d == null) return false;

      return Compare(d) == 0;
    }

    public override int GetHashCode()
    {
      // Equal dates share a Julian day number, so the hash code agrees with Equals.
      return GetJulianDayNumber();
    }

    public int Difference(Date date)
    {
      return GetJulianDayNumber() - date.GetJulianDayNumber();
    }

    public void Add(int days)
    {
      // Convert to Julian Day number and add
      int jdn = GetJulianDayNumber() + days;
      // Calculate the new date
      SetFromJulianDayNumber(jdn);
    }

    /// <summary>
    /// Set the date from a system DateTime object.
    /// </summary>

    public void Set(DateTime dt)
    {
      // A DateTime always carries a four-digit year, so no two-digit adjustment is applied.
      Set(dt.Day, (Month)dt.Month, dt.Year, false);
    }

    public bool Set(int day, Month month, int year, bool adjustYear)
    {
      Day = day;
      Month = month;
      Year = year;

      if (adjustYear)
      {
        // Two-digit years above 75 map to the 1900s and the rest map to the 2000s. For example, 80
        // becomes 1980 and 04 becomes 2004.
        if (year < 100)
          Year += (year > 75 ? 1900 : 2000);
      }

      return true;
    }

    /// <summary>
    /// Sets the date from a Julian Day Number.
    /// </summary>
    public void SetFromJulianDayNumber(int dayNmr)
    {
      // Offsets of each month's first day from 1 March, for March through February. Indexed by m -
      // 3, so m runs 3 to 14 and months 13 and 14 are January and February of the next year.
      int[] start = new int[] { 0, 31, 61, 92, 122, 153, 184, 214, 245, 275, 306, 337 };
      // Day numbers are counted from a March-based year zero, matching the constant added in
      // GetJulianDayNumber.
      int T = dayNmr - 1721118;
      // Number of whole Gregorian centuries elapsed; it feeds the century leap-day correction of
      // tmp - tmp / 4.
      int tmp = (int)((T - 0.25) / 36524.25);
      double tmp2 = T - 0.25 + tmp - tmp / 4;
      int y = (int)(tmp2 / 365.25);
      int dnm = T + tmp - tmp / 4 - (int)(365.25 * y);
      // Turns the day within a March-based year into a month number from 3 to 14. For example, dnm
      // = 1 gives (5 + 456) / 153 = 3, which is March.
      int m = (5 * dnm + 456) / 153;
      int d = start[m - 3];

      Day = dnm - d;
      // Months 13 and 14 are January and February, so they belong to the following calendar year.
      Year = m > 12 ? y + 1 : y;
      Month = (Month)(m > 12 ? m - 12 : m);
    }

    /// <summary>
    /// Return today's date
    /// </summary>
    public static Date Now { get { return new Date(Timer.Now); } }

    /// <summary>
    /// Calculates the day of the week.
    /// </summary>
    public DayOfWeek GetDayOfWeek()
    {
      // The +2 aligns the day number modulo 7 with DayOfWeek, where 0 is Sunday.
      return (DayOfWeek)((GetJulianDayNumber() + 2) % 7);
    }

    /// <summary>
    /// Prints a string showing the date.
    /// </summary>
    public string Print()
    {
      StringBuilder sb = new StringBuilder();

      sb.Capacity = 12 + 5;

      sb.AppendFormat("{0} ", Day);
      sb.Append(Month.ToString());
      sb.AppendFormat(" {0}", Year);

      return sb.ToString();
    }

    public string PrintShort()
    {
      return String.Format("{0:00}/{1:00}/{2:00}", Day, (int)Month, Year % 100);
    }

    /// <summary>
    /// Caclulates the day number of the year.
    /// </summary>
    public int GetDayOfYear()
    {
      return GetJulianDayNumber() - GetYearDayNumber();
    }

    /// <summary>
    /// Gets/Sets the date as a Julian Day Number.
    /// </summary>
    public int JulianDay
    {
      get { return GetJulianDayNumber(); }
      set { SetFromJulianDayNumber(value); }
    }

    /// <summary>
    /// Gets the day number of the day before the first day of the year.
    /// </summary>
    public int YearDay { get { return GetYearDayNumber(); } }

    public int GetJulianDayNumber()
    {
      // Days before each month, measured from 1 March. January and February are 306 and 337
      // because they fall at the end of the previous March-based year, and index 0 is never used.
      int[] months = new int[] { 0, 306, 337, 0, 31, 61, 92, 122, 153, 184, 214, 245, 275 };
      int month, year;
      int jdn;

      month = (int)Month;
      // January and February count as part of the previous year, so the leap day falls at the end
      // of the counting year.
      year = (month < 3 ? Year - 1 : Year);

      // Julian Day Number
      jdn = Day + months[month] + (365 * year) + (year / 4) - (year / 100) + (year / 400) + 1721118;

      return jdn;
    }

    public int GetYearDayNumber()
    {
      int year;
      int jdn;

      // Uses 306, the offset of 1 January, in the year before, which gives the day number just
      // before 1 January. GetDayOfYear therefore runs from 1.
      year = Year - 1;

      // Julian Day Number
      jdn = 306 + (365 * year) + (year / 4) - (year / 100) + (year / 400) + 1721118;

      return jdn;
    }

    public void ReadFrom(BinaryReader reader)
    {
      try
      {
        // Only the Julian day number is stored, as a single Int32.
        int jdn = reader.ReadInt32();

        JulianDay = jdn;
      }
      catch
      {
        throw;
      }
    }

    public void WriteTo(BinaryWriter writer)
    {
      try
      {
        writer.Write(JulianDay);
      }
      catch
      {
        throw;
      }
    }

    public static bool TryParse(string text, out Date result)
    {
      result = null;

      DateTime dt;
      if (!DateTime.TryParse(text, out dt))
        return false;

      // TryParse applies year adjustment, but parsed years are never below 100 in practice.
      result = new Date(dt.Date.Day, (Month)dt.Date.Month, dt.Date.Year);
      return true;
    }

    public override string ToString()
    {
      return String.Format("{0} {1} {2}", Day, Month, Year);
    }

    public static bool IsValid(int day, Month month, int year)
    {
      // An invalid date such as 31 February does not survive the Julian round trip, so the rebuilt
      // date differs and the check fails. A two-digit year goes through the year adjustment first.
      Date test = new Date(day, month, year);

      int jdn = test.GetJulianDayNumber();

      Date check = new Date(jdn);

      return (test == check);
    }

    public DateTime AsDateTime
    {
      get { return new DateTime(Year, (int)Month, Day); }
    }

    #region IEditable Members

    string IEditable.Format(string format)
    {
      return ToString();
    }

    object IEditable.Parse(string format, string text)
    {
      Date d = new Date();
      if (!TryParse(text, out d))
      {
        return null;
      }
      else
      {
        // The date is copied into this instance, so the returned object is the edited one and not
        // a new instance.
        Copy(d);
        return this;
      }
    }

    #endregion
  }
}
