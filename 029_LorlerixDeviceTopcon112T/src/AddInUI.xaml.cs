/*
 * Hosts a Topcon 112T GNSS receiver as a single add-in and shows it as a button titled with its
 * state. On OnInitialize it takes the event log from the host and loads settings from the config
 * file. It then starts the driver on the host's CONFIG, DATA1 and DATA2 ports, sets thresholds on
 * its status monitors and links byte loggers to the LOGGING port. Commissioning and
 * card-initialisation scripts run through one shared Commissioner, and its progress and completion
 * handlers update the title. The driver is turned off while a script runs and back on when the
 * script completes.
 */
namespace Lorlerix.Device.Topcon112T
{
    #region --- using ---
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.AddIn;
    using System.Collections.Generic;
    using System.Windows.Media;
    using Lorlerix.API;
    using Lorlerix.API.Tools;
    using Lorlerix.API.Device;
    using Lorlerix.API.Logging;
    using Lorlerix.Device.AddInViews;
    using Lorlerix.Device.Generic.UI;
    using Lorlerix.Utils;
    using IXMETRA.IO;
    using Lorlerix.LD6.Infrastructure;
    #endregion

    #region --- class AddInUI ---
    [AddIn("Topcon 112T", Version = "1.0.0.0", Publisher = "Lorlerix", Description = "Entry Button")]
    public partial class AddInUI : GPSAddInView
    {
        #region --- members ---
        /// <summary>
        /// Set by the constructor and read by Instance and the static LogEvent helpers, so one
        /// add-in per process is allowed and logging needs a live instance.
        /// </summary>
        private static AddInUI theAddin;
        private int slot;
        private string devType;
        private string standardTitle = "";
        private string title = "";
        private string description = "Topcon 112T";
        private AssemblyVersions versions = new AssemblyVersions();
        /// <summary>
        /// Singleton driver shared with ModuleInfo, which returns the same Topcon112T.Instance.
        /// </summary>
        public Topcon112T topcon = Topcon112T.Instance;

        public List<string> theOutputList;
        /// <summary>
        /// Created lazily by PrepareCommissioner and set back to null in OnCommissioningComplete,
        /// so each completed run leads to a new Commissioner with new handlers.
        /// </summary>
        private Commissioner commissioner = null;

        private StdConnectivity connections;

        private StdLoggerSet logger;

        private LoggerSetStub loggerStub;

        private AssemblySettings settings = new AssemblySettings();
        #endregion

        #region --- constructor ---
        /// <summary>
        /// Throws if an add-in already exists. theAddin is assigned before InitializeComponent, so
        /// Instance works from then on even if later steps fail.
        /// </summary>
        public AddInUI()
        {
            if (theAddin != null)
                throw new InvalidOperationException("Currently unable to create multiple addin instances");

            theAddin = this;
            InitializeComponent();
            topcon = Topcon112T.Instance;
            // Supplies the values returned by LorlerixAddinVersion and LorlerixControllerVersion.
            versions = this.GetAssemblyVersions(System.Reflection.Assembly.GetExecutingAssembly(), "Lorlerix.Device.Topcon112T");
            standardTitle = "TOPCON";
            // Goes through the Title setter, which already binds the button and sets its font
            // size, so the next lines do that work a second time.
            this.Title = standardTitle;

            Button.DataContext = this.Title;
            //Convert the size of the text in milimeters to the size in pixels
            MillimeterToPixelConverter converter = new MillimeterToPixelConverter();
            // Turns 3.5 mm into a pixel size for the button text on the current display.
            double size = (double) converter.Convert(3.5, typeof (double), new object(), System.Globalization.CultureInfo.CurrentUICulture);

            //And set the size of the font accordingly
            Button.FontSize = size;

            // Fills a list of twelve NMEA sentence identifiers.
            if (theOutputList == null)
            {
                theOutputList = new List<string>();

                theOutputList.Add("GGA");
                theOutputList.Add("GLL");
                theOutputList.Add("GNS");
                theOutputList.Add("VTG");
                theOutputList.Add("GRS");
                theOutputList.Add("GSA");
                theOutputList.Add("GST");
                theOutputList.Add("GSV");
                theOutputList.Add("RMC");
                theOutputList.Add("ZDA");
                theOutputList.Add("HDT");
                theOutputList.Add("ROT");
            }

            this.OldBias = null;
        }
        #endregion

