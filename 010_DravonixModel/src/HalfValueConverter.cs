/*
 * A one-way WPF converter that halves a double, so 300 becomes 150. It throws if the bound value
 * is not a boxed double.
 */
using System;
using System.Windows.Data;

namespace Dravonix.Model
{
    public class HalfValueConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = (Double)value;
            return val / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
