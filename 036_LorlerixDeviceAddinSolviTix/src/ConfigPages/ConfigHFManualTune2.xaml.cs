/*
 * Prepares the second manual-tune page the same way: once InitializeComponent creates channelPage,
 * it receives the shared device config, bitrate choices of 50, 100 and 200, and the navigator's
 * current index.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.SolviTix.ConfigPages
{
    /// <summary>
    /// Interaction logic for ConfigHFManualTune2.xaml
    /// </summary>
    public partial class ConfigHFManualTune2 : Page
    {
        public ConfigHFManualTune2()
        {
            InitializeComponent();
            
               channelPage.Channels = (IChannelCollectionConfig)AddInUI.Instance.Norvevo;
               channelPage.Bitrates = new int[] { 50, 100, 200 };
               channelPage.EditorPageIndex = DeviceWindow.Navigator.CurrentIndex;
         
        }
    }
}
