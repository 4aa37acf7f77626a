/*
 * Converts a length in millimetres to pixels on the LD6 display, for one-way WPF bindings.
 */
namespace Lorlerix.Device.Generic.UI
{
	using System;
	using System.Windows;
	using System.Windows.Data;

	[ValueConversion(typeof(decimal), typeof(decimal))]
	public class LD6MillimeterToPixelConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            double size;
			double ld6pixels = 2.42;// ld6f1280 has 2.42x 96dpi

			if (value != null && double.TryParse(value.ToString(), out size))
			{
				// Millimetres times 96/25.4 gives 96-dpi pixels, which are then scaled by 2.42, so
				// 10 mm gives about 91.46. Null or unparsable input returns 0.
				return size * 3.779527559 * ld6pixels;
			}
			return 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

	}
}
