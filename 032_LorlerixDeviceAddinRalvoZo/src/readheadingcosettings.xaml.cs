/*
 * A read-only page that binds its contents to the shared VeltaVel instance and opens the heading
 * editor when asked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API;
using Lorlerix.API.NMEAFilter;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for ReadHeadingCOSettings.xaml
    /// </summary>
    public partial class ReadHeadingCOSettings : Page
    {
        private VeltaVel oem6;

        public ReadHeadingCOSettings()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Components are built on Loaded rather than in the constructor. A failure while
                // building or binding is written to the system event log instead of escaping the
                // handler.
                InitializeComponent();

                oem6 = VeltaVel.Instance;

                DataContainer.DataContext = oem6;
            }
            catch (Exception ex)
            {
                EventLogger.TheEventLog.ReportEvent("System", "Caught Exception", ex.ToString(), EventType.Error);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditHeadingCOSettingsPage page = new EditHeadingCOSettingsPage();
            // The editor prefixes its title with this index, so it shows the navigator's current
            // position.
            page.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            page.Show();
        }


    }
}
