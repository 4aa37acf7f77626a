/*
 * Validates WPF input by parsing it as a double and checking it against the inclusive range from
 * Min to Max. A cast or parse failure returns the exception message, and an out-of-range value
 * returns the range message.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace Dravonix.View
{
	public class NumericRangeRule : System.Windows.Controls.ValidationRule
	{
    #region Constructors

    public NumericRangeRule() { }

    #endregion

    #region Public Methods

    public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
    {
      Double arg;

      try
      {
        String str = (String)value;
        // Double.Parse(string) reads the text with the thread's current culture, so the
        // cultureInfo argument plays no part.
        arg = Double.Parse(str);
      }
      catch (Exception e)
      { return new ValidationResult(false, "Illegal characters or " + e.Message); }

      // Both bounds are inclusive: with Min 0 and Max 10, 10 passes and 10.5 fails.
      if (arg < min)
        return new ValidationResult(false, String.Format("Please enter a value in the range [{0}, {1}]", min, max));
      if (arg > max)
        return new ValidationResult(false, String.Format("Please enter a value in the range [{0}, {1}]", min, max));

      return new ValidationResult(true, null);
    }

    #endregion

    #region Properties

    public Double Min { get { return min; } set { min = value; } }
    public Double Max { get { return max; } set { max = value; } }

    #endregion

    #region Private Data

    /// <summary>
    /// Both default to 0, so a rule whose Min and Max are never set accepts only 0.
    /// </summary>
    Double min;
    Double max;

    #endregion
	}
}
