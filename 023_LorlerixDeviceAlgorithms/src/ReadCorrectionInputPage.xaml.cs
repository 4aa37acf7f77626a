/*
 * Read-only page that shows which correction decoders (HF, UHF, IALA) are present and whether each
 * is enabled. On load it builds its XAML, binds to itself and shows a panel for each decoder
 * module the host reports. If none is found, the text panel stays visible and the Edit button
 * stays hidden. The three EnableState strings read flags from the Algorithms singleton. A
 * half-second UI timer re-raises their change notifications so the bound text refreshes, until
 * unload removes the timer. Edit opens EditCorrectionInputPage at the navigator's current index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.ComponentModel;

using Lorlerix.LD6.Infrastructure;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.HostViews;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for ReadCorrectionInputPage.xaml
    /// </summary>
    public partial class ReadCorrectionInputPage : Page, INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// The constructor is empty. InitializeComponent runs in Page_Loaded instead, so named
        /// elements and the algorithms field are unset until the page loads.
        /// </summary>
        public ReadCorrectionInputPage()
        {
        }

        /// <summary>
        /// Assigned in Page_Loaded. The EnableState getters dereference it, so reading them before
        /// load throws a NullReferenceException.
        /// </summary>
        private Algorithms algorithms;
        /// <summary>
        /// Turns the HasHF flag into the text "enabled" or "disabled" for binding. The UHF and IALA
        /// getters below follow the same pattern.
        /// </summary>
        public string HFEnableState
        {
            get {
                if (!algorithms.HasHF)
                    return "disabled";
                else
                    return "enabled";
            }
        }

        public string UHFEnableState
        {
            get { 
                if (!algorithms.HasUHF)
                    return "disabled";
                else
                    return "enabled";
            }
        }

        public string IALAEnableState
        {
            get {
                if (!algorithms.HasIALA)
                    return "disabled";
                else
                    return "enabled";
            }
        }
        #endregion

        #region Overridden Methods

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // align everything
                InitializeComponent();

                // get a reference to the Algorithms add-in object
                algorithms = Algorithms.Instance;

                // bind the top dock panel
                DataContainer.DataContext = this;

                // Every decoder panel starts hidden and the text panel shown. The module checks
                // below can only switch things on, so with no modules found, the text prompt
                // remains and Edit stays hidden.
                hfpanel.Visibility = Visibility.Collapsed;
                uhfpanel.Visibility = Visibility.Collapsed;
                ialapanel.Visibility = Visibility.Collapsed;
                textpanel.Visibility = Visibility.Visible;

                Edit.Visibility = Visibility.Collapsed;

 
                // determine visibility based on whether decoders are available.
                if ( ((DeviceAddInView)AddInUI.Instance).Host.GetModuleControl(DeviceType.AlgorithmHF.ToString()) != null)
                {
                    // A single found module is enough to hide the text panel and show Edit. For
                    // example, if only the UHF module is present, uhfpanel and Edit are shown, and
                    // the HF, IALA and text panels are hidden.
                    hfpanel.Visibility = Visibility.Visible;
                    textpanel.Visibility = Visibility.Collapsed;
                    Edit.Visibility = Visibility.Visible;
                }
                if (((DeviceAddInView)AddInUI.Instance).Host.GetModuleControl(DeviceType.AlgorithmUHF.ToString()) != null)
                {
                    uhfpanel.Visibility = Visibility.Visible;
                    textpanel.Visibility = Visibility.Collapsed;
                    Edit.Visibility = Visibility.Visible;
                }
                if (((DeviceAddInView)AddInUI.Instance).Host.GetModuleControl(DeviceType.AlgorithmIALA.ToString()) != null)
                {
                    ialapanel.Visibility = Visibility.Visible;
                    textpanel.Visibility = Visibility.Collapsed;
                    Edit.Visibility = Visibility.Visible;
                }

                // Raised right after setup so bound text reflects the current flags immediately,
                // rather than half a second later on the first tick.
                RaisePropertyChanged("HFEnableState");
                RaisePropertyChanged("UHFEnableState");
                RaisePropertyChanged("IALAEnableState");

                // timer to update the page at regular intervals.
                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(0.5), OnInputTick);

            }
            catch (Exception ex)
            {
                // The full exception text is logged under "Algorithms". The tick handler logs only
                // the message, under "System".
                EventReport aEvent = new EventReport("Caught Exception", EventType.Error, "Algorithms", ex.ToString());
                EventLogger.TheEventLog.Add(aEvent);
            }
        }
        #endregion

        #region event handlers and properties
        /// <summary>
        /// Only re-raises the enabled-state notifications. Panel visibility is decided once in
        /// Page_Loaded, so a module that appears later shows no panel until the page loads again.
        /// </summary>
        protected void OnInputTick()
        {
            try {
                RaisePropertyChanged("HFEnableState");
                RaisePropertyChanged("UHFEnableState");
                RaisePropertyChanged("IALAEnableState");
            }
            catch (Exception e)
            {
                EventReport aEvent = new EventReport("Caught Exception", EventType.Error, "System", e.Message);
                EventLogger.TheEventLog.Add(aEvent);
            }
        }

        /// <summary>
        /// Overload with the event-handler signature that delegates to the parameterless tick.
        /// </summary>
        public void OnInputTick(object sender, EventArgs args)
        {
            OnInputTick();
        }

        void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow dw = (DeviceWindow)Window.GetWindow(this);
            EditCorrectionInputPage page = new EditCorrectionInputPage();
            // The edit page is given the navigator's current index as its page index.
            page.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            page.Show();
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregisters the tick. Without this, the timer would keep calling the handler after
            // the page has left the screen.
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
