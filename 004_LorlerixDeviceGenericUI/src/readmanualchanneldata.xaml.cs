/*
 * Shows the ID, frequency, band and bitrate of one channel, picked by ChannelIndex from an
 * IChannelCollectionConfig, and opens a ManualChannelEditPage to change it. Assigning Channels
 * subscribes to ChannelChanged, fetches the channel at the stored index and makes the control its
 * own DataContext, so the bound fields stay empty until then. When the collection reports a change
 * to the displayed index, Refresh raises PropertyChanged for the displayed values. The handler is
 * detached on unload and attached again on load. The limits, scale, units and page settings kept
 * here are only copied into the editor when Modify is clicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for ReadManualChannelData.xaml
    /// </summary>
    public partial class ReadManualChannelData : UserControl,
        INotifyPropertyChanged
    {
        private IChannelCollectionConfig channels;
        private IChannel channel;
        private IEnumerable<int> bitrates;
        private int channelIndex;
        /// <summary>
        /// showBand starts Collapsed, while showBitrate and showChannel start as Visible, the zero
        /// value of Visibility.
        /// </summary>
        private Visibility showBand = Visibility.Collapsed;
        private Visibility showBitrate;
        private Visibility showChannel;


        /// <summary>
        /// Defaults: the label "Channel:" and unscaled kHz shown with one decimal place.
        /// </summary>
        public ReadManualChannelData()
        {
            InitializeComponent();
            Loaded += UserControl_Loaded;
            ChannelLabel = "Channel:";
            FrequencyScale = 1;
            FrequencyUnits = "kHz";
            DecimalPlaces = 1;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            // Detaching stops the collection's event from keeping a reference to this control and
            // refreshing it while it is unloaded.
            if (channels != null) {
                channels.ChannelChanged -= channels_ChannelChanged;
            }
        }

        /// <summary>
        /// Hooks the collection's event again when the control is loaded, without doubling it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            if (channels != null) {
                channels.ChannelChanged -= channels_ChannelChanged;
                channels.ChannelChanged += channels_ChannelChanged;
                Refresh();
            }
        }

        public string ChannelLabel {
            get {
                // Example: setting "Channel " stores "Channel:" and reads back as "Channel". The
                // setter ensures a trailing colon, and the getter strips all trailing colons.
                return ((string) this.channelLabel.Content).TrimEnd(':');
            }
            set {
                string newLabel = value.Trim();
                if (!newLabel.EndsWith(":"))
                    newLabel += ":";
                this.channelLabel.Content = newLabel;
            }
        }

        private decimal minValue;
        /// <summary>
        /// The default range is 0 to decimal.MaxValue, and it is passed to the editor as it stands
        /// unless it is set.
        /// </summary>
        private decimal maxValue = decimal.MaxValue;
        private string customChannel;
        private bool decimalRestriction;

        public string CustomChannelName {
            get {
                return customChannel;
            }
            set {
                customChannel = value;
                // Raises ChannelID because a non-empty custom name replaces the channel's own ID
                // there.
                RaisePropertyChanged("ChannelID");
            }
        }
        public double FrequencyScale {
            get;
            set;
        }

        public string FrequencyUnits {
            get;
            set;
        }

        /// <summary>
        /// Passed to the editor as PageIndex and not read anywhere else here.
        /// </summary>
        public string EditorPageIndex
        {
            get;
            set;
        }

        /// <summary>
        /// These three visibility setters raise nothing. Bound views see a change only when the
        /// binding is first made or when Refresh re-raises ShowBand.
        /// </summary>
        public Visibility ShowChannel
        {
            get { return showChannel; }
            set {
                this.showChannel = value;
            }
        }

        public Visibility ShowBitrate
        {
            get { return showBitrate; }
            set {
                this.showBitrate = value;
            }
        }

        public Visibility ShowBand
        {
            get { return showBand; }
            set {
                this.showBand = value;
            }
        }

        public decimal MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
            }
        }

        public decimal MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
            }
        }

        public bool DecimalRestriction
        {
            set
            {
                decimalRestriction = value;
            }
        }

        public int DecimalPlaces {
            get;
            set;
        }

        public int ChannelIndex {
            get {
                return channelIndex;
            }
            set {
                this.channelIndex = value;
                // An index of -1 is stored without fetching, which leaves the previous channel on
                // display. Before Channels is set, the index is only kept for the Channels setter
                // to use.
                if (channels != null && channelIndex > -1) {
                    channel = channels.GetChannel(channelIndex);
                    Refresh();
                }

            }
        }

        public string ChannelID {
            get {
                if (!String.IsNullOrEmpty(CustomChannelName)) {
                    return CustomChannelName;
                }
                if (channel != null) {
                    return channel.ChannelID;
                } else {
                    return "";
                }
            }
        }

        public string Frequency {
            get {
                if (channel != null) {
                    // Example: FrequencyScale 0.001, a frequency of 433920 and DecimalPlaces 1
                    // give "433.9". The F format rounds and uses the current culture's separator.
                    return (FrequencyScale * channel.Frequency).ToString("F"+DecimalPlaces);
                } else {
                    return "";
                }
            }
        }

        public string Band {
            get {
                if (channel != null) {
                    return channel.Band.ToString();
                } else {
                    return "";
                }
            }
        }

        public string Bitrate {
            get {
                if (channel != null) {
                    return channel.TransmissionRate.ToString();
                } else {
                    return "";
                }
            }
        }

        public IChannelCollectionConfig Channels {
            get {
                return channels;
            }
            set {
                // Swapping collections unhooks the old one first, so it no longer refreshes this
                // control.
                if (channels != null) {
                    channels.ChannelChanged -= channels_ChannelChanged;
                }
                this.channels = value;
                if (channels != null) {
                    channels.ChannelChanged += channels_ChannelChanged;
                    channel = channels.GetChannel(channelIndex);
                    // DataContext is set only here, so bindings stay inactive until a non-null
                    // collection arrives.
                    this.DataContext = this;
                    Refresh();
                }
            }
        }

        public IEnumerable<int> Bitrates {
            get {
                return bitrates;
            }
            set {
                this.bitrates = value;
            }
        }

        /// <summary>
        /// If the current channel index is fine, bitrate list etc., then yes
        /// </summary>
        public bool UpdateEnabled {
            get {
                // True only when channels and bitrates are both set and the index lies from 0 to
                // ChannelCount - 1.
                return channels != null && bitrates != null && channelIndex<channels.ChannelCount && channelIndex>-1;
            }
        }

        /// <summary>
        /// Raises the values read from channel. ShowChannel and ShowBitrate are not re-raised.
        /// </summary>
        private void Refresh() {
            RaisePropertyChanged("ChannelID");
            RaisePropertyChanged("Bitrate");
            RaisePropertyChanged("Frequency");
            RaisePropertyChanged("Band");
            RaisePropertyChanged("ShowBand");
        }

        private void btnModify_Click(object sender, RoutedEventArgs e) {

            // The editor gets the collection and index directly, and the current limits, scale,
            // units and formatting as copies. Later changes here do not reach an editor that is
            // already open.
            ManualChannelEditPage page = new ManualChannelEditPage(channels, channelIndex, bitrates);

            page.MaxValue = maxValue;
            page.MinValue = minValue;
            page.EditFrequencyScale = (decimal)FrequencyScale;
            page.FrequencyUnits = FrequencyUnits;
            page.PageIndex = EditorPageIndex;
            page.DecimalPlaces = DecimalPlaces;
            page.DecimalRestriction = decimalRestriction;
            page.ShowBitrate = showBitrate;
            // Show returns at once, so this handler does not wait for the edit to finish.
            page.Show();
        }

        private void channels_ChannelChanged(int index) {
            // Changes to other channels are ignored.
            if (index == channelIndex) {
                Refresh();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
