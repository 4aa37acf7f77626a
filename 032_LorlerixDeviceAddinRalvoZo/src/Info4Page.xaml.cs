/*
 * Binds a data view to the VeltaVel singleton once the page loads and registers a five-second UI
 * timer callback, which is removed again on unload. Setup errors are caught and logged to the
 * event log as errors rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    public partial class Info4Page : Page
    {
        //oem6 plugin
        private VeltaVel oem6;

        //Constructor
        public Info4Page()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Component initialisation happens on load rather than in the constructor, so it
                // falls inside the try block and any failure is logged.
                InitializeComponent();

                DeviceWindow host = (DeviceWindow)Window.GetWindow(this);
                oem6 = VeltaVel.Instance;

                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(5), OnDOPTick);
                DataContainer.DataContext = oem6;

            }
            catch (Exception eae)
            {
                Lorlerix.API.Logging.EventReport e1 = new Lorlerix.API.Logging.EventReport("Caught Exception", 
                    EventType.Error, "System", eae.Message);
                EventLogger.TheEventLog.Add(e1);
            }
        }   
     
        protected void OnDOPTick()
        {
        }
       
        public void OnDOPTick(object sender, EventArgs args)
        {
            OnDOPTick();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the callback on unload stops the timer firing for a page no longer shown;
            // Page_Loaded registers it again if the page is loaded again.
            IXMETRA.Timer.UI.Remove(OnDOPTick);
        }
    }
}
