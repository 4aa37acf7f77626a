/*
 * Turns a bound bool into a yes or no image from the assembly's Images folder, for one-way
 * bindings only.
 */
namespace Lorlerix.Device.Generic.UI
{
	using System;
	using System.Windows;
	using System.Windows.Data;

	/// <summary>
	/// Boolean - Image converter
	/// Used to return an appropriate image when binding a bool value
	/// </summary>
	[ValueConversion(typeof(bool), typeof(System.Windows.Media.ImageSource))]
	public class BooleanImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
            bool trueBoolean = true;
                // The value is unboxed directly, so null or a non-bool value throws rather than
                // reaching a branch. Each call builds a new BitmapImage from the pack URI.
                if((bool)value == false)
                {
                    return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/no.png", System.UriKind.Absolute));
                }
                else if ((bool)value == trueBoolean)
                {
                   return  new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/yes.png", System.UriKind.Absolute));
                }
                else
                {
                    return null;
                }
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			// Any binding that writes back through this converter fails here.
			throw new NotImplementedException();
		}
	}
}
