#define DEBUG

using System;
using System.Diagnostics;
using System.IO;

using IXMETRA;
using IXMETRA.AppDefn;
using IXMETRA.AppDefn.IO;
using IXMETRA.GNSS;
using IXMETRA.IO;
using static IXMETRA.Timer;

using Lorlerix.API;
using GNSSDevice = Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;

namespace Lorlerix.Work
  {
  /// <summary>
  /// The implementaton of the IGPSInputData
  /// </summary>
  public partial class GPSInputData : IGPSInputData
    {
    /// <summary>
    /// The threshold time differences for "Warning"
    /// </summary>
    public static readonly double WarningAge = 6.0;
    /// <summary>
    /// The threshold time differences for "Error"
    /// </summary>
    public static readonly double ErrorAge = 10.0;

    /// <summary>
    /// Construct
    /// </summary>
    public GPSInputData(IGPSSettings settings)
      {
      rxPosnState = new ErrorLevel();
      gpsMeasState = new ErrorLevel();
      gpsArriveState = new ErrorLevel();
      gpsState = new ErrorLevelSet();
      rawState = new ErrorLevelSet();
      
      // gpsState combines all three ages, while rawState leaves out the overall arrival age; the
      // same ErrorLevel objects are shared, so one update shows in both sets.
      gpsState.Add(rxPosnState);
      gpsState.Add(gpsMeasState);
      gpsState.Add(gpsArriveState);
      
      rawState.Add(rxPosnState);
      rawState.Add(gpsMeasState);
      
      rxPosnState.InitReporting("Rx Position", EventLogger.TheEventLog, EventReport.TheApp);

      noRxPosn = new EventHandler(NoRxPosn);
      noGPSMeas = new EventHandler(NoGPSMeas);
      noGPS = new EventHandler(NoGPS);
      // Each watchdog gets 20 s at start-up so a receiver that is slow to connect is not flagged
      // at once; Update rearms them with shorter times.
      UI.SetToFireAfter(noRxPosn, TimeSpan.FromSeconds(20.0));
      UI.SetToFireAfter(noGPSMeas, TimeSpan.FromSeconds(20.0));
      UI.SetToFireAfter(noGPS, TimeSpan.FromSeconds(20.0));
      }
    public virtual void Reset()
      {
      hasRxPosn = false;
      hasGPSMeas = false;
      // Arrival times start at now so the first ages measured after a reset are counted from the
      // reset.
      rxPosnArrive = gpsMeasArrive = gpsArrive = DateTime.Now;
      rxPosnState.Reset();
      gpsMeasState.Reset();
      gpsArriveState.Reset();
      EventLogger.TheEventLog.Reset();
      gpsInfoCount = 0;
      UI.SetToFireAfter(noRxPosn, TimeSpan.FromSeconds(20.0));
      UI.SetToFireAfter(noGPSMeas, TimeSpan.FromSeconds(20.0));
      UI.SetToFireAfter(noGPS, TimeSpan.FromSeconds(20.0));
      }
    /// <summary>
    /// Periodic frequency
    /// </summary>
    public virtual void Cycle()
      {
      // Measurement age is checked only after the first raw message, so a receiver that never
      // sends raw data stays in its reset state rather than turning to warning.
      if (hasGPSMeas)
        {
        double age = (DateTime.Now - gpsMeasArrive).TotalSeconds;
        if (age > WarningAge) gpsMeasState.SetWarning(String.Format(" >{0:0.00}s", WarningAge));
        else gpsMeasState.SetGood(" Received");
        }
      if (gps != null)
        {
        double age = (DateTime.Now - gpsArrive).TotalSeconds;
        // Arrival ageing uses the 10 s ErrorAge threshold but reports it as a warning, not an
        // error.
        if (age > ErrorAge) gpsArriveState.SetWarning(String.Format(" >{0:0.00}s", ErrorAge));
        else gpsArriveState.SetGood(" OK");
        }
      }
    /// <summary>
    /// Update the GPS
    /// </summary>
    /// <param name="message"></param>
    /// <returns>true if changed</returns>
    public virtual bool Update(GPSInfo message)
      {
      bool updated = true;
      gpsArrive = DateTime.Now;
      gps = message;
      // Only "Position" and "Raw" messages refresh their own watchdogs; every message refreshes
      // gpsArrive and, through OnGPSChanged, the noGPS watchdog.
      if (gps.InfoType == "Position")
        {
        // Once position data has arrived the watchdog is shortened from the initial 20 s to 5 s;
        // each new position restarts it.
        UI.SetToFireAfter(noRxPosn, TimeSpan.FromSeconds(5.0));
        rxPosnArrive = gpsArrive;
        hasRxPosn = true;
        // The age is computed right after rxPosnArrive is set, so it is near zero and the state is
        // always set to good here; ageing is not rechecked in Cycle.
        double age = (DateTime.Now - rxPosnArrive).TotalSeconds;
        if (age <= WarningAge) rxPosnState.SetGood(" Received");
        }
      if (gps.InfoType == "Raw")
        {
        // Raw measurements rearm their watchdog at 10 s, longer than the 5 s used for position.
        UI.SetToFireAfter(noGPSMeas, TimeSpan.FromSeconds(10.0));
        gpsMeasArrive = gpsArrive;
        hasGPSMeas = true;
        }
      OnGPSChanged();
      return updated;
      }
    /// <summary>
    /// Get: if the GPS infromation is valid
    /// </summary>
    public virtual bool HasGPS
      {
      get { return gps != null; }
      }
    /// <summary>
    /// Get: current GPS infromation
    /// </summary>
    public virtual GPSInfo GPS
      {
      get { return gps; }
      }

    #region Accessors
    public virtual IErrorLevel RawErrorLevel
      {
      get { return rawState; }
      }
    public virtual IErrorLevel GPSArriveErrorLevel
      {
      get { return gpsArriveState; }
      }
    public virtual IErrorLevel RxPosnErrorLevel
      {
      get { return rxPosnState; }
      }
    public virtual IErrorLevel GPSMeasErrorLevel
      {
      get { return gpsMeasState; }
      }
    public virtual IErrorLevel GPSErrorLevel
      {
      get { return gpsState; }
      }
    #endregion
    #region Counter
    public void OnGPSChanged()
      {
      UI.SetToFireAfter(noGPS, TimeSpan.FromSeconds(10.0));
      gpsInfoCount++;
      // The counter wraps after 9999 back to 0, so it never overflows; readers should compare
      // values for change, not for order.
      gpsInfoCount = gpsInfoCount % 10000;
      }
    public virtual int GPSInfoCount
      {
      get { return gpsInfoCount; }
      }
    #endregion
    #region Timer Events
    public void NoRxPosn()
      {
      }
    public void NoRxPosn(object sender, EventArgs args)
      {
      NoRxPosn();
      }
    public void NoGPSMeas()
      {
      }
    public void NoGPSMeas(object sender, EventArgs args)
      {
      NoGPSMeas();
      }
    public void NoGPS()
      {
      }
    public void NoGPS(object sender, EventArgs args)
      {
      NoGPS();
      }
    #endregion
    #region Fields
    private DateTime rxPosnArrive; // time the Rx Posn last arrived
    private bool hasRxPosn = false;

    private DateTime gpsMeasArrive; // time the GPS Meas last arrived
    private bool hasGPSMeas = false;

    private DateTime gpsArrive; // time the GPS last arrived
    private GPSInfo gps = null;

    private ErrorLevel rxPosnState = null; // state of the rx position age
    private ErrorLevel gpsMeasState = null; // state of the GPS Meas age
    private ErrorLevel gpsArriveState = null; // state of the GPS arrived age

    private ErrorLevelSet gpsState = null; // overall combined state
    private ErrorLevelSet rawState = null; // just raw GPS + rx posn

    private int gpsInfoCount = 0;

    private EventHandler noPosn = null;
    private EventHandler noRxPosn = null;
    private EventHandler noGPSMeas = null;
    private EventHandler noGPS = null;

    #endregion
    }

  /// <summary>
  /// The implentation of the IGPSController which Lorlerix client programs can use to talk directly to control the GPS
  /// </summary>
  public class GPSController : Component, IGPSController
    {
    #region Static

    /// <summary>
    /// Almanac and health set are shared by all controllers in the process; a value set before the
    /// type is first used is kept.
    /// </summary>
    static GPSController()
      {
      if (Almanac == null) Almanac = new Almanac();
      if(SVHealthSet == null) SVHealthSet = new SVHealthSet();
      }
    public static void ResetAlmanac()
      {
      Almanac.Reset();
      }
    /// <summary>
    /// Load the built-in almanac.
    /// </summary>
    /// <returns>true if succeeded</returns>
    public static bool LoadAlmanac()
      {
      return LoadAlmanac(null, true);
      }
    /// <summary>
    /// Load an almanac from the given path
    /// </summary>
    /// <param name="path">path of desired almanac</param>
    /// <param name="useInternalAlmanac">whether to use internal if given path doesn't work</param>
    /// <returns>true of seccessfully loaded</returns>
    public static bool LoadAlmanac(string path, bool useInternalAlmanac)
      {
      AlmanacPath = path;

      Stream reader = null;

      try
        {
        // Any open failure (missing file, null or empty path, bad folder) is treated as "no file"
        // and decided below by useInternalAlmanac.
        reader = new FileStream(AlmanacPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
      catch (Exception)
        {
        reader = null;
        }

      bool useInternal = false;
      try
        { 
        if (reader == null)
          {
          // With no file and no fallback allowed, the method returns false without touching the
          // current Almanac contents.
          if (!useInternalAlmanac) return false;
          reader = ResxReader.ReadFile("Regular", "almanac");
          useInternal = true;
          }
        BinaryReader binReader = new BinaryReader(reader);

        // An almanac that fails to parse from a named path falls back to the built-in one via
        // LoadAlmanac() only when useInternalAlmanac allows it; AlmanacPath is kept so later
        // SaveAlmanac() calls still use the named path. The IsNullOrEmpty check stops the
        // built-in load from recursing into itself.
        if (!Almanac.ReadFrom(binReader) && !String.IsNullOrEmpty(AlmanacPath))
          {
          string namedPath = AlmanacPath;
          bool loaded = useInternalAlmanac && LoadAlmanac();
          AlmanacPath = namedPath;
          return loaded;
          }

        // The built-in almanac is written out to AlmanacPath so the next start finds a file on
        // disk instead of falling back again.
        if (useInternal)
          {
          SaveAlmanac();
          }

        if (SVHealthSet != null)
          {
          SVHealthSet.Update(Almanac);
          }

        return true;
        }
      catch (Exception e)
        {
        Debug.WriteLine(e.Message);
        }
      finally
        {
        // Closing the stream also covers the early returns above, since finally runs on every exit
        // from the try.
        if (reader != null) reader.Close();
        }

      return false;
      }

    public static bool SaveAlmanac()
      {
      return SaveAlmanac(AlmanacPath);
      }
    public static bool SaveAlmanac(string path)
      {
      Stream writer = null;
      try
        {
        string folder = Path.GetDirectoryName(path);
        if (!Directory.Exists(folder))
          {
          Directory.CreateDirectory(folder);
          }

        // FileMode.Create truncates an existing almanac before the new one is written.
        writer = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
        }
      catch (Exception e)
        {
        Debug.WriteLine(e.Message);
        return false;
        }

      BinaryWriter binWriter = new BinaryWriter(writer);

      Almanac.WriteTo(binWriter);
      // Closing the writer also closes the underlying file stream. Errors from WriteTo are not
      // caught here and go to the caller.
      binWriter.Close();

      return true;
      }
    #endregion
    #region Common
    public static Almanac Almanac
      {
      get
        {
        return gpsAlmanac;
        }
      set
        {
        gpsAlmanac = value;
        }
      }
    public static SVHealthSet SVHealthSet
      {
      get
        {
        return svHealthSet;
        }
      set
        {
        svHealthSet = value;
        }
      }
    /// <summary>
    /// construct 
    /// </summary>
    /// <param name="threadID">id to identify the GPSController with NodeBase's message passing, etc</param>
    /// <param name="gpsSettings">settings for the GPS communications</param>
    /// <param name="posnSettings">settings for the position reporting</param>
    /// <param name="fileSettings">settings for the tracing</param>
    public GPSController(int threadID, IGPSSettings gpsSettings, IPositionSettings posnSettings, IFileSettings fileSettings)
      : base(threadID)
      {
      bool ok = false;
      try
        {
        isStandAlone = true;
        this.gpsSettings = gpsSettings;
        this.posnSettings = posnSettings;
        this.fileSettings = fileSettings;

        LoadAlmanac(Path.Combine(this.fileSettings.AlmanacPath, "almanac.alm"), this.fileSettings.UseInternalAlmanac); // load up the almanac last saved
        ok = true;
        }
      finally
        {
        // If loading throws, the base component is disposed so a half-built controller does not
        // stay registered under threadID.
        if (!ok)
          {
          base.Dispose(true);
          }
        }
      }

    public void InitStandalone()
      {
      isStandAlone = true;
      gpsData = new GPSInputData(gpsSettings);
      alfWriter = new ALFWriter(DiskSpace.FromGB(fileSettings.ReserveDiskSpaceGB), TimeSpan.FromSeconds(fileSettings.WriteEverySeconds));
      alfWriter.Path = fileSettings.LoggingPath;
      alfWriter.SetIntervalBasedLogging(TimeSpan.FromMinutes(30.0), TimeSpan.FromDays(2));

      InitGPS();

      //
      // Trigger the logging process
      //
      alfWriter.TryStartLogging();

      //
      // Prepare to update the gps input data display every second when needed
      //
      gpsDataHandler = new EventHandler(this.UpdateInputData);
      UI.SetToFireAfter(gpsDataHandler, 1000);
      }

    public void InitDependent(IGPSInputData gpsData, ALFWriter writer)
      {
      isStandAlone = false;
      this.gpsData = gpsData;
      alfWriter = writer;
      InitGPS();
      }
    public void InitGPS()
      {
      // InitGPS runs once; a second call from InitStandalone or InitDependent keeps the first
      // component and socket.
      if (gpsCtrl != null) return;
      //
      // Create the master GPSControl and its IO (TCP/IP client socket) and hook the two together
      //
      gpsCtrl = new GPSComponent(gpsSettings, 101);
      gpsCtrlIO = new IOComponent(101);
      // The raw receiver byte stream is logged only when GPS logging is enabled and a writer
      // exists; InitDependent may pass a null writer.
      if (gpsSettings.GPSLogging && alfWriter != null) gpsCtrlIO.Receive += alfWriter.AddIOStream("GPS Controller", 103);
      gpsCtrl.BytesIO.DualConnect(gpsCtrlIO.BytesIO);

      //
      // Prepare to deal with those GPSInfo messages
      //
      gpsInfoIn = AddInputNode<GPSInfo>();
      gpsInfoIn.SetReceiveAction(new Callback<GPSInfo>(OnGPSInfo));
      gpsCtrl.InfoOut.SendsTo(gpsInfoIn);

      //
      // Prepare the IO to connect to the GPSController
      //
      gpsCtrlIO.Param = StandardParam.ClientSocket(gpsSettings.GPSHost, gpsSettings.GPSPort);
      gpsCtrlIO.IsOpenChanged += new EventHandler(this.GPSComponentOpenChanged);
      }

    /// <summary>
    /// Callback for GPSInfo messages that arrive from the Node that's connected to gpsControl; uses the GPSInfo structure
    /// which is filled in and has the number and content of the messages needed
    /// </summary>
    /// <param name="info">message from the gpsControl</param>
    public void OnGPSInfo(GPSInfo info)
      {
      int infoID = info.InfoID;
      switch (infoID)
        {
        // Info IDs 1 and 11 carry GPS and GLONASS almanac entries; each accepted entry refreshes
        // satellite health and rewrites the almanac file, so a full almanac download writes the
        // file once per satellite.
        case 1:
          if (OnAlmanac(info as GPSAlmanacSVInfo))
            {
            SVHealthSet.Update(Almanac);
            SaveAlmanac();
            }
          break;
        case 11:
          if (OnAlmanac(info as GlonassAlmanacSVInfo))
            {
            SVHealthSet.Update(Almanac);
            SaveAlmanac();
            }
          break;
        }

      // Update always returns true as shown, so listeners are always notified after an almanac or
      // data message.
      if (!gpsData.Update(info)) return;
      //
      // Fire the GPSInfo - will be sent to anyone who has asked to know. 
      //
      GPSInfoHandler eh = GPSInfoHandler;
      if (eh != null) eh(info);

      //
      // Fire an event that the GPS Displayable Information has changed.
      //
      OnGPSDataChanged();

      // Each message pushes back the one-second display refresh, so while data flows the display
      // is driven by messages rather than the timer.
      UI.SetToFireAfter(gpsDataHandler, 1000);
      }

    public override void Cycle()
      {
      // In dependent mode the owner of gpsData and the page registry cycles them, so they are
      // skipped here to avoid double cycling.
      if (isStandAlone) gpsData.Cycle(); // do the cycling we need if we created and manage GPS data
      gpsCtrl.Cycle();
      gpsCtrlIO.Cycle();
      if (isStandAlone) Page.Registry.Cycle();
      }
    /// <summary>
    /// Whether the controller is connected/open
    /// </summary>
    public bool IsControllerOpen
      {
      get
        {
        return gpsCtrlIO.IsOpen;
        }
      }
    /// <summary>
    /// Request an ephemeris message from the untelying device (usu. over its serial connection)
    /// </summary>
    public void RequestEphemeris()
      {
      gpsCtrl.RequestEphemeris();
      }
    /// <summary>
    /// Helper for above
    /// </summary>
    public void RequestEphemeris(object sender, EventArgs args)
      {
      RequestEphemeris();
      }
    public void RequestAlmanac()
      {
      gpsCtrl.RequestAlmanac();
      }
    public void RequestAlmanac(object sender, EventArgs args)
      {
      RequestAlmanac();
      }
    /// <summary>
    /// Set the RTCM age tolerance
    /// </summary>
    public virtual void SetRTCMAgeLimit()
      {
      gpsCtrl.SetRTCMAgeLimit(Number.ClosestInt(posnSettings.RTCMAgeErrorLimit));
      }
    public virtual void SetRTCMAgeLimit(int value)
      {
      // The age limit is held in 0..1199; e.g. 1500 is stored and sent as 1199, and -5 as 0.
      if (value < 0) value = 0;
      else if (value > 1199) value = 1199;
      posnSettings.RTCMAgeErrorLimit = value;
      posnSettings.SavePosition();
      SetRTCMAgeLimit();
      }
    public virtual void SetRTCMPPPAgeLimit()
      {
      // The PPP limit is sent through the same receiver call as the plain RTCM limit, so whichever
      // of the two was set last is the one in force on the receiver.
      gpsCtrl.SetRTCMAgeLimit(Number.ClosestInt(posnSettings.RTCMPPPAgeErrorLimit));
      }
    public virtual void SetRTCMPPPAgeLimit(int value)
      {
      if (value < 0) value = 0;
      else if (value > 1199) value = 1199;
      posnSettings.RTCMPPPAgeErrorLimit = value;
      posnSettings.SavePosition();
      SetRTCMPPPAgeLimit();
      }
    /// <summary>
    /// Sets the HDOP
    /// </summary>
    public virtual void SetDOPLimits(int hdopValue, int pdopValue)
      {
      // Both DOP limits are clamped to 0..99 before being saved and sent.
      if (hdopValue < 0) hdopValue = 0; else if (hdopValue > 99) hdopValue = 99;
      if (pdopValue < 0) pdopValue = 0; else if (pdopValue > 99) pdopValue = 99;
      posnSettings.HDOPErrorLimit = hdopValue;
      posnSettings.PDOPErrorLimit = pdopValue;
      posnSettings.SavePosition();
      SetHDOP();
      SetPDOP();
      }
    /// <summary>
    /// Sets the HDOP
    /// </summary>
    public virtual void SetDOPLimits(int value)
      {
      if (value < 0) value = 0; else if (value > 99) value = 99;
      posnSettings.HDOPErrorLimit = value;
      posnSettings.SavePosition();
      SetHDOP();
      SetPDOP();
      }
    /// <summary>
    /// Sets the HDOP
    /// </summary>
    public virtual void SetHDOPLimit(int value)
      {
      if (value < 0) value = 0; else if (value > 99) value = 99;
      posnSettings.HDOPErrorLimit = value;
      posnSettings.SavePosition();
      SetHDOP();
      }
    /// <summary>
    /// Sets the PDOP
    /// </summary>
    public virtual void SetPDOPLimit(int value)
      {
      if (value < 0) value = 0; else if (value > 99) value = 99;
      posnSettings.PDOPErrorLimit = value;
      posnSettings.SavePosition();
      SetPDOP();
      }
    /// <summary>
    /// Set the Satellite Elevation cut off and Lockdown (zenith) elevation 
    /// </summary>
    public virtual void SetElevMask()
      {
      int mask = Number.ClosestInt(gpsSettings.SVMask);
      int zenith = Number.ClosestInt(gpsSettings.SVZenith);

      gpsCtrl.SetElevMask(mask, zenith);
      }
    public virtual void SetElevMask(int mask, int zenith)
      {
      if (mask < 0) mask = 0;
      else if (mask > 90) mask = 90;

      // The mask is kept strictly below the zenith lockdown angle; e.g. mask 45 with zenith 40
      // becomes 39. Zenith itself is not clamped, so a zenith of 0 gives a mask of -1.
      if (mask >= zenith) mask = zenith - 1;

      gpsSettings.SVMask = mask;
      gpsSettings.SVZenith = zenith;
      gpsSettings.SaveGPS();

      SetElevMask();
      }
    public virtual void SetSNRMask(int mask)
      {
      gpsCtrl.SetSNRMask(mask);
      }
    public virtual void SetNMEA(string nmea, bool enabled)
      {
      gpsCtrl.SetNMEA(nmea, enabled);
      }
    public virtual bool GetNMEA(string nmea)
      {
      return gpsCtrl.GetNMEA(nmea);
      }
    /// <summary>
    /// Update the GPS's mask on HDOP values
    /// </summary>
    public virtual void SetHDOP()
      {
      int hdop = Number.ClosestInt(posnSettings.HDOPErrorLimit);

      gpsCtrl.SetHDOP(hdop);
      }
    /// <summary>
    /// Update the GPS's mask on PDOP values
    /// </summary>
    public virtual void SetPDOP()
      {
      int pdop = Number.ClosestInt(posnSettings.PDOPErrorLimit);

      gpsCtrl.SetPDOP(pdop);
      }
    public virtual IGPSSettings Settings
      {
      get
        {
        return gpsSettings;
        }
      set
        {
        gpsSettings = value;
        }
      }
    public virtual IFileSettings FileSettings
      {
      get
        {
        return fileSettings;
        }
      set
        {
        fileSettings = value;
        }
      }
    public virtual void SaveSettings()
      {
      Settings.SaveGPS();
      }
    #region Accessors
    public virtual IGPSInputData GPSData
      {
      get { return gpsData; }
      }
    public virtual IGPSInputData.Handler GPSDataChanged
      {
      get { return gpsDataChanged; }
      set { gpsDataChanged = value; }
      }
    #endregion
    #region Receive Data handler
    public void UpdateInputData(object sender, EventArgs args)
      {
      UpdateInputData();
      }
    public void UpdateInputData()
      {
      OnGPSDataChanged();

      // Only the standalone controller keeps the one-second refresh running; in dependent mode it
      // fires only after a message.
      if (isStandAlone)
        {
        UI.SetToFireAfter(gpsDataHandler, 1000);
        }
      }
    /// <summary>
    /// Tell accessors that the gps information has changed
    /// </summary>
    public virtual void OnGPSDataChanged()
      {
      IGPSInputData.Handler gpsDataHandler = GPSDataChanged;
      if (gpsDataHandler != null)
        {
        gpsDataHandler(gpsData);
        }
      }
    #endregion
    #region IOport Open handler
    public void GPSComponentOpenChanged(bool isOpen)
      {
      if (gpsCtrl != null) gpsCtrl.ControllerOpen(isOpen);
      }
    public void GPSComponentOpenChanged(object sender, EventArgs args)
      {
      GPSComponentOpenChanged(gpsCtrlIO.IsOpen);
      }
    #endregion
    #region GPSController Sending methods
    public void SendBytes(Bytes bytes, string desc, int ident)
      {
      gpsCtrl.SendBytes(bytes, desc, ident);
      }
    public void SendDirectToControl(Bytes bytes, string desc, int ident)
      {
      gpsCtrl.SendDirectToControl(bytes, desc, ident);
      }
    public event GPSComponent.StdMessageHandler MessageSent
      {
      add
        {
        gpsCtrl.MessageSent += value;
        }
      remove
        {
        gpsCtrl.MessageSent -= value;
        }
      }
    public GPSInfoHandler GPSInfoHandler
      {
      get { return gpsInfoHandler; }
      set { gpsInfoHandler = value; }
      }
    #endregion
    #region GPSController Device
    public virtual IObservation Observation
      {
      get
        {
        return gpsCtrl.Observation;
        }
      }
    public virtual IDeviceDirect Device
      {
      get
        {
        return gpsCtrl.Device;
        }
      }
    public IDataItem<GNSSDevice.PPPSolutionType> PPPType
      {
      get
        {
        return gpsCtrl.PPPType;
        }
      }
    public bool IsOpen
      {
      get { return gpsCtrlIO.IsOpen; }
      }
    public virtual IDataItem<Degree> SVMask
      {
      get
        {
        return gpsCtrl.SVMask;
        }
      }
    #endregion
    #region Logging
    private bool OnAlmanac(GlonassAlmanacSVInfo info)
      {
      if (info == null) return false;
      AlmanacGlonassSV glonassSV = new AlmanacGlonassSV();
      if (!info.Extract(glonassSV)) return false;
      return Almanac.UpdateGlonassSV(glonassSV);
      }
    private bool OnAlmanac(GPSAlmanacSVInfo info)
      {
      if (info == null) return false;
      AlmanacGPSSV gpsSV = new AlmanacGPSSV();
      if (!info.Extract(gpsSV)) return false;
      return Almanac.UpdateSV(gpsSV);
      }

    #endregion
    #region Fields
    public static string AlmanacPath = null;

    private static Almanac gpsAlmanac = null;
    private static SVHealthSet svHealthSet = null;

    private IGPSSettings gpsSettings = null;
    private IPositionSettings posnSettings = null;
    private IFileSettings fileSettings = null;

    IGPSInputData gpsData = null;

    ALFWriter alfWriter = null;

    Node<GPSInfo> gpsInfoIn = null;

    IGPSInputData.Handler gpsDataChanged = null;
    GPSInfoHandler gpsInfoHandler = null;

    IOComponent gpsCtrlIO = null;

    /// <summary>
    /// This is the heart of the whole thing: it relies on another controller being the Transparent port in order to talk to the
    /// uderly3ing GPS device
    ///  <para>This variant of the GPSController class is happy with either another GPSController or a real GPS however</para>
    /// </summary>
    GPSComponent gpsCtrl = null;

    EventHandler gpsDataHandler = null;

    bool isStandAlone = false;
    #endregion

    #endregion
    }
  }
