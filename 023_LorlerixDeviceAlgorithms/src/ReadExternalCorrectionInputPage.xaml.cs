/*
 * Read-only page showing up to three external correction streams, each labelled as Lorlerix-format
 * or third-party. Page_Loaded builds the XAML, takes the Algorithms singleton, binds to itself,
 * calls UpdateVisibility and starts a two-second UI timer that calls it again. Page_Unloaded
 * removes the timer. Unlike the decoder page, every tick recomputes the visibility of the panels,
 * Edit button, prompt and warning from each stream's enabled flag and type, then re-raises the
 * three label properties. Edit opens EditExternalCorrectionInputPage at the navigator's current
 * index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.Collections.Generic;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using System.ComponentModel;
using Lorlerix.API.Logging;
using Lorlerix.Device.HostViews;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for ReadExternalCorrectionInputPage.xaml
    /// </summary>
    public partial class ReadExternalCorrectionInputPage : Page, INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// Label texts returned by the Ext EnableState getters.
        /// </summary>
        private const string cThirdParty = "3rd Party";
        private const string cLorlerix = "Lorlerix";
        /// <summary>
        /// Assigned in Page_Loaded. The getters and UpdateVisibility dereference it, so they fail
        /// if used before the page loads.
        /// </summary>
        private Algorithms algorithms;

        /// <summary>
        /// The constructor is empty. InitializeComponent runs in Page_Loaded, so the named elements
        /// exist only after the page loads.
        /// </summary>
        public ReadExternalCorrectionInputPage()
        {
        }
        /// <summary>
        /// Any stream type other than XRTCM, including IP, is labelled "3rd Party". The type is
        /// read even for a disabled stream, whose panel is then collapsed.
        /// </summary>
        public object Ext1EnableState
        {
            get
            {
                if (algorithms.GetXRTCMStreamType(1) != XRTCMType.XRTCM)
                {
                    return cThirdParty;
                }
                else
                {
                    return cLorlerix;
                }
            }
        }

        public object Ext2EnableState
        {
            get
            {
                if (algorithms.GetXRTCMStreamType(2) != XRTCMType.XRTCM)
                {
                    return cThirdParty;
                }
                else
                {
                    return cLorlerix;
                }
            }
        }
        public object Ext3EnableState
        {
            get
            {
                if (algorithms.GetXRTCMStreamType(3) != XRTCMType.XRTCM)
                {
                    return cThirdParty;
                }
                else
                {
                    return cLorlerix;
                }
            }
        }

        #endregion

        #region Overridden Methods

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try {

                // align everything
                InitializeComponent();

                // get a reference to the Algorithms add-in object
                algorithms = Algorithms.Instance;

                // bind the top dock panel
                DataContainer.DataContext = this;

                // First evaluation runs before the timer starts, so the panels are correct as soon
                // as the page appears instead of after two seconds.
                UpdateVisibility();

                // timer to update the page at regular intervals.
                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(2), OnInputTick);

            }
            catch (Exception ex) {
                EventReport aEvent = new EventReport("Caught Exception", EventType.Error, "Algorithms", ex.ToString());
                EventLogger.TheEventLog.Add(aEvent);
            }
        }

        protected void UpdateVisibility()
        {
            try
            {
                /* base visibility on the number of external correction streams. */
                bool showExt1 = algorithms.GetXRTCMEnabled(1);
                // Streams are addressed by the numbers 1 to 3. Each enabled flag controls only its
                // own panel.
                bool showExt2 = algorithms.GetXRTCMEnabled(2);
                bool showExt3 = algorithms.GetXRTCMEnabled(3);
              
                ext1Panel.Visibility = showExt1 ? Visibility.Visible : Visibility.Collapsed;
                ext2Panel.Visibility = showExt2 ? Visibility.Visible : Visibility.Collapsed;
                ext3Panel.Visibility = showExt3 ? Visibility.Visible : Visibility.Collapsed;

                // are there any at all in the list
                bool bExts = showExt1 || showExt2 || showExt3;
                // hide the edit button when there is no inputs
                Edit.Visibility = bExts ? Visibility.Visible : Visibility.Collapsed;
                // show the 'not configured' prompt when there is no inputs
                textpanel.Visibility = bExts ? Visibility.Collapsed : Visibility.Visible;

                // A warning counts only for a stream that is enabled and of type IP. For example,
                // stream 1 IP but disabled plus stream 2 XRTCM and enabled gives no warning.
                // Making stream 2 IP and enabled shows it.
                bool bWarning_Ext1 = showExt1 && (algorithms.GetXRTCMStreamType(1) == XRTCMType.IP);
                bool bWarning_Ext2 = showExt2 && (algorithms.GetXRTCMStreamType(2) == XRTCMType.IP);
                bool bWarning_Ext3 = showExt3 && (algorithms.GetXRTCMStreamType(3) == XRTCMType.IP);
                bool bWarning_Ext = bWarning_Ext1 || bWarning_Ext2 || bWarning_Ext3;

                // show a warning when the streams are IP, as there is no menu twist for baud rate setting.
                warning.Visibility = bWarning_Ext ? Visibility.Visible : Visibility.Collapsed;

                // Raised on every refresh so the labels follow type changes without reloading the
                // page.
                RaisePropertyChanged("Ext1EnableState");
                RaisePropertyChanged("Ext2EnableState");
                RaisePropertyChanged("Ext3EnableState");

            }
            catch (Exception e)
            {
                // Only the exception message is logged, under "System". Page_Loaded logs the full
                // exception text under "Algorithms".
                EventReport aEvent = new EventReport("Caught Exception", EventType.Error, "System", e.Message);
                EventLogger.TheEventLog.Add(aEvent);
            }
        }
        #endregion

        #region Event Handlers And Properties
        /// <summary>
        /// Called every two seconds by the UI timer registered in Page_Loaded.
        /// </summary>
        public void OnInputTick(object sender, EventArgs args)
        {
            UpdateVisibility();
        }


        void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow dw = (DeviceWindow)Window.GetWindow(this);
            EditExternalCorrectionInputPage page = new EditExternalCorrectionInputPage();
            // The edit page is given the navigator's current index as its page index.
            page.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            page.Show();
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregisters the two-second refresh so UpdateVisibility stops running once the page
            // is unloaded.
            IXMETRA.Timer.UI.Remove(OnInputTick);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // Skips raising the event when no listener is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
