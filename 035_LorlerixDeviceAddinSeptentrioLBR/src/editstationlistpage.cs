using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;



namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Interaction logic for EditStationListPage.xaml
    /// </summary>
    public partial class EditStationListPage : StaticLD6LCDWindow
    {
        private IDemodulatorConfig lbr1 = SeptentrioLBR1.Instance.Controller;
        private const string cEnable = "Enable";
        private const string cDisable = "Disable";
        /// <summary>
        /// Static, so a bulk enable or disable started in one instance of this window keeps the
        /// buttons disabled in any other instance until ReenableButtons runs.
        /// </summary>
        private static bool permitButtonReenable = true;
        private string streamID;
        public  ObservableCollection<TextWheelItem> stationItems;

        public EditStationListPage(string streamID)
        {
            InitializeComponent();
            this.streamID = streamID;
            // For example, the title "Stations" with stream ID "A" becomes "Stations stream A".
            titleLabel.Content = titleLabel.Content.ToString() + " stream " + streamID;
        }

        public ObservableCollection<TextWheelItem> populateList()
        {
            stationItems = new ObservableCollection<TextWheelItem>();
            try
            {
                foreach (IStation station in GetStations())
                {
                    // The wheel item shows the station ID but stores the UID as its value; all
                    // lookups in this class match on that UID.
                    TextWheelItem item = new TextWheelItem(station.StationID.ToString(),station.UID);
                    item.ShowCheckboxIcon = true;
                    item.IsSelectedItem = station.SelectionForStream(streamID);
                    stationItems.Add(item);
                }
                return stationItems;
            }
            catch (System.Exception error)
            {
                EventReport report = new EventReport("Caught Exception", EventType.ERROR, "System", error.Message);
                EventLogger.TheEventLog.Add(report);
            }

            // On failure this returns null, which is then passed to loadList.
            return null;
        }

        /*******************************************************************************/
        //! Window_Loaded method
        /*! This method will be called whenever this page is displayed from the Add-In
              User Interface context.
            \param sender The sender of this event. Read only.
            \param e The event args. Read only.
        */
        /*-----------------------------------------------------------------------------*/
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Set up the events so the form can be automatically updated
            //when a value is changed
            lbr1.ActiveChannelChanged += lbr1_ActiveChannelChanged;
            lbr1.ChannelChanged += lbr1_ChannelChanged;
            lbr1.StationChanged += lbr1_StationChanged;
            // The list is loaded after subscribing so a station change arriving during loading
            // still updates the wheel.
            stationsWheel.loadList(populateList());

            //Count the stations and update the display
            RecountStations();

            DataContainer.DataContext = SeptentrioLBR1.Instance;

        } // End of Window_Loaded


        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e) {
            //Unsubscribe from the events
            lbr1.ActiveChannelChanged -= lbr1_ActiveChannelChanged;
            lbr1.ChannelChanged -= lbr1_ChannelChanged;
            lbr1.StationChanged -= lbr1_StationChanged;
        }


/*******************************************************************************/
        //! UpdateButtons method
        /*! This method will set the enable/disable state for the buttons based
                on the current station list
        */
