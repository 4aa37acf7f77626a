/*
 * Shows the receiver's event-marker configuration, binding the page to the shared
 * SeptentrioAsteRx2 instance and re-reading the marker settings every two seconds while the page
 * is loaded. A warning overlay appears whenever the event marker is disabled, and the Edit button
 * opens a separate editing page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static IXMETRA.Timer;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    public partial class ReadRxConfigurationPage : Page
    {
        private SeptentrioAsteRx2 asterx;

        public ReadRxConfigurationPage()
        {

        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            { 
                InitializeComponent();
                asterx = SeptentrioAsteRx2.Instance;
                // Running one tick before registering the timer fills the page at once instead of
                // two seconds after loading.
                OnConfStatusTick(this, EventArgs.Empty);
                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnConfStatusTick);
                this.DataContext = asterx;
            }
            catch (Exception exc)
            {
                AddInUI.LogEvent("Caught exception", exc.ToString(), EventType.Error);
            }
        }

        public void OnConfStatusTick(object sender, EventArgs args)
        {
            try
            {
                // Both getters are called on every tick, before EventMarkerEnabled is read to
                // choose the overlay's visibility.
                asterx.GetEventMarkerEnabled();
                asterx.GetEventMarker();
                warningOverlay.Visibility = (asterx.EventMarkerEnabled) ? Visibility.Collapsed : Visibility.Visible; // Only show note if the event marker is disabled
            }
            catch (Exception exc)
            {
                AddInUI.LogEvent("Caught exception", exc.ToString(), EventType.Error);
            }
        }

        private void Edit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var window = Window.GetWindow(this) as DeviceWindow;

            EditRxConfigurationPage editRxPage = new EditRxConfigurationPage();
            // The edit page is given the shared navigator's current index as its PageIndex.
            editRxPage.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            editRxPage.Show();
        }
        
        private void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.Remove(OnConfStatusTick);
        }
    }
}
