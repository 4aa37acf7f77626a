/*
 * Hosts a status viewer and registers the add-in's data monitor with it each time the page loads.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Device;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SolviTix.StatusPages
{
    /// <summary>
    /// Interaction logic for DetailedStatus.xaml
    /// </summary>
    public partial class DetailedStatus : Page
    {
        public DetailedStatus()
        {
            InitializeComponent();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on every Loaded event, so each load calls AddMonitor again with the same
            // monitor.
            this.statusViewer.AddMonitor(AddInUI.Instance.StatusMonitors.DataMonitor);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
