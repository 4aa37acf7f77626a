/*
 * Provides WPF value converters that turn device status values, booleans, integers and signal
 * strengths into images, brushes, visibility and text for data binding. Image converters load
 * absolute pack URIs from a shared UI assembly and create a new BitmapImage on every call, while
 * brush converters look up keys in the application's resource dictionary. Most converters are
 * one-way: ConvertBack throws NotImplementedException, except that BooleanToColorConverter returns
 * null and BooleanToEnabledState parses the text back. The range and signal converters expose
 * settable properties so XAML can configure each use.
 */
namespace Lorlerix.LD6.Infrastructure {

    #region Used Declarations

    using Lorlerix.API.Device;

    #endregion

    #region Value converters

    /// <summary>
    /// Maps a bool to TrueBrush or FalseBrush; Convert unboxes the value, so a null or non-bool
    /// value throws.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(DeviceStates), typeof(System.Windows.Media.Brush))]
    public class BooleanToColorConverter : System.Windows.Data.IValueConverter {
        public System.Windows.Media.Brush TrueBrush {
            get;
            set;
        }
        public System.Windows.Media.Brush FalseBrush {
            get;
            set;
        }

        /// <summary>
        /// Defaults are read from Application.Current.Resources when the converter is constructed,
        /// so the application and its resources must already exist; a missing key leaves that brush
        /// null, and XAML setters can replace either brush.
        /// </summary>
        public BooleanToColorConverter() {
            TrueBrush = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["SelectedValueBrush"];
            FalseBrush = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["MainForegroundBrush"];
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            bool aValue = (bool)value;

            if (aValue == false) {
                return FalseBrush;
            }
            else {
                return TrueBrush;
            }
        }

        /// <summary>
        /// Returns null, so a two-way binding gets null back rather than an exception.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }

    /// <summary>
    /// Maps false to the "no" image and true to the "yes" image.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(System.Windows.Media.ImageSource))]
    public class BooleanImageConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            bool False = false;
            bool True = true;
            bool aValue = (bool)value;

