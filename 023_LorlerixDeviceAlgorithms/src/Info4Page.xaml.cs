/*
 * Polls the shared Algorithms instance while the page is shown. On load it registers OnVersionTick
 * with the UI timer every two seconds, and on unload it removes the handler. Each tick asks
 * Algorithms to update its current DOP masks for its primary service, and the page's bindings read
 * the result through the data context. Exceptions during load or on a tick are logged as critical
 * events instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Algorithms;
using Lorlerix.Utils;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for Info4Page.xaml
    /// </summary>
    public partial class Info4Page : Page
    {
        private Algorithms algorithms;
        
        public Info4Page()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeComponent();

                // Check that this page has called from the active window.
                DeviceWindow AlgorithmsNodeWindow = (DeviceWindow)Window.GetWindow(this);
                // Get the singleton device.
                algorithms = Algorithms.Instance;

                // If anything earlier in this block throws, the timer is never registered and the
                // data context stays unset.
                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2), this.OnVersionTick);

                DataContainer.DataContext = algorithms;
            }
            catch (Exception eg)
            {
                EventReport ev = new EventReport("Caught Exception", EventType.Critical, "Algorithms", eg.ToString());
                EventLogger.TheEventLog.Add(ev);
            }
        }

        protected void OnVersionTick()
        {
            try
            {
                // A failure is logged and the tick returns, so the exception does not reach the
                // timer.
                algorithms.UpdateCurrentDOPMasks(algorithms.PrimaryService);
            }
            catch (Exception eg)
            {
                EventReport ev = new EventReport("Caught Exception", EventType.Critical, "Algorithms", eg.ToString());
                EventLogger.TheEventLog.Add(ev);
            }
        }

        /// <summary>
        /// This overload has the (sender, EventArgs) shape that FireEvery and Remove take, and it
        /// forwards to the parameterless version.
        /// </summary>
        public void OnVersionTick(object sender, EventArgs args)
        {
            OnVersionTick();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.Remove(this.OnVersionTick);
        }
    }
}
