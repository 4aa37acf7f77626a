/*
 * Page showing the HDOP, VDOP and PDOP masks for a service picked from a two-entry spinner, DGPS
 * or PPP. The masks are read live from the shared Algorithms instance. Choosing a category sets
 * currentService and raises change notifications for every bound property. A 0.1 s UI timer raises
 * the same notifications, so bindings re-read the masks about ten times a second. Edit opens a
 * modal EditDOPsPage for the current service and refreshes once it closes.
 */
#region Using
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;

using System.Collections.ObjectModel;


using Lorlerix.Device;
using Lorlerix.API;


using Lorlerix.Utils;

using Lorlerix.Device.Generic.UI;

using Lorlerix.API.Logging;
#endregion Using

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for ReadDOPMaskPage.xaml
    /// </summary>
    public partial class ReadDOPMaskPage : Page, INotifyPropertyChanged
    {
        #region CurrentCategory Member
        /// <summary>
        /// currentService is set only by the CurrentCategory setter, so Page_Loaded assigns the
        /// default through the property to keep the two in step.
        /// </summary>
        private string currentCategory = cDGPS;
        private const string cDGPS = "DGPS";
        private const string cPPP = "PPP";
        #endregion CurrentCategory Member

        private Algorithms algorithms;
        private Lorlerix.API.PositionService currentService;

        public ReadDOPMaskPage()
        {
        }

        #region CurrentCategory Property

        public string CurrentCategory
        {
            get
            {
                return currentCategory;
            }
            set
            {
                currentCategory = value;

                // Any category other than DGPS, including PPP, maps to Ultra, so currentService is
                // never INVALID through this setter.
                currentService = currentCategory == cDGPS ? Lorlerix.API.PositionService.DGPS : Lorlerix.API.PositionService.Ultra;

                // The mask properties depend on currentService, so they are announced after it has
                // been updated and bindings read the new service's values.
                this.RaisePropertyChanged("CurrentCategory");

                this.RaisePropertyChanged("HDOPMask");
                this.RaisePropertyChanged("VDOPMask");
                this.RaisePropertyChanged("PDOPMask");

                this.RaisePropertyChanged("CanSetMasks");

            }
        }
        #endregion CurrentCategory Property

        /// <summary>
        /// Each read goes to Algorithms and is not cached, so algorithms must already be assigned
        /// in Page_Loaded.
        /// </summary>
        public string HDOPMask
        {
            get
            {
                return algorithms.GetHDOPMask(currentService);
            }
        }

        public string VDOPMask
        {
            get
            {
                return algorithms.GetVDOPMask(currentService);
            }
        }

        public string PDOPMask
        {
            get
            {
                return algorithms.GetPDOPMask(currentService);
            }
        }

        /// <summary>
        /// Through the setter currentService is DGPS or Ultra, so once a category is chosen this
        /// stays true.
        /// </summary>
        public bool CanSetMasks
        {
            get
            {
                if (currentService == Lorlerix.API.PositionService.Invalid)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        // init callback for page
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitializeComponent();

                // Assigned before the category default below, whose notifications can cause the
                // mask getters to dereference algorithms.
                algorithms = Algorithms.Instance;

                #region defaults
                // Going through the property sets currentService to DGPS along with the category.
                CurrentCategory = cDGPS;
                #endregion defaults

                // Index 0 selects the DGPS entry, matching the default category set just above.
                LoadSpinner();

                IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(0.1), new EventHandler(OnTick));

                serviceSelector.SelectionChanged += new LD6LCDListSpinner.SelectionChangedHandler(serviceSelector_SelectionChanged);

                // Bindings on the page resolve against its own properties, which forward to
                // Algorithms.
                this.DataContext = this;
            }
            catch (Exception ex)
            {

                EventReport report = new EventReport("Caught Exception", EventType.Error, "Algorithms", ex.ToString());
                EventLogger.TheEventLog.Add(report);
            }
        }

        #region spinner callbacks
        private void serviceSelector_SelectionChanged(
    object sender,
    KVPair<string, object> newSelection)
        {
            // The key is either "DGPS" or "PPP". For example, picking PPP sets currentService to
            // Ultra.
            this.CurrentCategory = newSelection.Key;
        }
        #endregion spinner callbacks

        #region spinner load methods
        private void LoadSpinner()
        {
            ObservableCollection<KVPair<string, object>> chs =
                new ObservableCollection<KVPair<string, object>>();

            // Key and value are the same string; the selection handler only uses the key as the
            // new category.
            chs.Add(new KVPair<string, object>(
                ReadDOPMaskPage.cDGPS,
                ReadDOPMaskPage.cDGPS)
                );

            chs.Add(new KVPair<string, object>(
                ReadDOPMaskPage.cPPP,
                ReadDOPMaskPage.cPPP)
                );

            serviceSelector.LoadItems(chs, 0);
        }
        #endregion

        // callback - 
        protected void OnTick()
        {
            try
            {
                this.RaisePropertyChanged("CurrentCategory");

                this.RaisePropertyChanged("HDOPMask");
                this.RaisePropertyChanged("VDOPMask");
                this.RaisePropertyChanged("PDOPMask");

                this.RaisePropertyChanged("CanSetMasks");
            }
            catch (Exception ex)
            {

                // Unlike the load handler, this logs only the exception message under the "System"
                // source.
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(report);

            }
        }

        public void OnTick(object sender, EventArgs args)
        {
            OnTick();
        }

        private void edit_Click(object sender, RoutedEventArgs e)
        {
            // always grab the device window instance
            DeviceWindow w = (DeviceWindow)Window.GetWindow(this);

            // The dialog receives the service selected at the moment of the click.
            EditDOPsPage editDOPsPage = new EditDOPsPage(this.currentService);


            editDOPsPage.PageIndex = DeviceWindow.Navigator.CurrentIndex;

            // ShowDialog blocks until the dialog closes, so the OnTick after it shows edited
            // values immediately instead of waiting for the next timer tick.
            editDOPsPage.ShowDialog();

            OnTick();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // remove callback
            IXMETRA.Timer.UI.Remove(new EventHandler(OnTick));
        }

        #region PropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // With no handler attached, nothing is raised and the call does nothing.
            if (this.PropertyChanged != null)
                this.PropertyChanged(
                    this,
                    new PropertyChangedEventArgs(propertyName));
        }

        #endregion PropertyChanged Members

    }
}
