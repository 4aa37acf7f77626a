/*
 * Configures a station-tune page whose channel editor gets station information looked up under
 * "MF", the shared device config cast to a channel collection, and the navigator's current index.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.SolviTix.ConfigPages
{
    /// <summary>
    /// Interaction logic for ConfigMFStationTune1.xaml
    /// </summary>
    public partial class ConfigMFStationTune1 : Page
    {
        public ConfigMFStationTune1()
        {
            InitializeComponent();
            channelPage.StationInfo = AddInUI.DB.GetStationInfo("MF");
            channelPage.Channels = (IChannelCollectionConfig)AddInUI.Instance.Norvevo;
            channelPage.EditorPageIndex = DeviceWindow.Navigator.CurrentIndex;
        }
    }
}
