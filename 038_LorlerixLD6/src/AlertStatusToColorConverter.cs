/*
 * Picks one of three application resource brushes for a bound AlertManager, in order of
 * precedence. Any unacknowledged alert gives the error brush. Otherwise, any alert at all gives
 * the acknowledged brush, and no alerts gives the good brush. The conversion only goes one way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Lorlerix.API.Logging;
using System.Windows.Media;

namespace Lorlerix.LD6
{
   [ValueConversion(typeof(AlertManager), typeof(Brush))]
   public class AlertStatusToColorConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // A value that is null or is not an AlertManager throws here or on the count check below.
         AlertManager alertManager = (AlertManager)value;
         if (alertManager.UnacknowledgedAlertCount > 0)
         {
            return (Brush)Application.Current.Resources["ErrorLevelBrush"];
         }
         else if (alertManager.TotalAlertCount > 0)
         {
            return (Brush)Application.Current.Resources["AcknowledgedBrush"];
         }
         else
         {
            return (Brush)Application.Current.Resources["GoodLevelBrush"];
         }
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         return null;
      }
   }
}
