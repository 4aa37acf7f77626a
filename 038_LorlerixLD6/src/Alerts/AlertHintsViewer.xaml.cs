using System.Collections.Generic;
using System.Windows;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.LD6.Alerts
{
    /// <summary>
    /// Shows the hints found for an alert, one per line.
    /// </summary>
    public partial class AlertHintsViewer : StaticLD6LCDWindow
    {
        public AlertHintsViewer(List<string> hints)
        {
            InitializeComponent();
            hintList.ItemsSource = hints;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
