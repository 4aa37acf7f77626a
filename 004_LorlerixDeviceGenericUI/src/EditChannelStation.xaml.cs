/*
 * Lets the user pick a new reference station for one channel from a wheel of station labels, then
 * writes the choice back as a copied channel. The constructor only stores its inputs. Initialise
 * builds the wheel and sets DataContext, so it has to run afterwards, and after UserIDMapping is
 * filled if custom labels are wanted. An update sets currentStation.IsUpdating and sends a
 * StdChannel copy through channels.UpdateChannel. It then waits for ChannelChanged on the same
 * index to clear the flag and move the check mark. The static updating flag carries that pending
 * state from one page instance to the next through Loaded and Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for EditChannelStation.xaml
    /// </summary>
    public partial class EditChannelStation : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        IStationInfo stations;
        IChannelCollectionConfig channels;
        int channelIndex;
        IChannel originalChannel;
        private int maxStationCount = 5;
        /// <summary>
        /// Maps each wheel label back to its station UID. Every wheel lookup goes through it, so
        /// labels are kept unique.
        /// </summary>
        Dictionary<string, string> entryToUID = new Dictionary<string, string>();
        /// <summary>
        /// Optional per-UID label that replaces the numeric station ID on the wheel and in the
        /// station labels.
        /// </summary>
        Dictionary<string, string> userMapping = new Dictionary<string, string>();
        /// <summary>
        /// UIDs offered on the wheel, in order; the nearby stations are used when the caller passes
        /// null.
        /// </summary>
        IEnumerable<string> availableStations;
        private string idKey = "stationid";
        private string nameKey = "stationname";

        /// <summary>
        /// Static, so all instances share it. Unloaded saves currentStation.IsUpdating and the next
        /// Loaded restores it, which keeps the busy state shown while an update started from an
        /// earlier page is still outstanding.
        /// </summary>
        static bool updating = false;

        public EditChannelStation(IStationInfo stations, IChannelCollectionConfig channels, int channelIndex, IEnumerable<string> availableStations, int maxStationCount)
        {
            InitializeComponent();

            this.stations = stations;
            this.channels = channels;
            this.channelIndex = channelIndex;
            this.originalChannel = channels.GetChannel(channelIndex);
            if (availableStations != null)
            {
                this.availableStations = availableStations;
            }
            else
            {
                this.availableStations = stations.NearbyStationIDs;
            }
            // Caps the wheel at five entries: a request for 8 gives 5, and a request for 3 gives
            // 3.
            this.maxStationCount = System.Math.Min(maxStationCount, 5);
        }

        public void Initialise()
        {
            InitialiseWheel(originalChannel.ReferenceStation.UID);
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are attached only while the page is loaded; Unloaded detaches the same
            // ones so a closed page gets no callbacks.
            this.channels.ChannelChanged += this.channels_ChannelChanged;
            this.stations.StationChanged += this.stations_StationChanged;

            // Prefixes the title from the XAML, so "2" and "Station" give "2-E: Station"; this
            // runs on every load.
            this.title.Content = PageIndex + "-E: " + this.title.Content;
            this.currentStation.IsUpdating = updating;
        }
        
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            updating = this.currentStation.IsUpdating;
            this.channels.ChannelChanged -= this.channels_ChannelChanged;
            this.stations.StationChanged -= this.stations_StationChanged;
        }

        #region Public properties for display

        public string IDKey
        {
            get
            {
                return idKey;
            }
            set
            {
                idKey = value;
            }
        }

        public string NameKey
        {
            get
            {
                return nameKey;
            }
            set
            {
                nameKey = value;
            }
        }

        public int ChannelIndex
        {
            get
            {
                return channelIndex;
            }
            set
            {
                // Reloads originalChannel, but does not rebuild the wheel or raise change
                // notifications.
                channelIndex = value;
                if(channels != null)
                {
                    originalChannel = channels.GetChannel(channelIndex);
                }
            }
        }

        public string StationID
        {
            get
            {
                if (originalChannel == null)
                {
                    return "";
                }
                else
                {
                    return originalChannel.ReferenceStation.StationID.ToString();
                }
            }
        }

        public string ReferenceStation
        {
            get
            {
                if (originalChannel == null)
                {
                    return "";
                }
                else
                {
                    // Prefers the mapped label for the current station, otherwise builds "ID:
                    // Name", for example "12: Alpha".
                    if (userMapping.ContainsKey(originalChannel.ReferenceStation.UID))
                    {
                        return userMapping[originalChannel.ReferenceStation.UID];
                    }
                    else
                    {
                        return originalChannel.ReferenceStation.StationID.ToString() + ": " + originalChannel.ReferenceStation.Name;

                    }
                }
            }
        }

        public bool UpdateEnabled
        {
            get
            {
                // True only while no update is pending and the selected label differs from the
                // current station ID, so reselecting the current station keeps Update off.
                if (!currentStation.IsUpdating && stationSelect.SelectedItem != null)
                {
                    return originalChannel.ReferenceStation.StationID.ToString() != stationSelect.SelectedItem.Name;
                }
                else
                {
                    return false;
                }
            }
        }

        public Dictionary<string, string> UserIDMapping
        {
            get
            {
                return userMapping;
            }
        }
        #endregion

        #region inital_setup

        /// <summary>
        /// Walks availableStations in order and labels each station by its ID or mapped text. A
        /// label that is already used is skipped, so the first UID keeps it. The loop stops once
        /// maxStationCount entries are added. With a limit of 3 and the current station fourth in
        /// the list, that station is never reached and currentSelection stays empty.
        /// </summary>
        private void InitialiseWheel(string currentUID)
        {
            var items = new ObservableCollection<TextWheelItem>();
            entryToUID.Clear();
            string currentSelection = "";
            foreach (string uid in availableStations)
            {
                IStation station = stations.GetStation(uid);
                string displayText = station.StationID.ToString();
                if (userMapping.ContainsKey(station.UID))
                {
                    displayText = userMapping[station.UID];
                }
                var item = new TextWheelItem(displayText);
                if (uid == currentUID)
                {
                    currentSelection = displayText;
                    item.IsSelectedItem = true;
                    item.ShowCheckboxIcon = true;
                }
                if(!entryToUID.ContainsKey(displayText))
                {
                    entryToUID[displayText ]= uid;
                    items.Add(item);
                    if (items.Count == maxStationCount)
                    {
                        break;
                    }
                }
            }
            this.stationSelect.loadList(items, currentSelection);
        }
#endregion

 
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (stationSelect.SelectedItem != null)
            {
                // The flag is raised before UpdateChannel so a ChannelChanged fired during that
                // call is already recognised by channels_ChannelChanged.
                currentStation.IsUpdating = true;
                string selectedUID = entryToUID[stationSelect.SelectedItem.Name];
                // Copies the channel so only the reference station differs; originalChannel itself
                // is replaced only when the device reports the change.
                StdChannel newChannel = new StdChannel(originalChannel);
                newChannel.ReferenceStation = stations.GetStation(selectedUID);
                channels.UpdateChannel(newChannel);
            }
        }

        /// <summary>
        /// Moves the selected flag and check mark to the entry whose UID matches. Every item came
        /// from InitialiseWheel, so each label has a key in entryToUID.
        /// </summary>
        private void RefreshWheel(string selectedUID)
        {
            
            foreach (TextWheelItem item in stationSelect.ItemList)
            {
                string uid = entryToUID[item.Name];
                bool isCurrentSelection = uid == selectedUID;
                item.IsSelectedItem = isCurrentSelection;
                item.ShowCheckboxIcon = isCurrentSelection;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
        
        /// <summary>
        /// Shows the candidate station in newStation and re-raises UpdateEnabled, which is computed
        /// and has no setter of its own to raise it.
        /// </summary>
        private void stationSelect_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if(stationSelect.SelectedItem != null)
            {
                string uid = entryToUID[stationSelect.SelectedItem.Name];
                IStation station = stations.GetStation(uid);
                if (userMapping.ContainsKey(uid))
                {
                    this.newStation.Content = userMapping[uid];
                }
                else
                {
                    this.newStation.Content = string.Format("{0}: {1}", stationSelect.SelectedItem.Name, station.Name);
                }
                RaisePropertyChanged("UpdateEnabled");
            }
        }        
        
        private void stations_StationChanged(string key)
        {
            // Only a change to this channel's current reference station can alter the
            // ReferenceStation text; other stations are ignored.
            if (originalChannel != null && originalChannel.ReferenceStation.UID == key)
            {
                RaisePropertyChanged("ReferenceStation");
            }
        }
        private void channels_ChannelChanged(int index)
        {
            // Acts only on the reply to an update this page started, for its own index. It
            // re-reads the channel, refreshes the label and moves the check mark to the station
            // the device now reports.
            if (this.currentStation.IsUpdating && index == channelIndex)
            {
                this.currentStation.IsUpdating = false;
                originalChannel = channels.GetChannel(channelIndex);
                RaisePropertyChanged("ReferenceStation");
                RefreshWheel(originalChannel.ReferenceStation.UID);
            }
        }
        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }


        #endregion
    }
}
