/*
 * Formats doubles as fixed-point text with a set number of decimal places for data binding, and
 * parses edited text back into a double. Both constructors and the NmrDP setter go through SetNDP,
 * which rebuilds the cached format string, so the place count and the format always match.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IXMETRA
{

  /// <summary>
  /// Convert double -> string -> double
  /// </summary>
  public class DoubleToStringValueConverter : IDoubleToStringValueConverter, IValueConverter
  {
    int nDP;
    string format;


    /// <summary>
    /// Construct converter using two decimal points.
    /// </summary>
    public DoubleToStringValueConverter()
    {
      SetNDP(2);
    }

    /// <summary>
    /// Construct converter using a user-specified number of decimal points.
    /// </summary>
    public DoubleToStringValueConverter(int _nDP)
    {
      SetNDP(_nDP);
    }


    void SetNDP(int _nDP)
    {
      this.nDP = _nDP;

      // For example, nDP 3 gives "{0:f3}", so 2.5 is shown as "2.500". The culture argument is not
      // used; String.Format applies the current culture.
      this.format = "{0:f" + this.nDP + "}";
    }
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Unboxing needs a boxed double, so any other value type throws here.
      double d = (double)value;

      return String.Format(this.format, d);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string s = value as string;

      // Null, empty or non-string input gives null rather than a number.
      if (String.IsNullOrEmpty(s))
        return null;

      // Parses with the current culture and throws on non-numeric text.
      return double.Parse(s);
    }

    #endregion

    #region Exported properties

    public int NmrDP
    {
      get { return this.nDP; }
      set { SetNDP(value); }
    }

    #endregion

    #region Pre-defined converters

    /// <summary>
    /// Ready-made converters for one to five decimal places.
    /// </summary>
    public static IDoubleToStringValueConverter OneDP = new DoubleToStringValueConverter(1);
    public static IDoubleToStringValueConverter TwoDP = new DoubleToStringValueConverter(2);
    public static IDoubleToStringValueConverter ThreeDP = new DoubleToStringValueConverter(3);
    public static IDoubleToStringValueConverter FourDP = new DoubleToStringValueConverter(4);
    public static IDoubleToStringValueConverter FiveDP = new DoubleToStringValueConverter(5);

    #endregion

  }

}
