/*
 * Configures a manual-tune page by handing its channel editor the shared device config as a
 * channel collection, bitrates of 50, 100 and 200, and the navigator's index at construction.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.SolviTix.ConfigPages
{
    /// <summary>
    /// Interaction logic for ConfigManualTune1.xaml
    /// </summary>
    public partial class ConfigManualTune1 : Page
    {
        public ConfigManualTune1()
        {
            InitializeComponent();
            channelPage.Channels = (IChannelCollectionConfig)AddInUI.Instance.Norvevo;
            channelPage.Bitrates = new int[] { 50, 100, 200 };
            channelPage.EditorPageIndex = DeviceWindow.Navigator.CurrentIndex;
        }
    }
}
