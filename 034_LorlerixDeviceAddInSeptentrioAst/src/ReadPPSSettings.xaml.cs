using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using System.Windows.Threading;
using Lorlerix.DeviceAddin.SeptentrioAsteRx;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    public partial class ReadPPSSettings : Page
    {
        SeptentrioAsteRx2 asterx;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReadPPSSettings()
        {
        }
        
        /// <summary>
        /// Responds to the Loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // InitializeComponent runs on Load rather than in the constructor, so named elements
            // are null until this handler runs.
            try
            {
                // Initialize the page
                InitializeComponent();

                // Get a reference to the asterx SeptentrioAsteRx2 class
                asterx = SeptentrioAsteRx2.Instance;

                //Bind the asterx object to the DataContainer as the data source.
                DataContainer.DataContext = asterx;
            }
			catch(Exception ex)
			{
				// A failure leaves asterx null and the page unbound, but the Edit button still
				// works because it does not use asterx.
				EventLogger.TheEventLog.ReportEvent("System", "Caught Exception", ex.ToString(), EventType.Error);
			}
        }


        /// <summary>
        /// Responds to the Unload event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Responds to the Edit_Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            EditPPSSettingsPage editPPSSettings = new EditPPSSettingsPage();
            // The new page takes the navigator's current index; EditCOM4BaudRatePage shows its own
            // index the same way, as a prefix on its title.
            editPPSSettings.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            editPPSSettings.Show();
        }
    }
}
