/*
 * Runs the algorithms add-in as a single shared view, and most of its overridden members pass
 * straight through to the shared Algorithms object. The constructor records the first instance, so
 * Instance, Logger and LogEvent work only after one AddInUI exists, and any further construction
 * throws. OnInitialize reads host and devType to get the event log and service machine, binds
 * Algorithms to the host, and applies the host's RTCM message types when Algorithms has none. It
 * then reloads the INI file on success and subscribes to application mode changes. Property
 * changes raised by Algorithms are raised again on this view, and UTCTime is also copied to the
 * host.
 */
using System;
using System.AddIn;
using System.Collections.Generic;
using System.Windows;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using System.ComponentModel;
using System.Reflection;

namespace Lorlerix.Device.Algorithms 
{
    /// <summary>
    /// Interaction logic for AddInUI.xaml.
    /// </summary>
    [AddIn("Algorithms", Version = "1.0.0.0", Publisher = "Lorlerix", Description = "Entry Button")]
    public partial class AddInUI : AlgorithmsAddInView
    {
        /// <summary>
        /// Set by the constructor and never cleared in this class, so every construction after the
        /// first throws.
        /// </summary>
        private static AddInUI theAddin = null;
        /// <summary>
        /// Stays null until OnInitialize runs, and the forwarding overrides and properties below
        /// dereference it, so they depend on initialisation having happened.
        /// </summary>
        public Algorithms algorithms;
        private string title;
        /// <summary>
        /// Returned unchanged by Description.
        /// </summary>
        private string description = "Solutions";
        private string devType;
        /// <summary>
        /// Keeps -2 until something assigns Slot.
        /// </summary>
        private int slot = -2;
        /// <summary>
        /// Replaced in the constructor by the versions read from the executing assembly, and later
        /// read by the two version properties.
        /// </summary>
        private AssemblyVersions versions = new AssemblyVersions();
        /// <summary>
        /// Filled once in the constructor and returned by TheOutputList, so callers receive this
        /// same list object.
        /// </summary>
        private List<string> theOutputList;

        public AddInUI()
        {
            // Guards the singleton: a second AddInUI would otherwise overwrite theAddin and
            // redirect every static logging call.
            if (theAddin != null)
            {
                throw new InvalidOperationException("Currently unable to create multiple addin instances");
            }
            theAddin = this;

            InitializeComponent();

            // Title also becomes the log source in OnInitialize, so this is the name that appears
            // on logged events unless Title is set again first.
            this.Title = "Solutions";

            versions = GetAssemblyVersions(Assembly.GetExecutingAssembly(), "Lorlerix.Device.Algorithms");

            // Ten output names are added in this fixed order, and that order is what TheOutputList
            // exposes.
            if (theOutputList == null)
            {
                theOutputList = new List<string>();
                theOutputList.Add("GGA");
                theOutputList.Add("GGX");
                theOutputList.Add("GLL");
                theOutputList.Add("GSA");
                theOutputList.Add("GRS");
                theOutputList.Add("ZDA");
                theOutputList.Add("GSV");
                theOutputList.Add("GST");
                theOutputList.Add("RMC");
                theOutputList.Add("VTG");
            }
        }

        /// <summary>
        /// Throws rather than returning null, so static callers such as Logger and LogEvent fail
        /// loudly when no add-in exists.
        /// </summary>
        public static AddInUI Instance
        {
            get
            {
                if (theAddin == null)
                    throw new InvalidOperationException("No Addin has been instantiated");

                return theAddin;
            }
        }

        public static IEventLog Logger
        {
            get
            {
                return Instance.eventLog;
            }
        }

        /// <summary>
        /// Same as the three-argument overload, with an empty detail string.
        /// </summary>
        public static void LogEvent(string message, EventType eventType)
        {
            LogEvent(message, "", eventType);
        }

        /// <summary>
        /// Writes an event.
        /// </summary>
        public static void LogEvent(string message, string detail, EventType eventType)
        {
            // eventLog is only assigned in OnInitialize, so events logged before that point, or
            // when the host returned no log, are dropped without error.
            if (Instance.eventLog == null) return;

            var report = new EventReport(message, eventType, Instance.logSource, detail);
            Instance.eventLog.Add(report);
        }

        protected override void OnInitialize()
        {
            // The log is chosen by devType, so the value assigned through DevType before
            // initialisation decides which log receives this add-in's events.
            eventLog = host.GetEventLog(devType);

            this.logSource = Instance.Title;

            LogEvent("Initialising add-in", EventType.Info);
            
            try
            {
                algorithms = Algorithms.Instance;
                algorithms.SetHost(host);
                // initSuccess from Initialise only controls the INI reload when the RTCM branch
                // below does not run.
                bool initSuccess = algorithms.Initialise(host.GetServiceMachine(devType));
                algorithms.PropertyChanged += new PropertyChangedEventHandler(alg_PropertyChanged);

                // When Algorithms holds no RTCM types yet, the host's list is applied. The result
                // of that call replaces initSuccess, so the reload then depends on this step
                // succeeding.
                if (algorithms.RTCMMessageTypes.Count == 0)
                {
                    initSuccess = algorithms.SetRTCMMessageTypes(this.host.RTCMMessageTypes, false);
                }

                if (initSuccess)
                {
                    algorithms.ReloadIniFile();
                }

                // Subscribed inside the try block, so a failure earlier in initialisation leaves
                // mode changes unhandled.
                Settings.App.ModeChanged += new EventHandler<EventArgs>(App_ModeChanged);

                LogEvent("Initialisation successful", EventType.Info);
            }
            catch (Exception e)
            {
                // Any exception in the steps above is logged with its full text as detail, and
                // initialisation goes no further.
                LogEvent("Initialisation failed", e.ToString(), EventType.Error);
            }
        }

