/*
 * Shows satellite information from the shared VeltaVel instance and enables the ViewSNR button
 * only while at least one GPS or GLONASS satellite is counted. Setup runs on Loaded rather than in
 * the constructor: the layout is built, a one-second UI timer is registered and the page
 * subscribes to the instance's PropertyChanged, and Unloaded removes both. Clicking the button
 * opens a ViewSNRPage given the navigator's current index.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;
using Timer = IXMETRA.Timer;


namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for Info2Page.xaml
    /// </summary>
    public partial class Info2Page : System.Windows.Controls.Page
    {
        private VeltaVel oem6;

        public Info2Page()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.InitializeComponent();
                DeviceWindow win = (DeviceWindow)Window.GetWindow(this);
                oem6 = VeltaVel.Instance;
                Timer.UI.FireEvery(TimeSpan.FromSeconds(1), OnSatNoTick);
                DataContainer.DataContext = oem6;
                // For example, 0 GPS and 3 GLONASS gives 3 > 0, so the button is enabled, while 0
                // and 0 disables it.
                this.ViewSNR.IsEnabled = (oem6.GPSCount+oem6.GlonassCount) > 0;
                oem6.PropertyChanged += oem6_PropertyChanged;
            }
            catch (Exception ex)
            {
                EventReport er = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(er);
            }
        }

        void oem6_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only the two count properties can change the button state, so other notifications
            // are ignored.
            if ((e.PropertyName == "GPSCount")||(e.PropertyName == "GlonassCount"))
                this.ViewSNR.IsEnabled = (oem6.GPSCount + oem6.GlonassCount) > 0;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow dw = (DeviceWindow)Window.GetWindow(this);

            ViewSNRPage wnd = new ViewSNRPage();
            wnd.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            wnd.Show();
        }

        protected void OnSatNoTick()
        {
        }

        public void OnSatNoTick(Object sender, EventArgs args)
        {
            OnSatNoTick();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.UI.Remove(OnSatNoTick);
            // The singleton's event holds a reference to this handler, so it must be detached when
            // the page goes away.
            oem6.PropertyChanged -= oem6_PropertyChanged;
        }

    }
}
