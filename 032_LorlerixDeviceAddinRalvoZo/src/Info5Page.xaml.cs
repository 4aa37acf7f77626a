/*
 * Shows receiver status by feeding a status viewer control with the monitors of the shared
 * VeltaVel instance. On Loaded the layout is built, the container is bound to the instance and
 * five monitors are registered: GPS, GLONASS, position, NMEA and raw. Disabled monitors stay
 * listed, and specific status is turned off for the position, GPS and GLONASS monitors. An
 * exception during setup is logged instead of propagated.
 */
using System;
using System.Windows;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;


namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for Info5Page.xaml
    /// </summary>
    public partial class Info5Page : System.Windows.Controls.Page
    {
        VeltaVel oem6;
        public Info5Page()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.InitializeComponent();
                DeviceWindow dw = (DeviceWindow)Window.GetWindow(this);
                oem6 = VeltaVel.Instance;
                DataContainer.DataContext = oem6;

                statusViewer.AddMonitor(oem6.GPSMonitor);
                statusViewer.AddMonitor(oem6.GlonassMonitor);
                statusViewer.AddMonitor(oem6.StatusMonitors.PositionMonitor);
                statusViewer.AddMonitor(oem6.StatusMonitors.NMEAMonitor);
                statusViewer.AddMonitor(oem6.StatusMonitors.RawMonitor);
                statusViewer.ShowDisabledMonitors = true;
                // The NMEA and raw monitors keep their default specific-status setting.
                statusViewer.ShowSpecificStatus(oem6.StatusMonitors.PositionMonitor, false);
                statusViewer.ShowSpecificStatus(oem6.GPSMonitor, false);
                statusViewer.ShowSpecificStatus(oem6.GlonassMonitor, false);
            }
            catch (Exception ex)
            {
                EventReport er = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(er);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
