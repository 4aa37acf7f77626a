using System;
using IXMETRA;
using IXMETRA.Coord;
using Lorlerix.API;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using Lorlerix.Utils;
using Lorlerix.API.Device;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.APISupport;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.SolviTix;
using Lorlerix.LD6.Infrastructure;
using System.AddIn;
using System.Windows;


namespace Lorlerix.DeviceAddin.SolviTix
{
    /// <summary>
    /// AddIn user control to create the HF/MF application GUI in VDS
    /// </summary>
    [AddIn("Norvevo HF/MF", Version = "1.0.0.0", Publisher = "Lorlerix", Description = "Entry Button")]
    public partial class AddInUI : DeviceAddInView
    {
        #region Privates

        /// <summary>
        /// Set by the constructor and never cleared, so a second AddInUI in the same process always
        /// throws, even after the first one is unloaded.
        /// </summary>
        private static AddInUI theAddin = null;
        private string standardTitle = "";
        private string title = "";
        private string activeType = "???";
        private string devType = null;
        private int slot = 0;

        private static StdStationDatabase db = new StdStationDatabase();

        private string description = "";

        private RemoteHFMF norvevo = null;

        private RemoteHFMFStatusMonitor monitor = null;

        private IXMETRA.Coord.Geog lastPosition = new Geog();

        private AssemblySettings settings = new AssemblySettings();

        private AssemblyVersions versions = new AssemblyVersions();

        #endregion

        static AddInUI()
        {
            db = new StdStationDatabase();
        }

        /// <summary>
        /// Constructs a new viewmodel, and empty labels
        /// </summary>
        public AddInUI()
        {
            // Pages and static members reach the add-in through Instance, so only one instance may
            // exist at a time.
            if (theAddin != null)
            {
                throw new InvalidOperationException("Currently unable to create multiple addin instances");
            }
            theAddin = this;

            InitializeComponent();
            // Subscribed for the lifetime of the instance; nothing here unsubscribes it.
            Settings.App.ModeChanged += LD6Mode_ModeChanged;

            monitor = new RemoteHFMFStatusMonitor();
            //Get versions so we can store it with any settings we save
            versions = GetAssemblyVersions(System.Reflection.Assembly.GetExecutingAssembly(),
                "Lorlerix.Device.SolviTix");

            standardTitle = "HF/MF";
            Title = standardTitle;
            this.DataContext = this;

            // Set the font size for the nav button label, since text does not autoscale in IE. ref.17574
            MillimeterToPixelConverter converter = new MillimeterToPixelConverter();
            // The converter turns 3.5 mm into a device pixel size, so the nav button label keeps a
            // fixed physical height.
            double pixels = (double)converter.Convert(3.5, typeof(double), new object(), System.Globalization.CultureInfo.CurrentUICulture);
            this.Button.FontSize = pixels;

            OldBias = null;
        }

        private void LD6Mode_ModeChanged(object sender, EventArgs e)
        {
            // When the receiver enters Application mode while the module is in MF AUTODIST, the
            // module is switched to HF. Any other mode is left unchanged.
            if (LD6.Infrastructure.Settings.App.Mode == LD6Mode.Application &&
                norvevo != null && norvevo.OperatingMode == "MF AUTODIST")
            {
                //changed to HF 
                norvevo.OperatingMode = "HF";
            }
        }

        ///// <summary>
        ///// Returns the active controller instance
        ///// </summary>
        public ICorrectionDeviceConfig Norvevo
        {
            get
            {
                // Null until StartController runs in OnInitialize. Pages that read this in their
                // field initialisers must not be created before then.
                return norvevo;
            }
        }

        /// <summary>
        /// Returns the single instance created by the add-in framework
        /// </summary>
        public static AddInUI Instance
        {
            get
            {
                // Callers that run before the framework constructs the add-in fail here rather
                // than getting a null reference.
                if (theAddin == null) { throw new InvalidOperationException("No Addin has been instantiated"); }
                return theAddin;
            }
        }
        /// <summary>
        /// Generic event logger.  Writes the event to the event log instance constructed to recieve messages from this device
        /// </summary>
        /// <param name="message"></param>
        /// <param name="eventType"></param>
        public static void LogEvent(string message, EventType eventType)
        {
            LogEvent(message, "", eventType);
        }

        /// <summary>
        /// Generic event logger.  Writes the event to the event log instance constructed to recieve messages from this device
        /// </summary>
        /// <param name="message"></param>
        /// <param name="eventType"></param>
        public static void LogEvent(string message, string detail, EventType eventType)
        {
            // eventLog is only assigned in OnInitialize, so messages logged before then are
            // dropped silently.
            if (Instance.eventLog == null) { return; }
            EventReport report = new EventReport(message, eventType, Instance.logSource, detail);
            Instance.eventLog.Add(report);
        }

