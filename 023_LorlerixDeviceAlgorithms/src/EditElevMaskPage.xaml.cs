/*
 * A window for viewing and changing a service's elevation mask, chosen from a wheel of
 * whole-degree values 0 to 90. The constructor reads the stored mask for the given service and
 * preselects it, falling back to 7 when the value is missing or not an integer. Only DGPS-category
 * services, meaning those whose enum name does not start with "ultra" or "apex", can submit a
 * change. Enter starts a 0.1 s UI timer. Each tick writes the chosen mask to the DGPS services
 * listed in FixServices, and once they all read back equal, it reloads the INI file, updates
 * CurrentMask and removes the timer. Unloading the window also removes the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for EditElevMaskPage.xaml
    /// </summary>
    public partial class EditElevMaskPage : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        private Algorithms algorithms;
        /// <summary>
        /// Starts as DGPS and is overwritten in the constructor from the service's category.
        /// </summary>
        private string currentCategory = cDGPS;
        /// <summary>
        /// Set by Enter_Click and read by each timer tick until every DGPS service matches it.
        /// </summary>
        private string newMask;
        private string selectedMask = "";
        private string currentMask = "";
        private PositionService currentService;
        private string currentServiceName;
        private const string cDGPS = "DGPS";
        private const string cPPP = "PPP";

        public EditElevMaskPage(PositionService service, string serviceName)
        {
            CurrentService = service; // Must be first initialise as others depend on it
            CurrentServiceName = serviceName;
            // For example, Apex3 gives "PPP" and a service whose name starts with neither prefix
            // gives "DGPS".
            CurrentCategory = IsDGPS(service) ? cDGPS : cPPP;
            
            InitializeComponent();
            
            algorithms = Algorithms.Instance;
            // Stays 0 when the stored value is null or not an integer.
            int mask = 0;
            string m = algorithms.GetElevationMask(currentService);
            // Only a parsed integer becomes CurrentMask and the wheel selection; otherwise the
            // wheel opens at 7.
            if(m != null && int.TryParse(m, out mask))
            {
                CurrentMask = m;
                elevmask.loadList(populateList(), mask);
            }
            else
                elevmask.loadList(populateList(), 7); // Default

            // Because mask stays 0 when parsing fails, SelectedMask then shows "0" while the wheel
            // sits at 7, and CurrentMask keeps its empty default.
            SelectedMask = mask.ToString();

            // The setters above raise notifications before any handler exists, which
            // RaisePropertyChanged's null check skips; bindings read the values once this is set.
            DataContext = this;
         
        }

        #region Properties

        public PositionService CurrentService
        {
            get { return currentService; }
            set 
            { 
                currentService = value;
                RaisePropertyChanged("CurrentService");
            }
        }

        public string CurrentServiceName
        {
            get { return currentServiceName; }
            set 
            {
                currentServiceName = value;
                RaisePropertyChanged("CurrentServiceName");
            }
        }
       
        public string CurrentCategory
        {
            get { return currentCategory; }
            set 
            {
                currentCategory = value;
                RaisePropertyChanged("CurrentCategory");
            }
        }

        public string CurrentMask 
        {
            get { return currentMask; }
            set 
            { 
                currentMask = value;
                RaisePropertyChanged("CurrentMask");
            }
        }

        public string SelectedMask 
        {
            get { return selectedMask; }
            set 
            {
                selectedMask = value;
                RaisePropertyChanged("SelectedMask");
            }
        }

        #endregion 


        /// <summary>
        /// Builds 91 items whose text is "0" to "90", so a wheel index equals its degree value. If
        /// an exception occurs, it is logged and null is returned.
        /// </summary>
        public ObservableCollection<TextWheelItem> populateList()
        {
            try
            {
                ObservableCollection<TextWheelItem> items = new ObservableCollection<TextWheelItem>();

                for (int i = 0; i <= 90; i++)
                    items.Add(new TextWheelItem(i.ToString()));

                return items;
            }
            catch (Exception e)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "Algorithms", e.ToString());
                EventLogger.TheEventLog.Add(report);
            }
            return null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefixes the XAML title with the page index and "-E: ".
            title.Content = this.PageIndex + "-E: " + title.Content;
            // PPP-category services can view their mask here but cannot submit a change.
            btnEnter.IsEnabled = IsDGPS(CurrentService);
        }

        /// <summary>
        /// Compares the lower-cased enum name, so "Apex3" becomes "apex3", matches the "apex"
        /// prefix and returns false.
        /// </summary>
        private bool IsDGPS(PositionService service)
        {
            string s = service.ToString().ToLower();
            return !s.StartsWith("ultra") && !s.StartsWith("apex");
        }

        protected void OnElevMaskTick()
        {
            try
            {
                //loop through all services and check the mask for DGPS services is same as the chosen value.
                bool allCorrect = true;
                // Covers every PositionService value except 0, but only those present in
                // FixServices are touched, and only DGPS ones are written.
                foreach (PositionService service in Enum.GetValues(typeof(PositionService)))
                {
                    if (service != 0)//remove unknown
                    {
                        if (Lorlerix.LD6.Infrastructure.AlgorithmsINI.FixServices.ContainsKey(service))
                        {
                            if (IsDGPS(service))
                            {
                                //set all diffential services
                                if (string.Compare(algorithms.GetElevationMask(service), newMask, true) != 0)//if different set
                                {
                                    // Each write is read straight back. A mismatch sets allCorrect
                                    // false and stops the loop, and the next tick, 0.1 s later,
                                    // tries again from the first service.
                                    algorithms.SetElevationMask(false, service, newMask.ToString());
                                    allCorrect = (string.Compare(algorithms.GetElevationMask(service), newMask, true) == 0);
                                }
                            }
                            if (!allCorrect)
                                break;
                        }
                    }
                }

                // A tick in which every DGPS service already matches, or was written and read back
                // equal, counts as success.
                if (allCorrect)//wait for all services to be set.
                {
                    System.Diagnostics.Trace.WriteLine("Request reload of ini file " + DateTime.Now.ToLongTimeString(), "Edit Elevation Masks");
                    //reload ini file since Initialise sets various parameters
                    algorithms.ReloadIniFile();
                    //update current mask and label
                    CurrentMask = newMask;
                    // The label's updating state, turned on in Enter_Click, is cleared only after
                    // success.
                    currentMaskLabel.IsUpdating = false;
                    // Removing the callback ends the retries; until this runs, the tick repeats
                    // every 0.1 s.
                    IXMETRA.Timer.UI.Remove(OnElevMaskTick);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and the timer is left in place, so the next tick tries
                // again.
                EventReport report = new EventReport("Caught Exception", EventType.Error, "Algorithms", e.ToString());
                EventLogger.TheEventLog.Add(report);
            }
        }

        /// <summary>
        /// The timer callback signature, which forwards to the parameterless tick.
        /// </summary>
        public void OnElevMaskTick(object sender, EventArgs args)
        {
            OnElevMaskTick();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window that hosts this page; any running timer is removed by the Unloaded
            // handler.
            Window.GetWindow(this).Close();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            // Disabling Enter stops a second press from registering another timer callback while
            // one is running.
            btnEnter.IsEnabled = false;

            TextWheelItem item = elevmask.SelectedItem;
            // The item's Name is the degree text, for example "15".
            newMask = item.Name;

            currentMaskLabel.IsUpdating = true;

            //wait for all services to be set.
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(0.1), OnElevMaskTick);
        }

        /// <summary>
        /// Enter is enabled only for a DGPS service whose selection differs from CurrentMask; when
        /// CurrentMask is empty, any selection qualifies.
        /// </summary>
        private void elevmask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedMask = elevmask.SelectedItem.Name;
            btnEnter.IsEnabled = IsDGPS(CurrentService) && SelectedMask != CurrentMask;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the retry timer if the window goes away before all services matched.
            IXMETRA.Timer.UI.Remove(OnElevMaskTick);
        }
    }
}