            if (aValue == False)
            {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/no.png", System.UriKind.Absolute));
            }
            else if (aValue == True)
            {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/yes.png", System.UriKind.Absolute));
            }
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    /*

    This converter takes a bool and returns a green or red image indicating the booleans value.
    
    */
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(System.Windows.Media.ImageSource))]
    public class BooleanToTrafficLightConverter : System.Windows.Data.IValueConverter {
        /// <summary>
        /// Builds the image URI by appending green.png for true or red.png for false to the images
        /// folder; a null or non-bool value throws on the unboxing cast.
        /// </summary>
        public object Convert(object value, System.Type unused1, object unused2,
            System.Globalization.CultureInfo unused3) {
            
            string urlString = "pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/";
            urlString += (bool)value ? "green.png" : "red.png";
            return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(urlString));
        }

        public object ConvertBack(object unused1, System.Type unused2, object unused3,
            System.Globalization.CultureInfo unused4) {
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Maps AMBER, RED and GREEN device states to matching images; any other DeviceStates value
    /// yields null, so no image is shown.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(DeviceStates), typeof(System.Windows.Media.ImageSource))]
    public class DeviceStatusImageConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            DeviceStates aValue = (DeviceStates)value;

            switch (aValue) {
                case DeviceStates.AMBER:
                    return new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/amber.png", System.UriKind.Absolute));
                case DeviceStates.RED:
                    return new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/red.png", System.UriKind.Absolute));
                case DeviceStates.GREEN:
                    return new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/green.png", System.UriKind.Absolute));
            }

            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    /*

    Converts an ErrorLevelMode enum to a image
    Used when displaying colour should be used.
    
    */
    [System.Windows.Data.ValueConversion(typeof(API.ErrorLevelMode), typeof(System.Windows.Media.ImageSource))]
    public class ErrorLevelModeImageConverter : System.Windows.Data.IValueConverter {
        /// <summary>
        /// Each of the five ErrorLevelMode cases loads its own image; a value outside them returns
        /// null.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            var errorLevelMode = (API.ErrorLevelMode)value;

            switch (errorLevelMode) {
                case API.ErrorLevelMode.Warning:
                    return new System.Windows.Media.Imaging.BitmapImage(
                        new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/amber.png",
                        System.UriKind.Absolute));
                case API.ErrorLevelMode.Error:
                    return new System.Windows.Media.Imaging.BitmapImage(
                        new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/red.png",
                        System.UriKind.Absolute));
                case API.ErrorLevelMode.Good:
                    return new System.Windows.Media.Imaging.BitmapImage(
                        new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/green.png",
                        System.UriKind.Absolute));
                case API.ErrorLevelMode.Disabled:
                    return new System.Windows.Media.Imaging.BitmapImage(
                        new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/disabled.png",
                        System.UriKind.Absolute));
                case API.ErrorLevelMode.Unknown:
                    return new System.Windows.Media.Imaging.BitmapImage(
                        new System.Uri("pack://application:,,,/Lorlerix.Device.Generic.UI;component/Images/unknown.png",
                        System.UriKind.Absolute));
            }

            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
                   System.Globalization.CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    /*

    Converts an ErrorLevelMode enum to a Brush resource
    Used when displaying colour should be used.
    
    */
    [System.Windows.Data.ValueConversion(typeof(API.ErrorLevelMode), typeof(System.Windows.Media.Brush))]
    public class ErrorLevelModeToBrushConverter : System.Windows.Data.IValueConverter {
        /// <summary>
        /// Each resource is cast to SolidColorBrush, so a resource of another brush type throws
        /// InvalidCastException, while a missing key returns null.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            var errorLevelMode = (API.ErrorLevelMode)value;

            switch (errorLevelMode) {
                case API.ErrorLevelMode.Warning:
                    return (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["WarningLevelBrush"];

                case API.ErrorLevelMode.Error:
                    return (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["ErrorLevelBrush"];

                case API.ErrorLevelMode.Good:
                    return (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["GoodLevelBrush"];

                case API.ErrorLevelMode.Disabled:
                    return (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["DisabledLevelBrush"];

                case API.ErrorLevelMode.Unknown:
                    return (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["UnknownLevelBrush"];
            }

            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
                   System.Globalization.CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    /*

    This converter takes an int and a optional range and returns true if the int
    is within that range.
    
    */
    [System.Windows.Data.ValueConversion(typeof(int), typeof(bool))]
    public class IntRangeToBoolConverter : System.Windows.Data.IValueConverter {
        /// <summary>
        /// Defaults accept every non-negative int: with Lower 0 and Upper int.MaxValue, 5 yields
        /// true and -1 yields false.
        /// </summary>
        public IntRangeToBoolConverter() {
            Lower = 0;
            Upper = int.MaxValue;
            InRange = true;
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var intValue = (int)value;

            // Both bounds are inclusive, and InRange picks the result for values inside; with
            // Lower 1, Upper 10 and InRange false, 10 gives false and 11 gives true.
            return (intValue >= Lower && intValue <= Upper) ? InRange : !InRange;
        }
        public int Upper { get; set; }
        public int Lower { get; set; }
        public bool InRange { get; set; }

        public object ConvertBack(object value, System.Type targetType, object parameter,
                   System.Globalization.CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    /*

    This converter takes an int and a optional range and returns Visible or Collapsed
    based on if the value is within that range.
    
    */
    [System.Windows.Data.ValueConversion(typeof(int), typeof(System.Windows.Visibility))]
    public class IntRangeToVisibilityConverter : System.Windows.Data.IValueConverter {
        /// <summary>
        /// Lower defaults to 1, so a count of 0 or below is Collapsed and 1 or more is Visible,
        /// unless XAML overrides the bounds or either Visibility result.
        /// </summary>
        public IntRangeToVisibilityConverter() {
            Lower = 1;
            Upper = int.MaxValue;
            InRange = System.Windows.Visibility.Visible;
            NotInRange = System.Windows.Visibility.Collapsed;
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var intValue = (int)value;

            return (intValue >= Lower && intValue <= Upper) ? InRange : NotInRange;
        }
        public int Upper { get; set; }
        public int Lower { get; set; }
        public System.Windows.Visibility InRange { get; set; }
        public System.Windows.Visibility NotInRange { get; set; }


        public object ConvertBack(object value, System.Type targetType, object parameter,
                   System.Globalization.CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(string))]
    public sealed class BooleanToEnabledState : System.Windows.Data.IValueConverter {
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            var isEnabled = (bool)value;

            return isEnabled ? "Enabled" : "Disabled";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            var svalue = (string)value;

            // The comparison ignores case, so "ENABLED" returns true; any other text, such as
            // "Disabled" or "yes", returns false, and a null value throws.
            return svalue.ToLower() == "enabled" ? true : false;
        }
    }

    /// <summary>
    /// Colours one bar of a three-bar signal indicator: ConverterParameter selects bar 1 to 3, and
    /// the strength decides whether that bar is lit and in which colour. The Band and Inactive
    /// properties hold either a resource key or a colour string, which FindBrush resolves.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(float), typeof(System.Windows.Media.Brush))]
    public class SignalStrengthConverter : System.Windows.Data.IValueConverter {
        private const string errorBrush = "ErrorLevelBrush";
        private const string warningBrush = "WarningLevelBrush";
        private const string goodBrush = "GoodLevelBrush";
        private const string inactiveBrush = "UnknownLevelBrush";

        public string Band3Brush { get; set; }
        public string Band2Brush { get; set; }
        public string Band1Brush { get; set; }
        public string InactiveBrush { get; set; }

        public SignalStrengthConverter() {
            Band3Brush = goodBrush;
            Band2Brush = warningBrush;
            Band1Brush = errorBrush;
            InactiveBrush = inactiveBrush;
        }

        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            int localBand = 0;
            // A parameter that does not parse leaves localBand at 0, so the bar is drawn with
            // InactiveBrush; a null parameter throws at ToString.
            int.TryParse(parameter.ToString(), out localBand);

            if (localBand < 1 || localBand > 3) {
                return FindBrush(InactiveBrush);
            }

            // The value is unboxed as double, so the binding must supply a boxed double; any other
            // type throws InvalidCastException.
            var strength = (double)value;
            // Strengths of 0 or below, and NaN, match none of the tiers below and keep this
            // fallback key.
            var result = inactiveBrush;

            // typical min and max PRN signal strength values. 
            //32.5 was the noise floor for 0940
            if (strength > 0.0 && strength < 32.5) {
                // Weak tier (0 to below 32.5): only bar 1 lights, in Band1Brush; for example
                // strength 20 with parameter 2 gives the inactive key.
                result = (localBand == 1) ? Band1Brush : inactiveBrush;
            }
            else if (strength >= 32.5 && strength <= (36.5)) {
                // Middle tier, 32.5 to 36.5 inclusive: bars 1 and 2 light in Band2Brush; strength
                // 34 with parameter 1 gives Band2Brush, and with parameter 3 the inactive key.
                result = (localBand <= 2) ? Band2Brush : inactiveBrush;
            }
            else if (strength > (36.5)) {
                // Strong tier above 36.5 lights all three bars in Band3Brush.
                result = Band3Brush;
            }

            return FindBrush(result);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture) {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Tries the name first as an application resource key, then as a colour string through
        /// BrushConverter, such as "Red" or "#FF00FF00". If both fail it returns the resource
        /// stored under the inactive key.
        /// </summary>
        private object FindBrush(string brushName) {
            var result = System.Windows.Application.Current.Resources[brushName];
            if (result != null) {
                return result;
            }

            try {
                result = new System.Windows.Media.BrushConverter().ConvertFromString(brushName);
                if (result != null) {
                    return result;
                }
            }
            catch {
                return System.Windows.Application.Current.Resources[inactiveBrush];
            }

            return System.Windows.Application.Current.Resources[inactiveBrush];
        }
    }

    #endregion

}