        #region --- properties ---

        /// <summary>
        /// The instance for the Addin. A Lorlerix restriction.
        /// </summary>
        public static AddInUI Instance
        {
            get
            {
                // Reached when a static LogEvent call comes before any add-in has been
                // constructed.
                if (theAddin == null)
                    throw new InvalidOperationException("No Addin has been instantiated");
                return theAddin;
            }
        }

        public static void LogEvent(string message, EventType eventType)
        {
            LogEvent(message, "", eventType);
        }

        /// <summary>
        /// Drops the message silently while eventLog is null, which is the case until OnInitialize
        /// sets it. The Instance lookup still throws if there is no add-in.
        /// </summary>
        public static void LogEvent(string message, string detail, EventType eventType)
        {
            if (Instance.eventLog == null)
                return;
            EventReport ev = new EventReport(message, eventType, Instance.logSource, detail);
            Instance.eventLog.Add(ev);
        }
        #endregion

        /// <summary>
        /// The event log and logSource must be set before anything else, because every LogEvent
        /// call and ConfigureMonitors depend on them. Any exception from reading the config or
        /// starting the controller is logged as an error instead of being raised, so setup can stop
        /// partway.
        /// </summary>
        protected override void OnInitialize()
        {
            this.eventLog = this.host.GetEventLog(this.moduleControl.Type);
            this.logSource = "GNSS 112T";
            LogEvent("Initialising add-in", EventType.Information);

            try
            {
                string scriptFilePath = FindAddinConfig();
                // Replaces the default empty settings with those read from the add-in config path;
                // settings.Read calls in ConfigureMonitors rely on this.
                settings = new AssemblySettings(scriptFilePath);
                LogSettings();

                StartController();

                LogEvent("Initialisation successful", EventType.Information);
            }
            catch (Exception exc)
            {
                LogEvent("Initialisation failed", exc.Message, EventType.Error);
            }
        }

        internal bool? OldBias { get; set; }
        private void LogSettings()
        {
            foreach (string setting in settings.Settings)
            {
                LogEvent("Found add-in setting", setting + " = " + settings[setting], EventType.Information);
            }
        }


        #region --- Internal functions ---


        /// <summary>
        /// Steps run in order: ports are resolved from the host, the driver is initialised on them,
        /// and monitors get thresholds with the primary data monitor started at once. The control
        /// and secondary monitors start 30 seconds later, then loggers are attached, and only after
        /// that are the module-information handlers subscribed.
        /// </summary>
        private void StartController()
        {
            this.connections = new StdConnectivity();
            this.connections.Host = this.host.GetHost(this.moduleControl.Type);
            this.connections.ConfigPort = this.host.GetPort(this.moduleControl.Type, "CONFIG");
            this.connections.PrimaryDataPort = this.host.GetPort(this.moduleControl.Type, "DATA1");
            this.connections.SecondaryDataPort = this.host.GetPort(this.moduleControl.Type, "DATA2");
            Trace.WriteLine("TOPCON: " + connections.ToString());

            this.topcon.InitDriver(this.connections);
            ConfigureMonitors();

            // The delay lets the driver settle before the control and raw-data monitors start
            // judging it.
            IXMETRA.Timer.Current.SetToFireAfter(StartStatusMonitors, TimeSpan.FromSeconds(30));

            ConfigureLoggers(this.connections);

            this.topcon.DisplayNameChanged += topcon_ModuleInformationChanged;
            this.topcon.FirmwareVersionChanged += topcon_ModuleInformationChanged;
            this.topcon.Slot = this.Slot;
        }

