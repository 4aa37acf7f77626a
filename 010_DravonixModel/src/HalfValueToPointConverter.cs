/*
 * A one-way multi-binding converter that turns two doubles into a Point at half of each, so (400,
 * 300) becomes (200, 150).
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Dravonix.Model
{
    public class HalfValueToPointConverter : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null array or fewer than two values throws. Values after the first two are
            // ignored, and the first two must be boxed doubles or the cast fails.
            if (values == null || values.Length < 2)
            {
                throw new ArgumentException("Expecting 2 values for point (X, Y)");
            }

            double x = (Double)values[0];
            double y = (Double)values[1];

            return new Point(x/ 2, y/ 2);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
