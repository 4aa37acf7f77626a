/*
 * Wraps a remote AsteRx receiver proxy as an IO component whose bindable properties (elevation
 * mask, satellite counts, event marker, SBAS, PPS, device state) follow the device.
 * InitialiseAsteRx must run first. It stores the proxy, subscribes to its position, measurement,
 * message and control-value events, and creates the status monitor. It then starts UI timers:
 * every 200 ms the monitor cycles, and every 15 s a satellite-count request goes out. Text replies
 * from the device are parsed in OnMessageReceived into properties, and every property setter
 * raises PropertyChanged. In demo mode, real positions are ignored and satellite counts are drawn
 * at random whenever the monitor's status changes.
 */
using System;
using System.Reflection;

using System.Diagnostics;
using System.Globalization;

using IXMETRA;
using IXMETRA.AppDefn.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.AddIn.Hosting;

//Lorlerix
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.Device.SeptentrioAsteRx;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using System.Windows;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.Utils;
using Lorlerix.Device.AddInViews;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
  public class SeptentrioAsteRx2 : IOComponent, INotifyPropertyChanged
  {
    #region Ports
    private const string ControlPort = "COM1";
    private const string SBFPort = "COM2";
    #endregion Ports

    /// <summary>
    /// Passed to the IOComponent base constructor by the only constructor, so every instance gets
    /// the same value.
    /// </summary>
    private static int threadID = 116;

    /// <summary>
    /// Cast numerically to ErrorLevelMode in DeviceState, so the reported level depends on
    /// ErrorLevelMode using the same numbers.
    /// </summary>
    private enum ErrorState
    {
      Good = 0,
      Warning = 1,
      Error = 2,
    }

    public LD6LCDLabel lbl_TimeValue = new LD6LCDLabel();
        
		public SeptentrioAsteRx2() : base(threadID)
		{
			ci = CultureInfo.InvariantCulture;
		}

		string gnssTime;
		public string GNSSTime
		{
			get { return gnssTime;}
			set
			{
				gnssTime = value;
				RaisePropertyChanged("GNSSTime");
			}
		}

    #region Singleton
    /// <summary>
    /// Created on first read of Instance; the constructor stays public, so objects made with new
    /// are separate from this one.
    /// </summary>
    private static SeptentrioAsteRx2 instance = null;
    public static SeptentrioAsteRx2 Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new SeptentrioAsteRx2();
        }
        return instance;
      }
    }

    #endregion Singleton

		[Browsable(false)]
		public ErrorLevelMode DeviceState
		{
			// Demo mode is checked first and always reports the Error value. An inactive
			// controller reports Warning. Only after that is monitor read, which is safe because
			// monitor is created before InitialiseAsteRx sets ControllerActive to true.
			get
			{
				if (Lorlerix.LD6.Infrastructure.Settings.App.DemoMode)
          return (ErrorLevelMode)ErrorState.Error;
        if (!ControllerActive)
					return (ErrorLevelMode)ErrorState.Warning;

				return monitor.ErrorLevel;
			}
		}

    private double elevationMask;
		[DisplayName("Elevation Mask (Degrees)")]
		public double ElevationMask
		{
      get { return elevationMask; }
			set
			{
        elevationMask = value;
				RaisePropertyChanged("ElevationMask");
			}
		}

    private string heading = "-.-°";
		[DisplayName("Heading")]
		public string Heading
		{
			get { return heading; }
			set
			{
				heading = value;
				RaisePropertyChanged("Heading");
			}
		}

		private bool controllerActive;
		[DisplayName("Controller Active")]
		[Browsable(false)]
		public bool ControllerActive
		{
			get { return controllerActive;}
			set
			{
				controllerActive = value;
				RaisePropertyChanged("ControllerActive");
				// DeviceState reads this flag, so bindings to it are refreshed too.
				RaisePropertyChanged("DeviceState");
			}
		}
			    
    private string eventMarker = "disabled";
    private string eventMarkerStream = "Stream4";
		[DisplayName("Event Marker Polarity")]
		public string EventMarker
		{
			// Reports "disabled" while the marker is off, even if a polarity is stored;
			// OnMessageReceived still matches replies against the stored eventMarker.
			get { return EventMarkerEnabled ? eventMarker : "disabled"; }
			set
			{
				if (eventMarker != value)
				{
					eventMarker = value;
					RaisePropertyChanged("EventMarker");
				}
			}
		}

    private bool sbasEnabled = false;
    [DisplayName("SBAS Enabled")]
    public bool SBASEnabled
    {
      get { return sbasEnabled; }
      set
      {
        sbasEnabled = value;
        RaisePropertyChanged("SBASEnabled");
        // SBASState is derived from this flag, so it is refreshed as well.
        RaisePropertyChanged("SBASState");
      }
    }

    public string SBASState
    {
      get { return (SBASEnabled ? "Enabled" : "Disabled"); }
    }

    public PPSInterval PulsePerSecond
		{
			// Reads through the proxy, so it is usable only after InitialiseAsteRx;
			// OnPPSParametersChanged re-raises it when the device reports new parameters.
			get { return asterx.Control.PPS.Interval; }
		}

    public string PPSPolarity
    {
      get
      {
        // MarkFalling maps to "High2Low"; any other polarity maps to "Low2High".
        return (asterx.Control.PPS.Polarity == MarkerPolarity.MarkFalling ? "High2Low" : "Low2High");
      }
    }

		#region AsteRx2 Member Functions

    public string LorlerixControllerVersion
    {
      get 
      {
        string AsteRxVersion = string.Empty;

        // Returns the version of the first add-in token whose name contains "AsteRx", or an empty
        // string when none matches.
        Collection<AddInToken> addInTypes = DeviceManager.Instance.AddInTokens;
        foreach (AddInToken type in addInTypes)
        {
          if (type.Name.Contains("AsteRx"))
          {
            AsteRxVersion = type.Version; break;
          }
        }

        return AsteRxVersion;
      }
    }

    private RangedValueMonitor gpsMonitor = new RangedValueMonitor();
		public int GPSCount
		{
			// The count is kept in the ranged monitor rather than a field, so the monitor sees
			// every update; the getter casts its value back to int.
			get { return (int)gpsMonitor.MonitoredValue; }
			set
			{
				gpsMonitor.MonitoredValue = value;
        RaisePropertyChanged("GPSCount");
			}
		}

    private RangedValueMonitor glonassMonitor = new RangedValueMonitor();
		public int GlonassCount
		{
			get { return (int)glonassMonitor.MonitoredValue; }
			set
			{
				glonassMonitor.MonitoredValue = value;
        RaisePropertyChanged("GlonassCount");
			}
		}

    private bool eventMarkerEnabled = false;
		public bool EventMarkerEnabled
		{
      get { return eventMarkerEnabled; }
			set
			{
				if (eventMarkerEnabled != value)
				{
          eventMarkerEnabled = value;
					RaisePropertyChanged("EventMarker");
					RaisePropertyChanged("EventMarkerEnabled");
				}
			}
		}

    public IControl Control
    {
      get { return asterx.Control; }
    }

    public IObservation Observation
    {
      get { return asterx.Observation; }
    }

    public IModuleInformation Module
    {
      get { return asterx.Module; }
    }

		public string SatStatus
		{
			get { return ""; }
		}

    public RemoteGNSSStatusMonitor StatusMonitors
    {
      get { return monitor; }
    }

    public RangedValueMonitor GPSMonitor
    {
      get { return gpsMonitor; }
    }

    public RangedValueMonitor GlonassMonitor
    {
      get { return glonassMonitor; }
    }

		CultureInfo ci;
		RemoteAsteRxApp asterx;
		WatchDogBase watchDog;

		RemoteGNSSStatusMonitor monitor = null;

    public void InitialiseAsteRx(RemoteAsteRxApp proxy, IConnectivity connections)
    {
			// A UI timer is created with 100 only when none exists yet, so an earlier setup is
			// reused.
			if (!IXMETRA.Timer.HasUI)
			{
				IXMETRA.Timer.InitUITimer(100);
			}

			asterx = proxy;

      // Handlers are attached before the timers start, so the first cycle already sees device
      // events.
      asterx.Initialised += new EventHandler(AsteRxInitialised);
      asterx.Observation.PositionReceived += new PositionHandler(OnPosition);
      asterx.Observation.MeasChanged += new GNSSMeasSetHandler(OnMeasurementReceived);
      asterx.Control.Device.MessageReceived += new MessageHandler(OnMessageReceived);
			
      asterx.Control.PvtElevMask.ValueChanged += new EventHandler(ElevationMaskChanged);

      asterx.Control.PPS.ParametersChangedFromDevice += new DataUpdateHandler(OnPPSParametersChanged);

      asterx.Control.PVTMode.ValueChanged += new EventHandler(PVTMode_ValueChanged);

      watchDog = new WatchDogBase(true);

      monitor = new RemoteGNSSStatusMonitor();
      monitor.StatusName = "AsteRx2 Status";

			monitor.PositionMonitor.StatusChange += new MonitorChangeHandler(positionMonitor_StatusChange);
      monitor.StatusChange += new MonitorChangeHandler(monitor_StatusChange);

			IXMETRA.Timer.UI.FireEvery(TimeSpan.FromMilliseconds(200), CommsCycle);
			IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(15), KeepAlive);

			IXMETRA.Timer.StartUI();

			// This block comes after monitor is created because it subscribes to it and seeds it.
			if (Lorlerix.LD6.Infrastructure.Settings.App.DemoMode)
			{
				// OnPosition is detached so real positions cannot overwrite the faked counts; the
				// initial call seeds the counts before any status change occurs.
				asterx.Observation.PositionReceived -= OnPosition;
				monitor.StatusChange += new MonitorChangeHandler(DemoModeMonitor);
				monitor.SVCountMonitor.Enabled = false;
				DemoModeMonitor(monitor);
			}

			eventMarkerStream = AddInUI.Settings.Read("EventMarkerStream", "Stream4");
			
      // Set last, so DeviceState switches from Warning to the monitor's level only once everything
      // is wired.
      ControllerActive = true;

      return;
    }

		void AsteRxInitialised(object sender, EventArgs args)
		{
      // Takes the device's current mask, then asks for the SBF output and event parameters; those
      // replies are applied in OnMessageReceived.
      ElevationMask = asterx.Control.PvtElevMask.Value.Value;

			GetEventMarkerEnabled();
      GetEventMarker();
    }

    #region Initial Request
    public void RequestResetForAlgorithms()
    {
      // Nothing is sent here; the three handlers run later from Timer.Current with the repeat
      // values given.
      IXMETRA.Timer.Current.AddRepeat(10000, 60000, 5, InitialAlmanac);
      IXMETRA.Timer.Current.AddRepeat(25000, 60000, 3, InitialIonoUtc);
      IXMETRA.Timer.Current.AddRepeat(40000, 60000, 5, InitialEphemeris);
    }

    private void InitialAlmanac(object sender, EventArgs args)
    {
      asterx.Control.ObsControl.RequestAlmanac();
    }

    private void InitialIonoUtc(object sender, EventArgs args)
    {
      // Sent directly rather than through SendASCII, so no line ending is appended.
      IMessage message = new AsciiMessage("Request Iono and Utc messages", "exeSBFOnce,COM2,GPSIon+GPSUtc");
      this.asterx.Control.Device.SendMessage(message);
    }

    private void InitialEphemeris(object sender, EventArgs args)
    {
      asterx.Control.ObsControl.RequestEphemerides();
    }
    #endregion

		void CommsCycle(object sender, EventArgs args)
		{
			// Exceptions are logged and swallowed so a failing cycle does not escape into the UI
			// timer.
			try
			{
        monitor.Cycle();
			}
      catch (Exception e) 
      { 
        AddInUI.LogEvent("Caught exception", e.Message, EventType.Error);
      }
    }



		void positionMonitor_StatusChange(IStatusMonitor monitor)
		{
			// When the position monitor reaches Error, both constellation counts drop to zero.
			if (monitor.ErrorLevel == ErrorLevelMode.Error)
			{
				GPSCount = 0;
				GlonassCount = 0;
			}
		}
		
		void KeepAlive(object Sender, EventArgs args)
		{
			try
			{
				// Requests one MeasEpoch block on each 15 s tick; exceptions are logged, not
				// rethrown.
				GetSatNumber();
				return;
			}
      catch (Exception e) 
      { 
        AddInUI.LogEvent("Caught exception", e.Message, EventType.Error);
      }
    }

    private void SendASCII(string description, string msg)
    {
      // Appends CRLF only when missing: "getPVTMode" becomes "getPVTMode\r\n", while text already
      // ending in CRLF is sent unchanged.
      if (!msg.EndsWith("\r\n"))
        msg += "\r\n";

      asterx.Control.Device.SendMessage(new AsciiMessage(description, msg));
    }

		
		/// <summary>
		/// The parameter shadows the monitor field. DeviceState is refreshed on every change;
		/// SatStatus and CN0 are refreshed only on Error.
		/// </summary>
		void monitor_StatusChange(IStatusMonitor monitor)
		{
			RaisePropertyChanged("DeviceState");
			if (monitor.ErrorLevel == ErrorLevelMode.Error)
			{
				RaisePropertyChanged("SatStatus");
				RaisePropertyChanged("CN0");
			}
		}

    private DateTime lastTimeSent;
		void OnMeasurementReceived(IGNSSMeasSet meas)
		{
			// GPS time takes precedence and returns early. Glonass is used only when GPS is
			// absent, zero, or equal to the last value sent. A time equal to lastTimeSent is never
			// pushed twice in a row.
			if (meas.GPS != null && !meas.GPS.GPSTime.IsZero && (meas.GPS.GPSTime.UTC != lastTimeSent))
			{
        AddInUI.Instance.Host.UTCTime = meas.GPS.GPSTime.UTC;
				lastTimeSent = meas.GPS.GPSTime.UTC;
				return;
			}

			if (meas.Glonass != null && !meas.Glonass.GPSTime.IsZero && (meas.Glonass.GPSTime.UTC != lastTimeSent))
			{
        AddInUI.Instance.Host.UTCTime = meas.Glonass.GPSTime.UTC;
				lastTimeSent = meas.Glonass.GPSTime.UTC;
			}
		}

    void OnMessageReceived(IMessage message)
    {
      string cmd = "";
      try
      {
        // The reply is trimmed and split on CRLF. The three checks below are independent, so one
        // reply can update several properties.
        cmd = message.Content.DirectString().Trim();
        string[] allCmd = cmd.Split(new string[] { "\r\n" }, StringSplitOptions.None);

        if (cmd.Contains("ElevationMask"))
        {
          string str = allCmd[1];
          string[] strArray = str.Split(',');
          double num = 0.0;
          // For a second line such as "x,PVT,12.7", field 2 parses to 12.7 and is truncated to 12.
          // A failed parse leaves num at 0, which sets the mask to 0.
          if (str.Contains("PVT"))
          {
            double.TryParse(strArray[2], out num);
            ElevationMask = (int)num;
          }
          else if (cmd.Contains("get"))
          {
            // For a reply to a get command, the PVT line is expected on the third line instead of
            // the second.
            str = allCmd[2];
            strArray = str.Split(',');
            if (str.Contains("PVT"))
            {
              double.TryParse(strArray[2], out num);
              ElevationMask = (int)num;
            }
          }
        }
				// sbfOutput response message
				if (cmd.Contains("SBFOutput"))
				{
					string cmdLower    = cmd.ToLower();
					string targetLower = eventMarker.ToLower();

					// Enabled needs all three: the stored polarity text appears
					// (case-insensitive), "extevent" appears (case-insensitive), and the reply does
					// not end in "off".
					EventMarkerEnabled = cmdLower.Contains(targetLower) && cmdLower.Contains("extevent") && !cmd.EndsWith("off");
				}
				// eventParameters response message
				if (cmd.Contains("EventParameters"))
				{
					// Field 2 of the second line, trimmed, becomes the stored polarity; with fewer
					// than three fields the polarity is left unchanged.
					string str = allCmd[1];
					string[] strArray = str.Split(',');

					if (strArray.Length > 2)
						EventMarker = strArray[2].Trim();
				}

				return;
      }
      catch (Exception e)
      {
        // Missing lines or fields end up here. The raw reply goes to Trace and the add-in log, and
        // properties already updated from this reply keep their new values.
        Trace.WriteLine("Asterx: Error decoding '" + cmd + "': " + e.Message + "\r\n" + e.Source);
        AddInUI.LogEvent("Caught exception", e.Message, EventType.Error);
      }
      return;
    }

    void OnPosition(IPosition position)
    {      
      IGPSSVInfoSet gpsSet = position.Constellation.GPS;
      if (gpsSet != null)
      {
        int tracked = 0;
        // Counts only tracked satellites. A null constellation set leaves that constellation's
        // previous count unchanged.
        for (int i = 0; i < gpsSet.NmrSV; i++)
        {
          IGPSSVInfo sv = gpsSet.GetSV(i);
          if (sv.IsTracked)
            tracked++;
        }
        GPSCount = tracked;
      }

      IGlonassSVInfoSet glonassSet = position.Constellation.Glonass;
      if (glonassSet != null)
      {
        int tracked = 0;
        for (int i = 0; i < glonassSet.NmrSV; i++)
        {
          IGlonassSVInfo sv = glonassSet.GetSV(i);
          if (sv.IsTracked)
            tracked++;
        }
        GlonassCount = tracked;
      }

      return;
    }    

    void ElevationMaskChanged(object sender, EventArgs args)
		{
			try
			{
				// Re-reads the device value on each change; any exception is logged instead of
				// propagating to the proxy's event.
				ElevationMask = asterx.Control.PvtElevMask.Value.Value;
			}
			catch (Exception e)
			{
				Trace.WriteLine("Asterx: Error handling elevation mask change");
        AddInUI.LogEvent("Caught exception", e.Message, EventType.Error);
      }
    }

    void OnPPSParametersChanged()
    {
      try
      {
        RaisePropertyChanged("PulsePerSecond");
        RaisePropertyChanged("PPSPolarity");
      }
      catch (Exception e)
      {
        Trace.WriteLine("Asterx: Error handling PPS parameters change");
        AddInUI.LogEvent("Caught exception", e.Message, EventType.Error);
      }
    }

    void PVTMode_ValueChanged(object sender, EventArgs e)
    {
      try
      {
        // Case-sensitive: SBAS counts as enabled only when the PVT mode text contains "SBAS"
        // exactly.
        SBASEnabled = asterx.Control.PVTMode.Value.Contains("SBAS");
      }
      catch (Exception ex)
      {
        Trace.WriteLine("Asterx: Error handling PVT Mode change");
        AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
      }
    }

    public void GetSatNumber()
    {
      SendASCII("Get sat number", "exeSBFOnce,COM1,MeasEpoch\r\n");
    }

    public void GetDOP()
    {
      SendASCII("Get DOP", "exeSBFOnce,COM1,DOP\r\n");
    }

    public void GetEventMarkerEnabled()
    {
			SendASCII("Get event marker enabled state", "getSBFOutput\r\n");
    }

		public void SetEventMarker(string newPolarity)
		{
			// The second command copies the Current configuration to Boot, so it must follow the
			// set. The local polarity is not changed here; it updates only when a
			// getEventParameters reply is parsed.
			SendASCII("Setting event marker",    "setEventParameters,all," + newPolarity + "\r\n");
			SendASCII("Saving changes",          "exeCopyConfigFile,Current,Boot" + "\r\n");
		}

    public void GetEventMarker()
    {
      SendASCII("Getting event marker", "getEventParameters\r\n");
    }    

		public void SetElevMask(double angle)
		{
      // Wraps the angle in a Degree and writes it to the proxy's elevation-mask control.
      SetElevMask(new Degree(angle));
		}

    public void SetElevMask(Degree angle)
    {
      asterx.Control.PvtElevMask.Value = angle;
    }

    public void GetPVTMode()
    {
      SendASCII("Get PVT Mode", "getPVTMode\r\n");
    }

    public void GetNMEAStrings()
    {
      SendASCII("Get NMEA Output", "getNMEAOutput\r\n");
    }

    public void GetNMEAPrecision()
    {
      SendASCII("Get NMEA Precision", "getNMEAPrecision\r\n");
    }

    public void DemoModeMonitor(IStatusMonitor updatedMonitor)
    {
			// Reads the monitor field, not the parameter. While that monitor is not in Error,
			// Next(6, 11) gives a count from 6 to 10, since its upper bound is exclusive.
			// Otherwise the counts are zeroed. A new Random is made on each call.
			bool monitorPass = (monitor.ErrorLevel != ErrorLevelMode.Error);

      RaisePropertyChanged("DeviceState");
      if (monitorPass)
			{
        int SatCount = new Random().Next(6, 11);
				GPSCount                          = SatCount;
				monitor.SVCountMonitor.MonitoredValue = SatCount;
			}
			else
			{
				GPSCount                          = 0;
				monitor.SVCountMonitor.MonitoredValue = 0;
			}
    }

		#endregion AsteRx2 Member Functions

    #region INotifyProperty

    /// <summary>
    /// Keeps subscribers out of serialization of this object.
    /// </summary>
    [field: NonSerializedAttribute()]
    public event PropertyChangedEventHandler PropertyChanged;
    public void RaisePropertyChanged(string propertyName)
    {
      // No handlers means nothing is raised; the method is public so other code can raise property
      // names too.
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }
}
