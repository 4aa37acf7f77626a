/*
 * Shows one IChannel's identity, band, frequency, transmission rate, signal strength and
 * signal-to-noise ratio as bindable properties of the control itself. Assigning Channel makes the
 * control its own DataContext and raises change notices for every channel-derived property, so
 * bindings read fresh values. Later channel updates reach the screen only through an explicit
 * Refresh call. FrequencyScale and FrequencyFormat shape the frequency text, and three flags show
 * or collapse named sections of the layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Lorlerix.API.CorrectionDevice;
using System.ComponentModel;

namespace Lorlerix.Device.Generic.UI {
    /// <summary>
    /// Interaction logic for ChannelStatus.xaml
    /// </summary>
    ///
    public partial class ChannelStatus : UserControl, INotifyPropertyChanged
    {
        private IChannel channel;

        public ChannelStatus()
        {
            InitializeComponent();
            // A scale of 1 leaves the channel's frequency unchanged, and an empty format means the
            // default decimal ToString is used.
            FrequencyScale = 1m;
            FrequencyUnits = "kHz";
            FrequencyFormat = "";
            TransmissionRateUnits = "bps";
            ChannelVisible = false;
            BandVisible = true;
            SNRVisible = true;
        }

        /// <summary>
        /// Backed directly by the named element's Visibility rather than a field. False collapses
        /// the element so it takes no layout space, and the getter reads the element back.
        /// </summary>
        public bool ChannelVisible
        {
            get { return idSettings.Visibility == Visibility.Visible; }
            set { idSettings.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
        public bool BandVisible
        {
            get { return bandSettings.Visibility == Visibility.Visible; }
            set { bandSettings.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
        public bool SNRVisible
        {
            get { return snrSettings.Visibility == Visibility.Visible; }
            set { snrSettings.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public IChannel Channel {
            get {
                return channel;
            }
            set {
                channel = value;
                // DataContext is set only here, so bindings, which read through the channel field,
                // do not resolve until a channel has been assigned.
                this.DataContext = this;
                Refresh();
            }
        }

        public decimal FrequencyScale { get; set; }
        public String FrequencyUnits { get; set; }
        public String FrequencyFormat { get; set; }
        public String TransmissionRateUnits { get; set; }

        /// <summary>
        /// FrequencyScale, FrequencyFormat and the other settings raise no notice of their own, so
        /// a change to them shows only after the next Refresh re-raises Frequency.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged("ChannelID");
            RaisePropertyChanged("Band");
            RaisePropertyChanged("Frequency");
            RaisePropertyChanged("TransmissionRate");
            RaisePropertyChanged("SignalStrength");
            RaisePropertyChanged("SignalStrengthUnits");
            RaisePropertyChanged("SNRatio");
            RaisePropertyChanged("SNRatioUnits");
        }

        public string ChannelID {
            get { return channel.ChannelID; }
        }

        public ChannelBandType Band {
            get { return channel.Band; }
        }

        public string Frequency {
            get {
                // Example: a frequency of 1500 with scale 0.001 gives 1.500. With format "F2" the
                // text is "1.50", and with an empty format it is "1.500". Formatting follows the
                // current culture.
                decimal formattedValue = (Decimal)channel.Frequency * FrequencyScale;
                if (String.IsNullOrEmpty(FrequencyFormat))
                {
                    return formattedValue.ToString();
                }
                else
                {
                   return formattedValue.ToString(FrequencyFormat);
                }
            }
        }

        public int TransmissionRate {
            get { return channel.TransmissionRate; }
        }

        public double SignalStrength {
            get { return channel.SignalStrength; }
        }

        public string SignalStrengthUnits
        {
            get { return channel.SignalStrengthUnits; }
        }

        public double SNRatio {
            get { return channel.SNRatio; }
        }

        public string SNRatioUnits {
            // Always reports decibels, whatever the channel is.
            get { return "dB"; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // The event is null when nobody has subscribed, so the check avoids invoking it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
