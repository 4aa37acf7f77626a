/*
 * Runs the Hemisphere SBX-4 correction receiver as one device add-in. The host calls OnInitialize,
 * which loads and saves settings, asks for the position and starts the controller. StartController
 * builds the RemoteSBX4 proxy and a 100 ms cycle timer. Once the proxy raises Initialised, the
 * mode and channel handlers are attached, monitor thresholds are read from settings, and the
 * status monitors start 20 seconds later. Other windows reach the shared instance, station
 * database and manual user station through Instance, DB and UserStation. While a commissioning run
 * exists, the commissioner field is set, which marks the add-in inactive and drives DeviceState
 * and the button title.
 */
using System;
using System.AddIn;
using System.AddIn.Pipeline;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.StatusMonitor;

using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.HemisphereSBX4;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

using IXMETRA;
using IXMETRA.Coord;
using Lorlerix.Device.AddInAPIs;

namespace Lorlerix.DeviceAddin.HemisphereSBX4
{
  [AddIn("Hemisphere SBX-4", Version="1.0.0.0",
         Publisher="Lorlerix", Description = "Entry Button")]
  public partial class AddInUI : DeviceAddInView
  {
    /// <summary>
    /// Station ID given to the manual user station that StartController builds.
    /// </summary>
    public  const int    ManualStationID = -2;
    public  const int    UnknownStationID = -1;
    /// <summary>
    /// Setting keys for the manual station's frequency and bit rate. OnInitialize seeds them with
    /// 283.5 and 100 when they are absent, and hemiSBX_ChannelChanged rewrites them in manual mode.
    /// </summary>
    public  const string cUserFreq = "userfrequency";
    public  const string cUserRate = "userbitrate";

    private const string theLogSource = "MF SBX4";

    /// <summary>
    /// Set by the constructor and returned by Instance. While it is non-null, constructing another
    /// add-in throws.
    /// </summary>
    private static AddInUI theAddin = null;

    /// <summary>
    /// Manual station shared through UserStation. It is created once in StartController from the
    /// saved user frequency and bit rate. It then follows the receiver's channel in manual mode and
    /// the position given to NewPosition.
    /// </summary>
    private static StdStation userStation = null;

    private string devType;
    private int    slot;
    private RemoteSBX4 hemiSBX;
    /// <summary>
    /// Non-null from PrepareCommissioner until OnCommissioningComplete. AddinIsActive and
    /// DeviceState are derived from it.
    /// </summary>
    private Commissioner commissioner = null;
    private RemoteSBX4StatusMonitor monitor;
    private static StdStationDatabase stationsDB = new StdStationDatabase();

    private string standardTitle = "";
    private string title = "";
    private string description = "";
    private AssemblySettings settings = new AssemblySettings();
    private AssemblyVersions versions = new AssemblyVersions();

    public AddInUI()
    {
      // Instance, LogEvent and UserStation are static, so a second construction throws while an
      // instance is registered.
      if (theAddin != null)
      {
        throw new InvalidOperationException("Currently unable to create multiple addin instances");
      }
      theAddin = this;
      Settings.App.ModeChanged += LD6Mode_ModeChanged;

      InitializeComponent();
      monitor = new RemoteSBX4StatusMonitor();
      // Fills the addin and controller versions that LorlerixAddinVersion and
      // LorlerixControllerVersion return.
      versions = GetAssemblyVersions(Assembly.GetExecutingAssembly(), "Lorlerix.Device.HemisphereSBX4");

      standardTitle = "MF";
      Title = standardTitle;

      DataContext = this;

      MillimeterToPixelConverter converter = new MillimeterToPixelConverter();
      // Converts 3.5 mm into a pixel font size for the entry button. The Title setter repeats
      // this, so the size is reapplied on every title change.
      double sz = (double)converter.Convert(3.5, typeof(Double), new object(), System.Globalization.CultureInfo.CurrentUICulture);
      Button.FontSize = sz;

      OldBias = null;
    }

