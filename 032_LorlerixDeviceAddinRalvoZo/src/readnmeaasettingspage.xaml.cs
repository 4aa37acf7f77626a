/*
 * Shows which NMEA sentence types the shared subscriber named nmeaA currently outputs, and opens
 * the editor for them. Loading finds the subscriber on the VeltaVel instance's NMEA filter, hooks
 * precision changes and fills the label. updateUI runs again on a precision change and after the
 * editor closes. Unloading detaches the precision handler so the long-lived instance stops calling
 * this page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API;
using Lorlerix.API.NMEAFilter;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for ReadNMEAaSettingsPage.xaml
    /// </summary>
    public partial class ReadNMEAaSettingsPage : Page
    {
        private VeltaVel oem6;
        private ISubscriber nmeaaSub;

        public ReadNMEAaSettingsPage()
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeComponent();

                oem6 = VeltaVel.Instance;

                nmeaaSub = oem6.NmeaFilter.Subscribers.Find(delegate(ISubscriber x) { return (x.name == "nmeaA"); });

                // Without a heading card HDT is taken out of the shared subscriber's list, so it
                // is neither listed nor shown here.
                if (!oem6.IsHeadingCard)
                {
                    nmeaaSub.types.Remove(NMEAType.HDT);
                }

                oem6.Control.Precision.ValueChanged += Precision_ValueChanged;

                updateUI(this, EventArgs.Empty);

                DataContext = oem6;
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
            }
        }

        private void nmeaaPorts_Changed(object sender, EventArgs e)
        {
            updateUI(this, EventArgs.Empty);
        }

        private void Precision_ValueChanged(object sender, EventArgs e)
        {
            updateUI(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lists the types as comma-separated text, five to a line. For example, seven types A to G
        /// give A,B,C,D,E, a line break, then F,G. An empty list shows None, and any exception is
        /// logged rather than thrown.
        /// </summary>
        public void updateUI(object sender, EventArgs args)
        {
            try
            {
                StringBuilder strBuilder = new StringBuilder();
                int index = 0;

                foreach (NMEAType type in nmeaaSub.types)
                {
                    // A comma goes before every type except the first on each line. The line break
                    // is appended after every fifth type, so the next type starts a new line
                    // without a comma.
                    if (index % 5 != 0)
                    {
                        strBuilder.Append(',');
                    }

                    strBuilder.Append(type.ToString());
                    index++;

                    if (index % 5 == 0)
                    {
                        strBuilder.AppendLine();
                    }
                }

                if (strBuilder.Length > 0)
                {
                    valaActive.Content = strBuilder.ToString();
                }
                else
                {
                    valaActive.Content = "None";
                }

            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
            }

        }

        private void EditNMEAa_Click(object sender, RoutedEventArgs e)
        {
            Lorlerix.DeviceAddIn.RalvoZo.ConfigPages.EditNMEAaMessagesPage editNMEAa = new Lorlerix.DeviceAddIn.RalvoZo.ConfigPages.EditNMEAaMessagesPage();

            // The editor is shown without waiting for it, so the label is refreshed from its
            // Closed event to pick up any types changed there.
            editNMEAa.Closed += new EventHandler(subpage_Closed);

            editNMEAa.Show();
        }

        private void subpage_Closed(object sender, EventArgs e)
        {
            updateUI(this, EventArgs.Empty);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both null checks let Unloaded run after a failed load that never set these fields.
            if (nmeaaSub != null)
            {
                nmeaaSub.typesChanged -= nmeaaPorts_Changed;
            }

            if (oem6 != null)
            {
                oem6.Control.Precision.ValueChanged -= Precision_ValueChanged;
            }
        }

    }
}