        /// <summary>
        /// Only entering QC mode does anything here; switching to any other mode leaves the
        /// external inputs as they are.
        /// </summary>
        private void App_ModeChanged(object sender, EventArgs e)
        {
            // disable external inputs for QC
            if (Lorlerix.LD6.Infrastructure.Settings.App.Mode == LD6Mode.QC)
            {
                LogEvent("Algorithms AddIn: Disabling external inputs for QC mode", EventType.Info);
                // External inputs 1 to 3 are disabled, with the restart flag false.
                algorithms.SetExternalInput(1, false, false);
                algorithms.SetExternalInput(2, false, false);
                algorithms.SetExternalInput(3, false, false);
            }
        }

        private void clickMeButton_Click(object sender, RoutedEventArgs args)
        {
            // Each click opens a new, separate window on the host.
            DeviceWindow pw = new DeviceWindow(host);
            pw.Show();
        }

        private void AlgorithmsAddInView_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void AlgorithmsAddInView_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        #region Event handling / updating

        /// <summary>
        /// Re-raises every Algorithms property change under the same name, so bindings on this view
        /// follow the shared object.
        /// </summary>
        void alg_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // pass up the stack
            if (e.PropertyName == "UTCTime")
            {
                // The host's UTCTime is only refreshed when Algorithms reports a UTCTime change.
                host.UTCTime = algorithms.UTCTime;
            }

            this.RaisePropertyChanged(e.PropertyName);
        }

        #endregion 

        #region AlgorithmsAddInView overrides

        /// <summary>
        /// Opens the same window as the button handler, a new one on each call.
        /// </summary>
        public override void OpenWindow()
        {
            DeviceWindow pw = new DeviceWindow(host);
            pw.Show();
        }

        public override void SendCommissioningScript(bool fullReset)
        {
        }

        public override void GenerateCurrentConfigurationScript()
        {
        }

        public override void RemoveCurrentConfigurationScript()
        {
        }

        public override ILoggerSet GetDataLogger()
        {
            return null;
        }

        // external inputs for algorithms
        public override void SetExternalInput(int number, bool enable, bool restartAlgorithms)
        {
            // The number, the enable flag and the restart flag are passed through unchanged.
            algorithms.SetExternalInput(number, enable, restartAlgorithms);
        }

        public override List<string> GetOutput(int number)
        {
            return algorithms.GetOutput(number);
        }

        public override string GetAlgorithmsOutput(int number)
        {
            return algorithms.GetAlgorithmsOutput(number);
        }

        public override void SetRTCMMessageTypes(List<int> rtcmMessageTypes)
        {
            algorithms.SetRTCMMessageTypes(rtcmMessageTypes);
        }

        /// <summary>
        /// Returns the list built in the constructor, not a copy.
        /// </summary>
        public override List<string> TheOutputList
        {
            get { return theOutputList; }
        }

        #endregion 

        #region Properties

        public string EnabledServices
        {
            // Computed by Algorithms on each read; this class raises no change notification for
            // it.
            get { return algorithms.GetEnableState(); }
        }

        public override PositionMode PositionMode
        {
            get { return algorithms.PositionMode; }
        }

        public override PositionService PrimaryService
        {
            get { return algorithms.PrimaryService; }
        }

        public override string PrimaryServiceDescription
        {
            get { return algorithms.PrimaryServiceDescription; }
        }

        public override string Title
        {
            get { return title; }
            set
            {
                title = value;
            }
        }

        public override string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Both version properties read fields filled once in the constructor.
        /// </summary>
        public override Version LorlerixAddinVersion
        {
            get { return versions.addin; }
        }

        public override Version LorlerixControllerVersion
        {
            get { return versions.controller; }
        }

        public override string Type
        {
            get { return "AlgorithmItem"; }
        }

        public override string Manufacturer
        {
            get { return "Lorlerix"; }
        }

        public override string Model
        {
            get { return "Not Applicable"; }
        }

        public override int Slot
        {
            get { return slot; }
            set { slot = value; }
        }

        public override string DevType
        {
            get { return devType; }
            set { devType = value; }
        }

        public override IModuleInformation ModuleInfo
        {
            get { return null; }
        }

        /// <summary>
        /// Read live from Algorithms; changes reach bindings through alg_PropertyChanged.
        /// </summary>
        public override DateTime UTCTime
        {
            get { return algorithms.UTCTime; }
        }

        public override bool HasHF
        {
            get { return algorithms.HasHF; }
        }

        public override bool HasIniFile
        {
            get { return algorithms.HasIniFile(); }
        }

        #endregion 
       
    }
}
