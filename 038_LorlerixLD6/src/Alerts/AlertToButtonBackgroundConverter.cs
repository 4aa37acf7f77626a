using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using Lorlerix.API.Logging;

namespace Lorlerix.LD6.Alerts
{
    /// <summary>
    /// This converts an <see cref="AlertEventList"/> object into an instance of <see cref="Brush"/>
    /// based on the state of its events. If any event is unacknowledged, the brush returned
    /// is an error level brush type, if all have been acknowledged, it will be an acknowledged brush type.
    /// </summary>
    [ValueConversion(typeof(AlertEvent), typeof(Brush))]
    public class AlertToButtonBackgroundConverter : IValueConverter
    {
        /// <summary>
        /// No alert list gives the good brush, a fully acknowledged list gives the acknowledged
        /// brush, and any unacknowledged event gives the error brush.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // if we have no data, send the good level brush
            AlertEventList list = (AlertEventList)value;
            if (list == null) 
            {
                // Brushes are looked up on every conversion, so a theme swap that replaces
                // Application resources takes effect on the next binding update.
                return (Brush)Application.Current.Resources["GoodLevelBrush"];
            }
            else if (list.AllAcknowledged) 
            {
                return (Brush)Application.Current.Resources["AcknowledgedBrush"];
            }
                
            return (Brush)Application.Current.Resources["ErrorLevelBrush"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; the brush is never converted back into alerts.
            return null;
        }
    }
}
