/*
 * Shows position information by binding a data container to the shared VeltaVel instance. On
 * Loaded the layout is built, the binding is set and a one-second UI timer is registered with
 * OnPositionTick, and Unloaded removes that timer. Setup errors are caught and added to the event
 * log as an error report carrying the exception message.
 */
using System;
using System.Windows;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;
using Timer = IXMETRA.Timer;


namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for Info3Page.xaml
    /// </summary>
    public partial class Info3Page : System.Windows.Controls.Page
    {
        VeltaVel oem6;
        public Info3Page()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.InitializeComponent();
                DeviceWindow win = (DeviceWindow) Window.GetWindow(this);
                oem6 = VeltaVel.Instance;
                Timer.UI.FireEvery(TimeSpan.FromSeconds(1), OnPositionTick);
                DataContainer.DataContext = oem6;
            }
            catch (Exception ex)
            {
                EventReport er = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(er);
            }
        }

        protected void OnPositionTick()
        {
        }

        /// <summary>
        /// Adapts the timer's event signature to the parameterless overload.
        /// </summary>
        public void OnPositionTick(Object sender, EventArgs args)
        {
            OnPositionTick();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.UI.Remove(OnPositionTick);
        }

    }
}
