/*
 * Shows thermal data from the shared TTP instance and refreshes it once per second. On load the
 * page builds its components, binds DataContainer to TTP and registers a UI-timer handler that
 * calls GetThermal. Unloading removes that handler. Errors while loading or refreshing are written
 * to the event log instead of being thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.TTP;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.LD6
{
    public partial class ReadFanPage : Page
    {

        Lorlerix.Device.TTP.TTP ttp;

		public ReadFanPage()

		{
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
		    try
		    {
                InitializeComponent();

                DeviceWindow wnd = (DeviceWindow)Window.GetWindow(this);

                ttp = Lorlerix.Device.TTP.TTP.Instance;

                // 1000 milliseconds expressed in ticks, so one refresh per second.
                IXMETRA.Timer.UI.FireEvery(new TimeSpan(1000 * TimeSpan.TicksPerMillisecond), new EventHandler(OnFanTick));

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
        protected void OnFanTick()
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
        /// Has the EventHandler signature the timer calls and forwards to the parameterless
        /// refresh.
        /// </summary>
        public void OnFanTick(object sender, EventArgs args)
        {
            OnFanTick();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.Remove(new EventHandler(OnFanTick));
        }

       
    }


}
