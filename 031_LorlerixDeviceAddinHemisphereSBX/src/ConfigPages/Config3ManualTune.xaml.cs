/*
 * Presents one user-entered station as a channel collection. Most members forward to the add-in's
 * Hemisphere object, but the index reads as 0 and channel lookups return the page's own myChannel.
 * On load it sets up the embedded channelPage editor and relays the Hemisphere's ChannelChanged to
 * this page's subscribers. UpdateChannel copies the edited frequency and rate into
 * AddInUI.UserStation, the saved settings and myChannel. It then either pushes the change into
 * Hemisphere or raises ChannelChanged(0).
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API;

namespace Lorlerix.DeviceAddin.HemisphereSBX4.ConfigPages
{
    /// <summary>
    /// Interaction logic for Config3ManualTune.xaml
    /// </summary>
    public partial class Config3ManualTune : Page, IChannelCollectionConfig
    {
        /// <summary>
        /// Set in Page_Loaded; every member that forwards through it needs the page to have loaded
        /// first.
        /// </summary>
        AddInUI addIn;
        /// <summary>
        /// The single channel this page exposes; GetChannel and ActiveChannel return it whatever
        /// index is asked.
        /// </summary>
        private StdChannel myChannel = new StdChannel("User");
        
        public Config3ManualTune()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DeviceWindow window = DeviceWindow.Find(this);
            addIn = window.AddIn;
            channelPage.ChannelLabel = "Station";
            // The editor offers only these three transmission rates.
            channelPage.Bitrates = (new [] { 50, 100, 200 });
            channelPage.DecimalRestriction = true;
            channelPage.EditorPageIndex = window.Navigator.CurrentIndex;
            channelPage.Channels = addIn.Hemisphere;
            channelPage.ShowChannel = Visibility.Collapsed;
            // Paired with the removal in Page_Unloaded so the Hemisphere stops calling this page
            // once it is unloaded.
            addIn.Hemisphere.ChannelChanged += OnChannelChanged;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            addIn.Hemisphere.ChannelChanged -= OnChannelChanged;
        }

        private void OnChannelChanged(int index)
        {
            // Copying to a local makes the null check and the call see the same delegate, even if
            // a handler is removed in between.
            var handlers = channelChangedHandlers;
            if (handlers != null)
            {
                handlers(index);
            }
        }

        public int ActiveChannelIndex
        {
            // Always 0 because only one channel is exposed; the setter writes to the Hemisphere
            // instead, so a write is not read back here.
            get { return 0; }
            set { addIn.Hemisphere.ActiveChannelIndex = value; }
        }

        public IChannel ActiveChannel
        {
            get { return myChannel; }
            set { addIn.Hemisphere.ActiveChannel = value; }
        }

        public void UpdateChannel(IChannel channel)
        {
            AddInUI.UserStation.Frequency1 = channel.Frequency;
            AddInUI.UserStation.Bitrate = channel.TransmissionRate;
            // Stored as strings under these keys; Save then persists them.
            addIn.SBX4Settings["userfrequency"] = channel.Frequency.ToString();
            addIn.SBX4Settings["userbitrate"] = channel.TransmissionRate.ToString();
            addIn.SBX4Settings.Save();

            myChannel.Frequency = channel.Frequency;
            myChannel.TransmissionRate = channel.TransmissionRate;

            // If the Hemisphere's active channel uses the user station, a copy of it with the new
            // values is sent to the Hemisphere. Otherwise subscribers are told index 0 changed so
            // they reread myChannel.
            if (addIn.Hemisphere.ActiveChannel.ReferenceStation.StationID == AddInUI.UserStation.StationID)
            {
                var chan = new StdChannel(addIn.Hemisphere.ActiveChannel);
                chan.ReferenceStation = AddInUI.UserStation;
                chan.Frequency = channel.Frequency;
                chan.TransmissionRate = channel.TransmissionRate;
                addIn.Hemisphere.UpdateChannel(chan);
            }
            else
            {
                OnChannelChanged(0);
            }
        }

        // Forward calls to the core hemisphere object
        public event ChannelDeletedHandler ChannelDeleted
        {
            add { addIn.Hemisphere.ChannelDeleted += value; }
            remove { addIn.Hemisphere.ChannelDeleted -= value; }
        }

        public int ChannelCount
        {
            get { return addIn.Hemisphere.ChannelCount; }
        }

        public ICollection<string> StreamIDs
        {
            get { return addIn.Hemisphere.StreamIDs; }
        }

        public event DataUpdateHandler ActiveChannelChanged
        {
            add { addIn.Hemisphere.ActiveChannelChanged += value; }
            remove { addIn.Hemisphere.ActiveChannelChanged -= value; }
        }

        public IChannel GetChannel(int channelIndex)
        {
            return myChannel;
        }

        public void StartChannelMonitor(int channelIndex)
        {
            addIn.Hemisphere.StartChannelMonitor(channelIndex);
        }

        public void StartChannelMonitor(IChannel channel)
        {
            addIn.Hemisphere.StartChannelMonitor(channel);
        }

        public void StopChannelMonitors()
        {
            addIn.Hemisphere.StopChannelMonitors();
        }

        /// <summary>
        /// Subscribers attach here, not to the Hemisphere; OnChannelChanged invokes them.
        /// </summary>
        private IndexedDataUpdateHandler channelChangedHandlers;
        public event IndexedDataUpdateHandler ChannelChanged
        {
            add { channelChangedHandlers += value; }
            remove { channelChangedHandlers -= value; }
        }
    }
}
