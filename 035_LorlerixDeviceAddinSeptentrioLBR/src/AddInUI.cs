/*
 * Bridges the shared SeptentrioLBR1 device singleton and the host application's LBand button;
 * defining TRACE keeps the Trace.WriteLine calls compiled in. The constructor registers the single
 * add-in instance and sets up the button. OnInitialize then loads settings and calls
 * StartController, which builds the connections and the remote proxy, starts the controller and
 * schedules beam checks and repeated access-info requests. Once the proxy reports it is
 * initialised, the UnitID and RTCM message types are pushed to the host, the status monitors get
 * their thresholds, and the monitors start twenty seconds later. Commissioning runs an XML command
 * script through a Commissioner with the controller deactivated, and the button title shows
 * progress until completion restores it.
 */
#define TRACE

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;

using IXMETRA.IO;
using IChannel = Lorlerix.API.CorrectionDevice.IChannel;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.SeptentrioLBR1;
using Lorlerix.LD6.Infrastructure;
using LD6Settings = Lorlerix.LD6.Infrastructure.Settings;
using Lorlerix.Utils;
using IXMETRA_Timer = IXMETRA.Timer;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Interaction logic for AddInUI.xaml
    /// </summary>
    [System.AddIn.AddIn("Septentrio LBR1", Version = "1.0.0.0", Publisher = "Lorlerix", Description = "Entry Button")]
    public partial class AddInUI : LBandAddInView
    {
        /// <summary>
        /// Compared with PropertyChangedEventArgs.PropertyName in lbr1_PropertyChanged to route
        /// UnitID changes to the host and the settings.
        /// </summary>
        private const string unitIDKey = "UnitID";
        /// <summary>
        /// Compared with PropertyChangedEventArgs.PropertyName in lbr1_PropertyChanged to forward
        /// RTCM message type changes to the host.
        /// </summary>
        private const string rtcmMessageTypesKey = "RTCMMessageTypes";
        /// <summary>
        /// Holds the single add-in instance, read by Instance and so by the static LogEvent
        /// overloads; nothing here clears it, so a second construction in the same process throws.
        /// </summary>
        private static AddInUI theAddin = null;
        
        private int slot;
        private string devType;

        public AddInUI()
        {
            // Only one add-in per process is allowed because the static logging helpers resolve
            // the instance through this field.
            if (theAddin != null)
                throw new InvalidOperationException("Currently unable to create multiple addin instances");
            
            // Assigned before the try block, so Instance resolves even if a later setup step
            // throws.
            theAddin = this;
            // InitializeComponent() is important otherwise the GUI will fail and displays not in red 
            // in the SA software.
            try
            { 
                InitializeComponent();

                // Supplies the values returned by LorlerixAddinVersion and
                // LorlerixControllerVersion.
                this.versions = GetAssemblyVersions(System.Reflection.Assembly.GetExecutingAssembly(), "Lorlerix.Device.SeptentrioLBR1");

                // Same singleton that the field initializer already assigned.
                lbr1 = SeptentrioLBR1.Instance;
                
                // The LBand Addin has only one line to display, beam info is not displayed
                // as there is no space on the button to display this additional info.
                this.standardTitle = "LBAND"; 
                
                // The Title setter also raises the change notification, sets the button
                // DataContext and applies the font size.
                this.Title = this.standardTitle;
                this.Button.DataContext = Title; // Needed to ensure the initial title is the correct on as we cannot move Button initialization after the Initial Title assignment.

                MillimeterToPixelConverter conv = new MillimeterToPixelConverter();
                // Converts 3.5 millimetres to a pixel font size; the Title setter repeats the same
                // conversion on every title change.
                double vpb_font_size = (double)conv.Convert(3.5, typeof(double), new object(), CultureInfo.CurrentUICulture);
                Button.FontSize = vpb_font_size;

                // Starts with no value; elsewhere it can be set to true or false.
                this.OldBias = null;
            }
            catch (Exception e)
            {
                // Logs through the global EventLogger because eventLog is only assigned in
                // OnInitialize, and LogEvent would drop the message before then.
                EventReport eventReport = new EventReport("Caught Exception", EventType.Error, "System", e.Message);
                EventLogger.TheEventLog.Add(eventReport);
            }
        }

        /// <summary>
        /// get the current instance of the SeptentrioLBR1 AddIn
        /// </summary>
        public static AddInUI Instance
        {
            get
            {
                // Any static LogEvent call made before an add-in exists throws here.
                if (theAddin == null)
                    throw new InvalidOperationException("No Addin has been instantiated");
                return theAddin;
            }
        }

        /// <summary>
        /// Log a message to the event log. This is the only place the logger
        /// should be used. All other methods should redirect through this and
        /// LogError.
        /// </summary>
        /// <param name="message">The message itself.</param>
        /// <param name="eventType">The event being logged.</param>
        public static void LogEvent(string message, EventType eventType)
        {
            // Uses an empty detail string.
            LogEvent(message, "", eventType);
        }

        /// <summary>
        /// Log a message with detail to the event log. This is the only place the detailed
        /// logger should be used. All other methods should redirect through this and
        /// LogError.
        /// </summary>
        /// <param name="message">The message itself.</param>
        /// <param name="detail">The detailed message itself.</param>
        /// <param name="eventType">The event being logged.</param>
        public static void LogEvent(string message, string detail, EventType eventType)
        {
            // Until OnInitialize assigns eventLog, messages are dropped silently.
            if (Instance.eventLog == null)
                return;
            EventReport report = new EventReport(message, eventType, Instance.logSource, detail);
            Instance.eventLog.Add(report);
        }

        private void LBandAddInView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void LBandAddInView_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnInitialize()
        {
            // eventLog and logSource must be set before the first LogEvent; logSource is also
            // handed to the commissioner and used as the status monitor name.
            eventLog = host.GetEventLog(moduleControl.Type);
            logSource = "LBAND LBR1";
            LogEvent("Initialising add-in", EventType.Information);
            try
            {
                // Failures in locating the config, loading settings or starting the controller are
                // caught below and logged as "Initialisation failed", leaving the controller
                // unstarted.
                string configPath = this.FindAddinConfig();
                settings = new LBR1Settings(new AssemblySettings(configPath));
                LogSettings();
                
                // Gives the host the configured UnitID first; lbrProxy_Initialised may later
                // replace it with the ID the device reports.
                this.host.UnitID = settings.UnitID;

                // Must follow the settings load because StartController writes ControlHost and
                // ControlPort into settings.
                StartController();
                LogEvent("Initialisation successful", EventType.Information);
            }
            catch (Exception e)
            {
                LogEvent("Initialisation failed", e.Message, EventType.Error);
            }
        }

        /// <summary>
        /// Nullable, so it can be unset as well as true or false; the constructor clears it.
        /// </summary>
        internal System.Nullable<Boolean> OldBias
        {
            get;
            set;
        }
        /// <summary>
        /// initialisation log
        /// </summary>
        private void LogSettings()
        {
            // Logs every setting key with its value as an information event.
            foreach (string key in settings.AssemblySettings.Settings)
            {
                LogEvent("Found add-in setting", key + " = " + settings.AssemblySettings[key], EventType.Information);
            }
        }

        private void StartController()
        {
            // The host address and the three ports are looked up from the host by this module's
            // type.
            connections = new StdConnectivity();
            connections.Host = host.GetHost(moduleControl.Type);
            connections.ConfigPort = host.GetPort(moduleControl.Type, "CONFIG");
            connections.PrimaryDataPort = host.GetPort(moduleControl.Type, "DATA1");
            connections.SecondaryDataPort = host.GetPort(moduleControl.Type, "DATA2");
            Trace.WriteLine("LBR1: " + connections);

            settings.ControlHost = connections.Host;
            // The service port is kept in settings and used for the remote proxy connection.
            settings.ControlPort = host.GetPort(moduleControl.Type, "SERVICE");
            // The proxy runs its timing on the UI timer, so its callbacks arrive on the UI thread.
            lbrProxy = new RemoteLBR1(IXMETRA_Timer.UI, connections.Host, settings.ControlPort);
            StdStationDatabase stationDatabase = new StdStationDatabase();
            // The station database file lives in the host's common path.
            stationDatabase.StationsPath = Path.Combine(host.CommonPath, "stations.dat");
            lbrProxy.StationsDB = stationDatabase;

            // Handlers are attached before the controller starts, so events raised once it runs
            // reach them.
            lbrProxy.Initialised += lbrProxy_Initialised;
            // All three change events share one handler, which unsubscribes itself once all three
            // values are known.
            lbrProxy.DecoderVersionChanged += lbrProxy_ModuleInformationChanged;
            lbrProxy.DisplayNameChanged += lbrProxy_ModuleInformationChanged;
            lbrProxy.FirmwareVersionChanged += lbrProxy_ModuleInformationChanged;

            lbr1.StartController(connections, lbrProxy);
            // Slot is copied once here; later changes to the Slot property are not pushed to the
            // controller.
            lbr1.Controller.Slot = this.Slot;

            // One-shot checks at 30 and 60 seconds that log a warning if no beam is defined by
            // then.
            IXMETRA.Timer.UI.SetToFireAfter(VerifyBeamExistsWarning, TimeSpan.FromSeconds(30));
            IXMETRA.Timer.UI.SetToFireAfter(VerifyBeamExistsAlarm, TimeSpan.FromSeconds(60));

            // Registers RequestAccessInfo as a repeating callback on the UI timer.
            IXMETRA.Timer.UI.AddRepeat(0, 60000, RequestAccessInfo);
        }

        private void RequestAccessInfo(object sender, EventArgs e)
        {
            this.lbr1.Controller.RequestAccessInfo();
        }

        private void lbrProxy_ModuleInformationChanged()
        {
            // Waits until decoder version, display name and firmware version are all non-empty, so
            // partial updates do nothing.
            if (!string.IsNullOrEmpty(lbrProxy.DecoderVersion) && !string.IsNullOrEmpty(lbrProxy.DisplayName) && !string.IsNullOrEmpty(lbrProxy.FirmwareVersion))
            {
                // Unsubscribing means the module report below is logged only once.
                lbrProxy.DecoderVersionChanged -= lbrProxy_ModuleInformationChanged;
                lbrProxy.DisplayNameChanged -= lbrProxy_ModuleInformationChanged;
                lbrProxy.FirmwareVersionChanged -= lbrProxy_ModuleInformationChanged;
                // The values are trimmed before formatting, for example "CardName X,
                // FirmwareVersion Y, DecoderVersion Z".
                EventReport report = new EventReport("LBand Addin", Lorlerix.API.Logging.EventType.Information,
                                                  string.Format("CardName {0}, FirmwareVersion {1}, DecoderVersion {2}",
                                                  lbrProxy.DisplayName.Trim(), lbrProxy.FirmwareVersion.Trim(), lbrProxy.DecoderVersion.Trim()));
                // Logged to the global event log rather than this add-in's eventLog.
                EventLogger.TheEventLog.Add(report);

                // Called only after all three values are known and logged.
                ModuleInformationChangeReported();
            }
        }

        private void ConfigureMonitors()
        {
            // As only the data port is used to monitor the controller, i.e. no info is by sent by
            // the controller, we must create a network connection to monitor. Monitoring the Config
            // port though is less restrictive than monitoring the secondary port, which requires data.

            double commsTimeout = settings.CtrlErrorAge; // SA Service communication timeout.
            // The third threshold is ten times the error age; for example, a CtrlErrorAge of 30
            // gives thresholds 30, 30 and 300.
            lbr1.StatusMonitors.ControlMonitor.Thresholds.Update(commsTimeout, commsTimeout, 10 * commsTimeout);

            double warnAge = settings.LBandWarningAge; // SA Device specific. Determines how long after the last message from the Master LBand box does the addin emit an RTCM Warning (not 5min).
            double errorAge = settings.LBandErrorAge; // SA Device specific. Determines how long after the last message from the Master LBand box does the addin emit an RTCM Error (not 15min).
            // For example, warnAge 10 and errorAge 30 give thresholds 10, 30 and 300; the
            // secondary monitor below uses the same values.
            lbr1.StatusMonitors.DataMonitor.Thresholds.Update(warnAge, errorAge, 10 * errorAge); // custom thesholds.
            // The status names match the stream IDs MakeStations passes to SelectionForStream,
            // "RTCMa" and "RTCMb".
            lbr1.StatusMonitors.DataMonitor.StatusName = "RTCMa";

            lbr1.StatusMonitors.SecondaryDataMonitor.Thresholds.Update(warnAge, errorAge, 10 * errorAge);
            lbr1.StatusMonitors.SecondaryDataMonitor.StatusName = "RTCMb";

            // Set the device event title and logger
            lbr1.StatusMonitors.StatusName = logSource;
            // eventLog was assigned in OnInitialize, which runs before the proxy can report it is
            // initialised.
            lbr1.StatusMonitors.Logger = eventLog;
        }

        public override void OpenWindow()
        {
            // Each call creates and shows a new window.
            DeviceWindow window = new DeviceWindow(host);
            window.Show();
        }

        public Commissioner PrepareCommissioner()
        {
            // Returns null when no script file exists; otherwise the same Commissioner is reused
            // until OnCommissioningComplete clears it, so its handlers are attached only once.
            string scriptPath = FindBackupOrCommissioningScript();
            if (!File.Exists(scriptPath))
                return null;
            if (commissioner == null)
            {
                commissioner = new Commissioner(lbr1.Controller, logSource);
                commissioner.Logger = eventLog;
                commissioner.ScriptProgress += OnScriptProgress;
                commissioner.CommissioningComplete += OnCommissioningComplete;
            }
            return commissioner;
        }

        public override void SendCommissioningScript(Boolean fullReset)
        {
            string scriptPath = FindBackupOrCommissioningScript();
            // While a script runs, the button shows the standard title plus "Config..." on a
            // second line.
            if (File.Exists(scriptPath))
            {
                LogEvent("Found commissioning script", scriptPath, EventType.Information);
                Title = standardTitle + "\nConfig...";

                try
                {
                    // Checks the script path again and ensures the commissioner field is set; the
                    // returned value is not needed.
                    this.PrepareCommissioner();

                    // The controller stays inactive while the script runs; OnCommissioningComplete
                    // or the exception path below re-enables it.
                    lbr1.ControllerActive = false;

                    NMEACommissioningScript loader = new NMEACommissioningScript();

                    CommandScript script = new CommandScript();
                    script = loader.LoadFromXML(scriptPath);

                    // Only on a full reset with a current beam is a command added that selects
                    // that beam's channel manually; its reply must match optional whitespace
                    // followed by the channel ID.
                    if (fullReset && lbr1.CurrentBeam != null)
                    {
                        // make sure the logoff completes before doing anything else
                        TimeSpan delay = TimeSpan.FromSeconds(60);
                        StdDeviceCommand cmd = new StdDeviceCommand("setLBandSelectMode, manual, Lorlerix, " +
                            lbr1.CurrentBeam.ChannelID + "\r\n", "\\s*" + lbr1.CurrentBeam.ChannelID, delay);

                        TimeSpan interCommandDelay = TimeSpan.FromSeconds(5);
                        cmd.ExpiryAge = TimeSpan.FromSeconds(60); // A T300 login could take this long.
                        // The wrapper enforces a five-second interval around the beam command.
                        script.AddCommand(new MinimumIntervalCommand(interCommandDelay, cmd));
                    }
                    commissioner.StartScript(script);
                }
                catch (Exception e)
                {
                    LogEvent("Commissioning failure", "Exception starting script: " + e.Message, EventType.Error);
                    // The commissioner may still be null if the script file disappeared between
                    // checks; the controller is reactivated either way.
                    if (commissioner != null) commissioner.StopScript();
                    lbr1.ControllerActive = true;
                }
            }
            else
                LogEvent("Commissioning failure", "No commissioning script located: " + scriptPath, EventType.Warning);
        }

        private void VerifyBeamExistsWarning(object sender, EventArgs args)
        {
            // Runs 30 seconds after StartController and logs a warning if no beam exists yet.
            if (lbr1.CurrentBeam == null)
            {
                LogEvent("Initialisation failure", "No beam has been defined", EventType.Warning);
            }
        }

        private void VerifyBeamExistsAlarm(object sender, EventArgs args)
        {
            // Runs 60 seconds after StartController with the same check and message.
            if (lbr1.CurrentBeam == null)
            {
                LogEvent("Initialisation failure", "No beam has been defined", EventType.Warning);
            }
        }

        private void OnCommissioningComplete(object sender, EventArgs args)
        {
            // Example: 20 commands loaded and 17 executed gives unsent 3, a warning, and a dialog
            // reading "3 of 20 commands not processed".
            if (commissioner.ExecutedCommandCount != commissioner.OriginalCommandCount)
            {
                int unsent = commissioner.OriginalCommandCount - commissioner.ExecutedCommandCount;
                LogEvent("Commissioning failure", unsent.ToString() + " commands not processed", EventType.Warning);
                DialogPage box = DialogPage.ConfirmWindow("Commissioning failure",
                    String.Format("{0} of {1} commands not processed", unsent, commissioner.OriginalCommandCount));
                // The dialog is modal, so the cleanup below waits until it is closed.
                box.ShowDialog();
            }
            // The recovery script is removed whether or not every command ran.
            RemoveAnyRecoveryScript();
            commissioner.ScriptProgress -= OnScriptProgress;
            commissioner.CommissioningComplete -= OnCommissioningComplete;
            // Clearing the field makes the next PrepareCommissioner build a fresh Commissioner
            // with new handlers.
            commissioner = null;
            lbr1.ControllerActive = true;
            Title = standardTitle;
        }

        private void OnScriptProgress(ICommissioningMonitor commissioner, IMessage commandMessage, bool successful)
        {
            // Failed steps are logged with the executed count at that point, and the script
            // carries on.
            if (!successful)
            {
                LogEvent("Commissioning failure", "Unsuccessful commissioning step at step " + commissioner.ExecutedCommandCount, EventType.Warning);
            }
            // Example title: "LBAND", "Config:" and "5/20" on three lines.
            Title = String.Format("{0}\nConfig:\n{1}/{2}", standardTitle,
                commissioner.ExecutedCommandCount, commissioner.OriginalCommandCount);
        }

        public override void GenerateCurrentConfigurationScript()
        {
            // Without the template, no recovery script is generated and only a warning is logged.
            string templatePath = FindAddinFile("Configuration.template");
            if (File.Exists(templatePath))
            {
                try
                {
                    string recoveryPath = ConfigRecoveryScript();
                    // Removes any earlier recovery script before a new one is written from the
                    // template.
                    File.Delete(recoveryPath);
                    using (StreamReader source = File.OpenText(templatePath))
                    using (Stream target = File.Open(recoveryPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        LogEvent("Generating commissioning script", "Template: " + templatePath, EventType.Information);
                        LogEvent("Generating commissioning script", "Output: " + recoveryPath, EventType.Information);
                        TextFileMaker maker = new TextFileMaker(source);

                        Dictionary<string, string> templateData = new Dictionary<string, string>();
                        // Uses the current channel ID as the beam, or "User1" when it is null or
                        // empty.
                        templateData["BEAM"] = !string.IsNullOrEmpty(lbr1.ChannelID) ? lbr1.ChannelID : "User1";
                        templateData["STATIONS_A"] = MakeStations("RTCMa");
                        templateData["STATIONS_B"] = MakeStations("RTCMb");
                        // Fills the frequency, rate and status entries for user beams 1 to 3.
                        AddUserBeam(1, templateData);
                        AddUserBeam(2, templateData);
                        AddUserBeam(3, templateData);

                        // The returned size is logged after generation.
                        int length = maker.GenerateFile(templateData, target);
                        LogEvent("Generating commissioning script", "Size: " + length, EventType.Information);
                    }
                }
                catch (Exception e)
                {
                    LogEvent("Cannot generate commissioning script", e.Message, EventType.Warning);
                }
            }
            else
                LogEvent("Cannot generate commissioning script", "No template found", EventType.Warning);
        }

        public override void RemoveCurrentConfigurationScript()
        {
            string recoveryPath = ConfigRecoveryScript();
            File.Delete(recoveryPath);
        }

        private string MakeStations(string streamID)
        {
            List<string> stations = new List<string>();
            bool all = true;
            // Example: stations 12 and 345 selected and 7 not gives "0012+0345"; if every station
            // is selected, or there are none, the result is "All"; if none are selected, it is
            // "None".
            foreach (IStation station in lbrProxy.ActiveChannel.AllStations)
            {
                if (station.SelectionForStream(streamID))
                    stations.Add(String.Format("{0:0000}", station.StationID));
                else
                    all = false;
            }
            if (all)
                return "All";
            if (stations.Count == 0)
                return "None";
            return string.Join("+", stations.ToArray());
        }

        private void AddUserBeam(int beam, Dictionary<string, string> templateData)
        {
            // For beam 2 the key is "User2" and the template prefix is "U2_".
            string key = "User" + beam;
            IChannel channel = null;
            // Linear search that stops at the first channel whose ID matches.
            for (int c = 0; c < lbrProxy.ChannelCount; c++)
            {
                IChannel candidate = lbrProxy.GetChannel(c);
                if (candidate.ChannelID == key)
                {
                    channel = candidate;
                    break;
                }
            }

            string prefix = "U" + beam + "_";
            if (channel != null)
            {
                templateData[prefix + "FREQ"] = channel.Frequency.ToString();
                templateData[prefix + "RATE"] = channel.TransmissionRate.ToString();
                templateData[prefix + "STATUS"] = "Enabled";
            }
            else
            {
                // A missing user channel still gets default frequency and rate entries, marked
                // Disabled, so every template key is filled.
                templateData[prefix + "FREQ"] = "1525000000";
                templateData[prefix + "RATE"] = "1200";
                templateData[prefix + "STATUS"] = "Disabled";
            }
        }

        public override ILoggerSet GetDataLogger()
        {
            // This add-in provides no data logger.
            return null;
        }

        /// <summary>
        /// to change the look and feel of a themed GUI
        /// convert icons to PNG if required
        /// </summary>
        /// <param name="newTheme"></param>
        protected override void OnThemeChangeReported(string newTheme)
        {
            // Raising DeviceState lets bindings refresh their display under the new theme.
            lbr1.RaisePropertyChanged("DeviceState");

            //Sets the vpb font color to the opposite of the vpb's background color. This is needed
            //when the vpb is no longer at the bottom right of the screen but is part of the top menu
            //as the Title of the AddIn has also moved.
            Button.Foreground = (Brush)Application.Current.Resources["NavButtonForegroundBrush"];
        }

        // IDeviceAddInView

        /// <summary>
        /// Add-In Status Title - this changes the text (status) displayed
        /// on the Add-In button's face.
        /// </summary>
        public override string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Raises the change notification, then sets the button DataContext to the new
                // title string and reapplies the 3.5 mm font size.
                title = value;
                this.RaisePropertyChanged("Title");
                this.Button.DataContext = Title;

                MillimeterToPixelConverter conv = new MillimeterToPixelConverter();
                double vpb_font_size = (double)conv.Convert(3.5, typeof(double), new object(), CultureInfo.CurrentUICulture);
                Button.FontSize = vpb_font_size;
            }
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
                this.devType = value;
            }
        }

        public override IModuleInformation ModuleInfo
        {
            // Returns the controller of the shared singleton.
            get { return SeptentrioLBR1.Instance.Controller; }
        }

        public override string Description
        {
            get { return description; }
        }

        public override Version LorlerixAddinVersion
        {
            // Filled by the constructor from the executing assembly.
            get { return versions.addin; }
        }

        public override Version LorlerixControllerVersion
        {
            get { return versions.controller; }
        }

        public override string Type
        {
            get { return "DeviceItem"; }
        }

        private void clickMeButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens another device window.
            this.OpenWindow();
        }

        private string standardTitle = "";
        private string title = "";
        private string description = "LBR1 Controller";
        /// <summary>
        /// The constructor assigns this same singleton again.
        /// </summary>
        private SeptentrioLBR1 lbr1 = SeptentrioLBR1.Instance;
        private AssemblyVersions versions = new AssemblyVersions();

        private RemoteLBR1 lbrProxy;
        private LBR1Settings settings;
        private Commissioner commissioner;
        private StdConnectivity connections;

        private void lbrProxy_Initialised(object sender, EventArgs e)
        {
            // A non-empty UnitID reported by the device overrides the configured one in both the
            // host and the settings.
            if (this.settings.UnitID != this.lbr1.UnitID && !string.IsNullOrEmpty(this.lbr1.UnitID))
            {
                this.host.UnitID = this.lbr1.UnitID;
                this.settings.UnitID = this.lbr1.UnitID;
            }

            // Copies the device's RTCM message types to the host.
            this.host.RTCMMessageTypes = this.lbr1.RTCMMessageTypes;

            // Thresholds are applied now, but monitoring starts only 20 seconds later on the
            // current timer.
            ConfigureMonitors();
            IXMETRA.Timer.Current.SetToFireAfter(StartStatusMonitors, TimeSpan.FromSeconds(20));
            // From here on, UnitID and RTCM message type changes keep the host in sync.
            this.lbr1.PropertyChanged += lbr1_PropertyChanged;
            LogEvent("LBand proxy initialised", EventType.Information);
        }

        private void StartStatusMonitors(object sender, EventArgs args)
        {
            // Starts all monitors with the proxy and the connections built in StartController.
            this.lbr1.StatusMonitors.StartAll(this.lbrProxy, this.connections);

            // The latency output is enabled only when the diagnostics setting is positive; the
            // same value is passed to DebugChannel.SendLine as its first argument.
            if (LD6Settings.App.PortLatencyDiagnostics > 0)
            {
                // Emits one latency line per second.
                IXMETRA.Timer.Current.FireEvery(TimeSpan.FromSeconds(1), this.OutputLatencies);

            }
        }


        private void OutputLatencies(object sender, EventArgs args)
        {
            // Line format: time with milliseconds, "LBAND LATENCY", then the primary, secondary
            // and control monitor reports, separated by commas.
            DebugChannel.SendLine(Lorlerix.LD6.Infrastructure.Settings.App.PortLatencyDiagnostics,
                string.Format("{0},LBAND LATENCY,{1},{2},{3}", 
                        DateTime.Now.ToString("HH:mm:ss.fff"), 
                        this.lbr1.StatusMonitors.DataMonitor.StatusReport, 
                        this.lbr1.StatusMonitors.SecondaryDataMonitor.StatusReport, 
                        this.lbr1.StatusMonitors.ControlMonitor.StatusReport));
        }

        private void lbr1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The host and the settings are each written only when their UnitID differs from the
            // device's.
            if (e.PropertyName == unitIDKey)
            {
                if (this.host.UnitID != this.lbr1.UnitID)
                {
                    this.host.UnitID = this.lbr1.UnitID;
                }

                if (this.settings.UnitID != this.lbr1.UnitID)
                {
                    this.settings.UnitID = this.lbr1.UnitID;
                }
            }
            else if (e.PropertyName == rtcmMessageTypesKey)
            {
                this.host.RTCMMessageTypes = this.lbr1.RTCMMessageTypes;
            }
        }

        #region IDeviceAddInView

        public override string Manufacturer
        {
            get { return "Septentrio"; }
        }

        public override string Model
        {
            // Reports the name of the R100 enum value as the model.
            get { return DeviceModel.R100.ToString(); }
        }

        public override string UnitId
        {
            get 
            {
                // Reads the UnitID live from the singleton, not from the settings.
                return lbr1.UnitID;
            }
        }
        #endregion
    }
}
