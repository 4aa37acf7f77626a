/*
 * Builds the device configuration page: it connects a page scroller to the device window's
 * navigator and registers the read-only settings pages in display order. The heading offset page
 * is added only when the receiver reports a heading card.
 */
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.Device.VeltaVel;
using Lorlerix.Device.Generic;
using Lorlerix.API.Logging;
using System.AddIn;
using IXMETRA.Coord;
using IXMETRA.GNSS;


namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for ConfigPage.xaml
    /// </summary>
    public partial class ConfigPage : Page
    {
        public ConfigPage()
        {
            InitializeComponent();
            scroller.NavBar = DeviceWindow.Navigator;
            AddPages();
        }

        private void AddPages()
        {
            scroller.AddPage("ReadPPSSettings.xaml", "PPS Settings");
            // Unlike the other entries, this one also passes a second, two-line form of the title.
            scroller.AddPage("ReadPPPSettings.xaml", "PPP Config", "PPP\nConfig"); 
            scroller.AddPage("ReadSBASConfigurationPage.xaml", "SBAS Config");
            scroller.AddPage("ReadNMEAConfigSettingsPage.xaml", "NMEA Config");
            // This is checked once, in the constructor, so the page list does not change if the
            // card type is reported later.
            if(VeltaVel.Instance.IsHeadingCard)
            {
                scroller.AddPage("ReadHeadingCOSettings.xaml", "Heading C-O");
            }
            scroller.AddPage("ReadNMEAaSettingsPage.xaml", "NMEAa");
            scroller.AddPage("ReadNMEAbSettingsPage.xaml", "NMEAb");
            scroller.AddPage("ReadNMEAcSettingsPage.xaml", "NMEAc");
        }
    }
}
