/*
 * Shows the reference station of one channel, chosen by ChannelIndex from the Channels collection,
 * and opens EditChannelStation to change it. TryEnable re-fetches the channel when Channels,
 * ChannelIndex or loading changes, and also makes the control its own DataContext, so bindings
 * start only once a channel collection exists. Change events from the channel collection and the
 * station info are filtered to this channel and turned into a PropertyChanged notice for
 * ReferenceStation. Handlers are detached before being attached, so repeated sets or reloads leave
 * one subscription per source.
 */
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for ReadChannelStation.xaml
    /// </summary>
    public partial class ReadChannelStation : UserControl, INotifyPropertyChanged
    {
        public ReadChannelStation()
        {
            InitializeComponent();
            // Loading re-attaches the event handlers that UserControl_Unloaded removes, then
            // refreshes the shown station.
            Loaded += UserControl_Loaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (channels != null)
            {
                // Removing before adding keeps a single subscription even when the Channels setter
                // already attached the same handler, because delegates to the same method on the
                // same instance compare equal.
                channels.ChannelChanged -= new Lorlerix.API.IndexedDataUpdateHandler(channels_ChannelChanged);
                channels.ChannelChanged += new Lorlerix.API.IndexedDataUpdateHandler(channels_ChannelChanged);
            }

            if (stations != null)
            {
                stations.StationChanged -= new Lorlerix.API.KeyedDataUpdateHandler<string>(stations_StationChanged);
                stations.StationChanged += new Lorlerix.API.KeyedDataUpdateHandler<string>(stations_StationChanged);
            }

            // The channel for the current index is re-read before the change is announced, so the
            // binding sees the fresh channel.
            TryEnable();
            channels_ChannelChanged(channelIndex);
            
        }

        /// <summary>
        /// Detaches from both sources so they stop calling into this control; the Loaded handler
        /// restores the subscriptions.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (channels != null)
            {
                channels.ChannelChanged -= new Lorlerix.API.IndexedDataUpdateHandler(channels_ChannelChanged);
            }

            if (stations != null)
            {
                stations.StationChanged -= new Lorlerix.API.KeyedDataUpdateHandler<string>(stations_StationChanged);
            }
        }
        #region Non-DependancyProperties
        public string EditorPageIndex { get; set; }

        private int channelIndex = 0;
        /// <summary>
        /// Setting the index re-reads the channel through TryEnable, and change events from the
        /// collection are matched against this index.
        /// </summary>
        public int ChannelIndex
        {
            get { return channelIndex; }
            set
            {
                channelIndex = value;
                TryEnable();
            }
        }
        #endregion


        #region Dependancy Properties
        #region IdKey
        private string idKey = "stationid";
        public string IDKey
        {
            get { return idKey; }
            set { idKey = value; }
        }
        #endregion

        #region NameKey
        private string nameKey = "stationname";
        public string NameKey
        {
            get { return nameKey; }
            set { nameKey = value; }
        }
        #endregion

        #region StationsToDisplay
        private int stationsDisplayCount = 5;
        /// <summary>
        /// Passed to EditChannelStation as the number of stations to show; defaults to 5.
        /// </summary>
        public int StationsToDisplay
        {
            get { return stationsDisplayCount; }
            set { stationsDisplayCount = value; }
        }
        #endregion

        #region Channels
        private IChannelCollectionConfig channels = null;
        public IChannelCollectionConfig Channels
        {
            get { return channels; }
            // Detaches from the old collection, fetches the channel at the current index,
            // announces ReferenceStation, then subscribes to the new collection.
            set
            {
                if (channels != null)
                {
                    channels.ChannelChanged -= new Lorlerix.API.IndexedDataUpdateHandler(channels_ChannelChanged);
                }

                channels = value;
                
                if (channels != null)
                {
                    channel = channels.GetChannel(channelIndex);
                    channels_ChannelChanged(channelIndex);
                    channels.ChannelChanged += new Lorlerix.API.IndexedDataUpdateHandler(channels_ChannelChanged);
                }
                TryEnable();
            }
        }
        #endregion

        #region StationInfo
        private IStationInfo stations = null;
        public IStationInfo StationInfo
        {
            get { return stations; }
            set
            {
                if (stations != null)
                {
                    stations.StationChanged -= new Lorlerix.API.KeyedDataUpdateHandler<string>(stations_StationChanged);
                }
                
                stations = value;
                // Nearby station IDs are used only while AvailableStations is unset: a list set
                // before StationInfo wins, and one set afterwards replaces them.
                if (availableStations == null && stations != null)
                {
                    availableStations = stations.NearbyStationIDs;
                }

                if (stations != null)
                {
                    // This control's own index always passes the filter, so the call simply
                    // announces ReferenceStation for the new station data.
                    channels_ChannelChanged(channelIndex);
                    stations.StationChanged += new Lorlerix.API.KeyedDataUpdateHandler<string>(stations_StationChanged);
                }
            }
        }
        #endregion

        #region AvailableStations
        private IEnumerable<string> availableStations = null;
        public IEnumerable<string> AvailableStations
        {
            get { return availableStations; }
            set { availableStations = value; }
        }
        #endregion

        #endregion

        #region Properties
        private IChannel channel = null;
        /// <summary>
        /// Display text for the channel's reference station. It is empty while no channel is known,
        /// the user name when UserMapping has the station's UID, and otherwise "ID: name"; for
        /// example, StationID "12" and Name "North" give "12: North".
        /// </summary>
        public object ReferenceStation
        {
            get
            {
                if (channel == null)
                {
                    return "";
                }

                if (userMapping.ContainsKey(channel.ReferenceStation.UID))
                {
                    return userMapping[channel.ReferenceStation.UID];
                }

                return channel.ReferenceStation.StationID + ": " + channel.ReferenceStation.Name;
            }
        }

        public bool UpdateEnabled
        {
            get
            {
                // True once a channel has been fetched and the fetch did not return null.
                return channel != null;
            }
        }
        #endregion

        /// <summary>
        /// Mapping between station UIDs and user friendly names for the stations
        /// </summary>
        private Dictionary<string, string> userMapping = new Dictionary<string, string>();
        /// <summary>
        /// Callers fill entries in place, keyed by station UID; ReferenceStation reads the
        /// dictionary and each edit window receives a copy of its entries.
        /// </summary>
        public Dictionary<string, string> UserMapping
        {
            get { return userMapping; }
        }

        #region Initialisation Functionality

        private void TryEnable()
        {
            if (channels != null)
            {
                channel = channels.GetChannel(channelIndex);
                // Binding starts only once a channel collection exists; before that, DataContext
                // is left unchanged.
                this.DataContext = this;
            }
        }

        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            // The edit window receives the current sources, channel index, station list and
            // display count as they are at click time.
            EditChannelStation editScreen = new EditChannelStation(stations, channels, channelIndex, availableStations, stationsDisplayCount);
            // Entries are copied one by one into the editor's mapping before Initialise runs.
            foreach (var entry in userMapping.Keys)
            {
                editScreen.UserIDMapping[entry] = userMapping[entry];
            }
            editScreen.Initialise();
            editScreen.PageIndex = EditorPageIndex;
            editScreen.Show();
        }
        #endregion


        /// <summary>
        /// A channel has been modified somewhere
        /// </summary>
        /// <param name="index"></param>
        private void channels_ChannelChanged(int index)
        {
            // Every channel's change arrives here; only a change to this control's channel
            // refreshes the display.
            if(index == channelIndex)
            {
                RaisePropertyChanged("ReferenceStation");
            }
        }

        /// <summary>
        /// A station has been modified somewhere
        /// </summary>
        /// <param name="key"></param>
        private void stations_StationChanged(string key)
        {
            // Only a change to the station this channel currently references matters, matched by
            // comparing its UID with the key the event reports.
            if (channel != null && channel.ReferenceStation.UID == key)
            {
                RaisePropertyChanged("ReferenceStation");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