    /// <summary>
    /// When the application enters Operational mode, a receiver in AUTODIST is switched to
    /// AUTOMATIC. Every other receiver mode and application mode is left as it is.
    /// </summary>
    private void LD6Mode_ModeChanged(object sender, EventArgs e)
    {
      if (Settings.App.Mode == LD6Mode.Operational)
      {
        if (hemiSBX != null && hemiSBX.OperatingMode == "AUTODIST")
        {
          hemiSBX.OperatingMode = "AUTOMATIC";
        }
      }
    }

    /// <summary>
    /// Throws until the constructor has run, so a caller gets an exception instead of null.
    /// </summary>
    public static AddInUI Instance
    {
      get
      {
        if (theAddin == null)
        {
          throw new InvalidOperationException("No Addin has been instantiated");
        }
        return theAddin;
      }
    }
    
    public ICorrectionDeviceConfig Hemisphere { get { return hemiSBX; } }

    public AssemblySettings SBX4Settings
    {
      get { return settings; }
    }

    public static StdStationDatabase DB { get { return stationsDB; } }

    public static StdStation UserStation 
    {
      get { return userStation; }
    }

    IXMETRA.Coord.Geog lastPosition = null;
    public Geog LastPosition
    {
      get { return lastPosition; }
    }

    private static IEventLog theEventLog = null;
    
    public static void LogEvent(string message, EventType eventType)
    {
      LogEvent(message, "", eventType);
    }

    /// <summary>
    /// Events are dropped silently until OnInitialize has fetched the host event log. Messages
    /// logged before initialisation are therefore lost.
    /// </summary>
    public static void LogEvent(string message, string detail, EventType eventType)
    {
      if (theEventLog == null)
      {
        return;
      }

      IEventReport newEvent = new EventReport(message, eventType, theLogSource, detail);
      theEventLog.Add(newEvent);
    }

    public RemoteSBX4StatusMonitor StatusMonitors
    {
      get { return monitor; }
    }

    private void DeviceAddInView_Loaded(object sender, RoutedEventArgs e)
    {
      // Status changes are forwarded as DeviceState notifications only while the view is loaded.
      monitor.StatusChange += this.monitor_StatusChange;
    }

    /// <summary>
    /// Detaches the load-time handler and the proxy's mode and Initialised handlers, then stops the
    /// monitors.
    /// </summary>
    private void DeviceAddInView_Unloaded(object sender, RoutedEventArgs e)
    {
      monitor.StatusChange -= this.monitor_StatusChange;

      if (hemiSBX != null)
      {
        hemiSBX.OperatingModeChanged -= hemiSBX_OperatingModeChanged;
        hemiSBX.Initialised -= ProxyInitialised;
      }

      monitor.Stop();
    }
 
    /// <summary>
    /// Needs the settings that OnInitialize has loaded, because the user station reads the saved
    /// frequency and rate through ParseDouble, starting from 283.5 and 100.
    /// </summary>
    private void StartController()
    {
      stationsDB.StationsPath = System.IO.Path.Combine(this.host.CommonPath, "stations.dat");
      if (userStation == null)
      {
        userStation = new StdStation();
        userStation.UID = "user";
        userStation.StationID = ManualStationID;
        userStation.Name = "User";
        userStation.Frequency1 = ParseDouble(settings[cUserFreq], 283.5);
        userStation.Bitrate = (int)ParseDouble(settings[cUserRate], 100); 
      }

      string host = this.host.GetHost(moduleControl.Type);
      int serviceport = this.host.GetPort(moduleControl.Type, "SERVICE");
      hemiSBX = new RemoteSBX4(Timer.UI, host, serviceport);
      // ProxyInitialised is where the mode and channel handlers are attached and the status
      // monitors are set up, so it must be hooked to the new proxy.
      hemiSBX.Initialised += new EventHandler(ProxyInitialised);
      // Calls Cycle, and through it monitor.Cycle, every 100 ms.
      Timer.UI.FireEvery(TimeSpan.FromMilliseconds(100), this.Cycle);
      
      hemiSBX.Slot = Slot;
      hemiSBX.DisplayNameChanged += new DataUpdateHandler(hemiSBX_ModuleInformationChanged);
      hemiSBX.FirmwareVersionChanged += new DataUpdateHandler(hemiSBX_ModuleInformationChanged);
    }

