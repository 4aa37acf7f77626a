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
        /// <summary>
        /// Builds the sub-page list once, when the page is created, so IsHeadingCard is read only
        /// at that moment.
        /// </summary>
        public ConfigPage()
        {
            InitializeComponent();
            scroller.NavBar = DeviceWindow.Navigator;
            AddPages();
        }

        private void AddPages()
        {
            scroller.AddPage("ConfigPages/ReadPPSSettings.xaml", "PPS Settings");
            scroller.AddPage("ConfigPages/ReadPPPSettings.xaml", "PPP Config", "PPP\nConfig"); 
            scroller.AddPage("ConfigPages/ReadSBASConfigurationPage.xaml", "SBAS Config");
            scroller.AddPage("ConfigPages/ReadNMEAConfigSettings.xaml", "NMEA Config");
            // The heading page sits between NMEA Config and NMEAa only on heading-capable
            // receivers, so page positions after it differ between cards.
            if(VeltaVel.Instance.IsHeadingCard)
            {
                scroller.AddPage("ConfigPages/ReadHeadingCOSettings.xaml", "Heading C-O");
            }
            scroller.AddPage("ConfigPages/ReadNMEAaSettingsPage.xaml", "NMEAa");
            scroller.AddPage("ConfigPages/ReadNMEAbSettingsPage.xaml", "NMEAb");
            scroller.AddPage("ConfigPages/ReadNMEAcSettingsPage.xaml", "NMEAc");
        }
    }
}
