/*
 * Builds the add-in's device button and wires it to a GNSS card through a remote proxy and the
 * shared VeltaVel singleton. OnInitialize loads the add-in settings, then StartController builds
 * the host connections and the proxy. When the proxy reports it is initialised, the status
 * monitors are configured at once and started 30 seconds later by a timer. The Send...Script
 * methods load XML command scripts into a lazily created Commissioner, pause the controller and
 * start the script. Progress and completion callbacks update the button title, and completion
 * reactivates the controller. Optional diagnostic timers write CSV lines of latencies, satellite
 * positions and almanac data.
 */
using System;
using System.AddIn;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.VeltaVel;
using Lorlerix.LD6.Infrastructure;
using static Lorlerix.LD6.Infrastructure.Settings;
using Lorlerix.Utils;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    [AddIn("VeltaVel", Version = "1.0.0.0", Publisher = "Lorlerix", Description = "Entry Button")]
    public partial class AddInUI : GPSAddInView
    {
        /// <summary>
        /// Public handle to the process-wide VeltaVel singleton; the constructor assigns the same
        /// instance again, so both paths refer to one object.
        /// </summary>
        public VeltaVel oem6 = VeltaVel.Instance;
        /// <summary>
        /// Base button text, set to "GNSS" in the constructor; every temporary "Config..." title is
        /// built from it and completion restores it.
        /// </summary>
        private string standardTitle = "";
        /// <summary>
        /// Backing store for Title; read and written only through the Title property so change
        /// notifications and the button rebinding happen together.
        /// </summary>
        private string title = "";
        private string description = "VeltaVel";
        private int slot;

        /// <summary>
        /// Backing store for DevType; its setter also rebuilds logSource.
        /// </summary>
        private string devType;

        /// <summary>
        /// Remote proxy to the card, created in StartController; members that read it before then
        /// (ModuleInfo, PrepareCommissioner) depend on StartController having run.
        /// </summary>
        private Lorlerix.Device.VeltaVel.RemoteOem6 oem6Proxy;
        private AssemblyVersions versions = new AssemblyVersions();
        private AssemblySettings settings = new AssemblySettings();
        /// <summary>
        /// Created on demand by PrepareCommissioner or PrepareOperationModeCommissioner and set
        /// back to null in OnCommissioningComplete, so each script run after a completion gets a
        /// fresh instance.
        /// </summary>
        private Lorlerix.API.Tools.Commissioner commissioner;
        /// <summary>
        /// Host, config and data ports gathered in StartController and later handed to the status
        /// monitors when they start.
        /// </summary>
        private Lorlerix.API.Device.StdConnectivity connections;

        #region constructor

        /// <summary>
        /// Single live instance; the constructor refuses a second one and nothing in this class
        /// resets it.
        /// </summary>
        private static AddInUI theAddin;

        public AddInUI()
        {
            // A second construction throws before any UI is built, so the first instance stays the
            // one returned by Instance.
            if (AddInUI.theAddin != null)
                throw new System.InvalidOperationException("Currently unable to create multiple addin instances");
            AddInUI.theAddin = this;

            this.InitializeComponent();
            // Addin and controller versions are read once here and later served by
            // LorlerixAddinVersion and LorlerixControllerVersion.
            this.versions = GetAssemblyVersions(Assembly.GetExecutingAssembly(), "Lorlerix.Device.VeltaVel");
            this.oem6 = VeltaVel.Instance;

            standardTitle = "GNSS";
            // Assigning through the Title setter also raises the change notification, binds the
            // button and sizes its font.
            Title = standardTitle;
            Button.DataContext = Title;

            MillimeterToPixelConverter mtp = new MillimeterToPixelConverter();
            // Converts a 3.5 mm font height to pixels for the current UI culture; the Title setter
            // repeats this whenever the title changes.
            Button.FontSize = (double)mtp.Convert(3.5, typeof(double), new object(), CultureInfo.CurrentUICulture);
            this.OldBias = null;
        }

        /// <summary>
        /// Static access point used by the logging helpers and Settings; it throws if no add-in has
        /// been constructed yet.
        /// </summary>
        public static AddInUI Instance
        {
            get
            {
                if (AddInUI.theAddin == null)
                    throw new InvalidOperationException("No Addin has been instantiated");
                return AddInUI.theAddin;
            }
        }

        /// <summary>
        /// Returns whatever settings object the instance holds: the empty one from field
        /// initialisation until OnInitialize replaces it with the one read from the add-in config
        /// file.
        /// </summary>
        public static AssemblySettings Settings
        {
            get
            {
                return AddInUI.Instance.settings;
            }
        }
        #endregion

        #region Logging

        public static void LogEvent(string message, EventType eventType)
        {
            LogEvent(message, "", eventType);
        }

        /// <summary>
        /// Both overloads go through Instance, so they throw if no add-in exists, and they quietly
        /// drop the event while eventLog is still null, before OnInitialize has run.
        /// </summary>
        public static void LogEvent(string message, string detail, EventType eventType)
        {
            if (AddInUI.Instance.eventLog == null)
                return;
            EventReport newEvent = new EventReport(message, eventType, AddInUI.Instance.logSource, detail);
            AddInUI.Instance.eventLog.Add(newEvent);
        }
        #endregion

        /// <summary>
        /// Host hook that runs the start-up order: event log first, so later failures can be
        /// logged, then the settings file, then the controller.
        /// </summary>
        protected override void OnInitialize()
        {
            eventLog = host.GetEventLog(moduleControl.Type);
            // Overwrites any logSource built earlier by the DevType setter; whichever of the two
            // runs last decides the source name in logs and status monitors.
            logSource = "GNSS VeltaVel";

            // Failures from locating or reading the config file or from StartController are logged
            // as one "Initialisation failed" error and are not rethrown, so the host keeps running
            // without a controller.
            try
            {
                string file = FindAddinConfig();

                settings = new AssemblySettings(file);
                // Each key in the loaded settings is logged as "key = value" at Details level.
                LogSettings();
                // info collected from addin description file
                StartController();
            }
            catch (Exception ex)
            {
                LogEvent("Initialisation failed", ex.Message, EventType.Error);
            }
        }

        internal bool? OldBias { get; set; }

        private void LogSettings()
        {
            foreach (string key in settings.Settings)
            {
                LogEvent("Found add-in setting", key + " = " + settings[key], EventType.Details);
            }
        }

        /// <summary>
        /// Builds the connection description and the proxy, then hooks the proxy and singleton
        /// events before InitialiseOem6 is called, so events raised from that call onward reach the
        /// handlers.
        /// </summary>
        private void StartController()
        {
            connections = new StdConnectivity();
            connections.Host = host.GetHost(moduleControl.Type);
            connections.ConfigPort = host.GetPort(moduleControl.Type, "CONFIG");
            // The primary data port is a fixed value, while the other ports come from the host for
            // this module type.
            connections.PrimaryDataPort = 9011;
            connections.SecondaryDataPort = host.GetPort(moduleControl.Type, "DATA2");

            System.Diagnostics.Trace.WriteLine("OEM6: " + connections.ToString());

            int servicePort = host.GetPort(moduleControl.Type, "SERVICE");
            // The proxy is bound to the UI timer and talks to the host on the SERVICE port.
            oem6Proxy = new Lorlerix.Device.VeltaVel.RemoteOem6(IXMETRA.Timer.UI, connections.Host, servicePort);
            oem6Proxy.Initialised += oem6Proxy_Initialised;

            // then need to change panel info from oem6
            oem6.PropertyChanged += oem6_PropertyChanged;

            // Both module events share one handler, which waits until name and firmware are both
            // known before reporting.
            oem6Proxy.Module.DisplayNameChanged += oem6_ModuleInformationChanged;
            oem6Proxy.Module.FirmwareVersionChanged += oem6_ModuleInformationChanged;

            // start the proxy
            oem6.InitialiseOem6(oem6Proxy, connections);
            // The slot given by the host is copied onto the singleton's module after
            // initialisation.
            oem6.Module.Slot = Slot;
        }

        /// <summary>
        /// Runs on every name or firmware change until both values are non-empty, then reports once
        /// to the global event log and detaches both subscriptions so later changes are ignored.
        /// </summary>
        void oem6_ModuleInformationChanged()
        {
            if (String.IsNullOrEmpty(oem6.Module.DisplayName) || String.IsNullOrEmpty(oem6.Module.FirmwareVersion))
                return;

            // only report once... (because there will be a lot more calsl to displayname and fwversion
            // note: no need to remove from firmware version, as only one will fire one occasion
            oem6Proxy.Module.DisplayNameChanged -= oem6_ModuleInformationChanged;
            oem6Proxy.Module.FirmwareVersionChanged -= oem6_ModuleInformationChanged;

            // Values are trimmed before formatting, e.g. "CardName X, FirmwareVersion Y".
            Lorlerix.API.Logging.EventReport cardDetails = new Lorlerix.API.Logging.EventReport("GNSS Addin", Lorlerix.API.Logging.EventType.Details, String.Format("CardName {0}, FirmwareVersion {1}",
                oem6Proxy.Module.DisplayName.Trim(), oem6Proxy.Module.FirmwareVersion.Trim()));
            Lorlerix.API.Logging.EventLogger.TheEventLog.Add(cardDetails);
            ModuleInformationChangeReported();
        }

        /// <summary>
        /// Reads thresholds from settings with built-in defaults and applies them to each monitor;
        /// unparsable or missing values fall back, so "abc" for ctrlError gives 30.
        /// </summary>
        private void ConfigureMonitors()
        {
            // configport - addin
            double configportWarn = ParseDouble(settings.Read("ctrlError", "30"), 30.0);
            this.oem6.StatusMonitors.ControlMonitor.StatusName = "Config Port";
            // With the default 30 the config-port thresholds become (30, 30, 300): one value
            // serves as warning and error, and the third is ten times it.
            oem6.StatusMonitors.ControlMonitor.Thresholds.Update(configportWarn, configportWarn, 10 * configportWarn);

            double posnWarn = ParseDouble(settings.Read("posnWarning", "2"), 2.0);
            double posnErr = ParseDouble(settings.Read("posnError", "5"), 5.0);
            // Defaults give (2, 5, 50) for position: warning, error, and ten times the error.
            this.oem6.StatusMonitors.PositionMonitor.Thresholds.Update(posnWarn, posnErr, 10 * posnErr);

            // comms
            double commsWarn = ParseDouble(settings.Read("dataWarning", "20"), 20.0);
            double commsErr = ParseDouble(settings.Read("dataError", "30"), 30.0);
            this.oem6.StatusMonitors.NMEAMonitor.StatusName = "NMEA";
            // NMEA and raw streams share the same data thresholds; defaults give (20, 30, 300) for
            // both.
            this.oem6.StatusMonitors.NMEAMonitor.Thresholds.Update(commsWarn, commsErr, 10 * commsErr);
            this.oem6.StatusMonitors.RawMonitor.StatusName = "Raw";
            this.oem6.StatusMonitors.RawMonitor.Thresholds.Update(commsWarn, commsErr, 10 * commsErr);

            // SVs
            double nSVWarning = ParseDouble(settings.Read("satWarning", "5"), 5.0);
            double nSVError = ParseDouble(settings.Read("satError", "3"), 3.0);
            this.oem6.StatusMonitors.SVCountMonitor.StatusName = "No of satellites";
            // Satellite count is reversed from the other monitors, since fewer is worse; with
            // defaults warning is 5, error 3 and the third threshold 0.
            this.oem6.StatusMonitors.SVCountMonitor.HighErrorLowGood = false;
            this.oem6.StatusMonitors.SVCountMonitor.Thresholds.Update(nSVWarning, nSVError, 0.0);
            this.oem6.GPSMonitor.StatusName = "GPS SVs tracked";
            this.oem6.GlonassMonitor.StatusName = "GLO SVs tracked";

            // general
            this.oem6.StatusMonitors.StatusName = this.logSource;
            this.oem6.StatusMonitors.Logger = eventLog;
        }

        /// <summary>
        /// Fired once by the 30-second timer set in oem6Proxy_Initialised; the per-constellation
        /// monitors are disabled before being started, then all standard monitors are started with
        /// the proxy and connections.
        /// </summary>
        private void StartStatusMonitors(object sender, EventArgs args)
        {
            this.oem6.GPSMonitor.Enabled = false;
            this.oem6.GPSMonitor.Start(0.0);
            this.oem6.GlonassMonitor.Enabled = false;
            this.oem6.GlonassMonitor.Start(0.0);
            this.oem6.StatusMonitors.StartAll(oem6Proxy, connections);

            // Latency output and almanac-change output are switched on only when the latency
            // diagnostic channel number is positive.
            if (App.PortLatencyDiagnostics > 0)
            {
                IXMETRA.Timer.Current.FireEvery(TimeSpan.FromSeconds(1.0), OutputLatencies);
                this.oem6.Observation.AlmanacChanged += OutputAlmanacChange;
            }
        }

        /// <summary>
        /// Once a second, writes one CSV line: local time to milliseconds, then position, NMEA, raw
        /// and config-port status reports in that order.
        /// </summary>
        private void OutputLatencies(object sender, EventArgs args)
        {
            IXMETRA.IO.DebugChannel.SendLine(App.PortLatencyDiagnostics, String.Format("{0},OEM6 LATENCY,{1},{2},{3},{4}",
                DateTime.Now.ToString("HH:mm:ss.fff"),
                oem6.StatusMonitors.PositionMonitor.StatusReport,
                oem6.StatusMonitors.NMEAMonitor.StatusReport,
                oem6.StatusMonitors.RawMonitor.StatusReport,
                oem6.StatusMonitors.ControlMonitor.StatusReport));
        }

        /// <summary>
        /// Monitors are configured immediately but not started until 30 seconds later; the SV
        /// position logger, when enabled, starts ticking at once.
        /// </summary>
        void oem6Proxy_Initialised(object sender, EventArgs e)
        {
            ConfigureMonitors();
            IXMETRA.Timer.Current.SetToFireAfter(StartStatusMonitors, TimeSpan.FromSeconds(30.0));

            if (App.SVPositionDiagnostics > 0)
            {
                IXMETRA.Timer.Current.FireEvery(TimeSpan.FromSeconds(1.0), LogSVPositions);
            }
        }

        /// <summary>
        /// double.TryParse uses the current culture, so "2.5" parses as 2.5 only where "." is the
        /// decimal separator; on failure the given default is returned.
        /// </summary>
        private double ParseDouble(string input, double defaultValue)
        {
            double value;
            if (double.TryParse(input, out value))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// Each click builds and shows a new DeviceWindow through OpenWindow.
        /// </summary>
        private void clickMeButton_Click(object sender, RoutedEventArgs e)
        {
            OpenWindow();
        }

        void oem6_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the singleton's "State" change is forwarded as this add-in's own "State"
            // notification; other property names are ignored.
            if (e.PropertyName == "State")
                RaisePropertyChanged("State");
        }

        public override void OpenWindow()
        {
            var mmiWindow = new DeviceWindow(this.host);
            mmiWindow.Show();
        }

        /// <summary>
        /// Returns null when the factory-reset script file is absent; otherwise creates the
        /// commissioner on first use and resets the NMEA filter to defaults on every call,
        /// including when an existing commissioner is reused.
        /// </summary>
        public Lorlerix.API.Tools.Commissioner PrepareCommissioner()
        {
            string file = "";

            // Fixed location of the factory-reset script; SendCommissioningScript checks the same
            // path before calling this.
            file = @"c:\Lorlerix\mmi\Factory_Reset_Operation_Mode_LD6.oem6";

            if (!File.Exists(file))
                return null;

            // need to make this
            if (this.commissioner == null)
            {
                // the oem6proxy controller is a device control
                this.commissioner = new Lorlerix.API.Tools.Commissioner(oem6Proxy.Control.Device, logSource);
                this.commissioner.Logger = eventLog;
                this.commissioner.ScriptProgress += OnScriptProgress;
                this.commissioner.CommissioningComplete += OnCommissioningComplete;
                // For this commissioner, completion runs OnCommissioningComplete and then the
                // singleton's RefreshMMI as a second subscriber.
                this.commissioner.CommissioningComplete += this.oem6.RefreshMMI;

            }

            // this sets everything to default
            this.oem6.NmeaFilter.DefaultSettings();

            // The NMEA filter reset above runs before this return whether or not a new
            // commissioner was made.
            return this.commissioner;

        }
        /// <summary>
        /// Order matters: the commissioner is prepared, the controller is paused, the reset script
        /// is loaded and extended by userScriptMods, then started; the controller resumes in
        /// OnCommissioningComplete or in the catch block.
        /// </summary>
        public override void SendCommissioningScript(bool fullReset)
        {
            string file = "";

            // default is to look for a script file at a well-known place
            file = @"c:\Lorlerix\mmi\Factory_Reset_Operation_Mode_LD6.oem6";

            if (File.Exists(file))
            {
                LogEvent("Found commissioning script (Factory Reset)", file, EventType.Details);
                // Shows "GNSS\nConfig..." until progress callbacks replace it with step counts.
                Title = string.Format("{0}\nConfig...", standardTitle);

                try
                {
                    // the port that gets set is determined by the file being loaded
                    PrepareCommissioner();

                    // stop the controller from running
                    oem6.ControllerActive = false;

                    // This empty script is replaced by the one loaded from the XML file before
                    // anything is added to it.
                    CommandScript scriptCombine = new CommandScript();
                    NMEACommissioningScript commands = new NMEACommissioningScript();

                    // 1. load factory reset first
                    scriptCombine = commands.LoadFromXML(file);

                    // 2. add the external RTCM source and heading commands
                    userScriptMods(ref scriptCombine);

                    // start the commissioning
                    commissioner.StartScript(scriptCombine);
                }
                catch (Exception ex)
                {
                    LogEvent("Commissioning failure", "Exception starting script: " + ex.Message, EventType.Error);
                    // On a failure, any running script is stopped and the controller is switched
                    // back on so the card is not left paused.
                    if (commissioner != null) commissioner.StopScript();
                    this.oem6.ControllerActive = true;
                }
            }
            else
            {
                LogEvent("Commissioning failure", "No commissioning script located", EventType.Warning);
            }
        }

        /// <summary>
        /// Same flow as SendCommissioningScript but with a different script file and no extra
        /// commands from userScriptMods.
        /// </summary>
        public override void SendCardInitialisationScript(bool fullReset)
        {
            //ie not a factory reset
            string file = "d:\\Lorlerix\\mmi\\Oem6InitialisationScript.xml";

            if (File.Exists(file))
            {
                LogEvent("Found commissioning script (Initialise...)", file, EventType.Details);
                Title = string.Format("{0}\nConfig...", standardTitle);

                try
                {
                    // the port that gets set is determined by the file being loaded
                    PrepareCommissioner();

                    // stop the controller from running
                    oem6.ControllerActive = false;

                    CommandScript scriptCombine = new CommandScript();
                    NMEACommissioningScript commands = new NMEACommissioningScript();

                    // 1. load
                    scriptCombine = commands.LoadFromXML(file);

                    // start the commissioning
                    commissioner.StartScript(scriptCombine);
                }
                catch (Exception ex)
                {
                    LogEvent("Commissioning failure", "Exception starting script: " + ex.Message, EventType.Error);
                    if (commissioner != null) commissioner.StopScript();
                    this.oem6.ControllerActive = true;
                }
            }
            else
            {
                LogEvent("Commissioning failure", "No commissioning script located", EventType.Warning);
            }
        }

        /// <summary>
        /// 1. just before changing from factory to operation mode
        /// 2. change back to Rover from LD6 - this is done anyway, every time the Addin starts
        /// 3. after change from maint to Rover
        /// </summary>
        public Lorlerix.API.Tools.Commissioner PrepareOperationModeCommissioner()
        {
            // Unlike PrepareCommissioner, this neither resets the NMEA filter nor subscribes
            // RefreshMMI; OnCommissioningComplete still calls RefreshMMI directly.
            string file = "";

            file = @"c:\Lorlerix\mmi\Operation_Mode_LD6.oem6";


            // Null is returned when the operation-mode script is missing; the caller ignores the
            // return and uses the field.
            if (!File.Exists(file))
                return null;

            // need to make this
            if (this.commissioner == null)
            {
                // the oem6proxy controller is a device control
                this.commissioner = new Lorlerix.API.Tools.Commissioner(oem6Proxy.Control.Device, logSource);
                this.commissioner.Logger = eventLog;
                this.commissioner.ScriptProgress += OnScriptProgress;
                this.commissioner.CommissioningComplete += OnCommissioningComplete;

            }
            return this.commissioner;
        }

        /// <summary>
        /// Nothing happens unless fullReset is true; the mode string is matched against the LD6Mode
        /// names to pick the script file.
        /// </summary>
        public override void SendOperatingModeScript(bool fullReset, string mode)
        {
            //note: when users sets LD6_OPERATIONGMODE from MMI, config script set correct value for rtcm port for subsequent resets to operation mode
            string file = "";

            file = @"c:\Lorlerix\mmi\Operation_Mode_LD6.oem6";

            if (File.Exists(file))
            {
                LogEvent("Found commissioning script (Operation mode)", file, EventType.Details);
                Title = string.Format("{0}\nConfig...", standardTitle);

                try
                {
                    // With fullReset false the branch is skipped, so the title stays
                    // "...Config..." and no script runs.
                    if (fullReset == true)
                    {
                        // the port that gets set is determined by the file being loaded
                        PrepareOperationModeCommissioner();

                        // stop the controller from running
                        oem6.ControllerActive = false;

                        // Starts empty and receives the mode's script by AppendScript; a mode
                        // matching neither name, or a missing file, leaves it empty, and it is
                        // still started.
                        CommandScript scriptCombine = new CommandScript();
                        NMEACommissioningScript commands = new NMEACommissioningScript();

                        // match mode to correct file to load
                        if (mode == LD6Mode.Operation.ToString())
                        {
                            file = @"c:\Lorlerix\mmi\Operation_Mode_LD6.oem6";
                            if (File.Exists(file))
                            {
                                scriptCombine.AppendScript(commands.LoadFromXML(file));
                            }
                        }
                        else if (mode == LD6Mode.Maintenance.ToString())
                        {
                            file = @"c:\Lorlerix\mmi\Operation_Mode_Maint.oem6";
                            if (File.Exists(file))
                            {
                                scriptCombine.AppendScript(commands.LoadFromXML(file));
                            }
                        }

                        // Set just before starting and cleared in OnCommissioningComplete.
                        App.CommissionFlag = true;
                        // start the commissioning
                        commissioner.StartScript(scriptCombine);
                    }
                }
                catch (Exception ex)
                {
                    LogEvent("Commissioning failure", "Exception starting script: " + ex.Message, EventType.Error);
                    if (commissioner != null) commissioner.StopScript();
                    this.oem6.ControllerActive = true;
                }
            }
            else
            {
                LogEvent("Commissioning failure", "No commissioning script located", EventType.Warning);
            }
        
        }
        /// <summary>
        /// Runs when a script ends: reports any shortfall, detaches this class's handlers, drops
        /// the commissioner, clears CommissionFlag, reactivates the controller, refreshes the MMI
        /// and restores the plain title.
        /// </summary>
        void OnCommissioningComplete(object sender, EventArgs args)
        {
            if (this.commissioner.ExecutedCommandCount != this.commissioner.OriginalCommandCount)
            {
                // Example: 10 original commands with 7 executed gives 3, shown as "3 of 10
                // commands not processed".
                int unexecutedCommandCount = this.commissioner.OriginalCommandCount - this.commissioner.ExecutedCommandCount;

                LogEvent("Commissioning failure", unexecutedCommandCount.ToString() + " commands not processed", EventType.Warning);
                DialogPage page = DialogPage.ConfirmWindow("Commissioning failure", string.Format("{0} of {1} commands not processed", unexecutedCommandCount, commissioner.OriginalCommandCount));
                page.ShowDialog();
            }

            commissioner.ScriptProgress -= OnScriptProgress;
            commissioner.CommissioningComplete -= OnCommissioningComplete;
            // Handlers are removed before the reference is dropped so this instance no longer
            // calls back; the next Prepare call builds a new one.
            this.commissioner = null;

            App.CommissionFlag = false;
            this.oem6.ControllerActive = true;
            this.oem6.RefreshMMI(this, null);
            Title = standardTitle;
        }
        /// <summary>
        /// The parameter shadows the commissioner field; counts come from the monitor passed in.
        /// </summary>
        void OnScriptProgress(ICommissioningMonitor commissioner, IMessage commandMessage, bool successful)
        {
            if (!successful)
            {
                LogEvent("Commissioning failure", "Unsuccessful commissioning step at step " + commissioner.ExecutedCommandCount.ToString(), EventType.Warning);
            }

            // Example: after step 3 of 10 the button reads "GNSS\nConfig:\n3/10".
            Title = string.Format("{0}\nConfig:\n{1}/{2}", standardTitle, commissioner.ExecutedCommandCount, commissioner.OriginalCommandCount);
        }

        public override void PerformResetForAlgorithms()
        {
            // The base reset runs before the singleton is asked to reset its algorithms.
            base.PerformResetForAlgorithms();
            oem6.RequestResetForAlgorithms();
        }
        #region navcomms


        public override ILoggerSet GetDataLogger()
        {
            // No data logger is supplied; callers receive null.
            return null;
        }
        #endregion

        /// <summary>
        /// Re-raising DeviceState makes bindings re-evaluate state colours under the new theme, and
        /// the button foreground is re-read from the application resources.
        /// </summary>
        protected override void OnThemeChangeReported(string newTheme)
        {
            // force a recast of the scheme to see changes
            this.oem6.RaisePropertyChanged("DeviceState");
            Button.Foreground = (System.Windows.Media.Brush)Application.Current.Resources["NavButtonForegroundBrush"];
        }

        /// <summary>
        /// Appends commands after the loaded factory-reset script: an INTERFACEMODE command chosen
        /// by the saved external RTCM source, then, for a heading card, the dual-antenna alignment
        /// and zero heading offset commands.
        /// </summary>
        private void userScriptMods(ref CommandScript script)
        {
            string setCmd = null;

            // Settings are reloaded on every call, so the latest saved RTCM choice is used.
            RTCMSwitchState.loadSettings();
            if (RTCMSwitchState.extRtcmSource == Lorlerix.LD6.Infrastructure.eRTCMType.NOVATEL)
            {
                setCmd = "INTERFACEMODE COM3 RTCM NOVATEL OFF";
            }
            else if(RTCMSwitchState.extRtcmSource == Lorlerix.LD6.Infrastructure.eRTCMType.BINARY)
            {
                setCmd = "INTERFACEMODE COM3 LORLERIX_RTCM NOVATEL OFF";
            }

            // The command text is passed as both arguments of AddCommand.
            script.AddCommand(setCmd, setCmd);

            if (this.oem6.IsHeadingCard == true)
            {
                script.AddCommand("DUALANTENNAALIGN ENABLE 1 1", "DUALANTENNAALIGN ENABLE 1 1");
                script.AddCommand("HEADINGOFFSET 0.0", "HEADINGOFFSET 0.0");
            }
        }
        #region property overrides

        /// <summary>
        /// Addin description
        /// </summary>
        public override string Description
        {
            get
            {
                return this.description;
            }
        }

        /// <summary>
        /// The lorlerix addin/controller version, indentifed in the 
        /// [LorlerixVersion] section of the xml
        /// </summary>
        public override System.Version LorlerixAddinVersion
        {
            // Comes from the versions read in the constructor.
            get
            {
                return versions.addin;
            }
        }

        /// <summary>
        /// The lorlerix addin/controller version, indentifed in the 
        /// [LorlerixVersion] section of the xml
        /// </summary>
        public override System.Version LorlerixControllerVersion
        {
            get
            {
                return versions.controller;
            }
        }


        /// <summary>
        /// Type - used by the host
        /// </summary>
        public override string Type
        {
            get
            {
                // Fixed type string reported to the host.
                return "DeviceItem";
            }
        }

        /// <summary>
        /// Title
        /// </summary>
        public override string Title
        {
            get
            {
                return this.title;
            }

            // Besides storing the value, the setter raises the change notification, rebinds the
            // button to the new text and recomputes the 3.5 mm font size.
            set
            {
                this.title = value;
                this.RaisePropertyChanged("Title");

                // all instances have an ld6panel
                Button.DataContext = Title;

                // need to recalculate for the output to be correct
                MillimeterToPixelConverter mtp = new MillimeterToPixelConverter();
                Button.FontSize = (double)mtp.Convert(3.5, typeof(double), new object(), CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Manufacturer name 
        /// </summary>
        public override string Manufacturer
        {
            get
            {
                return "NovAtel";
            }
        }

        /// <summary>
        /// Model
        /// </summary>
        public override string Model
        {
            get
            {
                // Reports the name of the DeviceModel.OEM6 enum value.
                return DeviceModel.OEM6.ToString();
            }
        }

        /// <summary>
        /// Slot
        /// </summary>
        public override int Slot
        {
            get
            {
                return this.slot;
            }
            set
            {
                this.slot = value;
            }
        }

        /// <summary>
        /// Device type
        /// </summary>
        public override string DevType
        {
            get
            {
                return this.devType;
            }

            // Also rebuilds logSource as the device type followed by " Oem6"; OnInitialize
            // overwrites logSource if it runs later.
            set
            {
                this.devType = value;
                this.logSource = devType + " Oem6";
            }
        }

        public override string CommissioningScriptPath
        {
            get
            {
                // Resolved on every read rather than cached.
                return FindCommissioningScript();
            }
        }

        public override string OperatingModeScriptPath
        {
            get
            {
                return FindOperatingModeScript();
            }
        }

        #endregion

        #region SBAS addin
        public override IModuleInformation ModuleInfo
        {
            // Exposes the proxy's module information, which exists only once StartController has
            // created the proxy.
            get { return oem6Proxy.Module; }
        }

        #endregion

        #region position request
        /// <summary>
        /// Always returns true; if the proxy or its observation is not ready yet, it retries
        /// through DeferredPositionRequest every 2 seconds until it is.
        /// </summary>
        public override bool RequestPosition()
        {
            // initiate a position
            if (oem6Proxy != null && oem6Proxy.Observation != null)
            {
                // Removing before adding keeps exactly one subscription however many times a
                // position is requested.
                oem6Proxy.Observation.PositionReceived -= OnPositionReceived;
                oem6Proxy.Observation.PositionReceived += OnPositionReceived;
            }
            else
                IXMETRA.Timer.UI.SetToFireAfter(DeferredPositionRequest, TimeSpan.FromSeconds(2.0));
            return true;
        }

        /// <summary>
        /// Timer callback that retries RequestPosition.
        /// </summary>
        void DeferredPositionRequest(object sender, EventArgs args)
        {
            RequestPosition();
        }

        void OnPositionReceived(Lorlerix.API.IPosition position)
        {
            // Only latitude and longitude in degrees are passed to the host.
            host.NewPosition(position.Geog.Latitude.AsDegree.Value, position.Geog.Longitude.AsDegree.Value);
        }

        #endregion

        #region SVLogging

        /// <summary>
        /// Appends 12 GPS almanac fields in fixed column order; a null entry adds nothing, leaving
        /// the row shorter.
        /// </summary>
        private void AddAlmanac(List<string> parts, IXMETRA.GNSS.IAlmanacGPSSV almanacEntry)
        {
            if (almanacEntry != null)
            {
                parts.Add(almanacEntry.ToI.ToString());
                parts.Add(almanacEntry.ToA.ToString());
                parts.Add(almanacEntry.Health.ToString());
                // The ".0000000000" format gives ten decimals and no leading zero for fractions,
                // e.g. 0.5 becomes ".5000000000".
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
        /// Appends 12 GLONASS almanac fields with varying precision; a null entry adds nothing.
        /// </summary>
        private void AddAlmanac(List<string> parts, IXMETRA.GNSS.IAlmanacGlonassSV almanacEntry)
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
        /// Starts a day before today, so the first fix time compared is far from it.
        /// </summary>
        private DateTime lastFix = DateTime.Today.AddDays(-1.0);

        /// <summary>
        /// Runs every second when SV position diagnostics are enabled and writes one CSV row per
        /// GPS and GLONASS satellite in the current position's constellation.
        /// </summary>
        private void LogSVPositions(object sender, EventArgs args)
        {
            string nowString = DateTime.Now.ToString("HH:mm:ss.fff");

            IPosition position = this.oem6.Observation.Position;
            DateTime fixTime = position.FixInfo.UTCTime;
            // A fix time within 500 ms of the last logged one counts as no new fix; e.g. last
            // 12:00:00.000 and current 12:00:00.300 gives 300 ms, so "NO FIX" is written and
            // nothing else.
            if (Math.Abs((fixTime - lastFix).TotalMilliseconds) < 500.0)
            {
                IXMETRA.IO.DebugChannel.SendLine(App.SVPositionDiagnostics, nowString + ",NO FIX");
                return;
            }

            // Updated only after a new fix passes the check.
            lastFix = fixTime;

            // gps
            IXMETRA.GNSS.IGPSSVInfoSet gps = position.Constellation.GPS;
            if (gps != null)
            {
                for (int Index = 0; Index < gps.NmrSV; ++Index)
                {
                    // Each row is built separately so one satellite's failure does not lose the
                    // others.
                    List<string> parts = new List<string>();
                    try
                    {
                        parts.Add ("GPS Position");
                        parts.Add(nowString);
                        parts.Add(fixTime.ToString("HH:mm:ss"));

                        IXMETRA.GNSS.IGPSSVInfo sv = gps.GetSV(Index);
                        parts.Add(sv.PRN.ToString());
                        parts.Add(sv.IsTracked ? "TRACKED" : "NOT TRACKED");

                        // Azimuth and elevation columns are left blank when the satellite has no
                        // position, keeping later columns aligned.
                        if (sv.HasPosition)
                        {
                            parts.Add(sv.Azi.AsHeading.Value.ToString("0.00000"));
                            parts.Add(sv.Elev.AsDegree.Value.ToString("0.00000"));
                        }
                        else
                        {
                            parts.Add("");
                            parts.Add("");
                        }

                        AddAlmanac(parts, this.oem6.Observation.Almanac.FindGPSSV(sv.PRN));
                    }
                    catch (Exception e)
                    {
                        // An exception's message is appended to whatever fields were already
                        // gathered, and the partial row is still written.
                        parts.Add(e.Message);
                    }

                    string output = string.Join(",", parts.ToArray());
                    IXMETRA.IO.DebugChannel.SendLine(App.SVPositionDiagnostics, output);
                }
            }

            // glonass
            IXMETRA.GNSS.IGlonassSVInfoSet glonass = position.Constellation.Glonass;
            if (glonass != null)
            {
                for (int Index = 0; Index < glonass.NmrSV; ++Index)
                {
                    List<string> parts = new List<string>();
                    try
                    {
                        parts.Add("GLO Position");
                        parts.Add(nowString);
                        parts.Add(fixTime.ToString("HH:mm:ss"));

                        IXMETRA.GNSS.IGlonassSVInfo sv = glonass.GetSV(Index);
                        // GLONASS rows identify satellites by slot with a " R" suffix instead of a
                        // PRN.
                        parts.Add(sv.Slot.ToString() + " R");
                        parts.Add(sv.IsTracked ? "TRACKED" : "NOT TRACKED");

                        if (sv.HasPosition)
                        {
                            parts.Add(sv.Azi.AsHeading.Value.ToString("0.00000"));
                            parts.Add(sv.Elev.AsDegree.Value.ToString("0.00000"));
                        }
                        else
                        {
                            parts.Add("");
                            parts.Add("");
                        }

                        AddAlmanac(parts, this.oem6.Observation.Almanac.FindGloSV(sv.Slot));
                    }
                    catch (Exception e)
                    {
                        parts.Add(e.Message);
                    }

                    string output = string.Join(",", parts.ToArray());
                    IXMETRA.IO.DebugChannel.SendLine(App.SVPositionDiagnostics, output);
                }
            }
        }

        /// <summary>
        /// Runs on each almanac change and writes one row per GPS and GLONASS almanac entry.
        /// </summary>
        private void OutputAlmanacChange(object sender, EventArgs args)
        {
            string nowString = DateTime.Now.ToString("HH:mm:ss");

            foreach (IXMETRA.GNSS.IAlmanacGPSSV entry in this.oem6.Observation.Almanac.SV)
            {
                List<string> parts = new List<string>();
                parts.Add("GPS Almanac");
                parts.Add(nowString);
                parts.Add(""); // no fix time
                try
                {
                    parts.Add(entry.PRN.ToString());
                    // Three blanks stand in for tracked, azimuth and elevation, so almanac fields
                    // line up with those in the SV position rows.
                    parts.Add("");
                    parts.Add("");
                    parts.Add("");
                    AddAlmanac(parts, entry);
                }
                catch (Exception e)
                {
                    parts.Add(e.Message);
                }

                string output = string.Join(",", parts.ToArray());
                // Written to the SV position channel, while this handler is subscribed only when
                // latency diagnostics are enabled.
                IXMETRA.IO.DebugChannel.SendLine(App.SVPositionDiagnostics, output);
            }

            foreach (IXMETRA.GNSS.IAlmanacGlonassSV entry in this.oem6.Observation.Almanac.GloSV)
            {
                List<string> parts = new List<string>();
                parts.Add("GLO Almanac");
                parts.Add(nowString);
                parts.Add(""); // no fix time
                try
                {
                    // GLONASS almanac rows are keyed by slot, with no " R" suffix unlike the
                    // position rows.
                    parts.Add(entry.Slot.ToString());
                    parts.Add("");
                    parts.Add("");
                    parts.Add("");
                    AddAlmanac(parts, entry);
                }
                catch (Exception e)
                {
                    parts.Add(e.Message);
                }

                string output = string.Join(",", parts.ToArray());
                IXMETRA.IO.DebugChannel.SendLine(App.SVPositionDiagnostics, output);
            }
        }

        #endregion SVLogging
    }
}
