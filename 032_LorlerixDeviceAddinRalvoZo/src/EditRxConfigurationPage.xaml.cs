/*
 * Lets the user pick the receiver's event-marker polarity as Low2High or High2Low, preselected
 * from the shared VeltaVel instance. Enter sends the choice with SetEventMarker and starts a
 * two-second poll. The poll compares the device's reported EventMarker with the requested value
 * and resends the request until they match. It then re-enables Enter and stops. Unloading the
 * window also stops the poll.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API.Logging;
using IXMETRA.GNSS;
using Lorlerix.API.GNSSDevice;


namespace Lorlerix.DeviceAddin.RalvoZo
{
	/// <summary>
	/// Interaction logic for EditRxConfigurationPage.xaml
	/// </summary>
	public partial class EditRxConfigurationPage : StaticLD6LCDWindow
	{
        /// <summary>
        /// Holds the polarity last requested by Enter_Click; OnUpdateMarker compares the device
        /// value against it.
        /// </summary>
        string newPolarity = "";
		public Navigation nav;
        private VeltaVel oem6;
		public ObservableCollection<TextWheelItem> possibleChars = new ObservableCollection<TextWheelItem>();
		
		public EditRxConfigurationPage()
		{
			InitializeComponent();
            try
            {
                this.oem6 = VeltaVel.Instance;
                this.DataContainer.DataContext = this.oem6;
                // Any marker value other than Low2High preselects the second entry.
                this.polarity.loadList(populateList(), (this.oem6.EventMarker == "Low2High" ? 0 : 1));
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught exception", e.ToString(), EventType.Error);
            }
		}

        public ObservableCollection<TextWheelItem> populateList()
        {
            return new ObservableCollection<TextWheelItem>
            {
				new TextWheelItem("Low2High"),
				new TextWheelItem("High2Low")
            };
        }

		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			this.title.Content = this.PageIndex + "-E: " + this.title.Content;
		
		}
		/// <summary>
		/// Runs every two seconds while a change is pending, so a device that has not yet applied
		/// the setting is sent it again on each tick.
		/// </summary>
		public void OnUpdateMarker( object sender, EventArgs args )
        {
            try
            {
                if (this.oem6.EventMarker == newPolarity)
                {
                    this.btnEnter.IsEnabled = true;
                    IXMETRA.Timer.UI.Remove(OnUpdateMarker);
                }
                else
                {
                    this.oem6.SetEventMarker(newPolarity);                  
                }
			
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught Exception", e.ToString(), EventType.Error);
            }
        }

		private void Cancel_Click( object sender, RoutedEventArgs e )
		{
            Window.GetWindow(this).Close();
		}

		private void Enter_Click( object sender, RoutedEventArgs e )
		{
			// Nothing is sent, and Enter stays enabled, when no item is selected or the event
			// marker is disabled.
			if (this.polarity.SelectedItem != null && this.oem6.EventMarkerEnabled)
			{
                this.btnEnter.IsEnabled = false;
                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnUpdateMarker);
                newPolarity = this.polarity.SelectedItem.Name;
                this.oem6.SetEventMarker(newPolarity);
			}

			
		}
        private void StaticLD6LCDWindow_Unloaded( object sender, RoutedEventArgs e )
        {
            IXMETRA.Timer.UI.Remove(OnUpdateMarker);
        }
	}
}
