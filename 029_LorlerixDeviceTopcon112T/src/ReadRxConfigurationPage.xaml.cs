/*
 * Shows the receiver's event-marker and pulse-per-second settings from the shared Topcon112T
 * instance. On load, a 5-second UI timer starts. Each tick re-reads the event enable state, reads
 * the marker only when events are enabled, reads the PPS setting, and shows a warning overlay when
 * the event marker is disabled. Unloading removes the timer, and Edit opens the edit page numbered
 * with the navigator's current index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6;

namespace Lorlerix.Device.Topcon112T
{
    /// <summary>
    /// Interaction logic for ReadRxConfigurationPage.xaml
    /// </summary>
    public partial class ReadRxConfigurationPage : Page
    {
        Topcon112T topcon;

        public ReadRxConfigurationPage()
        {
            
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Components are initialised in Loaded rather than the constructor, so named
                // elements exist only after loading, and each load initialises them again.
                this.InitializeComponent();
                topcon = Topcon112T.Instance;
                DataContainer.DataContext = topcon;
                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(5), OnConfStatusTick);
            }
            catch (System.Exception ex)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        protected void OnConfStatusTick()
        {
            try
            {
                topcon.GetEventEnableState();
                if (topcon.EventEnableState)
                {
                    topcon.GetEventMarker();
                }
                topcon.GetPulsePerSecond();
                this.warningOverlay.Visibility = topcon.EventMarkerEnabled ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (System.Exception ex)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }
        public void OnConfStatusTick(object sender, EventArgs args)
        {
            OnConfStatusTick();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow parent = (DeviceWindow)Window.GetWindow(this);
            EditRxConfigurationPage msg = new EditRxConfigurationPage();
            // PageIndex must be set before Show, because the edit page's Loaded handler builds its
            // title prefix from it.
            msg.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            msg.Show();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Without this removal, the timer would keep polling the device after the page leaves
            // the frame.
            IXMETRA.Timer.UI.Remove(OnConfStatusTick);
        }
    }

}