        /// <summary>
        /// Runs whenever either the display name or the firmware version changes. Once both are
        /// non-empty it unsubscribes from both events, so the log entry and base report happen a
        /// single time.
        /// </summary>
        private void topcon_ModuleInformationChanged()
        {
            //Wait until we have both the display name and firmware version before adding to the log, or sending DDEC
            if ((!string.IsNullOrEmpty(this.topcon.DisplayName)) && (!string.IsNullOrEmpty(this.topcon.FirmwareVersion)))
            {
                this.topcon.DisplayNameChanged -= topcon_ModuleInformationChanged;
                this.topcon.FirmwareVersionChanged -= topcon_ModuleInformationChanged;

                var ev = new EventReport("TOPCON Addin", EventType.Information, string.Format("CardName {0}, FirmwareVersion {1}", this.topcon.DisplayName.Trim(), this.topcon.FirmwareVersion.Trim()));
                EventLogger.TheEventLog.Add(ev);

                base.ModuleInformationChangeReported();
            }
        }

        /// <summary>
        /// Each setting falls back to its default when it is missing or does not parse. Failure is
        /// always ten times the error level: with no ctrlError, error = 30 and failure = 300; with
        /// dataError "45", failure = 450. The control monitor uses one value for both warning and
        /// error.
        /// </summary>
        private void ConfigureMonitors()
        {
            double defaultConfigError = 30;
            double configError = ParseDouble(settings.Read("ctrlError", defaultConfigError.ToString()), defaultConfigError);
            double configFailure = 10 * configError;

            this.topcon.ControlMonitor.StatusName = "Config Port";
            this.topcon.ControlMonitor.Thresholds.Update(configError, configError, configFailure);

            double defaultDataWarning = 20;
            double defaultDataError = 30;
            double dataWarning = ParseDouble(settings.Read("dataWarning", defaultDataWarning.ToString()), defaultDataWarning);
            double dataError = ParseDouble(settings.Read("dataError", defaultDataError.ToString()), defaultDataError);
            double dataFailure = 10 * dataError;

            this.topcon.PrimaryDataMonitor.StatusName = "NMEA";
            this.topcon.PrimaryDataMonitor.Thresholds.Update(dataWarning, dataError, dataFailure);
            // Only this monitor starts here; the control and secondary monitors start in
            // StartStatusMonitors.
            this.topcon.PrimaryDataMonitor.Start(this.connections.Host, this.connections.PrimaryDataPort);

            this.topcon.SecondaryDataMonitor.StatusName = "Raw";
            this.topcon.SecondaryDataMonitor.Thresholds.Update(dataWarning, dataError, dataFailure);

            //Parse the satellite count threshold settings from the settings file
            double satWarning = ParseDouble(settings.Read("satWarning", "5"), 5);
            double satError = ParseDouble(settings.Read("satError", "3"), 3);

            //Pass the satellite count thresholds to the satellite count monitor
            topcon.SVCountMonitor.StatusName = "No of satellites";
            // Sat thresholds go downward (warning 5, error 3, failure 0), so a lower satellite
            // count is worse, the reverse of the timing monitors.
            topcon.SVCountMonitor.HighErrorLowGood = false;
            topcon.SVCountMonitor.Thresholds.Update(satWarning, satError, 0);

            // logSource is "GNSS 112T" only because OnInitialize sets it before calling
            // StartController.
            this.topcon.StatusMonitors.StatusName = this.logSource;
            this.topcon.StatusMonitors.Logger = this.eventLog;
        }

        /// <summary>
        /// Timer callback scheduled in StartController, 30 seconds after startup.
        /// </summary>
        private void StartStatusMonitors(object sender, EventArgs args)
        {
            this.topcon.ControlMonitor.Start();
            this.topcon.SecondaryDataMonitor.Start();
        }


        /// <summary>
        /// Adds one IOLogger to each byte stream (config device, primary data, Data2) and collects
        /// them in one logger set. The stub places that set on the host's LOGGING port, driven by
        /// the UI timer.
        /// </summary>
        private void ConfigureLoggers(IConnectivity connections)
        {
            IOLogger configLogger = new IOLogger();
            this.topcon.Device.OnBytes += configLogger.LiveBytesInput;

            IOLogger dataLogger = new IOLogger();
            this.topcon.PrimaryDataMonitor.Device.OnBytes += dataLogger.LiveBytesInput;

            IOLogger secondaryLogger = new IOLogger();
            this.topcon.Data2Comms.Device.OnBytes += secondaryLogger.LiveBytesInput;

            this.logger = new StdLoggerSet();
            this.logger.Add(configLogger);
            this.logger.Add(dataLogger);
            this.logger.Add(secondaryLogger);

            this.loggerStub = new LoggerSetStub( IXMETRA.Timer.UI );
            this.loggerStub.SetToDefault(host.GetPort(this.moduleControl.Type, "LOGGING"));
            this.loggerStub.LoggerSet = this.logger;
        }

