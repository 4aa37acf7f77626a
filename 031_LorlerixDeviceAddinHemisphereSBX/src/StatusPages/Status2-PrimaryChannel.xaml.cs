/*
 * Shows the device's first channel and exposes its reference station name and WER as properties,
 * with the page acting as its own data context. On load it takes channel 0 if any exist and
 * subscribes to channel changes; a change at index 0 swaps in the new channel, raises change
 * notices for both properties and refreshes the view, and unloading unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.DeviceAddin.HemisphereSBX4.Code;

namespace Lorlerix.DeviceAddin.HemisphereSBX4.StatusPages
{
    /// <summary>
    /// Interaction logic for Status2_PrimaryChannel.xaml
    /// </summary>
    public partial class Status2PrimaryChannel : MonitorPage, INotifyPropertyChanged
    {
        private IChannel primaryChannel;
        /// <summary>
        /// MF station info, looked up once as the page is constructed.
        /// </summary>
        private IStationInfo stations = AddInUI.DB.GetStationInfo("MF");


        public Status2PrimaryChannel()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
            if (hemiSBX.ChannelCount > 0)
            {
                primaryChannel = hemiSBX.GetChannel(0);
                channelView.Channel = primaryChannel;
            }
            // The subscription is made even with no channels, so a later change at index 0 still
            // fills the view.
            hemiSBX.ChannelChanged += new IndexedDataUpdateHandler(hemiSBX_ChannelChanged);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate with the same target and method equals the one added, so this removes
            // the earlier subscription.
            hemiSBX.ChannelChanged -= new IndexedDataUpdateHandler(hemiSBX_ChannelChanged);
        }

        #region Public Properties

        public object StationName
        {
            get
            {
                // The user station shows by name alone; any other shows as "ID : name", e.g. "123
                // : Alpha".
                if (primaryChannel.ReferenceStation.StationID == AddInUI.UserStation.StationID)
                {
                    return AddInUI.UserStation.Name;
                }
                else
                {
                    return primaryChannel.ReferenceStation.StationID.ToString() + " : " + primaryChannel.ReferenceStation.Name;
                }
            }
        }

        public object WER
        {
            get
            {
                // Any exception from this lookup yields the text "unknown" instead of reaching the
                // binding.
                try
                {
                    return primaryChannel.ReferenceStation.DataItems["wer"];
                }
                catch (Exception)
                {
                    return "unknown";
                }
            }
        }

        #endregion

        void hemiSBX_ChannelChanged(int index)
        {
            // Changes at any other channel index are ignored.
            if (index == 0)
            {
                primaryChannel = hemiSBX.GetChannel(index);
                channelView.Channel = primaryChannel;
                RaisePropertyChanged("StationName");
                RaisePropertyChanged("WER");
                channelView.Refresh();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
