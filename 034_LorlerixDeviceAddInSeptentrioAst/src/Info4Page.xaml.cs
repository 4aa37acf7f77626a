/*
 * Polls the shared SeptentrioAsteRx2 instance by calling GetDOP every five seconds while the page
 * is loaded, and binds DataContainer to that instance. Page_Loaded builds the UI, registers the
 * tick with UI.FireEvery and sets the binding. Page_Unloaded removes the tick with UI.Remove.
 * Exceptions thrown while loading or during a tick are written to the event log and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using static IXMETRA.Timer;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API;
using Lorlerix.API.Logging;
using IXMETRA.GNSS;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Interaction logic for Info4Page.xaml
    /// </summary>
    public partial class Info4Page : Page
    {
        #region Variables
        private SeptentrioAsteRx2 asterx;
        #endregion Variables

        #region Construction and Destruction

        public Info4Page()
        {
        }

        #endregion Construction and Destruction

        #region Events

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // InitializeComponent runs here, not in the constructor, so named elements such as
                // DataContainer exist only after the first Loaded event.
                InitializeComponent();
                DeviceWindow parentWindow = (DeviceWindow)Window.GetWindow(this);
                asterx = SeptentrioAsteRx2.Instance;
                // The parameterless OnDOPTick is registered here, and Page_Unloaded must pass the
                // same method to UI.Remove to stop the polling.
                UI.FireEvery(TimeSpan.FromSeconds(5), OnDOPTick);

                this.DataContainer.DataContext = this.asterx;
            }
            catch (Exception ex)
            {
              EventLogger.TheEventLog.Add( new EventReport("Caught Exception", EventType.Error, "System", ex.Message));
            }
        }

        /// <summary>
        /// Special handler for agent directed timers.
        /// </summary>
        protected void OnDOPTick()
        {
            try
            {
                asterx.GetDOP();
            }
            catch (Exception ex)
            {
              EventLogger.TheEventLog.Add( new EventReport("Caught Exception", EventType.Error, "System", ex.Message));
            }
        }

        /// <summary>
        /// Provided to handle agent EventHandler type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnDOPTick(Object sender, EventArgs args)
        {
            OnDOPTick();
        }
        #endregion Events

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            UI.Remove(OnDOPTick);
        }
    }
}
