/*
 * Displays thermal readings from the shared TTP instance and opens the setpoint editor. A UI-timer
 * handler that calls GetThermal refreshes the readings once a second. Components are built and
 * DataContainer is bound in Page_Loaded rather than in the constructor. Page_Unloaded removes the
 * timer handler, and failures while loading or refreshing go to the event log.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API;
using Lorlerix.Device.Generic;
using Lorlerix.Device.TTP;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.LD6
{
    public partial class ReadTempPage : Page
	{
        
        Lorlerix.Device.TTP.TTP ttp;

		public ReadTempPage()
		{
        }

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
            try
            {
                InitializeComponent();
                  
                DeviceWindow wnd = (DeviceWindow)Window.GetWindow(this);

                ttp = Lorlerix.Device.TTP.TTP.Instance;

                // One second, expressed as 1000 milliseconds of ticks.
                IXMETRA.Timer.UI.FireEvery(new TimeSpan(1000 * TimeSpan.TicksPerMillisecond), new EventHandler(OnTempStatusTick));

                DataContainer.DataContext = ttp;
            }
            catch (Exception ex)
            {
                EventReport eventReport = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(eventReport);
            }
        }

        /// <summary>
        /// Update RealTime enviromental variable
        /// </summary>
        protected void OnTempStatusTick()
        {
            try
            {
                ttp.GetThermal();
            }
            catch (Exception ex)
            {
                EventReport eventReport = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(eventReport);
            }
        }
         
        /// <summary>
        /// Matches the EventHandler signature so it can be registered with the timer.
        /// </summary>
        public void OnTempStatusTick(object sender, EventArgs args)
        {
            OnTempStatusTick();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
            IXMETRA.Timer.UI.Remove(new EventHandler(OnTempStatusTick));
        }

        /// <summary>
        /// Opens EditTempPage as its own window. That window runs its own half-second timer,
        /// separate from this page's one-second refresh.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow wnd = (DeviceWindow)Window.GetWindow(this);

            EditTempPage editTempPage = new EditTempPage();
            editTempPage.Show();
           
        }
	}
}
