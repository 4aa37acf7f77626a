/*
 * Builds the add-in's configuration screen: its constructor links the page scroller to the
 * DeviceWindow navigator and then registers five configuration sub-pages. These cover channel
 * choice, manual tuning, link speed, error correction and squelch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Lorlerix.Utils;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.PacificADL;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.DeviceAddin.PacificADL
{
    public partial class ConfigPage : System.Windows.Controls.Page
    {
        const string ChannelSelectPage = "ConfigPages/ConfigSelectChannel.xaml";
        const string ChannelSelectTitle = "Select Channel";

        const string ManualTunePage = "ConfigPages/ConfigManualTune.xaml";
        const string ManualTuneTitle = "Manual Tune";

        /// <summary>
        /// This field initialiser reads AddInUI.Instance, so creating this page before the add-in
        /// exists throws InvalidOperationException.
        /// </summary>
        Lorlerix.API.CorrectionDevice.ICorrectionDevice padl = AddInUI.Instance.CorrectionDevice;

        public ConfigPage()
        {
            InitializeComponent();
            scroller.NavBar = DeviceWindow.Navigator;
            AddPages();
        }

        private void AddPages()
        {
            // The arguments are the page path, its title and a short button label. The "\n" splits
            // the label over two lines.
            scroller.AddPage(ChannelSelectPage, ChannelSelectTitle, "Select\nChannel");
            scroller.AddPage(ManualTunePage, ManualTuneTitle, "Tune");
            scroller.AddPage("ConfigPages/ConfigLinkSpeed.xaml", "Link Speed", "Link\nSpeed");
            scroller.AddPage("ConfigPages/ConfigErrorCorrection.xaml", "Error Correction", "FEC");
            scroller.AddPage("ConfigPages/ConfigSquelch.xaml", "Sensitivity", "Sensit.");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
