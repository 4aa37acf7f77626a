/*
 * Binds its data container to the shared SeptentrioAsteRx2 instance and, while the page is loaded,
 * runs a one-second UI timer whose handler forwards to the parameterless OnPositionTick.
 * Exceptions raised during loading are written to the event log with only their message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static IXMETRA.Timer;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Interaction logic for Info3Page.xaml
    /// </summary>
    public partial class Info3Page : Page
    {
        private SeptentrioAsteRx2 asterx;

        public Info3Page()
        {

        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            { 
                InitializeComponent();
                var window = Window.GetWindow(this) as DeviceWindow;
                asterx = SeptentrioAsteRx2.Instance;


                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(1), OnPositionTick);

                this.DataContainer.DataContext = asterx;
            }
            catch (Exception exc)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", exc.Message);

                EventLogger.TheEventLog.Add(report);
            }
        }

        protected void OnPositionTick()
        {
     
        }

        /// <summary>
        /// This overload has the (sender, args) shape the timer needs; the method group passed to
        /// FireEvery and Remove resolves to it.
        /// </summary>
        public void OnPositionTick(object sender, EventArgs args)
        {

            OnPositionTick();

        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.Remove(OnPositionTick);
        }
    }
}