    /// <summary>
    /// Reports the card name and firmware once. It waits until both values are non-empty, then
    /// unsubscribes from both change events so later updates are not logged again.
    /// </summary>
    private void hemiSBX_ModuleInformationChanged()
    {
      if (!String.IsNullOrEmpty(hemiSBX.DisplayName) && 
          !String.IsNullOrEmpty(hemiSBX.FirmwareVersion))
      {
        hemiSBX.DisplayNameChanged -= hemiSBX_ModuleInformationChanged;
        hemiSBX.FirmwareVersionChanged -= hemiSBX_ModuleInformationChanged;

        IEventReport CardInfoStringEvent = new EventReport("MF Addin", EventType.Info,
                string.Format("CardName {0}, FirmwareVersion {1}", hemiSBX.DisplayName.Trim(), hemiSBX.FirmwareVersion.Trim()));

        EventLogger.TheEventLog.Add(CardInfoStringEvent);
        ModuleInformationChangeReported();
      }
    }

    /// <summary>
    /// Reads thresholds from settings, with defaults. Each monitor's third threshold is ten times
    /// its error value. With the defaults, the control monitor gets (30, 30, 300), RTCM gets (60,
    /// 90, 900) and GGA gets (5, 10, 100). Called from ProxyInitialised before the monitors start.
    /// </summary>
    private void ConfigureStatusMonitors()
    {
      double ctrlError = ParseDouble(settings.Read("ctrlError", "30"), 30);
      monitor.ControlMonitor.Thresholds = new Thresholds(ctrlError, ctrlError, 10 * ctrlError);
      double RTCMWarning = ParseDouble(settings.Read("rtcmWarning", "60"), 60);
      double RTCMError = ParseDouble(settings.Read("rtcmError", "90"), 90);
      monitor.DataMonitor.Thresholds = new Thresholds(RTCMWarning, RTCMError, 10 * RTCMError);
      monitor.DataMonitor.StatusName = "RTCM";
      double GGAWarning = ParseDouble(settings.Read("ggaWarning", "5"), 5);
      double GGAError = ParseDouble(settings.Read("ggaError", "10"), 10);
      monitor.GGAMonitor.Thresholds = new Thresholds(GGAWarning, GGAError, 10 * GGAError);
      monitor.StatusName = logSource;
      monitor.Logger = eventLog;
    }

    /// <summary>
    /// Returns whatever StringTo.Double leaves in the ref argument, which starts out as
    /// defaultValue.
    /// </summary>
    private double ParseDouble(string input, double defaultValue)
    {
      StringTo.Double(input, ref defaultValue);
      return defaultValue;
    }