/*-----------------------------------------------------------------------------*/
        private void UpdateButtons()
        {
            try
            {
                bool allEnabled = true;
                bool allDisabled = true;
                string saveLabel = cEnable;

                foreach (IStation station in GetStations())
                {
                    if (station.SelectionForStream(this.streamID))
                    {
                        allDisabled = false;
                    }
                    else
                    {
                        allEnabled = false;
                    }
                    // The label of the single-station button follows the selected item: Disable if
                    // it is enabled for this stream, otherwise Enable.
                    if (stationsWheel.SelectedItem != null && station.UID ==
                        (String)stationsWheel.SelectedItem.Value)
                    {
                        saveLabel = (station.SelectionForStream(streamID)) ? cDisable : cEnable;
                    }
                }
                btnEnable.IsEnabled = permitButtonReenable;
                enableLabel.Content = saveLabel;
                // Enable all is offered only if at least one station is disabled, Disable all only
                // if at least one is enabled; during a bulk operation both stay off.
                btnEnableAll.IsEnabled = permitButtonReenable && !allEnabled;
                btnDisableAll.IsEnabled = permitButtonReenable && !allDisabled;
            }
            catch (System.Exception e)
            {
                AddInUI.LogEvent("Caught exception", e.ToString(), EventType.ERROR);
            }


            
            return;

        }


        private IStation GetStation(string uid)
        {
            IStation theStation = null;
            // Unlike GetStations this reads ActiveChannel directly, so it throws when there is no
            // active beam.
            foreach (IStation station in lbr1.ActiveChannel.AllStations)
            {
                if (station.UID == uid)
                {
                    theStation = station;
                    break;
                }
            }

            return theStation;
        }

        /*******************************************************************************/
        //! Cancel_Click method
        /*! This method will be called whenever the Cancel button is clicked or 
            activated.
            \param sender The sender of this event. Read only.
            \param e The event args. Read only.
        */
        /*-----------------------------------------------------------------------------*/
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            window.Close();

        } // End of Cancel_Click

        /*******************************************************************************/
        //! Insert_Click method
        /*! This method will be called whenever the Insert/Update/Delete button is 
                clicked or activated.
            \param sender The sender of this event. Read only.
            \parma e The event args. Read only.
        */
        /*-----------------------------------------------------------------------------*/
        private void Insert_Click(object sender, RoutedEventArgs e)
        {

            //If active then delete else add
            TextWheelItem item = stationsWheel.SelectedItem;

            if (item != null)
            {
                // Returns null if the selected UID is no longer in the active beam, and then
                // nothing is toggled.
                IStation sourceStation = this.GetStation((String)item.Value);
                if (sourceStation == null)
                    return;
                StdStation station = new StdStation(sourceStation);

                // The copy is toggled and sent to the controller; the UI changes only when
                // StationChanged comes back.
                station.SetSelectionForStream(this.streamID , !sourceStation.SelectionForStream(streamID));
                lbr1.UpdateStationForStream(this.streamID, station);
            }
        } // End of Insert_Click

/*******************************************************************************/
        //! stations_SelectionChanged method
        /*! This method will be called whenever the selection is changed in the
              stations list box.
            \param sender The sender of this event. Read only.
            \param e The event args. Read only.
        */
/*-----------------------------------------------------------------------------*/
        private void stations_SelectionChanged(object sender, 
                System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateButtons();

        } // End of stations_SelectionChanged

        private void btnDisableAll_Click(object sender, RoutedEventArgs e) 
        {
            permitButtonReenable = false;
            // The timeout allows two seconds per station, for example 10 stations give a 20 second
            // limit before buttons come back even if not all updates are seen.
            int totalTime = lbr1.ActiveChannel.AllStations.Count * 2;
            IXMETRA.Timer.UI.SetToFireAfter(new EventHandler(ReenableButtons), new TimeSpan(0, 0, 0, totalTime));
            // Buttons can also come back early, as soon as a one-second check finds every station
            // disabled.
            IXMETRA.Timer.UI.FireEvery(new TimeSpan(0, 0, 0, 1), new EventHandler(CheckAllDisabled));

            // Timers are started before the updates are sent, so a quick completion is still
            // caught by the periodic check.
            foreach(IStation station in lbr1.ActiveChannel.AllStations)
            {
                StdStation newStation = new StdStation(station);
                newStation.SetSelectionForStream(this.streamID , false);
                lbr1.UpdateStationForStream(this.streamID, newStation);
            }
        }

        private void btnEnableAll_Click(object sender, RoutedEventArgs e) 
        {
            permitButtonReenable = false;
            int totalTime = lbr1.ActiveChannel.AllStations.Count * 2;
            IXMETRA.Timer.UI.SetToFireAfter(new EventHandler(ReenableButtons), new TimeSpan(0, 0, 0, totalTime));
            IXMETRA.Timer.UI.FireEvery(new TimeSpan(0, 0, 0, 1), new EventHandler(CheckAllEnabled));

            foreach(IStation station in lbr1.ActiveChannel.AllStations)
            {
                StdStation newStation = new StdStation(station);
                newStation.SetSelectionForStream(this.streamID , true);
                lbr1.UpdateStationForStream(this.streamID, newStation);
            }
        }

