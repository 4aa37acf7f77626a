using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Utils;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Interaction logic for ReadStationListPage.xaml
    /// </summary>
    public partial class ReadStationListPage : Page
    {
        /// <summary>
        /// The controller is taken once when the page is constructed, so the page keeps talking to
        /// that instance even if SeptentrioLBR1.Instance.Controller is later replaced.
        /// </summary>
        private IDemodulator lbr1 = SeptentrioLBR1.Instance.Controller;
/*******************************************************************************/
        //! ReadStationListPage()
        /*! This is the constructor for the ReadStationListPage.
        */  
/*-----------------------------------------------------------------------------*/
        public  ReadStationListPage()
        {
        } // End of ReadStationListPage method
/*******************************************************************************/
        //! Page_Loaded method
        /*! This method will be called whenever this page is displayed to the Add-In
              User Interface context.
            \param sender The sender of this event. Read only.
            \param e The event args. Read only.
        */
/*-----------------------------------------------------------------------------*/
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // InitializeComponent runs here rather than in the constructor, so the named
                // controls such as streams and warningOverlay exist only after the first Loaded
                // event; every handler below relies on that.
                InitializeComponent();
                //Populate List
                ObservableCollection<KVPair<string,object>> streamList = new ObservableCollection<KVPair<string,object>>();
                // Each stream ID is used as both key and value, so the spinner selection key is
                // the stream ID passed to SelectionForStream and to the edit and view pages.
                foreach(string streamID in lbr1.StreamIDs){
                    streamList.Add(new KVPair<string,object>(streamID , streamID));
                }
                // Loaded can fire again each time the page is shown, and Page_Unloaded removes
                // these handlers, so the two must stay paired or handlers pile up and each event
                // triggers repeated recounts.
                lbr1.StationChanged += lbr1_StationChanged;
                lbr1.ChannelChanged += lbr1_ChannelChanged;
                lbr1.ActiveChannelChanged += lbr1_ActiveChannelChanged;
                lbr1.AccessEnabledChanged += lbr1_AccessEnabledChanged;

                streams.SelectionChanged +=new LD6LCDListSpinner.SelectionChangedHandler(streams_SelectionChanged);
                // Loading with index 0 selects the first stream; if SelectionChanged fires during
                // loading, the handler must already be attached, which is why the subscription
                // comes first.
                streams.LoadItems(streamList, 0);

                //Load current state into display
                DataContainer.DataContext = SeptentrioLBR1.Instance;

                //Start the Status control to update every 1
                //sec.  
                IXMETRA.Timer.UI.FireEvery(new TimeSpan(0, 0, 0, 1), new EventHandler(OnStatusTick));
                // Monitoring starts for whatever channel is active now; if ActiveChannel is null
                // the controller receives null, and Page_Unloaded stops all monitors, not just
                // this one.
                lbr1.StartChannelMonitor(lbr1.ActiveChannel);
                // The overlay is set once on load because AccessEnabledChanged reports only later
                // changes, not the current state.
                setWarningVisible();
            }
            catch (System.Exception error)
            {
                // Any failure during loading is logged and swallowed, so the page may appear with
                // an empty spinner or without live updates and no error shown to the operator.
                EventReport report = new EventReport("Caught Exception", EventType.ERROR, "System", error.Message);
                EventLogger.TheEventLog.Add(report);
            }


        } // End of Page_Loaded

/**
* Event handler for IDemodulator.AccessEnabledChanged. It essentially just calls 
* setWarningVisible.
*/
        private void lbr1_AccessEnabledChanged()
        {
            // The event carries no value, so the current flag is read back from the controller.
            setWarningVisible();

        }

/**
* Method that sets the visibility of the "Access denied" message based on the value of
* the access enabled flag.
*/
        private void setWarningVisible()
        {
            if (lbr1.AccessEnabled)
            {
                warningOverlay.Visibility = Visibility.Collapsed;
            }
            else
            {
                warningOverlay.Visibility = Visibility.Visible;
            }
        }


        /*******************************************************************************/
        //! Page_Unloaded method
        /*! This method will be called whenever this page is closed from the Add-In
              User Interface context.
            \param sender The sender of this event. Read only.
            \param e The event args. Read only.
        */
        /*-----------------------------------------------------------------------------*/
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            lbr1.StationChanged -= lbr1_StationChanged;
            lbr1.ChannelChanged -= lbr1_ChannelChanged;
            lbr1.ActiveChannelChanged -= lbr1_ActiveChannelChanged;
            lbr1.AccessEnabledChanged -= lbr1_AccessEnabledChanged;

            streams.SelectionChanged -=new LD6LCDListSpinner.SelectionChangedHandler(streams_SelectionChanged);

            //Close the timer
            IXMETRA.Timer.UI.Remove(new EventHandler(OnStatusTick));

            lbr1.StopChannelMonitors();


        } // End of Page_Unloaded
        /*******************************************************************************/
        //! ActiveChannelChanged
        /*! This method will be called whenever activechannel changes
        */
        /*-----------------------------------------------------------------------------*/
        private void lbr1_ActiveChannelChanged()
        {

            RecountStations();
        }

