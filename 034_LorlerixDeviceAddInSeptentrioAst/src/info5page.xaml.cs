/*
 * Builds a device-status view from the shared SeptentrioAsteRx2 instance: five monitors (GPS,
 * GLONASS, position, NMEA and raw) are registered with the status viewer, and the data container
 * is bound to the instance. It starts no timer of its own. Load failures are logged with the
 * exception message only.
 */
using System;
using System.Windows.Controls;
using static IXMETRA.Timer;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Interaction logic for Info5Page.xaml
    /// </summary>
    public partial class Info5Page : Page
    {
        private SeptentrioAsteRx2 asterx;

        public Info5Page()
        {

        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            { 
                InitializeComponent();
                var window = System.Windows.Window.GetWindow(this) as DeviceWindow;
                asterx = SeptentrioAsteRx2.Instance;

                DataContainer.DataContext = asterx;

                statusViewer.AddMonitor(asterx.GPSMonitor);
                statusViewer.AddMonitor(asterx.GlonassMonitor);
                statusViewer.AddMonitor(asterx.StatusMonitors.PositionMonitor);
                statusViewer.AddMonitor(asterx.StatusMonitors.NMEAMonitor);
                statusViewer.AddMonitor(asterx.StatusMonitors.RawMonitor);

                // Disabled monitors are still listed, and ShowSpecificStatus is passed false for
                // the position, GPS and GLONASS monitors but not for the NMEA or raw monitors.
                statusViewer.ShowDisabledMonitors = true;

                statusViewer.ShowSpecificStatus(asterx.StatusMonitors.PositionMonitor, false);
                statusViewer.ShowSpecificStatus(asterx.GPSMonitor, false);
                statusViewer.ShowSpecificStatus(asterx.GlonassMonitor, false);

            }
            catch (Exception exc)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", exc.Message);

                EventLogger.TheEventLog.Add(report);
            }
        }


        private void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }
    }
}
