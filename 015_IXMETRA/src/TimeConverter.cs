/*
 * Turns a DateTime's time of day, or a TimeSpan, into "hh:mm:ss" text for one-way binding. Any
 * other type gives an empty string, and ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IXMETRA
{
  [ValueConversion(typeof(DateTime), typeof(string))]
  public class TimeConverter : IValueConverter
  {

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      TimeSpan t = TimeSpan.Zero;

      // A null value throws here before any type test.
      Type vType = value.GetType();

      // For some reason direct comparision type checking of TimeSpan or DateTime objects
      // always fails

      if (vType.FullName == DateTime.MinValue.GetType().FullName)
      {
        t = ((DateTime)value).TimeOfDay;
      }
      else
        if (vType.FullName == TimeSpan.Zero.GetType().FullName)
      {
        t = (TimeSpan)value;
      }
      else
        return string.Empty;


      // The days of a TimeSpan are dropped, so 1 day 2:03:04 shows as "02:03:04".
      return String.Format("{0:00}:{1:00}:{2:00}", t.Hours, t.Minutes, t.Seconds);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }

    #endregion
  }
}
