/*
 * Builds the second MF station-tune page by giving its channel editor the "MF" station
 * information, the shared device config as a channel collection and the index the navigator holds.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.SolviTix.ConfigPages
{
    /// <summary>
    /// Interaction logic for ConfigMFStationTune2.xaml
    /// </summary>
    public partial class ConfigMFStationTune2 : Page
    {
        public ConfigMFStationTune2()
        {
            InitializeComponent();
            channelPage.StationInfo = AddInUI.DB.GetStationInfo("MF");
            channelPage.Channels = (IChannelCollectionConfig)AddInUI.Instance.Norvevo;
            channelPage.EditorPageIndex = DeviceWindow.Navigator.CurrentIndex;
        }
    }
}
