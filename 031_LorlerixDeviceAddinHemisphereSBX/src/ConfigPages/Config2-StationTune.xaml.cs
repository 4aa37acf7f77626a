/*
 * Sets up the station-tuning editor on load by giving it the MF station collection, the Hemisphere
 * device cast to a channel collection, how many stations to list and the current navigator index.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.HemisphereSBX4;

namespace Lorlerix.DeviceAddin.HemisphereSBX4.ConfigPages
{
    /// <summary>
    /// Interaction logic for Config2_StationTune.xaml
    /// </summary>
    public partial class Config2StationTune : Page
    {
        public Config2StationTune()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var window = DeviceWindow.Find(this);
            var addIn = window.AddIn;
            channelPage.StationInfo = AddInUI.DB.MFCollection;
            channelPage.Channels = (IChannelCollectionConfig)addIn.Hemisphere;
            // With a known last position six stations are listed; without one, every nearby
            // station ID is listed, so five nearby IDs give a count of five.
            channelPage.StationsToDisplay = addIn.LastPosition != null ? 6 : channelPage.StationInfo.NearbyStationIDs.Count;
            channelPage.EditorPageIndex = window.Navigator.CurrentIndex;
            
            // Entries keyed by the user station's UID get the text "User".
            channelPage.UserMapping[AddInUI.UserStation.UID] = "User";
        }
    }
}
