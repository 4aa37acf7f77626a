/*
 * Shows the device's status monitors. On load it builds the page, binds DataContainer to the
 * shared Topcon112T instance, and registers the satellite-count, primary-data and secondary-data
 * monitors with the statusViewer control. All setup sits in one try, so an exception, for example
 * from casting the hosting window to DeviceWindow, leaves the remaining monitors unregistered and
 * is written to the event log.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using System.Timers;
using Lorlerix.API.Tools.StatusMonitor;
using System.Windows.Threading;

namespace Lorlerix.Device.Topcon112T
{
    public partial class Info5Page : Page
    {
        Topcon112T topcon;
        public Info5Page()
        {
            
        }

        #region Page Event Handlers
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                InitializeComponent();

                DeviceWindow parent = (DeviceWindow)Window.GetWindow(this);
                topcon = Topcon112T.Instance;
                DataContainer.DataContext = topcon;

                statusViewer.AddMonitor(topcon.SVCountMonitor);
                statusViewer.AddMonitor(topcon.PrimaryDataMonitor);
                statusViewer.AddMonitor(topcon.SecondaryDataMonitor);
                // Disabled monitors stay listed, and the calls below switch off the specific
                // status for each of the three monitors.
                statusViewer.ShowDisabledMonitors = true;
                statusViewer.ShowSpecificStatus(topcon.PrimaryDataMonitor, false);
                statusViewer.ShowSpecificStatus(topcon.SecondaryDataMonitor, false);
                statusViewer.ShowSpecificStatus(topcon.SVCountMonitor, false);
            }
            catch (Exception err)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", err.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }
        

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