        public static StdStationDatabase DB
        {
            get { return db; }
        }

        public RemoteHFMFStatusMonitor StatusMonitors
        {
            get { return monitor; }
        }

        private void DeviceAddInView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pairs with the unsubscribe in Unloaded, so a view that loads more than once does not
            // add duplicate handlers.
            monitor.StatusChange += monitor_StatusChange;
            if (norvevo != null)
            {
                norvevo.OperatingModeChanged -= norvevo_OperatingModeChanged;
                norvevo.OperatingModeChanged += norvevo_OperatingModeChanged;
                norvevo.Initialised -= ProxyInitialised;
                norvevo.Initialised += ProxyInitialised;
            }
        }

        private void DeviceAddInView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            monitor.StatusChange -= monitor_StatusChange;
            // norvevo stays null if initialisation failed before StartController.
            if (norvevo != null)
            {
                norvevo.OperatingModeChanged -= norvevo_OperatingModeChanged;
                norvevo.Initialised -= ProxyInitialised;
            }
        }

        ///// <summary>
        ///// Starts the ixmetra cycling and starts the communications timeout detection instance
        ///// </summary>
        private void StartController()
        {
            // The service port carries the remote control link. The status monitors later use the
            // CONFIG and DATA1 ports of the same host.
            string target = host.GetHost(moduleControl.Type);
            int port = host.GetPort(moduleControl.Type, "SERVICE");

            // Handlers are attached before anything else, so the first Initialised and mode change
            // after connection are not missed.
            norvevo = new RemoteHFMF(IXMETRA.Timer.UI, target, port);
            norvevo.OperatingModeChanged += norvevo_OperatingModeChanged;
            norvevo.Initialised += ProxyInitialised;

            // The 100 ms UI timer drives the status monitors' cycle. It is never cancelled here.
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromMilliseconds(100), Cycle);
            norvevo.DisplayNameChanged += norvevo_ModuleInformationChanged;
            norvevo.FirmwareVersionChanged += norvevo_ModuleInformationChanged;
            // Set after the handlers are attached, so any events caused by assigning the slot
            // reach them.
            norvevo.Slot = Slot;
        }

        private void norvevo_ModuleInformationChanged()
        {
            //mustn't do this until both values have been received

            if (!String.IsNullOrEmpty(norvevo.DisplayName) && !String.IsNullOrEmpty(norvevo.FirmwareVersion))
            {
                //stop further messages
                norvevo.DisplayNameChanged -= norvevo_ModuleInformationChanged;
                // Unsubscribing both handlers makes the module information be reported only once,
                // the first time both values are non-empty.
                norvevo.FirmwareVersionChanged -= norvevo_ModuleInformationChanged;

                //LD-5565 Add trace for conversion to API2.X (changed from LogEvent to EventReport)
                EventReport e = new EventReport("HFMF Addin", EventType.Information, String.Format("CardName {0}, FirmwareVersion {1}", norvevo.DisplayName.Trim(), norvevo.FirmwareVersion.Trim()));
                EventLogger.TheEventLog.Add(e);
                // Tells the base view that module information is ready. Before this point either
                // value may still be empty.
                base.ModuleInformationChangeReported();
            }
        }

        private void ConfigureStatusMonitors()
        {
            // Each threshold falls back to its default when the setting is missing or not a
            // number. For the third band, for example, ctrlError 30 gives thresholds 30, 30 and
            // 300.
            double ctrlError = ParseDouble(settings.Read("ctrlError", "30"), 30);
            monitor.ControlMonitor.Thresholds = new Thresholds(ctrlError, ctrlError, 10 * ctrlError);
            double rtcmWarn = ParseDouble(settings.Read("rtcmWarning", "60"), 60);
            double rtcmErr = ParseDouble(settings.Read("rtcmError", "90"), 90);
            // The third threshold is always ten times the error level. For example, rtcmError 90
            // gives 900.
            monitor.DataMonitor.Thresholds = new Thresholds(rtcmWarn, rtcmErr, 10 * rtcmErr);
            monitor.DataMonitor.StatusName = "RTCM";
            double ggaWarn = ParseDouble(settings.Read("ggaWarning", "5"), 5);
            double ggaErr = ParseDouble(settings.Read("ggaError", "10"), 10);
            monitor.GGAMonitor.Thresholds = new Thresholds(ggaWarn, ggaErr, 10 * ggaErr);
            monitor.StatusName = logSource;
            monitor.Logger = eventLog;
        }

        private double ParseDouble(string input, double defaultValue)
        {
            double value;
            // Uses the current culture, so a value such as "2.5" may fail to parse under a
            // comma-decimal locale and fall back to the default.
            if (double.TryParse(input, out value))
            {
                return value;
            }

            return defaultValue;
        }

        ///// <summary>
        ///// Ixmetra 100 ms cycling
        ///// </summary>
        ///// <param name="sender"></param>
        ///// <param name="args"></param>
        private void Cycle(object sender, EventArgs args)
        {
            // Exceptions are logged and swallowed so that one bad cycle does not stop the
            // repeating timer.
            try
            {
                monitor.Cycle();
            }
            catch (Exception e)
            {
                LogEvent("Caught exception", e.Message, EventType.Error);
            }
        }

        public override string Description
        {
            get { return description; }
        }

        public override Version LorlerixAddinVersion
        {
            get { return versions.addin; }
        }
        public override Version LorlerixControllerVersion
        {
            get { return versions.controller; }
        }
        internal bool? OldBias
        {
            get;
            set;
        }
        protected override void OnInitialize()
        {
            eventLog = host.GetEventLog(moduleControl.Type);

            // Must be set before ConfigureStatusMonitors, which copies it into monitor.StatusName.
            logSource = "HF HF/MF";

            //allows us to look at settings that have changed and check for a new cfg file and then use it
            LogEvent("Initialising add-in", EventType.Information);
            try
            {
                // Any failure from here on is logged as a whole. Later steps are skipped and
                // norvevo may stay null.
                string path = FindAddinConfig();
                settings = new AssemblySettings(path);

                //Read in all of the AddinSettings that has been defined to help with checking that what we are getting is what we expect
                LogSettings();

                // Set before StartController and RequestPosition, so position updates find the
                // stations file path in place.
                db.StationsPath = host.CommonPath + "\\stations.dat";
                System.Diagnostics.Trace.WriteLine("NORVEVO CFG: reading stations from " + db.StationsPath);

                StartController();
                host.RequestPosition(slot);
                LogEvent("Initialisation successful", EventType.Information);
            }
            catch (Exception ex)
            {
                LogEvent("Initialisation failed", ex.ToString(), EventType.Error);
            }
        }

        //Simple function to help display the settings in the log
        void LogSettings()
        {
            foreach (string setting in settings.Settings)
            {
                // The C2 and C3 access code values are masked in the log; all other settings are
                // logged as stored.
                string value = (setting == "C2" || setting == "C3") ? "****" : settings[setting];
                LogEvent("Found add-in setting", setting + " = " + value, EventType.Information);
            }
        }

        public override string Manufacturer
        {
            get { return "Norvevo"; }
        }

        public override string Model
        {
            get { return DeviceModel.LD500.ToString(); }
        }

        ///// <summary>
        ///// Device window 
        ///// </summary>
        public override void OpenWindow()
        {
            DeviceWindow first = new DeviceWindow(host);
            first.Show();
        }

        ///// <summary>
        ///// Device initiation in 'normal operation'
        ///// </summary>
        ///// <param name="fullReset"></param>
        public override void SendCommissioningScript(bool fullReset)
        {
            // Both commissioning and card initialisation put the module into MF AUTODIST. That
            // change fires OperatingModeChanged, which saves it.
            norvevo.OperatingMode = "MF AUTODIST";
        }

        public override void SendOperatingModeScript(bool fullReset, string mode)
        {
        }

        ///// <summary>
        ///// Device initiation in bootstrap
        ///// </summary>
        ///// <param name="fullReset"></param>
        public override void SendCardInitialisationScript(bool fullReset)
        {
            norvevo.OperatingMode = "MF AUTODIST";
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <returns></returns>
        public override Lorlerix.API.Logging.ILoggerSet GetDataLogger()
        {
            return null;
        }

        private void monitor_StatusChange(IStatusMonitor monitor)
        {
            RaisePropertyChanged("DeviceState");
        }

        private void ProxyInitialised(object sender, EventArgs args)
        {
            // MF AUTODIST is the mode used when no mode has been saved yet.
            string storedMode = settings.Read("OperatingMode", "MF AUTODIST");

            // The current module mode is saved first, so the settings hold a value even if the
            // stored and actual modes already match and no change event fires.
            norvevo_OperatingModeChanged(); //for first run, it won't necessarily be changed, but we want to do this

            if (storedMode != norvevo.OperatingMode)
            {
                //this will cause the change event to get fired, causing all dependent bits to be initialsed
                norvevo.OperatingMode = storedMode;
            }
            ConfigureStatusMonitors();
            // The link monitors start 30 seconds after initialisation, presumably to give the
            // connection time to settle before timeouts are judged.
            IXMETRA.Timer.Current.SetToFireAfter(StartStatusMonitors, TimeSpan.FromSeconds(30));
        }

        private void StartStatusMonitors(object sender, EventArgs args)
        {
            StdConnectivity device = new StdConnectivity();
            device.Host = host.GetHost(moduleControl.Type);
            device.ConfigPort = host.GetPort(moduleControl.Type, "CONFIG");
            device.PrimaryDataPort = host.GetPort(moduleControl.Type, "DATA1");

            // The position feed can come from another module type. RTMFVC and port name GGA are
            // the defaults.
            string ggaModuleType = settings.Read("GGAHost", "RTMFVC");

            string gpsServer = host.GetHost(ggaModuleType);
            int gpsPort = host.GetPort(ggaModuleType, settings.Read("GGAPort", "GGA"));
            System.Diagnostics.Trace.WriteLine("NORVEVO CFG: gga port " + gpsPort.ToString());
            monitor.StartAll(norvevo, device, gpsServer, gpsPort);
        }

        #region ViewModel Bits

        ///// <summary>
        ///// Slot position in LD5/6 receiver
        ///// </summary>
        public override int Slot
        {
            get { return slot; }
            set { slot = value; }
        }

        ///// <summary>
        ///// MF, HF or automatic.  Not used.
        ///// </summary>
        public override string DevType
        {
            set { devType = value;}
            get { return devType; }
        }

        public override string CommissioningScriptPath
        {
            get { return FindCommissioningScript(); }
        }

        public override string OperatingModeScriptPath
        {
            get { return FindOperatingModeScript(); }
        }

        /// <summary>
        /// Module information
        /// </summary>
        /// <returns></returns>
        public override IModuleInformation ModuleInfo
        {
            get { return Norvevo; }
        }

        ///// <summary>
        ///// Device UI title. Set externally by AddIn (on thread with access to UI.)
        ///// </summary>
        public override string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");

                // Re-apply font size of nav button after changing the title, since format does to button adjusts.  ref.17574
                MillimeterToPixelConverter converter = new MillimeterToPixelConverter();
                double pixels = (double)converter.Convert(3.5, typeof(double), new object(), System.Globalization.CultureInfo.CurrentUICulture);
                this.Button.FontSize = pixels;
            }
        }
        /// <summary>
        /// Device link, not implemented.
        /// </summary>
        public override string Type
        {
            get { return "DeviceItem"; }
        }

        /// <summary>
        /// Position update for stations database 
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        public override void NewPosition(double latitude, double longitude)
        {
            // Altitude is fixed at 0 because only horizontal distance matters for station ranking.
            Geog receiverPosition = new Geog(new IXMETRA.Coord.Latitude(new Angle(new Degree(latitude))), new Longitude(new Angle(new Degree(longitude))), 0.0);

            //update if the new position is sufficiently far away from the last one used
            if (receiverPosition.ApproxKM(lastPosition) > 0.1)
            {
                foreach (string stationType in db.StationTypes)
                {
                    StdStationInfo collection = db.GetCollection(stationType);
                    collection.UpdatePosition(receiverPosition);
                    // Inside the loop, so if there are no station types lastPosition never moves
                    // and every later fix is compared against the original position.
                    lastPosition = receiverPosition;
                }
            }
        }

        public ErrorLevelMode DeviceState
        {
            get
            {
                // In demo mode the link state is reported as Disabled whatever the monitors say.
                if (LD6.Infrastructure.Settings.App.DemoMode == true)
                {
                    return ErrorLevelMode.Disabled;
                }
                else
                {
                    return monitor.ErrorLevel;
                }
            }
        }

        private void norvevo_OperatingModeChanged()
        {
            // Saved on every mode change, so the next ProxyInitialised restores this mode.
            settings["OperatingMode"] = norvevo.OperatingMode;
            settings.Save();
        }

        /// <summary>
        /// Updates the access codes, used when IBSS sends a C2/C3, but the device
        /// is actually running HF/MF normal operations!
        /// </summary>
        /// <param name="c2"></param>
        /// <param name="c3"></param>
        public void UpdateAccessCodes(string c2, string c3)
        {
            // Both codes are saved in plain form in the settings file. Only LogSettings masks
            // them.
            settings["C2"] = c2;
            settings["C3"] = c3;
            settings.Save();
        }

        #endregion

        private void clickMeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenWindow();
        }



    }



}
