/*
 * Validates WPF input by trying to parse it as an IP address, and turns any exception from the
 * cast or the parse into a failed result.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.Net;

namespace Dravonix.View
{
	public class IPRangeRule : System.Windows.Controls.ValidationRule
	{
    #region Constructors

    public IPRangeRule() { }

    #endregion

    #region Public Methods

    public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
    {
      try
      {
        // A non-string value throws here and fails with the same message prefix.
        String arg = (String)value;
        var ip = IPAddress.Parse(arg);
      }
      catch (Exception e)
      { return new ValidationResult(false, "Illegal characters or " + e.Message); }

      return new ValidationResult(true, null);
    }

    #endregion
	}
}
