/*
 * On load, finds the owning device window's add-in and hands its data monitor to the status
 * viewer; unloading leaves the viewer unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.HemisphereSBX4.StatusPages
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
            var addIn = DeviceWindow.Find(this).AddIn;
            var monitors = addIn.StatusMonitors;
            // Of the add-in's status monitors, only DataMonitor is added to the viewer.
            statusViewer.AddMonitor(monitors.DataMonitor);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

    }
}
