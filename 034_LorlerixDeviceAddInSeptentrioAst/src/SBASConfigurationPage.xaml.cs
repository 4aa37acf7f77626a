/*
 * Lets the user switch SBAS on or off by rewriting the receiver's PVT mode string. While the page
 * is loaded it listens to PVTMode.ValueChanged and refreshes the toggle label and warning from
 * asterx.SBASEnabled on each change; the handler is detached on unload. Toggle_Click strips the
 * SBAS part from the mode text or adds it, then writes the result back to PVTMode.Value.
 */
using System;
using System.Windows;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Interaction logic for EditSBASConfigurationPage.xaml
    /// </summary>
    public partial class SBASConfigurationPage : System.Windows.Controls.Page{
        private SeptentrioAsteRx2 asterx;

        public SBASConfigurationPage()
        {

        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            { 
                // InitializeComponent runs inside the try, so a failure while building the page's
                // controls is logged instead of thrown.
                InitializeComponent();

                asterx = SeptentrioAsteRx2.Instance;
                asterx.Control.PVTMode.ValueChanged += PVTMode_ValueChanged;
                this.updateUI(this, EventArgs.Empty);
                this.DataContext = asterx;
            }
            catch (Exception exc)
            {
                AddInUI.LogEvent("Caught exception", exc.ToString(), EventType.Error);
            }
        }

        private void PVTMode_ValueChanged(object sender, EventArgs e)
        {
            this.updateUI(this, EventArgs.Empty);
        }

        public void updateUI(object sender, EventArgs args)
        {
            try
            {
                ToggleLabel.Content = asterx.SBASEnabled ? "Disable" : "Enable";
                warningMessage.Visibility = asterx.SBASEnabled ? Visibility.Visible : Visibility.Collapsed; // Only show note if it is enabled

            }
            catch (Exception exc)
            {
                AddInUI.LogEvent("Caught exception", exc.ToString(), EventType.Error);
            }
        }

        
        private void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            asterx.Control.PVTMode.ValueChanged -= PVTMode_ValueChanged;
        }

        private void Toggle_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string newMode = asterx.Control.PVTMode.Value.ToString();

            bool enabled = asterx.SBASEnabled;
            // Example when enabled: "StandAlone+SBAS" becomes "StandAlone"; a mode that starts
            // with "SBAS" loses only that leading prefix, once.
            if (enabled)
            {
                // Removes the "+SBAS" form and the "SBAS" prefix form.
                newMode = newMode.Replace("+SBAS", "");
                if (newMode.StartsWith("SBAS", StringComparison.Ordinal))
                    newMode = newMode.Substring("SBAS".Length);
            }
            else
            {
                // When SBAS is disabled but the mode text already contains "SBAS", the text is
                // written back unchanged. Otherwise "StandAlone" becomes "StandAlone+SBAS", and
                // any other mode X becomes "SBASX".
                if (!newMode.Contains("SBAS"))
                {
                    // Add SBAS
                    if (newMode.Contains("StandAlone"))
                    {
                        newMode = newMode.Replace("StandAlone", "StandAlone+SBAS");
                    }
                    else
                    {
                        newMode = "SBAS" + newMode;
                    }
                }
            }

            // The label and warning are not refreshed here; updateUI runs when PVTMode raises
            // ValueChanged.
            asterx.Control.PVTMode.Value = newMode;
        }
    }
}