/*******************************************************************************/
        //! ChannelChanged
        /*! This method will be called whenever Channel changes
            \param index index of channel that changed
        */
/*-----------------------------------------------------------------------------*/
        private void lbr1_ChannelChanged(int index)
        {
            // Changes to channels other than the active beam do not affect the displayed count and
            // are ignored.
            if (lbr1.ActiveChannelIndex == index)
            {
                RecountStations();
            }
        }
        /*******************************************************************************/
        //! Station Changed
        /*! This method will be called whenever a station is updated
             \param key station UID that was updated
        */
        /*-----------------------------------------------------------------------------*/
        private void lbr1_StationChanged(string key)
        {
            RecountStations();
        }

        private void streams_SelectionChanged(object sender, KVPair<string, object> newSelection)
        {
            streamName.Content = newSelection.Key;

            // The count depends on the selected stream, so it must be recomputed whenever the
            // selection changes.
            RecountStations();
        }

        
        /// <summary>
        /// Runs once a second from the UI timer; only the text colour of the count changes, turning
        /// to the error brush whenever the device state is anything other than OK.
        /// </summary>
        public void OnStatusTick(object sender, EventArgs args) 
        {
            try 
            {

                String backgroundColor = "NVPairValueBrush";
                if (SeptentrioLBR1.Instance.DeviceState != ErrorLevelMode.Good)
                {
                    backgroundColor = "ErrorLevelBrush";
                }

                // Both brush keys must exist in the application resources; a missing key gives
                // null and the cast is then not the failure point, the control just loses its
                // colour.
                enabledStationsCount.Foreground = (System.Windows.Media.Brush)Application.Current.Resources[backgroundColor];
            
            } 
            catch (System.Exception error) 
            {
                EventReport report = new EventReport("Caught Exception", EventType.ERROR, "System", error.Message);
                EventLogger.TheEventLog.Add(report);
            }

        } // End of OnStatusTick

        /*******************************************************************************/
        //! RecountStations
        /*! This method will recount and update display of stations
        */
        /*-----------------------------------------------------------------------------*/
        private void RecountStations()
        {
            // With no active beam there is nothing to count, and the label says so instead of
            // showing "0 of 0".
            if (lbr1.ActiveChannel == null)
            {
                enabledStationsCount.Content = "No beam";
                return;
            }

            int total = 0;
            int count = 0;
            // Assumes the spinner already has a selection; with no streams Selection may be null
            // and the line throws.
            string streamID = streams.Selection.Key;

            foreach (IStation station in lbr1.ActiveChannel.AllStations)
            {
                total ++;
                if (station.SelectionForStream(streamID))
                {
                    count++;
                }
            }

            // For example, 3 of 7 stations enabled for the selected stream gives "3 of 7".
            enabledStationsCount.Content = count.ToString() + " of " + total.ToString();
        }

        /*******************************************************************************/
        //! Edit_Click method
        /*! This method will be called whenever the Edit button is clicked or activated.
            \param sender The sender of this event. Read only.
            \param e The event args. Read only.
        */
        /*-----------------------------------------------------------------------------*/
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow window = (DeviceWindow)Window.GetWindow(this);

            // The edit page is given only the stream ID; it reads stations from the controller
            // itself.
            EditStationListPage page = new EditStationListPage(streams.Selection.Key);
            page.Show();

        } // End of Edit_Click
/*******************************************************************************/
        //! View_Click method
        /*! This method will be called whenever the View button is clicked or activated.
            \param sender The sender of this event. Read only.
            \param e The event args. Read only.
        */
/*-----------------------------------------------------------------------------*/
        private void View_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow window = (DeviceWindow)Window.GetWindow(this);


            ViewStationListPage page = new ViewStationListPage(streams.Selection.Key);
            page.Show();

        } // End of View_Click


    } // End of ReadStationListPage class
}
