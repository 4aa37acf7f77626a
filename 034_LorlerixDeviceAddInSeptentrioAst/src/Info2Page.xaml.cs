using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.DeviceAddIn.SeptentrioAsteRx;
using static IXMETRA.Timer;
using System.Threading;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Satellite status page.
    /// </summary>
    public partial class Info2Page : Page
    {
        SeptentrioAsteRx2 asterx;

        #region Constructor 
        /// <summary>
        /// Constructor
        /// </summary>
        public Info2Page()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Controls are created here rather than in the constructor, so ViewSNR and
                // DataContainer exist only after this call.
                InitializeComponent();

                DeviceWindow window = (DeviceWindow)Window.GetWindow(this);

                // Get a reference to the asterx SeptentrioAsteRx2 class
                asterx = SeptentrioAsteRx2.Instance;

                // Poll the satellite count every second
                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(1.0), OnSatNoTick);                

                // Bind the asterx object to the DataContainer as the data source.
                DataContainer.DataContext = asterx;

                //Disable several aspects based on what constellations are available.
                ViewSNR.IsEnabled = asterx.GPSCount + asterx.GlonassCount > 0;
                // Subscribing after the initial evaluation keeps the button current as the counts
                // change.
                asterx.PropertyChanged += asterx_PropertyChanged;
            }
            catch (Exception ex)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        /// <summary>
        /// Represents the ability to enable or disable certain actions/conditions based on the properties available on the Device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void asterx_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GPSCount" || e.PropertyName == "GlonassCount")
            {
                //Disable several aspects based on what constellations are available.
                ViewSNR.IsEnabled = asterx.GPSCount + asterx.GlonassCount > 0;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Responds to the Edit_Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow window = (DeviceWindow)Window.GetWindow(this);
            ViewSNRPage snrPage = new ViewSNRPage();
            snrPage.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            snrPage.Show();
        }

        /// <summary>
        /// Requests the number of satellites from the GNSS Receiver.
        /// </summary>
        protected void OnSatNoTick()
        {
            try
            {
                // The request runs on every one-second tick. Exceptions are logged so that one
                // failure does not stop later ticks.
                asterx.GetSatNumber();
            }
            catch (Exception ex)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        /// <summary>
        /// Event handler when the timer fires
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnSatNoTick(object sender, EventArgs args)
        {
            OnSatNoTick();
        }

	    /// <summary>
		/// Unsubscribe from events
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribe from event
            IXMETRA.Timer.UI.Remove(OnSatNoTick);
            // asterx is null if Page_Loaded threw first, so this line would then throw during
            // unload.
            asterx.PropertyChanged -= asterx_PropertyChanged;
        }
        #endregion
    }
}