/*******************************************************************************/
        //! ActiveChannelChanged
        /*! This method will be called whenever activechannel changes
        */
        /*-----------------------------------------------------------------------------*/
        private void lbr1_ActiveChannelChanged()
        {
            stationsWheel.loadList(populateList());
            RecountStations();
        }

        /*******************************************************************************/
        //! StationListChanged
        /*! This method will be called whenever the ActiveChannel list is updated
        */
        /*-----------------------------------------------------------------------------*/
        private void lbr1_ChannelChanged(int index)
        {
            if (lbr1.ActiveChannelIndex != index)
                return;

            bool reloadList = false;

            // A different station count means the list is stale; otherwise the UID sets are
            // compared, so a reordered list with the same stations is not reloaded.
            if (stationsWheel.ItemList.Count != lbr1.ActiveChannel.AllStations.Count)
            {
                reloadList = true;
            }

            if (reloadList == false)
            {
                HashSet<String> stationIDs = new HashSet<String>();
                foreach (TextWheelItem item in stationsWheel.ItemList) 
                {
                    stationIDs.Add((String)item.Value);
                }

                HashSet<String> allStationIDs = new HashSet<String>();
                foreach (IStation station in lbr1.ActiveChannel.AllStations) 
                {
                    allStationIDs.Add(station.UID);
                }

                reloadList = !stationIDs.SetEquals(allStationIDs);
            }
// Reposition the scroll bar if possible
            if (reloadList == true)
            {
                // The previous selection is passed by name so the wheel can stay on the same
                // station after reload.
                string oldselection = stationsWheel.SelectedItem != null ? stationsWheel.SelectedItem.Name : "" ;
                stationsWheel.loadList(populateList(), oldselection);
                RecountStations();
            }
        }

        /*******************************************************************************/
        //! Station Changed
        /*! This method will be called whenever a station is updated
             \param uid station UID that was updated
        */
        /*-----------------------------------------------------------------------------*/
        private void lbr1_StationChanged(string uid)
        {
            IStation station = GetStation(uid);

            // Updates for stations not in the active beam are ignored.
            if(station == null)
                return;

            // update the UI
            foreach (TextWheelItem item in stationsWheel.ItemList)
            {
                if ((String)item.Value == station.UID)
                {
                    item.IsSelectedItem = station.SelectionForStream(this.streamID);

                }
            }
            // update the buttons
            UpdateButtons();
            RecountStations();
        }


        private void ReenableButtons(Object sender, EventArgs args) {
            permitButtonReenable = true;
            // Every timer is removed here, whichever bulk operation started, so the timeout and
            // the early check cannot both re-enable later.
            IXMETRA.Timer.UI.Remove(new EventHandler(CheckAllDisabled));
            IXMETRA.Timer.UI.Remove(new EventHandler(CheckAllEnabled));
            IXMETRA.Timer.UI.Remove(new EventHandler(ReenableButtons));
            UpdateButtons();
        }

        private void CheckAllDisabled(Object sender, EventArgs args) {
            int count = 0;
            if (lbr1.ActiveChannel != null) {
                foreach (IStation station in lbr1.ActiveChannel.AllStations) {
                    if (station.SelectionForStream(this.streamID)) count++;
                }
                if (count == 0) {
                    ReenableButtons(sender, args);
                }
            }
        }

        private void CheckAllEnabled(Object sender, EventArgs args) {
            if (lbr1.ActiveChannel != null) {
                foreach (IStation station in lbr1.ActiveChannel.AllStations) {
                    if (!station.SelectionForStream(this.streamID)) return;
                }
                ReenableButtons(sender, args);
            }
        }

        /*******************************************************************************/
        //! RecountStations
        /*! This method will recount and update display of stations
        */
        /*-----------------------------------------------------------------------------*/
        private void RecountStations()
        {
            int total = 0;
            int count = 0;

            foreach (IStation station in GetStations())
            {
                total ++;
                if (station.SelectionForStream(this.streamID))
                {
                    count++;
                }
            }

            enabledStationsCount.Content = count.ToString() + " of " + total.ToString();
        }

        /// <summary>
        /// Returns an empty list when there is no active beam, so callers count 0 of 0 instead of
        /// failing.
        /// </summary>
        private ICollection<IStation> GetStations() {
            if (lbr1.ActiveChannel != null) {
                return lbr1.ActiveChannel.AllStations;
            }
            return new List<IStation>();
        }
    }
}