        /// <summary>
        /// double.TryParse here follows the current culture, so a value such as "2.5" can fail to
        /// parse under a comma-decimal culture. Null, empty or unparsable input all return
        /// defaultValue.
        /// </summary>
        private double ParseDouble(string input, double defaultValue)
        {
            double value;
            if (double.TryParse(input, out value))
                return value;
            return defaultValue;
        }
        #endregion

        #region --- Event handlers ---

        private void clickMeButton_Click(object sender, RoutedEventArgs e)
        {
            this.OpenWindow();
        }

        public override void OpenWindow()
        {
            // Each call opens a new, separate window.
            DeviceWindow w = new DeviceWindow(this.host);
            w.Show();

        }
        #endregion

        /// <summary>
        /// Returns null when no commissioning script file exists. Otherwise it reuses the current
        /// commissioner, so handlers are only added when a new one is made.
        /// </summary>
        public Commissioner PrepareCommissioner()
        {
            string scriptPath = FindCommissioningScript();
            if (!System.IO.File.Exists(scriptPath))
                return null;

            if (this.commissioner == null)
            {
                this.commissioner = new Commissioner(this.topcon.TopComp, logSource);
                this.commissioner.Logger = this.eventLog;
                this.commissioner.ScriptProgress += OnScriptProgress;
                this.commissioner.CommissioningComplete += OnCommissioningComplete;
            }

            return this.commissioner;
        }

        /// <summary>
        /// The title shows "Config..." and the driver is turned off during the script.
        /// OnCommissioningComplete turns it back on and restores the title. If starting the script
        /// throws, the commissioner is told to stop.
        /// </summary>
        public override void SendCommissioningScript( bool fullReset )
        {
            string scriptPath = FindCommissioningScript();
            if (System.IO.File.Exists(scriptPath))
            {
                LogEvent("Found commissioning script", scriptPath, EventType.Information);
                this.Title = string.Format("{0}\nConfig...", this.standardTitle);

                try
                {
                    PrepareCommissioner();

                    // Keeps the driver from using the device while script commands are sent to it.
                    this.topcon.ControllerActive = false;
                    NMEACommissioningScript parser = new NMEACommissioningScript();
                    this.commissioner.StartScript(parser.LoadFromXML(scriptPath));
                }
                catch (Exception exc)
                {
                    LogEvent("Commissioning failure", "Exception starting script: " + exc.Message, EventType.Error);
                    if (this.commissioner != null) this.commissioner.StopScript();
                }
            }
            else
            {
                LogEvent("Commissioning failure", "No commissioning script located", EventType.Warning);
            }
        }

        public override void SendOperatingModeScript(bool fullReset, string mode)
        {
        }

        /// <summary>
        /// Runs the same commissioning script file in the same way as SendCommissioningScript.
        /// </summary>
        public override void SendCardInitialisationScript( bool fullReset )
        {

            string scriptPath = FindCommissioningScript();
            if (System.IO.File.Exists(scriptPath))
            {
                LogEvent("Found commissioning script", scriptPath, EventType.Information);
                this.Title = string.Format("{0}\nConfig...", this.standardTitle);

                try
                {
                    PrepareCommissioner();

                    this.topcon.ControllerActive = false;
                    NMEACommissioningScript parser = new NMEACommissioningScript();
                    this.commissioner.StartScript(parser.LoadFromXML(scriptPath));
                }
                catch (Exception exc)
                {
                    LogEvent("Commissioning failure", "Exception starting script: " + exc.Message, EventType.Error);
                    if (this.commissioner != null) this.commissioner.StopScript();
                }
            }
            else
            {
                LogEvent("Commissioning failure", "No commissioning script located", EventType.Warning);
            }
        }

