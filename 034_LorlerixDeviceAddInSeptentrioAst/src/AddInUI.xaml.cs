/*
 * Connects the LD6 device-control screen to a single Septentrio AsteRx2 GNSS receiver: a button
 * opens the device window, and the host reaches the receiver through this class. OnInitialize
 * loads the add-in settings and starts the controller. StartController builds the remote proxy
 * from the host's ports and hands it to the shared SeptentrioAsteRx2 singleton. When the proxy
 * reports it is initialised, the status monitors are configured, and they are started 30 seconds
 * later. Commissioning runs an XML script through a Commissioner that is kept in a field until
 * completion, with the device controller paused while it runs. Optional 1 Hz diagnostics write
 * comma-separated latency, satellite-position and almanac lines to debug channels whose numbers
 * come from the application settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.AddIn;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Reflection;

using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StatusMonitor;

using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.SeptentrioAsteRx;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

using Lorlerix.API.Logging;


namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// This add-in button is displayed on the LD6 common Device Control screen, to enter device-specific functions
    /// </summary>
    [AddIn("Septentrio AsteRx", Version = "1.0.0.0", Publisher = "Lorlerix", Description = "Entry Button")]
    public partial class AddInUI : GPSAddInView
    {
		/// <summary>
		/// Holds the one live instance; the static Instance, Settings and LogEvent members all
		/// reach the add-in through it.
		/// </summary>
		private static AddInUI theAddin;
        private int slot;
        private string devType;
		private RemoteAsteRxApp asterxProxy;
        private Commissioner commissioner;
        private StdConnectivity connections;
        /// <summary>
        /// The device singleton; the constructor assigns it again, so both assignments give the
        /// same object.
        /// </summary>
        public SeptentrioAsteRx2 asterx = SeptentrioAsteRx2.Instance;
        private string standardTitle = "";

        private string title = "";
        private string description = "Septentrio AsteRx2";
        /// <summary>
        /// Replaced in the constructor by the versions read from the executing assembly; supplies
        /// the add-in and controller versions reported to the host.
        /// </summary>
        private AssemblyVersions versions = new AssemblyVersions();
        /// <summary>
        /// Replaced in OnInitialize by settings read from the add-in's configuration file; until
        /// then this default object is what Settings returns.
        /// </summary>
        private AssemblySettings settings = new AssemblySettings();

        /// <summary>
        /// Starts one day before today so that the first fix seen by LogSVPositions differs from it
        /// by far more than 500 ms and is logged.
        /// </summary>
        private DateTime lastFix = DateTime.Today.AddDays(-1);

		/// <summary>
		/// Construct the add-in button
		/// </summary>
		public AddInUI()
		{
			// A second construction throws, so the add-in can only be created once per process and
			// the static accessors always refer to the first instance.
			if(theAddin != null)
			{
				throw new InvalidOperationException("Currently unable to create multiple addin instances");
			}
			theAddin = this;

			InitializeComponent();
            // Versions are looked up from this assembly under the controller's namespace name.
            versions = GetAssemblyVersions(Assembly.GetExecutingAssembly(), "Lorlerix.Device.SeptentrioAsteRx");

            asterx = SeptentrioAsteRx2.Instance;
            standardTitle = "GNSS";
            // Going through the Title setter raises Title, binds the button text and sets the
            // button font size.
            Title = standardTitle;
			Button.DataContext = Title;

            MillimeterToPixelConverter mmToPixConverter = new MillimeterToPixelConverter();
            // Converts a 3.5 mm font height into pixels for the current display.
            Button.FontSize = (double)mmToPixConverter.Convert(3.5, typeof(double), new object(), CultureInfo.CurrentUICulture);
            OldBias = null;
		}

		/// <summary>
		/// Obtain an instance of this class
		/// </summary>
		public static AddInUI Instance
		{
			get
			{
				// Static helpers such as LogEvent and Settings throw here if they are called
				// before any add-in has been constructed.
				if (theAddin == null)
				{
					throw new InvalidOperationException("No Addin has been instantiated");
				}
				return theAddin;
			}
		}

        /// <summary>
        /// Obtain a class used to manage settings associated with this add-in component
        /// </summary>
        public static AssemblySettings Settings
        {
            get { return Instance.settings; }
        }

        /// <summary>
        /// Write an error report to the Event Log
        /// </summary>
        /// <param name="message">Text to be inserted in report body</param>
        /// <param name="eventType">Select the appropriate event type, particularly with respect to how grave the error report is</param>
        public static void LogEvent(string message, EventType eventType)
        {
            // Forwards with an empty detail string.
            LogEvent(message, "", eventType);
        }

        /// <summary>
        /// Write an error report to the Event Log
        /// </summary>
        /// <param name="message">Text to be inserted in report body</param>
        /// <param name="detail">Longer text, written to the report detail section</param>
        /// <param name="eventType">Select the appropriate event type, particularly with respect to how grave the error report is</param>
        public static void LogEvent(string message, string detail, EventType eventType)
        {
            // Before OnInitialize has fetched the event log, reports are dropped silently rather
            // than raising an error.
            if (Instance.eventLog == null)
            {
                return;
            }
            IEventReport report = new EventReport(message, eventType, Instance.logSource, detail);
            Instance.eventLog.Add(report);
        }

        /// <summary>
        /// Perform any processing that needs to take place after the add-in has been loaded
        /// </summary>
        protected override void OnInitialize()
        {
            // The event log must be fetched before the first LogEvent call below, otherwise that
            // report would be discarded.
            eventLog = host.GetEventLog(moduleControl.Type);
            // Assigns a fixed source name, which replaces any value a DevType set made earlier.
            logSource = "GNSS AsteRx2";
            
            LogEvent("Initialising add-in", EventType.Information);
            // Any failure while reading the config file, logging the settings or starting the
            // controller is reported as one error event, and the add-in stays loaded without a
            // running controller.
            try
            {
                string configFile = FindAddinConfig();
                settings = new AssemblySettings(configFile);
                LogSettings();

                StartController();

                LogEvent("Initialisation successful", EventType.Information);
            }
            catch(Exception ex)
            {
                LogEvent("Initialisation failed", ex.Message, EventType.Error);
            }
        }

        internal bool? OldBias { get; set; }

        #region Private methods

        /// <summary>
        /// Writes one information event per configured key, in the form "key = value".
        /// </summary>
        private void LogSettings()
        {
            foreach (string key in settings.Settings)
            {
                LogEvent("Found add-in setting", key + " = " + settings[key], EventType.Information);
            }
        }

        /// <summary>
        /// Builds the connection set from the host's named ports (CONFIG, DATA1, DATA2) and creates
        /// the remote proxy on the SERVICE port. It then wires up the proxy and device events and
        /// initialises the device singleton with both.
        /// </summary>
        private void StartController()
        {
            connections = new StdConnectivity();
            // Start the local (equipment-specific) Controller here. GNSS devices will use:
            connections.Host = host.GetHost(moduleControl.Type);
            connections.ConfigPort = host.GetPort(moduleControl.Type, "CONFIG");
            connections.PrimaryDataPort = host.GetPort(moduleControl.Type, "DATA1");
            connections.SecondaryDataPort = host.GetPort(moduleControl.Type, "DATA2");
            Trace.WriteLine("ASTERX2: " + connections);

            // The proxy is driven by the UI timer, so its callbacks, including
            // asterxProxy_Initialised, run in that timer's context.
            asterxProxy = new RemoteAsteRxApp(IXMETRA.Timer.UI, connections.Host, host.GetPort(moduleControl.Type, "SERVICE"));
            // The event handlers are attached before InitialiseAsteRx is called.
            asterxProxy.Initialised += asterxProxy_Initialised;
            asterx.PropertyChanged += asterx_PropertyChanged;
            asterxProxy.Module.DisplayNameChanged += new DataUpdateHandler(asterx_ModuleInformationChanged);
            asterxProxy.Module.FirmwareVersionChanged += asterx_ModuleInformationChanged;

            asterx.InitialiseAsteRx(asterxProxy, connections);
            // The slot must already have been set by the host, because it is copied here only
            // once.
            asterx.Module.Slot = Slot;
        }

        /// <summary>
        /// Runs on each display-name or firmware-version change, but acts only once both values are
        /// known. It then detaches itself, so the card report is written a single time.
        /// </summary>
        private void asterx_ModuleInformationChanged()
        {
            if (!String.IsNullOrEmpty(asterx.Module.DisplayName) && !String.IsNullOrEmpty(asterx.Module.FirmwareVersion))
            {
                asterxProxy.Module.DisplayNameChanged -= asterx_ModuleInformationChanged;
                asterxProxy.Module.FirmwareVersionChanged -= asterx_ModuleInformationChanged;
                // The report goes to the global EventLogger rather than to this add-in's eventLog.
                var anEventReport = new EventReport("GNSS Addin",
                                                    EventType.Information,
                                                    string.Format("CardName {0}, FirmwareVersion {1}",
                                                                  asterxProxy.Module.DisplayName.Trim(),
                                                                  asterxProxy.Module.FirmwareVersion.Trim()));
                EventLogger.TheEventLog.Add(anEventReport);
                // Tells the base view that the module information is now complete.
                base.ModuleInformationChangeReported();
            }
        }

        /// <summary>
        /// Reads the monitor thresholds from the settings; a missing or unparsable value falls back
        /// to the default shown. The third threshold passed to Update is ten times the error value;
        /// for example, ctrlError 30 gives Update(30, 30, 300).
        /// </summary>
        private void ConfigureMonitors()
        {
            double ctrlThreshold = ParseDouble(settings.Read("ctrlError", "30"), 30.0);
            asterx.StatusMonitors.ControlMonitor.StatusName = "Config Port";
            // The control monitor uses one value for both the warning and the error threshold.
            asterx.StatusMonitors.ControlMonitor.Thresholds.Update(ctrlThreshold, ctrlThreshold, 10 * ctrlThreshold);

            double posnErrorWarning = ParseDouble(settings.Read("posnWarning", "2"), 2);
            double posnErrorError = ParseDouble(settings.Read("posnError", "5"), 5);
            asterx.StatusMonitors.PositionMonitor.Thresholds.Update(posnErrorWarning,
                                                                      posnErrorError,
                                                                      10 * posnErrorError);
            double dataErrorWarning = ParseDouble(settings.Read("dataWarning", "20"), 20);
            double dataErrorError = ParseDouble(settings.Read("dataError", "30"), 30);
            asterx.StatusMonitors.NMEAMonitor.StatusName = "NMEA";
            asterx.StatusMonitors.NMEAMonitor.Thresholds.Update(dataErrorWarning,
                                                                  dataErrorError,
                                                                  10 * dataErrorError);
            asterx.StatusMonitors.NMEAMonitor.MessageReceived += OnNMEAMessageReceived;

            asterx.StatusMonitors.RawMonitor.StatusName = "Raw";
            // Raw data shares the NMEA warning and error thresholds.
            asterx.StatusMonitors.RawMonitor.Thresholds.Update(dataErrorWarning, dataErrorError, 10 * dataErrorError);
            

            double svErrorWarning = ParseDouble(settings.Read("satWarning", "5"), 5);
            double svErrorError = ParseDouble(settings.Read("satError", "3"), 3);
            asterx.StatusMonitors.SVCountMonitor.StatusName = "No of satellites";
            // Unlike the other monitors, this one clears HighErrorLowGood, and its warning default
            // (5) is larger than its error default (3). Its third threshold is 0, not a multiple.
            asterx.StatusMonitors.SVCountMonitor.HighErrorLowGood = false;
            asterx.StatusMonitors.SVCountMonitor.Thresholds.Update(svErrorWarning, svErrorError, 0);

            asterx.GPSMonitor.StatusName = "GPS SVs tracked";
            asterx.GlonassMonitor.StatusName = "GLO SVs tracked";

            asterx.StatusMonitors.StatusName = logSource;
            // Monitors log under the current logSource and into the add-in's event log.
            asterx.StatusMonitors.Logger = eventLog;
        }

        /// <summary>
        /// Called once by the timer, 30 seconds after the proxy is initialised. The
        /// per-constellation SV monitors are disabled before Start(0), and then every status
        /// monitor is started against the proxy and connections.
        /// </summary>
        private void StartStatusMonitors(object sender, EventArgs args)
        {
            asterx.GPSMonitor.Enabled = false;
            asterx.GPSMonitor.Start(0);
            asterx.GlonassMonitor.Enabled = false;
            asterx.GlonassMonitor.Start(0);

            asterx.StatusMonitors.StartAll(asterxProxy, connections);
            // A non-zero PortLatencyDiagnostics setting is also the debug channel number that
            // OutputLatencies writes to. It turns on the 1 Hz latency line and almanac dumps on
            // almanac change.
            if (Lorlerix.LD6.Infrastructure.Settings.App.PortLatencyDiagnostics > 0)
            {
                IXMETRA.Timer.Current.FireEvery(TimeSpan.FromSeconds(1), OutputLatencies);
                asterx.Observation.AlmanacChanged += OutputAlmanacChange;
            }
        }

        /// <summary>
        /// Only heading sentences are used: the header is upper-cased and must end in "HDT". The
        /// first parameter is parsed with the invariant culture, so "123.456" shows as "123.5°" and
        /// an unparsable field shows "-.-°".
        /// </summary>
        private void OnNMEAMessageReceived(object sender, NMEAMessageEventArgs args)
        {
            if (!args.Message.Header.ToUpper().EndsWith("HDT"))
            {
                return;
            }
            double heading = 0;
            if (double.TryParse(args.Message.Parameters[0], NumberStyles.Float, CultureInfo.InvariantCulture, out heading))
            {
                asterx.Heading = heading.ToString("F1") + "°";
            }
            else
            {
                asterx.Heading = "-.-°";
            }
        }

        /// <summary>
        /// Sends one line per second, in the form "time,ASTERX LATENCY,position,nmea,raw,control",
        /// using each monitor's status report.
        /// </summary>
        private void OutputLatencies(object sender, EventArgs args)
        {
            int port = Lorlerix.LD6.Infrastructure.Settings.App.PortLatencyDiagnostics;
            string outMessage = "{0},ASTERX LATENCY,{1},{2},{3},{4}";
            outMessage = string.Format(
                outMessage,
                DateTime.Now.ToString("HH:mm:ss.fff"),
                asterx.StatusMonitors.PositionMonitor.StatusReport,
                asterx.StatusMonitors.NMEAMonitor.StatusReport,
                asterx.StatusMonitors.RawMonitor.StatusReport,
                asterx.StatusMonitors.ControlMonitor.StatusReport);
            IXMETRA.IO.DebugChannel.SendLine(port, outMessage);
        }
        /// <summary>
        /// Runs when the proxy signals readiness. Monitors are configured at once but started only
        /// after a 30 second delay. The SV position log is scheduled only when its diagnostics
        /// channel setting is non-zero.
        /// </summary>
        private void asterxProxy_Initialised(object sender, EventArgs e)
        {
            ConfigureMonitors();
            IXMETRA.Timer.Current.SetToFireAfter(StartStatusMonitors, TimeSpan.FromSeconds(30));

            if (Lorlerix.LD6.Infrastructure.Settings.App.SVPositionDiagnostics > 0)
            {
                IXMETRA.Timer.Current.FireEvery(TimeSpan.FromSeconds(1), LogSVPositions);
            }
        }

        /// <summary>
        /// Parses with the current culture and default number styles; any failure, including null
        /// input, returns the supplied default.
        /// </summary>
        private Double ParseDouble(string input, Double defaultValue)
        {
            double result;
            if (double.TryParse(input, out result))
            {
                return result;
            }
            return defaultValue;
        }

        // Fires when the Show Window button is clicked
        /// <summary>
        /// HOOK: User has requested the screen for this add-in be displayed ('Equipment' button).
        /// </summary>
        public override void OpenWindow()
        {
            // Each call opens a new device window; earlier windows are not reused.
            DeviceWindow window = new DeviceWindow(host);
            window.Show();
        }

        private void clickMeButton_Click(object sender, RoutedEventArgs e)
        {
            OpenWindow();
        }

        private void asterx_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the device State change is passed on to the host, under the same property name.
            if (e.PropertyName == "State")
            {
                RaisePropertyChanged("State");
            }
        }
        #endregion

		#region ICommissioningController Members
        /// <summary>
        /// Create or fetch an instance of the Common Commissioning Utility
        /// </summary>
        public Commissioner PrepareCommissioner()
        {
            // Returns null when no script file exists. Otherwise it creates the Commissioner on
            // first use and returns the same one until OnCommissioningComplete clears the field.
            string commissionFile = CommissioningScriptPath;
            if (!File.Exists(commissionFile))
            {
                return null;
            }
            if (commissioner == null)
            {
                // The Commissioner talks to the proxy's control device, so StartController must
                // have run first.
                commissioner = new Commissioner(asterxProxy.Control.Device, logSource);
                commissioner.Logger = eventLog;
                commissioner.ScriptProgress += OnScriptProgress;
                commissioner.CommissioningComplete += OnCommissioningComplete;
            }
            return commissioner;
        }

        /// <summary>
        /// Start sending a commissioning script to this equipment device.
        /// </summary>
        public override void SendCommissioningScript(bool fullReset)
        {
            // The path is resolved on each call, so it can change once the module display name
            // becomes known.
            string commissionFile = CommissioningScriptPath;

            if (File.Exists(commissionFile))
            {
                LogEvent("Found commissioning script", commissionFile, EventType.Information);
                // The button shows "GNSS" and "Config..." on separate lines while the script is
                // being set up.
                Title = String.Format("{0}\nConfig...", standardTitle);
                try
                {
                    // The return value is not used; the commissioner field it fills is what
                    // StartScript is called on below.
                    PrepareCommissioner();
                    // The normal controller is paused for the length of the script. It is resumed
                    // in the catch block on a start failure, or in OnCommissioningComplete.
                    asterx.ControllerActive = false;
                    NMEACommissioningScript script = new NMEACommissioningScript();
                    commissioner.StartScript(script.LoadFromXML(commissionFile));
                }
                catch (Exception ex)
                {
                    LogEvent(
                        "Commissioning failure",
                        "Exception starting script: " + ex.Message, EventType.Error);
                    // StopScript is called only if a commissioner was created before the failure.
                    if (commissioner != null) commissioner.StopScript();
                    asterx.ControllerActive = true;
                }
            }
            else
            {
                LogEvent(
                    "Commissioning failure",
                    "No commissioning script located: " + commissionFile, EventType.Warning);
            }
        }

        /// <summary>
        /// Complete handling of the commissioning events, tidying up as necessary
        /// </summary>
        private void OnCommissioningComplete(object sender, EventArgs args)
        {
            // Executed and original command counts are compared; for example, 40 original and 37
            // executed gives 3 failures, logged and shown as "3 of 40 commands not processed".
            if (commissioner.ExecutedCommandCount != commissioner.OriginalCommandCount)
            {
                int failures = commissioner.OriginalCommandCount - commissioner.ExecutedCommandCount;
                LogEvent("Commissioning failure", 
                    failures + " commands not processed", EventType.Warning);
                var window = DialogPage.ConfirmWindow(
                    "Commissioning failure",
                    String.Format("{0} of {1} commands not processed", failures,
                        commissioner.OriginalCommandCount));
                // The dialog is modal, so the cleanup below waits until the user closes it.
                window.ShowDialog();
            }

            // Handlers are detached and the field cleared, so the next commissioning run builds a
            // fresh Commissioner. The controller is then resumed and an algorithm reset is
            // requested.
            RemoveAnyRecoveryScript();

            commissioner.ScriptProgress -= OnScriptProgress;
            commissioner.CommissioningComplete -= OnCommissioningComplete;
            commissioner = null;
            asterx.ControllerActive = true;
            asterx.RequestResetForAlgorithms();
            Title = standardTitle;
        }

        /// <summary>
        /// Log unsuccessful commissioning steps and show the commissioning progress in the title
        /// </summary>
        private void OnScriptProgress(ICommissioningMonitor commissioner, IMessage commandMessage, bool successful)
        {
            // A failed step is logged with the executed count at that time.
            if (!successful)
            {
                LogEvent("Commissioning failure",
                    "Unsuccessful commissioning step at step " + commissioner.ExecutedCommandCount,
                    EventType.Warning);
            }
            // The progress title spans three lines, such as "GNSS", "Config:" and "3/40".
            Title = string.Format("{0}\nConfig:\n{1}/{2}", standardTitle, commissioner.ExecutedCommandCount, commissioner.OriginalCommandCount); 
        }

        /// <summary>
        /// Generate a configuration script from the equipment's current state.
        /// The script is built from the 'Configuration.template' file and written
        /// to the filename returned by 'ConfigRecoveryScript'.
        /// </summary>
        public override void GenerateCurrentConfigurationScript()
        {
            // Fills the template's placeholders with values read from the live device control and
            // writes the result to the recovery script path. A missing template, or any exception
            // during generation, is only logged as a warning.
            string template = FindAddinFile("Configuration.template");
            if (File.Exists(template))
            {
                try
                {
                    string fileName = ConfigRecoveryScript();
                    // The old recovery script is removed first; the output is then opened with
                    // Create and shared for reading only.
                    File.Delete(fileName);
                    using (var input = File.OpenText(template))
                    using (var output = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        var fileMaker = new TextFileMaker(input);
                        var replacements = new Dictionary<string, string>
                        {
                            {"PVTMODE", asterx.Control.PVTMode.Value},
                            {"COM3NMEA", BuildNMEAConfig("COM3")},
                            {"COM4NMEA", BuildNMEAConfig("COM4")},
                            {"COM4BAUDRATE", !string.IsNullOrEmpty(asterx.Control.COM4BaudRate.Value) ? asterx.Control.COM4BaudRate.Value : "9600"},
                            {"NMEAPRECISION", asterx.Control.Precision.Value.ToString()},
                            {"PPSINTERVAL", asterx.Control.PPS.Interval.ToString()},
                            {"PPSPOLARITY", asterx.Control.PPS.Polarity == MarkerPolarity.Inactive ? "Low2High" : "High2Low"}
                        };
                        fileMaker.GenerateFile(replacements, output);
                    }
                }
                catch (Exception ex)
                {
                    LogEvent("Cannot generate commissioning script", ex.Message,
                    
                        EventType.Warning);
                }
            }
            else
            {
                LogEvent("Cannot generate commissioning script", "No template found",
                
                    EventType.Warning);
            }
        }

        /// <summary>
        /// After a recovery configuration script is generated and successfully applied, this method is called
        /// to remove that script
        /// </summary>
        public override void RemoveCurrentConfigurationScript()
        {
            string fileName = ConfigRecoveryScript();
            // Deletes the recovery file at the same path that GenerateCurrentConfigurationScript
            // writes to.
            File.Delete(fileName);
        }

        /// <summary>
        /// Joins the names of the enabled message configs with "+"; for example, GGA and HDT
        /// enabled gives "GGA+HDT". A port with none enabled gives "none", and an unknown port
        /// gives an empty string.
        /// </summary>
        private string BuildNMEAConfig(string portName)
        {
            IPortConfig config = asterx.Control.Port.Find(portName);
            if (config == null)
            {
                return "";
            }
            List<String> nmeaMessages = new List<string>();
            foreach (IMessageSupportConfig item in config.Configs)
            {
                if (item.IsEnabled)
                {
                    nmeaMessages.Add(item.Name);
                }
            }
            if (nmeaMessages.Count == 0)
            {
                return "none";
            }
            return String.Join("+", nmeaMessages.ToArray());
        }

        /// <summary>
        /// When an unexpected event occurs, this call instructs the equipment device to be reset
        /// </summary>
        public override void PerformResetForAlgorithms()
        {
            // The base reset runs first, then the device itself is asked to reset.
            base.PerformResetForAlgorithms();
            asterx.RequestResetForAlgorithms();
        }
        #endregion

		#region IDeviceAddInView Members
        /// <summary>
        /// Obtain a logger that can record high-bandwidth data from this device when desired by the user
        /// </summary>
        public override ILoggerSet GetDataLogger()
        {
            // No data logger is provided, so the host gets null.
            return null;
        }

        protected override void OnThemeChangeReported(string newTheme)
        {
            // Raises DeviceState on the device so that state colours are re-read for the new
            // theme, then sets the button brush from the application's resources.
            asterx.RaisePropertyChanged("DeviceState");
            Button.Foreground = (Brush)(Application.Current.Resources["NavButtonForegroundBrush"]);
        }

        /// <summary>
        /// These properties normally return details for describing the firmware version etc of this equipment device
        /// </summary>
        public override string Description
        {
            get { return description; }
        }

        /// <summary>
        /// These properties normally return details for describing the firmware version etc of this equipment device
        /// </summary>
        public override Version LorlerixAddinVersion
        {
            get { return versions.addin; }
        }

        /// <summary>
        /// These properties normally return details for describing the firmware version etc of this equipment device
        /// </summary>
        public override Version LorlerixControllerVersion
        {
            get { return versions.controller; }
        }

        /// <summary>
        /// This property is 'hard-coded' to specify how the Add-in is behaving.
        /// </summary>
        public override String Type
        {
            get { return "DeviceItem"; }
        }

        /// <summary>
        /// These properties are defined by the user configuration and are
        /// used to define the type of device implemented by the add-in and
        /// the type of system it is deployed to.
        /// </summary>
        public override String Title
        {
            get { return title; }
            // Every set re-binds the button text and sets the font size again, so a multi-line
            // commissioning title and the plain title share one path.
            set
            {
                title = value;
                RaisePropertyChanged("Title");
                Button.DataContext = Title;

                MillimeterToPixelConverter mmToPixConverter = new MillimeterToPixelConverter();
                Button.FontSize = (double)mmToPixConverter.Convert(3.5, typeof(double), new object(), CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// These properties are defined by the user configuration and are
        /// used to define the type of device implemented by the add-in and
        /// the type of system it is deployed to.
        /// </summary>
        public override String Manufacturer
        {
            get { return "Septentrio"; }
        }

        public override string Model
        {
            get { return DeviceModel.AsteRx2.ToString(); }
        }

        /// <summary>
        /// These properties are defined by the user configuration and are
        /// used to define the type of device implemented by the add-in and
        /// the type of system it is deployed to.
        /// </summary>
        public override Int32 Slot
        {
            get{ return slot; }
            set { slot = value; }
        }

        /// <summary>
        /// These properties are defined by the user configuration and are
        /// used to define the type of device implemented by the add-in and
        /// the type of system it is deployed to.
        /// </summary>
        public override String DevType
        {
            get { return devType; }
            // Changes the log source to "<devType> AsteRx2" for later events; OnInitialize
            // overwrites it with a fixed name.
            set
            {
                devType = value;
                logSource = devType + " AsteRx2";
            }
        }

        /// <summary>
        /// Obtain a suggested location for a commissioning script file
        /// </summary>
        public String CommissioningScriptPath
        {
            get 
            {
                // A path containing "configbackup" is used unchanged. Otherwise, when the module
                // reports the name "AsteRx2eH", "AsteRx" in the file name is replaced, so a file
                // named "AsteRx.xml" becomes "AsteRx2eH.xml" in the same folder.
                string result = FindBackupOrCommissioningScript();
                // If it's eH card change file name for standard card
                if (!result.Contains("configbackup") && SeptentrioAsteRx2.Instance.Module.DisplayName == "AsteRx2eH")
                {
                    string isolatedPath = Path.GetDirectoryName(result);
                    string isolatedFilename = Path.GetFileName(result).Replace("AsteRx", "AsteRx2eH");
                    result = Path.Combine(isolatedPath, isolatedFilename);
                }
                return result; 
            }
        }

        /// <summary>
        /// Obtain device-specific details for this device
        /// </summary>
        public override IModuleInformation ModuleInfo
        {
            // Reads the proxy's module, so this property is usable only after StartController has
            // created the proxy.
            get { return asterxProxy.Module; }
        }
        #endregion

        #region IGPSPositionService Methods

        /// <summary>
        /// General location service for devices that can report their current geographical position
        /// </summary>
        public override bool RequestPosition()
        {
            // Removing the handler before adding it keeps repeated requests from subscribing
            // twice.
            if (asterxProxy != null && asterxProxy.Observation != null)
            {
                asterxProxy.Observation.PositionReceived -= OnPositionReceived;
                asterxProxy.Observation.PositionReceived += OnPositionReceived;
            }
            else
            {
                // Until the proxy and its observation exist, the request is retried every 2
                // seconds on the UI timer. True is returned at once either way.
                IXMETRA.Timer.UI.SetToFireAfter(DeferredPositionRequest, TimeSpan.FromSeconds(2));
            }

            return true;
        }

        private void DeferredPositionRequest(object sender, EventArgs args)
        {
            this.RequestPosition();
        }

        private void OnPositionReceived(IPosition position)
        {
            // Passes each position to the host as latitude and longitude in degrees.
            host.NewPosition(position.Geog.Latitude.AsDegree.Value, position.Geog.Longitude.AsDegree.Value);
        }
        #endregion

        #region SV Position logging

        /// <summary>
        /// Adds twelve GPS almanac fields in a fixed column order; a null entry adds nothing, so
        /// that line ends after the position columns.
        /// </summary>
        private void AddAlmanac(List<String> parts, IXMETRA.GNSS.IAlmanacGPSSV almanacEntry)
        {
            if (almanacEntry != null)
            {
                parts.Add(almanacEntry.ToI.ToString());
                parts.Add(almanacEntry.ToA.ToString());
                parts.Add(almanacEntry.Health.ToString());
                parts.Add(almanacEntry.Eccent.ToString(".0000000000"));
                parts.Add(almanacEntry.I0.ToString(".0000000000", null));
                parts.Add(almanacEntry.OmegaDot.ToString(".0000000000", null));
                parts.Add(almanacEntry.RootA.ToString(".0000000000"));
                parts.Add(almanacEntry.Omega0.ToString(".0000000000", null));
                parts.Add(almanacEntry.Omega.ToString(".0000000000", null));
                parts.Add(almanacEntry.M0.ToString(".0000000000", null));
                parts.Add(almanacEntry.Af0.ToString(".0000000000"));
                parts.Add(almanacEntry.Af1.ToString(".0000000000"));
            }
        }
        /// <summary>
        /// Adds the twelve GLONASS almanac fields with their own precisions; a null entry adds
        /// nothing.
        /// </summary>
        private void AddAlmanac(List<String> parts, IXMETRA.GNSS.IAlmanacGlonassSV almanacEntry)
        {
            if (almanacEntry != null)
            {
                parts.Add(almanacEntry.Channel.ToString());
                parts.Add(almanacEntry.ToI.ToString());
                parts.Add(almanacEntry.Health.ToString());
                parts.Add(almanacEntry.DNA.ToString());
                parts.Add(almanacEntry.Lambda.ToString(".0000", null));
                parts.Add(almanacEntry.TLambda.ToString(".000"));
                parts.Add(almanacEntry.Eccent.ToString(".000000"));
                parts.Add(almanacEntry.Perigee.ToString(".000", null));
                parts.Add(almanacEntry.DeltaI.ToString(".0000", null));
                parts.Add(almanacEntry.DeltaDrac.ToString(".00000"));
                parts.Add(almanacEntry.DeltaDracDot.ToString(".000"));
                parts.Add(almanacEntry.TauN.ToString(".000000"));
            }
        }
        /// <summary>
        /// Handle each cycle time event from the 'fixed 1Hz event' to check if SV Position messages should be logged
        /// </summary>
        private void LogSVPositions(object sender, EventArgs args)
        {
            // Runs every second. A fix time within 500 ms of the last one logged produces a single
            // "NO FIX" line instead of satellite lines; otherwise lastFix moves forward and one
            // line is written per GPS and per GLONASS satellite.
            string timeStamp = DateTime.Now.ToString("HH:mm:ss.fff");
            IPosition position = asterx.Observation.Position;
            DateTime fix = position.FixInfo.UTCTime;
            if (Math.Abs((fix - lastFix).TotalMilliseconds) < 500)
            {
                IXMETRA.IO.DebugChannel.SendLine(Lorlerix.LD6.Infrastructure.Settings.App.SVPositionDiagnostics, timeStamp + ",NO FIX");
                return;
            }
            lastFix = fix;

            // Log GPS SV positions
            IXMETRA.GNSS.IGPSSVInfoSet gpsConstellation = position.Constellation.GPS;
            if (gpsConstellation != null)
            {
                for (int svIndex = 0; svIndex < gpsConstellation.NmrSV; svIndex++)
                {
                    // Each line holds the label, local time, fix time, PRN, tracking state,
                    // azimuth, elevation (both blank without a position) and then the almanac
                    // fields. An exception appends its message, and the partial line is still
                    // sent.
                    List<String> messageParts = new List<string>();
                    try
                    {
                        messageParts.Add("GPS Position");
                        messageParts.Add(timeStamp);
                        messageParts.Add(fix.ToString("HH:mm:ss"));

                        IXMETRA.GNSS.IGPSSVInfo sv = gpsConstellation.GetSV(svIndex);
                        messageParts.Add(sv.PRN.ToString());
                        messageParts.Add(sv.IsTracked ? "TRACKED" : "NOT TRACKED");
                        if (sv.HasPosition)
                        {
                            messageParts.Add(sv.Azi.AsHeading.Value.ToString("0.00000"));
                            messageParts.Add(sv.Elev.AsDegree.Value.ToString("0.00000"));
                        }
                        else
                        {
                            messageParts.Add("");
                            messageParts.Add("");
                        }
                        AddAlmanac(messageParts, asterx.Observation.Almanac.FindGPSSV(sv.PRN));
                    }
                    catch (Exception ex)
                    {
                        messageParts.Add(ex.Message);
                    }
                    string message = String.Join(",", messageParts.ToArray());
                    IXMETRA.IO.DebugChannel.SendLine(Lorlerix.LD6.Infrastructure.Settings.App.SVPositionDiagnostics, message);
                }
            }

            // Log Glonass SV positions
            IXMETRA.GNSS.IGlonassSVInfoSet gloConstellation = position.Constellation.Glonass;
            if (gloConstellation != null)
            {
                for (int svIndex = 0; svIndex < gloConstellation.NmrSV; svIndex++)
                {
                    List<String> messageParts = new List<string>();
                    try
                    {
                        messageParts.Add("GLO Position");
                        messageParts.Add(timeStamp);
                        messageParts.Add(fix.ToString("HH:mm:ss"));

                        IXMETRA.GNSS.IGlonassSVInfo sv = gloConstellation.GetSV(svIndex);
                        // GLONASS satellites are identified by slot with an " R" suffix, and their
                        // almanac is looked up by the same slot.
                        messageParts.Add(sv.Slot + " R");
                        messageParts.Add(sv.IsTracked ? "TRACKED" : "NOT TRACKED");
                        if (sv.HasPosition)
                        {
                            messageParts.Add(sv.Azi.AsHeading.Value.ToString("0.00000"));
                            messageParts.Add(sv.Elev.AsDegree.Value.ToString("0.00000"));
                        }
                        else
                        {
                            messageParts.Add("");
                            messageParts.Add("");
                        }
                        AddAlmanac(messageParts, asterx.Observation.Almanac.FindGloSV(sv.Slot));
                    }
                    catch (Exception ex)
                    {
                        messageParts.Add(ex.Message);
                    }
                    string message = String.Join(",", messageParts.ToArray());
                    IXMETRA.IO.DebugChannel.SendLine(Lorlerix.LD6.Infrastructure.Settings.App.SVPositionDiagnostics, message);
                }

            }
        }
        #endregion

        #region Almanac
        /// <summary>
        /// Writes every GPS and then every GLONASS almanac entry. Blank fix-time, tracking, azimuth
        /// and elevation columns keep the almanac fields in the same positions as in the SV
        /// position lines. Output goes to the SV position diagnostics channel.
        /// </summary>
        void OutputAlmanacChange(object sender, EventArgs args)
        {
            string current = DateTime.Now.ToString("HH:mm:ss");

            foreach (IXMETRA.GNSS.IAlmanacGPSSV almanacEntry in asterx.Observation.Almanac.SV)
            {
                List<String> messageParts = new List<string>();
                messageParts.Add("GPS Almanac");
                messageParts.Add(current);
                messageParts.Add("");

                try
                {
                    messageParts.Add(almanacEntry.PRN.ToString());
                    messageParts.Add("");
                    messageParts.Add("");
                    messageParts.Add("");
                    AddAlmanac(messageParts, almanacEntry);
                }
                catch (Exception ex)
                {
                    messageParts.Add(ex.Message);
                }
                string logMessage = String.Join(",", messageParts.ToArray());
                IXMETRA.IO.DebugChannel.SendLine(Lorlerix.LD6.Infrastructure.Settings.App.SVPositionDiagnostics, logMessage);
            }

            foreach (IXMETRA.GNSS.IAlmanacGlonassSV almanacEntry in asterx.Observation.Almanac.GloSV)
            {
                List<String> messageParts = new List<string>();
                messageParts.Add("GLO Almanac");
                messageParts.Add(current);
                messageParts.Add("");

                try
                {
                    messageParts.Add(almanacEntry.Slot.ToString());
                    messageParts.Add("");
                    messageParts.Add("");
                    messageParts.Add("");
                    AddAlmanac(messageParts, almanacEntry);
                }
                catch (Exception ex)
                {
                    messageParts.Add(ex.Message);
                }
                string logMessage = String.Join(",", messageParts.ToArray());
                IXMETRA.IO.DebugChannel.SendLine(Lorlerix.LD6.Infrastructure.Settings.App.SVPositionDiagnostics, logMessage);
            }
        }

        #endregion
    }
}
