/*
 * Shows, as a WPF page, which NMEA messages are enabled on the receiver's COM3 port and opens edit
 * dialogs for COM3 and COM4. Page_Loaded builds the controls, takes the receiver singleton,
 * subscribes to COM3 port changes and precision changes, then fills the summary through updateUI.
 * Closing either edit dialog also refreshes the summary, and Page_Unloaded removes both
 * subscriptions. The AsteRx2eH module check decides which parts are visible and blanks the message
 * summary.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Lorlerix.API;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Interaction logic for ReadNMEASettingsPage.xaml
    /// </summary>
    public partial class ReadNMEASettingsPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Both fields stay null until Page_Loaded assigns them, so members that use them only work
        /// after loading.
        /// </summary>
        private SeptentrioAsteRx2 asterx;
        private IPortConfig nmeaPorts;

        /// <summary>
        /// Visible for every module except AsteRx2eH; IsHeadingCard is its inverse, and the page
        /// exposes both by setting DataContext to itself.
        /// </summary>
        public System.Windows.Visibility IsInternal
        {
            get
            {
                if (IsAsteRx2eH)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
        }
        public System.Windows.Visibility IsHeadingCard
        {
            get
            {
                if (IsAsteRx2eH)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the module's display name.
        /// </summary>
        private bool IsAsteRx2eH
        {
            get
            {
                return asterx.Module.DisplayName == "AsteRx2eH";
            }
        }

        public ReadNMEASettingsPage()
        {
        }

        /// <summary>
        /// Builds a comma-separated list of supported, enabled message names, five per line. For
        /// seven messages A to G, the counter reaches 5 after E, which adds a line break, and F
        /// gets no leading comma, giving "A,B,C,D,E", a new line, then "F,G".
        /// </summary>
        private void updateUI(object sender, EventArgs args)
        {
            if (IsAsteRx2eH)
            {
                valActive.Content = "";
            }
            else
            {
                try
                {
                    StringBuilder outstring = new StringBuilder();
                    int messagecounter = 0;

                    // In RTK precision, GGA is listed under the name GGX.
                    bool gga_saveRTK = asterx.Control.Precision.Value == (int)SeptentrioAsteRx.Precision.Rtk;

                    foreach (IMessageSupport message in nmeaPorts.Configs)
                    {
                        if (message.IsSupported && message.IsEnabled)
                        {
                            if (messagecounter % 5 != 0)
                                outstring.Append(',');

                            if (message.Name == "GGA" && gga_saveRTK != false)
                                outstring.Append("GGX");
                            else
                                outstring.Append(message.Name);

                            messagecounter++;

                            if (messagecounter % 5 == 0)
                                outstring.AppendLine();
                        }
                    }

                    // With no enabled messages, the builder stays empty and the label shows
                    // "None".
                    if (outstring.Length > 0)
                        valActive.Content = outstring.ToString();
                    else
                        valActive.Content = "None";
                }
                catch (Exception e)
                {
                    // On failure the label keeps its previous content.
                    AddInUI.LogEvent("Caught exception", e.ToString(), Lorlerix.API.Logging.EventType.Error);
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The named controls exist only after this call, so it must come before updateUI
                // and lblMessages are used.
                InitializeComponent();
                asterx = SeptentrioAsteRx2.Instance;
                nmeaPorts = asterx.Control.Port.Find("COM3");
                nmeaPorts.Changed += nmeaPorts_Changed;

                asterx.Control.Precision.ValueChanged += Precision_ValueChanged;
                // AsteRx2eH also blanks the messages caption.
                if (IsAsteRx2eH)
                {
                    lblMessages.Content = "";
                }

                updateUI(this, EventArgs.Empty);

                // Set last, so the visibility properties are read after asterx is assigned.
                this.DataContext = this;
            }
            catch (Exception exc)
            {
                AddInUI.LogEvent("Caught exception", exc.ToString(), Lorlerix.API.Logging.EventType.Error);
            }
        }

        private void nmeaPorts_Changed(object sender, EventArgs e)
        {
            updateUI(this, EventArgs.Empty);
        }

        private void Precision_ValueChanged(object sender, EventArgs e)
        {
            updateUI(this, EventArgs.Empty);
        }

        private void EditInternal_Click(object sender, RoutedEventArgs e)
        {
            Lorlerix.DeviceAddIn.SeptentrioAsteRx.ConfigPages.EditNMEAMessagesPage subpage;

            // Both branches edit COM3; only the dialog title differs.
            if (IsAsteRx2eH)
            {
                subpage = new Lorlerix.DeviceAddIn.SeptentrioAsteRx.ConfigPages.EditNMEAMessagesPage("Edit Internal", "COM3");
            }
            else
            {
                subpage = new Lorlerix.DeviceAddIn.SeptentrioAsteRx.ConfigPages.EditNMEAMessagesPage("Edit NMEA Output", "COM3");
            }
            subpage.Closed += subpage_Closed;
            subpage.Show();
        }

        /// <summary>
        /// COM4 is not shown in the summary, but closing the dialog still refreshes it.
        /// </summary>
        private void EditCOM_Click(object sender, RoutedEventArgs e)
        {
            Lorlerix.DeviceAddIn.SeptentrioAsteRx.ConfigPages.EditNMEAMessagesPage subpage = 
                new Lorlerix.DeviceAddIn.SeptentrioAsteRx.ConfigPages.EditNMEAMessagesPage("Edit COM", "COM4");
            subpage.Closed += subpage_Closed;
            subpage.Show();
        }

        private void subpage_Closed(object sender, EventArgs e)
        {
            updateUI(this, EventArgs.Empty);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // The null checks cover a Page_Loaded that failed before it assigned the fields.
            if (nmeaPorts != null)
                nmeaPorts.Changed -= nmeaPorts_Changed;

            if (asterx != null)
                asterx.Control.Precision.ValueChanged -= Precision_ValueChanged;
        }
    }
}
