/*
 * Shows a wheel of stations from an IStationInfo database and a table of the selected station's
 * data. LoadConfiguration supplies the database, row order, labels, units and formats and
 * subscribes to station changes. It must run before DisplayStations, which fills the wheel with
 * each unique ID's station ID as the text and the unique ID as the value. Choosing a station
 * rebuilds the table and raises StationSelected with its unique ID, and a change event for the
 * selected station rebuilds it again. Loaded and Unloaded re-add and drop the change subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using IXMETRA.Coord;
using IXMETRA;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for StationsViewer.xaml
    /// </summary>
    public partial class StationsViewer : UserControl, INotifyPropertyChanged
    {
        public delegate void StationChangedHandler(object sender, String stationID);
        public event StationChangedHandler StationSelected;

        IStationInfo stations;
        /// <summary>
        /// Starts empty, so InitialiseWheel adds no items before DisplayStations supplies the IDs.
        /// </summary>
        ICollection<String> uniqueIDs = new String[0];
        ICollection<String> keyOrder = new String[0];
        IDictionary<String, String> displayKeys = new Dictionary<String, String>();
        IDictionary<String, String> units = new Dictionary<String, String>();
        /// <summary>
        /// Keys under which the station's ID and name go into the table. A data item with the same
        /// key replaces them, because data items are added afterwards.
        /// </summary>
        String idKey = "stationid";
        String nameKey = "stationname";
        /// <summary>
        /// Multiplies every frequency and frequency2 value; the default 1.0 leaves them as stored.
        /// </summary>
        double frequencyScale = 1.0;

        Dictionary<String, String> nameToIDMapping = new Dictionary<string, string>();

        public StationsViewer()
        {
            InitializeComponent();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooks the event again after an unload, without doubling it.
            if (stations != null)
            {
                // Removing before adding keeps a single subscription, whether or not
                // LoadConfiguration's handler is still attached.
                stations.StationChanged -= new KeyedDataUpdateHandler<String>(stations_StationChanged);
                stations.StationChanged += new KeyedDataUpdateHandler<String>(stations_StationChanged);
                if (stationSelector.SelectedItem != null)
                {
                    // Rebuilds the table for the station still selected, since changes may have
                    // arrived while unhooked.
                    RefreshStationListing((String)stationSelector.SelectedItem.Value);
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            stations.StationChanged -= new KeyedDataUpdateHandler<String>(stations_StationChanged);
        }

        public Double FrequencyScale
        {
            get { return frequencyScale; }
            set { frequencyScale = value; }
        }
        
        public String IDKey
        {
            get { return idKey; }
            set { idKey = value; }
        }

        public String NameKey
        {
            get { return nameKey; }
            set { nameKey = value; }
        }

        public void LoadConfiguration(IStationInfo stationDB, ICollection<String> keyOrder, IDictionary<String, String> displayKeys, IDictionary<String, String> units, IDictionary<String, String> formats)
        {
            this.stations = stationDB;
            this.stations.StationChanged += new KeyedDataUpdateHandler<String>(stations_StationChanged);
            this.keyOrder = keyOrder;
            this.displayKeys = displayKeys;
            this.units = units;
            stationData.AddFormats(formats);
        }

        public void DisplayStations(ICollection<String> uniqueIDs, String initialID)
        {
            this.uniqueIDs = uniqueIDs;

            InitialiseWheel(initialID);
        }

        private void InitialiseWheel(String initialID)
        {
            // Start out by loading all the available options into the list:
            ObservableCollection<TextWheelItem> items = new ObservableCollection<TextWheelItem>();
            foreach (String uid in uniqueIDs)
            {
                // Needs stations set, so LoadConfiguration must come first.
                items.Add(new TextWheelItem(stations.GetStation(uid).StationID.ToString(), uid));
            }
            stationSelector.loadList(items, initialID);
        }

        private void RefreshStationListing(String uid)
        {
            IStation station = stations.GetStation(uid);

            Dictionary<String, Object> items = new Dictionary<string, object>();
            items[idKey] = station.StationID;
            items[nameKey] = station.Name;

            IKeyedDataItems<String, String> dataItems = station.DataItems;
            foreach (String key in dataItems.Keys)
            {
                if (key == "latitude")
                {
                    double latVal = 0.0;
                    // double.TryParse uses the current culture and leaves 0 when the text doesn't
                    // parse, so an unreadable coordinate shows as 0.
                    double.TryParse(dataItems[key], out latVal);

                    Latitude lat = new Latitude(new Angle(new Degree(latVal)));
                    items[key] = lat.Print(0, Latitude.PrintMode.Normal);
                }
                else if (key == "longitude")
                {
                    double lonVal = 0.0;
                    double.TryParse(dataItems[key], out lonVal);

                    Longitude lon = new Longitude(new Angle(new Degree(lonVal)));
                    items[key] = lon.Print(0, Longitude.PrintMode.Normal);
                }
                else if (key == "frequency" || key == "frequency2")
                {
                    double frequencyVal = 0.0;
                    double.TryParse(dataItems[key], out frequencyVal);

                    // A stored "100" with FrequencyScale 1000 is shown as 100000; the value stays
                    // a double and its formatting is left to the table.
                    items[key] = frequencyVal * frequencyScale;
                }
                else
                {
                    // Any other key is passed through as its stored text.
                    items[key] = dataItems[key];
                }
            }

            // Rows follow keyOrder, with labels from displayKeys and units from units; the formats
            // were given once in LoadConfiguration.
            stationData.LoadDictionary(keyOrder, items, displayKeys, units);
        }

        private void stationSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (stationSelector.SelectedItem != null)
            {
                // The item value is the unique ID set in InitialiseWheel, not the displayed
                // station ID.
                String uid = (String)stationSelector.SelectedItem.Value;
                RefreshStationListing(uid);

                if ( StationSelected != null )
                {
                    StationSelected(this, uid);
                }
            }
        }

        private void stations_StationChanged(String uid)
        {
            // If the currently selected item is the one we get the update for, refresh:
            if (stationSelector.SelectedItem != null && uid == (String)stationSelector.SelectedItem.Value)
            {
                RefreshStationListing(uid);
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Overrides the preview mouse-move handler with an empty body and doesn't call the base
        /// method.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
        }
    }
}
