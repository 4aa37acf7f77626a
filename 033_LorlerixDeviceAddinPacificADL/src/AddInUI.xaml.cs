/*
 * Drives a single remote ADL correction device through a RemoteADLProxy and shows its state on a
 * navigation button. OnInitialize gets the event log and the settings file, then StartController
 * creates the proxy, has the UI timer call Cycle every 100 ms, and waits for the display name and
 * firmware version. When the proxy raises Initialised, the monitor thresholds are read from
 * settings, the monitors start 30 seconds later, and a commissioning script runs if one is
 * pending. The commissioner field is shared state: while it is set, AddinIsActive is false and
 * DeviceState is Error outside demo mode, until OnCommissioningComplete clears it.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Reflection;
using System.IO.Ports;

using System.AddIn;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using IXMETRA;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.PacificADL;

namespace Lorlerix.DeviceAddin.PacificADL
{
    [AddIn("Pacific Crest ADL", Version = "1.0.0.0", Publisher = "Lorlerix", Description = "Entry Button")]
    public partial class AddInUI : DeviceAddInView
    {
        // For some reason, the ADL channel indices start at 1
        public const int FIRST_USER_CHANNEL = 1;

        /// <summary>
        /// Holds the one allowed instance. The constructor throws if it is already set, and
        /// Instance throws if it is not. The static LogEvent helpers reach the event log through
        /// it.
        /// </summary>
        static AddInUI theAddin;

        /// <summary>
        /// SendCommissioningScript passes this to the timer as the wait before it starts the
        /// script, once the device is initialised.
        /// </summary>
        protected override int DelayAfterPowerOn
        {
            get
            {
                return 20000;
            }
        }

        private string standardTitle = "";
        private string title = "";
        private string description = "";
        string devType;
        int slot;

        /// <summary>
        /// Set only by padl_Initialised. SendCommissioningScript schedules the script itself only
        /// when this is true. Before that, padl_Initialised starts any prepared script.
        /// </summary>
        bool isInitialised = false;

        private AssemblySettings settings = new AssemblySettings();
        private AssemblyVersions versions = new AssemblyVersions();

        /// <summary>
        /// Assigned in StartController. It is null until OnInitialize has got that far without an
        /// exception.
        /// </summary>
        private RemoteADLProxy padl;
        /// <summary>
        /// Non-null from PrepareCommissioner until OnCommissioningComplete. AddinIsActive and
        /// DeviceState are derived from it.
        /// </summary>
        private ICommissioner commissioner;

        RemotePCADLStatusMonitor monitor;

        public AddInUI()
        {
            if (theAddin != null)
            {
                throw new System.InvalidOperationException("Currently unable to create multiple addin instances");
            }

            theAddin = this;
            monitor = new RemotePCADLStatusMonitor();

            InitializeComponent();
            // Fills the version pair returned by LorlerixAddinVersion and
            // LorlerixControllerVersion.
            versions = this.GetAssemblyVersions(Assembly.GetExecutingAssembly(), "Lorlerix.Device.PacificADL");

            standardTitle = "UHF";
            this.Title = standardTitle;
            // The DataContext is the add-in itself, so XAML bindings to Title, DeviceState and
            // AddinIsActive resolve against the properties below.
            this.DataContext = this;

            // Converts 3.5 mm to a pixel size so the button text keeps its physical size. The
            // Title setter repeats this calculation.
            var conv = new MillimeterToPixelConverter();
            var fontSize = (double) conv.Convert(3.5, typeof(double), new object(), System.Globalization.CultureInfo.CurrentUICulture);
            this.Button.FontSize = fontSize;

            OldBias = null;
        }

        private void DeviceAddInView_Loaded(object sender, RoutedEventArgs e)
        {
            // Listens only while the view is loaded, so status changes refresh the DeviceState
            // binding. Unloaded removes the handler with an equal delegate (same target and
            // method), so removal works.
            monitor.StatusChange += new MonitorChangeHandler(monitor_StatusChange);
        }

        private void DeviceAddInView_Unloaded(object sender, RoutedEventArgs e)
        {
            monitor.StatusChange -= new MonitorChangeHandler(monitor_StatusChange);
        }

        public static AddInUI Instance
        {
            get
            {
                if (theAddin == null)
                    throw new System.InvalidOperationException("No Addin has been instantiated");

                return theAddin;
            }
        }

        public static void LogEvent(string message, EventType eventType)
        {
            LogEvent(message, "", eventType);
        }

        /// <summary>
        /// Reports are dropped quietly until OnInitialize has assigned eventLog. Instance throws if
        /// no add-in has been constructed.
        /// </summary>
        public static void LogEvent(string message, string detail, EventType eventType)
        {
            if (Instance.eventLog == null)
            {
                return;
            }

            var report = new EventReport(message, eventType, Instance.logSource, detail);
            Instance.eventLog.Add(report);
        }

        public ICorrectionDeviceConfig CorrectionDevice
        {
            get
            {
                return this.padl;
            }
        }

        public IUHFDataLinkConfig UHFLink
        {
            get
            {
                return this.padl.DataLink;
            }
        }

        public RemotePCADLStatusMonitor StatusMonitors
        {
            get
            {
                return this.monitor;
            }
        }

        // Only done once on discovery
        private void StartController()
        {
            // Start the core
            var pcadlHost = this.host.GetHost(this.moduleControl.Type);
            // The host and the "SERVICE" control port come from the host configuration for this
            // module type.
            var pcadlControlPort = this.host.GetPort(this.moduleControl.Type, "SERVICE");

            this.padl = new RemoteADLProxy(Timer.UI, pcadlHost, pcadlControlPort);
            this.padl.Initialised += new EventHandler(padl_Initialised);

            // This repeating 100 ms tick drives monitor.Cycle on the UI timer for the life of the
            // add-in.
            Timer.UI.FireEvery(TimeSpan.FromMilliseconds(100), this.Cycle);

            this.padl.DisplayNameChanged += new DataUpdateHandler(padl_ModuleInformationChanged);
            this.padl.FirmwareVersionChanged += new DataUpdateHandler(padl_ModuleInformationChanged);

            this.padl.Slot = this.Slot;
        }

        // Event handler
        private void padl_ModuleInformationChanged()
        {
            // Both values must be non-empty, and they may arrive in either order. The handler then
            // unsubscribes from both events, so the card name is logged and reported to the base
            // class once.
            if (   (!string.IsNullOrEmpty(this.padl.DisplayName))
                && (!string.IsNullOrEmpty(this.padl.FirmwareVersion)))
            {
                this.padl.DisplayNameChanged -= new DataUpdateHandler(padl_ModuleInformationChanged);
                this.padl.FirmwareVersionChanged -= new DataUpdateHandler(padl_ModuleInformationChanged);

                var eventLogReport = new EventReport("ADL Addin", EventType.Message, string.Format("CardName {0}, FirmwareVersion {1}",
                    this.padl.DisplayName.Trim(), this.padl.FirmwareVersion.Trim()));
                EventLogger.TheEventLog.Add(eventLogReport);

                base.ModuleInformationChangeReported();
            }
        }

        private void ConfigureStatusMonitors()
        {
            // Warn if ADL error, as this means no link will be acquired
            var errorThreshold = ParseDouble(settings.Read("ctrlError", "30"), 30.0);
            // With the default "30" this gives Thresholds(30, 30, 300). The third value is always
            // ten times the error threshold.
            monitor.DebugMonitor.Thresholds = new Thresholds(errorThreshold, errorThreshold, 10.0 * errorThreshold);

            var rtcmWarning = ParseDouble(settings.Read("rtcmWarning", "60"), 60.0);
            var rtcmError = ParseDouble(settings.Read("rtcmError", "90"), 90.0);
            // With the defaults 60 and 90 this gives Thresholds(60, 90, 900).
            monitor.DataMonitor.Thresholds = new Thresholds(rtcmWarning, rtcmError, 10.0 * rtcmError);
            monitor.DataMonitor.StatusName = "RTCM";

            // Relies on logSource and eventLog having been set in OnInitialize. That order holds
            // because the proxy, and so its Initialised event, is only created after them.
            monitor.StatusName = logSource;
            monitor.Logger = eventLog;
        }

        /// <summary>
        /// Timer callback, fired 30 seconds after initialisation. It connects the monitors to the
        /// proxy and to the host's config, data1 and data2 ports for this module type.
        /// </summary>
        private void StartStatusMonitors(object sender, EventArgs args)
        {
            var connectivity = new Lorlerix.API.Device.StdConnectivity();
            connectivity.Host = this.host.GetHost(this.moduleControl.Type);
            connectivity.ConfigPort = this.host.GetPort(this.moduleControl.Type, "config");
            connectivity.PrimaryDataPort = this.host.GetPort(this.moduleControl.Type, "data1");
            connectivity.SecondaryDataPort = this.host.GetPort(this.moduleControl.Type, "data2");

            monitor.StartAll(this.padl, connectivity);
        }

        // Event handler
        private void padl_Initialised(object sender, EventArgs e)
        {
            isInitialised = true;

            ConfigureStatusMonitors();

            // Wait some time before trying to connect the RTK monitoring - we may be running
            // a commissioning script that will reset the module
            Timer.Current.SetToFireAfter(StartStatusMonitors, TimeSpan.FromSeconds(30));

            // A script prepared before initialisation runs here straight away, without the
            // DelayAfterPowerOn wait used by SendCommissioningScript.
            if (commissioner != null)
                DelayedSendCommissioningStart(this, EventArgs.Empty);
        }

        private double ParseDouble(string input, double defaultValue)
        {
            double.TryParse(input, out defaultValue);
            return defaultValue;
        }

        private void Cycle(object sender, EventArgs args)
        {
            try
            {
                // An exception from a monitor cycle is logged as an error and does not leave the
                // timer callback.
                monitor.Cycle();
            }
            catch (Exception e)
            {
                LogEvent("Caught exception", e.Message, EventType.Error);
            }
        }

        public override string Description
        {
            get
            {
                return this.description;
            }
        }

        public override Version LorlerixAddinVersion
        {
            get
            {
                return this.versions.addin;
            }
        }
        public override Version LorlerixControllerVersion
        {
            get
            {
                return this.versions.controller;
            }
        }

        internal bool? OldBias { get; set; }

        /// <summary>
        /// eventLog must be set first so LogEvent can record the steps. The settings are loaded
        /// before StartController because ConfigureStatusMonitors reads them later. Any exception
        /// is logged, and the add-in stays without a proxy.
        /// </summary>
        protected override void OnInitialize()
        {
            this.eventLog = this.host.GetEventLog(this.moduleControl.Type);
            this.logSource = "UHF ADL";

            LogEvent("Initialising add-in", EventType.Message);

            try
            {
                var configPath = FindAddinConfig();
                this.settings = new AssemblySettings(configPath);

                LogSettings();

                StartController();
                LogEvent("Initialisation successful", EventType.Message);
            }
            catch (Exception e)
            {
                LogEvent("Initialisation failed", e.Message, EventType.Error);
            }
        }

        private void LogSettings()
        {
            // Logs each key and its value as a separate message.
            foreach (var key in settings.Settings)
            {
                LogEvent("Found add-in setting", key + " = " + settings[key], EventType.Message);
            }
        }

        public override string Manufacturer
        {
            get
            {
                return "Pacific Crest";
            }
        }

        public override string Model
        {
            get
            {
                // The enum member's name is used as the model string.
                return DeviceModel.CPCADL2M.ToString();
            }
        }

        public override void OpenWindow()
        {
            DeviceWindow win = new DeviceWindow(host);
            win.Show();
        }

        /// <summary>
        /// Returns null when no script file exists, and leaves commissioner unchanged. Otherwise it
        /// takes the proxy's commissioner once and subscribes to it. Repeat calls reuse that
        /// commissioner, so the handlers are not attached twice. Setting the field makes
        /// AddinIsActive false.
        /// </summary>
        public ICommissioner PrepareCommissioner()
        {
            var scriptPath = FindBackupOrCommissioningScript();

            if (!File.Exists(scriptPath))
            {
                return null;
            }

            if (this.commissioner == null)
            {
                this.commissioner = this.padl.Commissioner;
                this.commissioner.ScriptProgress += new CommissioningProgressHandler(OnScriptProgress);
                this.commissioner.CommissioningComplete += new EventHandler(OnCommissioningComplete);
            }

            return this.commissioner;
        }

        public override void SendCommissioningScript(bool fullReset)
        {
            PrepareCommissioner();

            // When not yet initialised, nothing is scheduled here. padl_Initialised starts the
            // prepared script instead.
            if (isInitialised)
            {
                IXMETRA.Timer.Current.SetToFireAfter(DelayedSendCommissioningStart, this.DelayAfterPowerOn);
                SplashScreenForm.AsyncUpdateLabel("UHF card initialising after power-cycle");
            }
        }

        private void DelayedSendCommissioningStart(object sender, EventArgs args)
        {
            // The script path is looked up again at fire time, so a file removed during the delay
            // leads to the warning below.
            var script = FindBackupOrCommissioningScript();
            if (File.Exists(script))
            {
                LogEvent("Found commissioning script", script, EventType.Message);

                this.Title = string.Format("{0}\nConfig...", standardTitle);

                try
                {
                    // Any exception starting the script is logged, and the script is stopped.
                    this.commissioner.RunScript(script);
                }
                catch (Exception e2)
                {
                    LogEvent("Commissioning failure", "Exception starting script: " + e2.Message, EventType.Error);
                    if (this.commissioner != null) this.commissioner.StopScript();
                }
            }
            else
            {
                LogEvent("Commissioning failure", "No commissioning script located: " + script, EventType.Warning);
            }

            // Raised here so bindings pick up the change in commissioner that the script start may
            // follow.
            base.RaisePropertyChanged("DeviceState");
            base.RaisePropertyChanged("AddinIsActive");
        }

        private void OnCommissioningComplete(object sender, EventArgs args)
        {
            // Example: OriginalCommandCount 20 and ExecutedCommandCount 17 log "3 commands not
            // processed" and show the modal "3 of 20 commands not processed".
            if (commissioner.ExecutedCommandCount != commissioner.OriginalCommandCount)
            {
                var numFailed = commissioner.OriginalCommandCount - commissioner.ExecutedCommandCount;
                LogEvent("Commissioning failure", numFailed.ToString() + " commands not processed", EventType.Warning);

                var dlg = DialogPage.ConfirmWindow("Commissioning failure",
                    string.Format("{0} of {1} commands not processed", numFailed, commissioner.OriginalCommandCount));
                dlg.ShowDialog();
            }

            RemoveAnyRecoveryScript();

            // Tidy up
            this.commissioner.ScriptProgress -= new CommissioningProgressHandler(OnScriptProgress);
            this.commissioner.CommissioningComplete -= new EventHandler(OnCommissioningComplete);
            // Clearing the field makes AddinIsActive true again, and DeviceState returns to the
            // monitor level.
            this.commissioner = null;

            base.RaisePropertyChanged("DeviceState");
            base.RaisePropertyChanged("AddinIsActive");

            this.Title = standardTitle;
        }

        private void OnScriptProgress(ICommissioningMonitor commissioner, IMessage commandMessage, bool successful)
        {
            if (!successful)
            {
                LogEvent("Commissioning failure", "Unsuccessful commissioning step at step " + commissioner.ExecutedCommandCount.ToString(), EventType.Warning);
            }

            // With 5 of 20 commands executed the title reads "UHF\nConfig:\n5/20".
            this.Title = string.Format("{0}\nConfig:\n{1}/{2}", standardTitle, commissioner.ExecutedCommandCount, commissioner.OriginalCommandCount);
        }

        /// <summary>
        /// Fills Configuration.template with the device's current link settings and writes the
        /// result as the recovery script. Any failure is logged as a warning and is not thrown.
        /// </summary>
        public override void GenerateCurrentConfigurationScript()
        {
            var templatePath = FindAddinFile(@"Configuration.template");

            if (File.Exists(templatePath))
            {
                try
                {
                    var recoveryPath = ConfigRecoveryScript();
                    File.Delete(recoveryPath);

                    // Open both the template and recovery script
                    using (StreamReader tr = File.OpenText(templatePath))
                    using (Stream rs = File.Open(recoveryPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        var template = new TextFileMaker(tr);
                        // FEC is "1" only when ErrorCorrection is exactly "FEC ON". LINK is "2"
                        // for a 4800 transmission rate and "3" for any other rate. CHANNEL
                        // converts the zero-based active index to the ADL's numbering.
                        var cvPairs = new Dictionary<string, string>()
                        {
                            {"SQUELCH", ((int) padl.DataLink.Squelch).ToString()},
                            {"FEC", padl.DataLink.ErrorCorrection == "FEC ON" ? "1" : "0"},
                            {"LINK",  padl.ActiveChannel.TransmissionRate == 4800 ? "2" : "3"},
                            {"CHANNEL",  (padl.ActiveChannelIndex + 1).ToString()}
                        };

                        // Writes FREQ1 to FREQ16 from proxy channel indexes 0 to 15. The cast to
                        // int drops any fractional part of the frequency.
                        for (int i = 0; i < 16; i++)
                        {
                            var channel = padl.GetChannel(i);
                            cvPairs["FREQ" + (i + 1).ToString()] = ((int)(channel.Frequency)).ToString();
                        }

                        template.GenerateFile(cvPairs, rs);
                    }
                }
                catch (Exception ex)
                {
                    LogEvent("Cannot generate commissioning script", ex.Message, EventType.Warning);
                }
            }
            else
            {
                LogEvent("Cannot generate commissioning script", "No template found", EventType.Warning);
            }
        }

        public override void RemoveCurrentConfigurationScript()
        {
            var recoveryPath = ConfigRecoveryScript();
            File.Delete(recoveryPath);
        }

        public override ILoggerSet GetDataLogger()
        {
            return null;
        }

        public ErrorLevelMode DeviceState
        {
            get
            {
                // Demo mode always reports Warning. Otherwise a running or prepared commissioning
                // script reports Error, and the monitor's level applies the rest of the time.
                if (Settings.App.DemoMode)
                    return ErrorLevelMode.Warning;

                if (AddinIsActive == false)
                {
                    return ErrorLevelMode.Error;
                }
                else
                {
                    return monitor.ErrorLevel;
                }
            }
        }

        // Set when no command is running in the core
        public bool AddinIsActive
        {
            get
            {
                return this.commissioner == null;
            }
        }

        /// <summary>
        /// Raises a property change so the button's state binding re-reads DeviceState.
        /// </summary>
        private void monitor_StatusChange(IStatusMonitor monitor)
        {
            base.RaisePropertyChanged("DeviceState");
        }

        public override int Slot
        {
            get
            {
                return slot;
            }
            set
            {
                slot = value;
            }
        }

        public override string DevType
        {
            get
            {
                return devType;
            }
            set
            {
                devType = value;
            }
        }

        public override IModuleInformation ModuleInfo
        {
            get
            {
                return this.CorrectionDevice;
            }
        }

        protected override void OnThemeChangeReported(string newTheme)
        {
            // Takes the foreground brush from the application resources again after a theme
            // switch.
            this.Button.Foreground = (Brush)System.Windows.Application.Current.Resources["NavButtonForegroundBrush"];
        }

        public override string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                // The font size is reapplied after each title change, because titles such as the
                // commissioning progress text add extra lines.
                RaisePropertyChanged("Title");

                var conv = new MillimeterToPixelConverter();
                var fontSize = (double)conv.Convert(3.5, typeof(double), new object(), System.Globalization.CultureInfo.CurrentUICulture);
                this.Button.FontSize = fontSize;
            }
        }

        public override string Type
        {
            get { return "DeviceItem"; }
        }

        /// <summary>
        /// Clicking the add-in button opens the device window.
        /// </summary>
        private void clickMeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenWindow();
        }
    }
}
