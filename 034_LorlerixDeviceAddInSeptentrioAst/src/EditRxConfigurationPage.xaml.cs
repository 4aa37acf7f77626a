/*
 * Lets the user pick the event marker polarity of the receiver, then waits for the receiver to
 * confirm it. On Enter the chosen name is sent, Enter is disabled and a two-second UI timer
 * starts. On each tick the timer either asks for the polarity again or, once the receiver reports
 * the value sent, re-enables Enter and stops. Unloading the page removes the timer so it doesn't
 * outlive the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.Logging;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Edits the event marker polarity of the AsteRx.
    /// </summary>
    public partial class EditRxConfigurationPage : StaticLD6LCDWindow
    {
        /// <summary>
        /// Polarity last sent; the timer compares the receiver's reply against it.
        /// </summary>
        private string newPolarity = "";
        private SeptentrioAsteRx2 asterx;

        public EditRxConfigurationPage()
        {
            InitializeComponent();
            try
            {
                asterx = SeptentrioAsteRx2.Instance;
                DataContainer.DataContext = asterx;
                // The wheel starts on the receiver's current polarity: index 0 for Low2High, and 1
                // for any other value, including an unset one.
                polarity.loadList(populateList(), (asterx.EventMarker == "Low2High" ? 0 : 1));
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefixes the title with the page index and an E marker, so a PageIndex of 3 puts
            // "3-E: " before the existing title.
            title.Content = PageIndex + "-E: " + title.Content;
        }

        /// <summary>
        /// Asks for the polarity every two seconds until the receiver reports the one sent, then
        /// enables Enter again.
        /// </summary>
        public void OnUpdateMarker(object sender, EventArgs args)
        {
            try
            {
                // This is an exact string match with the name sent, so a reply spelled differently
                // keeps the timer polling.
                if (asterx.EventMarker == newPolarity)
                {
                    btnEnter.IsEnabled = true;
                    IXMETRA.Timer.UI.Remove(OnUpdateMarker);
                }
                else
                {
                    asterx.GetEventMarker();
                }
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught exception", e.ToString(), EventType.Error);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless a polarity is selected and the receiver has the event marker
            // enabled.
            if (polarity.SelectedItem != null && asterx.EventMarkerEnabled)
            {
                // Enter stays disabled until the reply matches, so a second press can't start
                // another timer.
                btnEnter.IsEnabled = false;
                newPolarity = polarity.SelectedItem.Name;
                asterx.SetEventMarker(newPolarity);
                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnUpdateMarker);
            }
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.Remove(OnUpdateMarker);
        }
    }
}