        /// <summary>
        /// Compares executed with original command counts: 17 of 20 logs "3 commands not processed"
        /// and shows a dialog. After that it unsubscribes and clears the commissioner, turns the
        /// driver back on and restores the title.
        /// </summary>
        private void OnCommissioningComplete(object sender, EventArgs args)
        {
            if (commissioner.ExecutedCommandCount != commissioner.OriginalCommandCount)
            {
                int missing = this.commissioner.OriginalCommandCount - this.commissioner.ExecutedCommandCount;
                LogEvent("Commissioning failure", missing.ToString() + " commands not processed", EventType.Warning);
                DialogPage dlg = DialogPage.ConfirmWindow("Commissioning failure", string.Format("{0} of {1} commands not processed", missing, commissioner.OriginalCommandCount));
                dlg.ShowDialog();
            }

            this.commissioner.ScriptProgress -= OnScriptProgress;
            this.commissioner.CommissioningComplete -= OnCommissioningComplete;
            this.commissioner = null;

            this.topcon.ControllerActive = true;
            this.Title = this.standardTitle;
        }

        /// <summary>
        /// Any failed step is logged as a warning. The title shows progress such as
        /// "TOPCON\nConfig:\n4/20".
        /// </summary>
        private void OnScriptProgress(ICommissioningMonitor commissioner, IMessage commandMessage, bool successful)
        {
            if (!successful)
            {
                LogEvent("Commissioning failure", "Unsuccessful commissioning step at step "+ commissioner.ExecutedCommandCount , EventType.Warning);
            }

            this.Title = string.Format("{0}\nConfig:\n{1}/{2}", this.standardTitle, commissioner.ExecutedCommandCount, commissioner.OriginalCommandCount);   
        }

        public override ILoggerSet GetDataLogger()
        {
            return null;
        }

        /// <summary>
        /// Re-raises DeviceState so bindings refresh their theme-dependent look, and reapplies the
        /// button foreground from the current application resources.
        /// </summary>
        override protected void OnThemeChangeReported(string newTheme)
        {
            this.topcon.RaisePropertyChanged("DeviceState");
            this.Button.Foreground = (Brush)Application.Current.Resources["NavButtonForegroundBrush"];
        }

        #region --- IDevicePresentable ---

        public override string Description
        {
            get { return this.description; }
        }

        public override Version LorlerixAddinVersion
        {
            get { return this.versions.addin; }
        }

        public override Version LorlerixControllerVersion
        {
            get { return this.versions.controller; }
        }
        #endregion
        #region --- ILorlerixModule ---
        public override string Type
        {
            get
            {
                return "DeviceItem";
            }
        }
        #endregion
        #region --- ILorlerixStateText ---
        public DeviceStates State
        {
            get { return this.topcon.State; }
        }
        /// <summary>
        /// Setting the title also raises change notification, rebinds the button text and
        /// recomputes the 3.5 mm font size.
        /// </summary>
        public override string Title
        {
            get { return this.title; }
            set
            {
                this.title = value;
                this.RaisePropertyChanged("Title");

                this.Button.DataContext = this.Title;
                //Convert the size of the text in milimeters to the size in pixels
                MillimeterToPixelConverter converter = new MillimeterToPixelConverter();
                double size = (double) converter.Convert(3.5, typeof (double), new object(), System.Globalization.CultureInfo.CurrentUICulture);

                //And set the size of the font accordingly
                Button.FontSize = size;
            }
        }
        #endregion

        #region --- ILorlerixDevice ---
        public override string Manufacturer
        {
            get { return "Topcon"; }
        }
        public override string Model
        {
            // Gives the name of the GR3 enum member as the model string.
            get { return DeviceModel.GR3.ToString(); }
        }
        public override int Slot
        {
            get { return this.slot; }
            set { this.slot = value; }
        }
        public override string DevType
        {
            get { return this.devType; }
            set { this.devType = value; }
        }
        /// <summary>
        /// This property and OperatingModeScriptPath both return the single commissioning script
        /// path.
        /// </summary>
        public override string CommissioningScriptPath
        {
            get
            {
                return FindCommissioningScript();
            }
        }
        public override String OperatingModeScriptPath
        {
            get
            {
                return FindCommissioningScript();
            }
        }

        public override IModuleInformation ModuleInfo { get { return Topcon112T.Instance; } }
        #endregion


    }
    #endregion


}
