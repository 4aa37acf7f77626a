/*
 * Configures a station-tune page: after the markup loads, the channel editor gets station
 * information looked up under the key "HF", the shared device config and the navigator's current
 * index. Unlike the manual-tune pages, it sets no bitrate list.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.SolviTix.ConfigPages
{
    /// <summary>
    /// Interaction logic for ConfigHFStationTune.xaml
    /// </summary>
    public partial class ConfigHFStationTune:Page
    {
        public ConfigHFStationTune()
        {
            InitializeComponent();
            channelPage.StationInfo = AddInUI.DB.GetStationInfo("HF");
            channelPage.Channels = (IChannelCollectionConfig)AddInUI.Instance.Norvevo;
            channelPage.EditorPageIndex = DeviceWindow.Navigator.CurrentIndex;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
   
        }
    }
}
