/*
 * Shows the receiver configuration bound to the shared VeltaVel instance and overlays a warning
 * while its event marker is disabled. On Loaded the layout is built, the overlay is updated once
 * right away and a two-second UI timer keeps it current until Unloaded removes it. The Edit button
 * opens an EditRxConfigurationPage given the navigator's current index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;
using Timer = IXMETRA.Timer;


namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for ReadRxConfigurationPage.xaml
    /// </summary>
    public partial class ReadRxConfigurationPage : System.Windows.Controls.Page
    {
        private VeltaVel oem6;
        public ReadRxConfigurationPage()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.InitializeComponent();
                oem6 = VeltaVel.Instance;

                // Called directly so the overlay is correct before the first tick arrives two
                // seconds later.
                OnConfStatusTick(this, EventArgs.Empty);
                Timer.UI.FireEvery(TimeSpan.FromSeconds(2),OnConfStatusTick);
                DataContext = oem6;
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
            }
        }

        public void OnConfStatusTick(Object sender, EventArgs args)
        {
            try
            {
                // An enabled marker hides the warning and a disabled one shows it.
                if (oem6.EventMarkerEnabled)
                    warningOverlay.Visibility = Visibility.Collapsed;
                else
                    warningOverlay.Visibility = Visibility.Visible;

            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow dw = (DeviceWindow)Window.GetWindow(this);
            EditRxConfigurationPage wnd = new EditRxConfigurationPage();
            wnd.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            wnd.Show();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.UI.Remove(OnConfStatusTick);
        }

    }
}
