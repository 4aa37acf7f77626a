/*
 * Shows one channel of the correction device and keeps it current. Building the control, or
 * setting ChannelIndex, reads the channel from the device, looks up station info for its band and
 * hands the channel to the embedded channel view. While the control is loaded it listens to
 * ChannelChanged. A notice for its own index reloads the channel, raises change notices for the
 * two station properties and refreshes the view.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Utils;
using IXMETRA.Sharp;

namespace Lorlerix.DeviceAddin.SolviTix.StatusPages
{
    /// <summary>
    /// Interaction logic for ChannelData.xaml
    /// </summary>
    public partial class ChannelData : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The initializer runs before the constructor body, so AddInUI.Instance must already be
        /// set when the control is created.
        /// </summary>
        private ICorrectionDevice norvevo = AddInUI.Instance.Norvevo;
        private IStationInfo stations;
        /// <summary>
        /// This defaults to 0, so the constructor loads channel 0 until ChannelIndex is assigned.
        /// </summary>
        private int channelIndex;

        private IChannel channel;
        
        public ChannelData()
        {
            InitializeComponent();
            this.DataContext = this;

            UpdateInterfaces();
        }

        public int ChannelIndex
        {
            set
            {
                this.channelIndex = value;
                // The channel is read again on every set, even when the value has not changed.
                UpdateInterfaces();
            }
            get
            {
                return this.channelIndex;
            }
        }

        private void UpdateInterfaces()
        {
            // When GetChannel returns null, channel becomes null while stations and the channel
            // view keep their earlier values.
            channel = norvevo.GetChannel(this.channelIndex);
            if (channel != null)
            {
                // Any band other than HF is looked up as "MF".
                string bandName = channel.Band == ChannelBandType.HF ? "HF" : "MF";
                stations = AddInUI.DB.GetStationInfo(bandName);

                this.channelView.Channel = channel;
            }
            
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            norvevo.ChannelChanged += new IndexedDataUpdateHandler(norvevo_ChannelChanged);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate removes the handler because delegates compare equal by target and
            // method.
            norvevo.ChannelChanged -= new IndexedDataUpdateHandler(norvevo_ChannelChanged); 
        }

        private void norvevo_ChannelChanged(int index)
        {
            // Changes to other channels are ignored. The proxy replaces the channel object on
            // each update, so the shown channel is read again.
            if (index == channelIndex)
            {
                UpdateInterfaces();
                // These bindings read through the channel reloaded just above.
                RaisePropertyChanged("StationID");
                RaisePropertyChanged("StationName");
                

                this.channelView.Refresh();
            }
        }

        public object StationID
        {
            get 
            {
                return channel.ReferenceStation.StationID;
            }
        }

        public object StationName
        {
            get 
            {
                return channel.ReferenceStation.Name;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the call on the same handler list.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
