/*
 * Page whose data container is bound to the shared Algorithms instance and refreshed from it once
 * a second. On load it builds its visuals, binds DataContainer and registers a one-second UI
 * timer. Each tick calls four Get methods on Algorithms for its PrimaryService. Unload removes
 * that timer callback. Exceptions from loading or ticking are written to the event log rather than
 * thrown.
 */
#region Using
using System;
using System.Windows;
using System.Windows.Controls;


using Lorlerix.Device;
using Lorlerix.API;

using Lorlerix.Device.Generic.UI;

using Lorlerix.API.Logging;

#endregion Using

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for Info5Page.xaml
    /// </summary>
    public partial class Info5Page : Page
    {
        private Algorithms algorithms;

        public Info5Page()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The visual tree is built here rather than in the constructor, so DataContainer
                // and other named elements exist only after the page has loaded.
                InitializeComponent();

                DeviceWindow w = (DeviceWindow)Window.GetWindow(this);

                algorithms = Algorithms.Instance;

                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(1), new EventHandler(OnVersionTick));

                DataContainer.DataContext = algorithms;
            }
            catch (Exception ex)
            {

                EventReport report = new EventReport("Caught Exception", EventType.Error, "Algorithms", ex.ToString());
                EventLogger.TheEventLog.Add(report);
            }

        }


        /// <summary>
        /// Runs each Get method in turn for the primary service; if one throws, the ones after it
        /// are skipped for that tick.
        /// </summary>
        protected void OnVersionTick()
        {
            try
            {
                algorithms.GetMaxAge(algorithms.PrimaryService);

                algorithms.GetMaxAgeIono(algorithms.PrimaryService);

                algorithms.GetMaxRange(algorithms.PrimaryService);

                algorithms.GetSNRMin(algorithms.PrimaryService);

            }
            catch (Exception ex)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "Algorithms", ex.ToString());
                EventLogger.TheEventLog.Add(report);
            }
        }

        /// <summary>
        /// This overload matches the EventHandler signature the UI timer expects and forwards to
        /// the parameterless tick.
        /// </summary>
        public void OnVersionTick(object sender, EventArgs args)
        {
            OnVersionTick();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // remove callback
            IXMETRA.Timer.UI.Remove(new EventHandler(OnVersionTick));
        }

    }
}