    /// <summary>
    /// Timer callback. Exceptions from the monitor cycle are logged as errors instead of escaping
    /// into the UI timer.
    /// </summary>
    private void Cycle(object sender, EventArgs args)
    {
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
        
    internal bool? OldBias { get; set; }
   
    /// <summary>
    /// The event log is assigned first so that the following LogEvent calls are recorded. Settings
    /// load before StartController reads them. Any exception here is logged as an initialisation
    /// failure and is not rethrown.
    /// </summary>
    protected override void OnInitialize()
    {
      theEventLog = eventLog = host.GetEventLog(moduleControl.Type);
      logSource = theLogSource;
      LogEvent("Initialising add-in", EventType.Info);

      try
      {
        string configPath = this.FindAddinConfig();
        settings = new AssemblySettings(configPath);
        // Seeds the manual station defaults and saves, so both keys exist when StartController and
        // hemiSBX_ChannelChanged read them.
        if (!settings.Settings.Contains(cUserFreq))
        {
          settings[cUserFreq] = "283.5";
        }
        if (!settings.Settings.Contains(cUserRate))
        {
          settings[cUserRate] = "100";
        }
        settings.Save();

        LogSettings();
        host.RequestPosition(Slot);
        StartController();
        LogEvent("Initialisation successful", EventType.Info);
      }
      catch (Exception e)
      {
        LogEvent("Initialisation failed", e.Message, EventType.Error);
      }
    }

    private void LogSettings()
    {
      foreach (string key in settings.Settings)
      {
        LogEvent("Found add-in setting", key + " = " + settings[key], EventType.Info);
      }
    }
    
    public override string Manufacturer 
    {
      get { return "Hemisphere"; }
    }

    public override string Model
    {
      get { return DeviceModel.SBX4.ToString(); }
    }

    public override void OpenWindow()
    {
      DeviceWindow window = new DeviceWindow(host, this);
      window.Show();
    }

    /// <summary>
    /// Returns null when no backup or commissioning script file exists. Otherwise it reuses the
    /// current commissioner, or creates one wired to the progress and completion handlers, which
    /// OnCommissioningComplete later unwires.
    /// </summary>
    public Commissioner PrepareCommissioner()
    {
      string scriptPath = this.FindBackupOrCommissioningScript();

      if (!System.IO.File.Exists(scriptPath))
      {
        return null;
      }

      if (commissioner == null)
      {
        commissioner = new Commissioner(hemiSBX, logSource);
        commissioner.Logger = eventLog;
        commissioner.ScriptProgress += this.OnScriptProgress;
        commissioner.CommissioningComplete += this.OnCommissioningComplete;
      }

      return commissioner;
    }

    /// <summary>
    /// Marks the title as configuring and starts the script. If an exception occurs, it stops any
    /// commissioner that was created. The two notifications let bound views see the changed
    /// commissioner state.
    /// </summary>
    public override void SendCommissioningScript(bool fullReset)
    {
      string scriptPath = this.FindBackupOrCommissioningScript();

      if (System.IO.File.Exists(scriptPath))
      {
        LogEvent("Found commissioning script", scriptPath, EventType.Info);
        Title = String.Format("{0}\nConfig...", standardTitle);
        try
        {
          PrepareCommissioner();

          NMEACommissioningScript script = new NMEACommissioningScript();
          commissioner.StartScript(script.LoadFromXML(scriptPath));
        }
        catch (Exception e)
        {
          LogEvent("Commissioning failure", "Exception starting script: " + e.Message, EventType.Error);
          if (commissioner != null) commissioner.StopScript();
        }
      }
      else
      {
        LogEvent("Commissioning failure", "No commissioning script located: " + scriptPath, EventType.Warning);
      }

      RaisePropertyChanged("DeviceState");
      RaisePropertyChanged("AddinIsActive");
    }

    /// <summary>
    /// Writes the recovery script from Configuration.template by filling MODE, FREQ and RATE.
    /// AUTOMATIC gives MODE A with empty FREQ and RATE. Any other mode gives MODE M with the active
    /// channel, where a frequency of 290 becomes "290.0" in invariant culture. An existing recovery
    /// file is deleted before it is recreated.
    /// </summary>
    public override void GenerateCurrentConfigurationScript()
    {
      string templatePath = this.FindAddinFile("Configuration.template");
      if (System.IO.File.Exists(templatePath))
      {
        try
        {
          string recoveryPath = this.ConfigRecoveryScript();
          System.IO.File.Delete(recoveryPath);
          using (System.IO.StreamReader template = System.IO.File.OpenText(templatePath))
          using (System.IO.Stream target = System.IO.File.Open(recoveryPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
          {
            var t = new Lorlerix.LD6.Infrastructure.TextFileMaker(template);
            var substitutes = new System.Collections.Generic.Dictionary<string, string>();

            if (hemiSBX.OperatingMode == "AUTOMATIC")
            {
              substitutes["MODE"] = "A";
              substitutes["FREQ"] = substitutes["RATE"] = "";
            }
            else
            {
              substitutes["MODE"] = "M";
              substitutes["FREQ"] = hemiSBX.ActiveChannel.Frequency.ToString("f1", System.Globalization.CultureInfo.InvariantCulture);
              substitutes["RATE"] = hemiSBX.ActiveChannel.TransmissionRate.ToString();
            }

            t.GenerateFile(substitutes, target);
          }
        }
        catch (Exception e)
        {
          LogEvent("Cannot generate commissioning script", e.Message, EventType.Warning);
        }
      }
      else
      {
        LogEvent("Cannot generate commissioning script", "No template found", EventType.Warning);
      }
    }

    public override void RemoveCurrentConfigurationScript()
    {
      string recoveryPath = this.ConfigRecoveryScript();
      System.IO.File.Delete(recoveryPath);
    }

    public override ILoggerSet GetDataLogger()
    {
      return null;
    }

    /// <summary>
    /// Compares executed with original command counts. For example, 12 original and 9 executed logs
    /// a warning and shows "3 of 12 commands not processed". It then removes any recovery script,
    /// unwires and drops the commissioner so AddinIsActive becomes true, and restores the plain
    /// title.
    /// </summary>
    private void OnCommissioningComplete(object sender, EventArgs args)
    {
      if (commissioner.ExecutedCommandCount != commissioner.OriginalCommandCount)
      {
        int lostCommands = (commissioner.OriginalCommandCount -
                            commissioner.ExecutedCommandCount);
        LogEvent("Commissioning failure", 
                 lostCommands.ToString() + " commands not processed",
                 EventType.Warning);
        var confirmation = DialogPage.ConfirmWindow("Commissioning failure",
                                                    String.Format("{0} of {1} commands not processed", lostCommands, commissioner.OriginalCommandCount));
        confirmation.ShowDialog();
      }

      this.RemoveAnyRecoveryScript();
      commissioner.ScriptProgress -= this.OnScriptProgress;
      commissioner.CommissioningComplete -= this.OnCommissioningComplete;
      commissioner = null;

      RaisePropertyChanged("DeviceState");
      RaisePropertyChanged("AddinIsActive");
      Title = standardTitle;
    }

    private void OnScriptProgress(ICommissioningMonitor commissioner, 
                                  IMessage commandMessage, bool successful)
    {
      if (!successful)
      {
        LogEvent("Commissioning failure", 
                 "Unsuccessful commissioning step at step " + commissioner.ExecutedCommandCount, 
                 EventType.Warning);
      }

      // Shows progress under the title on three lines, for example "MF", "Config:" and "3/12".
      Title = String.Format("{0}\nConfig:\n{1}/{2}", standardTitle, 
                                  commissioner.ExecutedCommandCount,
                                  commissioner.OriginalCommandCount);
    }

    private void monitor_StatusChange(Lorlerix.API.Tools.StatusMonitor.IStatusMonitor monitor)
    {
      RaisePropertyChanged("DeviceState");
    }

    /// <summary>
    /// Runs once the proxy is ready. It resets the user station's streams to the proxy's stream
    /// IDs, attaches the mode and channel handlers, configures thresholds, and delays the monitor
    /// start by 20 seconds.
    /// </summary>
    private void ProxyInitialised(object sender, EventArgs args)
    {
      UserStation.ResetStreams(hemiSBX.StreamIDs);
      hemiSBX.OperatingModeChanged += new DataUpdateHandler(hemiSBX_OperatingModeChanged);
      hemiSBX.ChannelChanged       += new IndexedDataUpdateHandler(hemiSBX_ChannelChanged);
      
      ConfigureStatusMonitors();
      Timer.Current.SetToFireAfter(StartStatusMonitors, TimeSpan.FromSeconds(20.0));
    }

    private void StartStatusMonitors(object sender, EventArgs args)
    {
      StdConnectivity connectivity = new StdConnectivity();

      connectivity.Host = host.GetHost(moduleControl.Type);
      connectivity.ConfigPort = host.GetPort(moduleControl.Type, "config");
      connectivity.PrimaryDataPort = host.GetPort(moduleControl.Type, "data1");

      // The GGA source's host name and port key come from settings, defaulting to "RTMFVC" and
      // "GGA".
      string ggaHostName = settings.Read("GGAHost", "RTMFVC");
      string ggaHost = host.GetHost(ggaHostName);
      int ggaPort = host.GetPort(ggaHostName, settings.Read("GGAPort", "GGA"));

      monitor.StartAll(hemiSBX, connectivity, ggaHost, ggaPort);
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
      get { return Hemisphere; }
    }

    protected override void OnThemeChangeReported(string newTheme)
    {
      Button.Foreground = (System.Windows.Media.Brush)Application.Current.Resources["NavButtonForegroundBrush"];
    }

    /// <summary>
    /// Each assignment raises a Title change notification and reapplies the 3.5 mm button font
    /// size.
    /// </summary>
    public override string Title
    {
      get { return title; }
      set
      {
        title = value;
        RaisePropertyChanged("Title");
        MillimeterToPixelConverter converter = new MillimeterToPixelConverter();
        double sz = (double)converter.Convert(3.5, typeof(Double), new object(), System.Globalization.CultureInfo.CurrentUICulture);
        Button.FontSize = sz;
      }
    }

    public override string Type 
    {
      get { return "DeviceItem"; }
    }

    /// <summary>
    /// The point is built at height 0. lastPosition keeps a separate copy that is used for the next
    /// comparison.
    /// </summary>
    public override void NewPosition(double latitude, double longitude)
    {
      var newLocation = new Geog(new Latitude(new Angle(new Degree(latitude))),
                                 new Longitude(new Angle(new Degree(longitude))), 0);

      // we do the costly check of Approx here because there are many callbacks, and it hurts performance
      if (lastPosition == null || newLocation.ApproxKM(lastPosition) > 0.1)
      {
        userStation.Latitude = latitude;
        userStation.Longitude = longitude;
        lastPosition = new Geog(newLocation.Latitude, newLocation.Longitude, newLocation.Height);
	      stationsDB.MFCollection.UpdatePosition(newLocation);
      }
    }

    public ErrorLevelMode DeviceState
    {
      get
      {
        // Demo mode always shows Warning, and an active commissioning run shows Disabled. Otherwise the
        // monitor's combined level is shown.
        if (Settings.App.DemoMode)
          return ErrorLevelMode.Warning;

        if (AddinIsActive == false)
          return ErrorLevelMode.Disabled;

        return monitor.ErrorLevel;
      }
    }

    /// <summary>
    /// True whenever no commissioner exists, so a started or prepared commissioning run makes the
    /// add-in inactive.
    /// </summary>
    public Boolean AddinIsActive
    {
      get { return commissioner == null; }
    }

    /// <summary>
    /// Copies the active channel and overwrites only its frequency and transmission rate with the
    /// user station's values, so the other channel fields are kept.
    /// </summary>
    private void RetuneToUserStation()
    {
      LogEvent("Retuning to manual ", "F " + hemiSBX.ActiveChannel.Frequency + ", B " + hemiSBX.ActiveChannel.TransmissionRate, EventType.Info);
      StdChannel channel = new StdChannel(hemiSBX.ActiveChannel);
      channel.Frequency = UserStation.Frequency1;
      channel.TransmissionRate = UserStation.Bitrate;
      hemiSBX.UpdateChannel(channel);
    }

    /// <summary>
    /// Persists every operating-mode change. Entering MANUAL also retunes the receiver to the saved
    /// user station.
    /// </summary>
    private void hemiSBX_OperatingModeChanged()
    {
      settings["OperatingMode"] = hemiSBX.OperatingMode;
      settings.Save();

      if (hemiSBX.OperatingMode == "MANUAL")
      {
        RetuneToUserStation();
      }
    }

    /// <summary>
    /// In MANUAL mode, copies the active channel into the user station. Settings are saved only
    /// when the string form of the frequency or rate differs from the stored value, so an unchanged
    /// channel causes no write. Other modes are ignored.
    /// </summary>
    private void hemiSBX_ChannelChanged(int index)
    {
      if (hemiSBX.OperatingMode == "MANUAL")
      {
        UserStation.Frequency1 = hemiSBX.ActiveChannel.Frequency;
        UserStation.Bitrate = hemiSBX.ActiveChannel.TransmissionRate;

        string freqString = hemiSBX.ActiveChannel.Frequency.ToString();
        string rateString = hemiSBX.ActiveChannel.TransmissionRate.ToString();
        if ((settings[cUserFreq] != freqString) ||
            (settings[cUserRate] != rateString))
        {
          settings[cUserFreq] = freqString;
          settings[cUserRate] = rateString;
          settings.Save();
        }
      }
    }
    
    private void clickMeButton_Click(object sender, RoutedEventArgs e)
    {
      OpenWindow();
    }
  }
}
