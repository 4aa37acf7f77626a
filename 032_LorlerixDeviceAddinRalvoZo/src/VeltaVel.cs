/*
 * Wraps a remote GNSS receiver proxy for a device add-in and exposes its state as bindable
 * properties for a UI. The lazily created singleton builds a position set and an NMEA socket, but
 * most members dereference the proxy or the monitor, so InitialiseOem6 must run first. That call
 * subscribes to proxy events, creates the status monitor and telegram decoder, starts UI-timer
 * polling and sets ControllerActive last. Positions update satellite counts, solution,
 * coordinates, heading and DOP. Receiver text replies are parsed into control values, whose change
 * events refresh the matching display properties, and RefreshMMI sends the batch of queries that
 * prompts those replies.
 */
#region Using directives

using System;
using System.Net.Sockets;
using System.Windows;
using System.Threading;
using System.IO.Ports;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Threading;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;
using Lorlerix.API.NMEAFilter;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInViews;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.VeltaVel;
using Lorlerix.API.Tools.StatusMonitor;
using System.Globalization;
using System.ComponentModel;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.AppDefn.IO;
using Lorlerix.LD6.Infrastructure;

using VE = Lorlerix.API.ErrorLevelMode;

#endregion

namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// GNSS device managament for device add-in.
    /// Interfaces with actual GPS (the 'GNSSDevice').
    /// </summary>
    public class VeltaVel : IOComponent, INotifyPropertyChanged
    {
        #region Local Static Vars
        /// <summary>
        /// Holds the single shared instance; Instance creates it on first read and returns the same
        /// object afterwards.
        /// </summary>
        private static VeltaVel instance = null;
        /// <summary>
        /// Passed to the IOComponent base constructor for each instance created here.
        /// </summary>
        private static int threadID = 116;
        #endregion
        #region Local Types

        enum ErrorState
        {
            /// <summary>
            /// Normal operation
            /// </summary>
            Good,
            /// <summary>
            /// Condition deteriorated, but still operable
            /// </summary>
            Warning,
            /// <summary>
            /// Out of License or other fault
            /// </summary>
            Error,
        }
        #endregion
        #region Local Variables
        /// <summary>
        /// Last marker name reported by the receiver. The EventMarker getter hides it behind
        /// "disabled" whenever EventMarkerEnabled is false, and OnMessageReceived lower-cases it to
        /// look for it in SBFOutput replies.
        /// </summary>
        private string eventMarker = "disabled";
        /// <summary>
        /// Replaced at the end of InitialiseOem6 by the add-in settings value read for the key
        /// "EventMarkerStream", with "Stream4" passed to that read as well.
        /// </summary>
        private string eventMarkerStream = "Stream4";
        private double elevationMask;
        private bool eventMarkerEnabled;
        const string ControlPort = "COM1";
        const string NBFPort = "COM2";
        const string NMEAPort = "COM3";
        /// <summary>
        /// Numeric precision code written by the OEM6NMEAPrecision setter: 5, 6, 7 or 8, with 5 for
        /// any unrecognised name.
        /// </summary>
        int nmeaPrecision;
        /// <summary>
        /// TCP port for the NMEA socket; the host comes from the application's GnssHost setting at
        /// the time the constructor runs.
        /// </summary>
        const int nmeaPort = 9011;
        /// <summary>
        /// Numeric quality code written by the OEM6PPPDqi setter, either 2 or 5.
        /// </summary>
        uint pppDqi;
        /// <summary>
        /// Backing flag for both SBASEnabled and SBASState, which report it as an adjective and as
        /// a verb respectively.
        /// </summary>
        bool sbasEnabled;
        /// <summary>
        /// Together with bSolutionFromGNSS this gates DeviceState: unless demo mode is on, either
        /// flag being false reports Error.
        /// </summary>
        bool controllerActive;
        bool bSolutionFromGNSS;

        /// <summary>
        /// Created in InitialiseOem6. DeviceState reads its ErrorLevel only once ControllerActive
        /// is true, and that flag is set after this field is assigned.
        /// </summary>
        private RemoteGNSSStatusMonitor monitor;
        /// <summary>
        /// Receiver proxy assigned in InitialiseOem6. The Control, Module, mask, PPS and precision
        /// getters all dereference it, so they need that call first.
        /// </summary>
        private RemoteOem6 oem6;
        private CultureInfo ci;
        private string gnssTime;

        private WatchDogBase watchDog;

        /// <summary>
        /// Raw service name as last set; the CurrentSolution getter maps some names to display text
        /// on every read.
        /// </summary>
        private string currentSolution;
        private string currentLat;
        private string currentLong;
        private string currentHeight;
        private int nmrSVs;
        private string currentHeading;
        /// <summary>
        /// Backing value for HeadingOffset, converted from the string that HeadOffset_ValueChanged
        /// formats.
        /// </summary>
        private Degree headingOffset;

        private TelegramDecoder decoder;
        /// <summary>
        /// Decodes telegram bodies in OnTelegram; the DOP and differential-info features are added
        /// so that decoded positions can carry those extensions.
        /// </summary>
        private PositionSet positions;

        private string hDOP;
        private string pDOP;
        private string vDOP;
        private string trackingElevMask;
        private string psrElevMask;
        private string pppElevMask;
        private string currentInterval;
        private string currentPolarity;
        private PPPSolutionType pppType;
        /// <summary>
        /// Created in the constructor for GnssHost at nmeaPort. Its bytes reach OnNMEAReceived once
        /// InitialiseOem6 subscribes, and CommsCycle cycles it every 200 ms.
        /// </summary>
        private CheckedClientSocketDevice nmeaSocket;
        /// <summary>
        /// Parses NMEA text from OnNMEAReceived; CommsCycle also cycles the output socket of each
        /// of its subscribers.
        /// </summary>
        private NMEAFilter nmeaFilter;
        /// <summary>
        /// Last UTC time pushed to the host. OnMeasurementReceived skips a time equal to this one,
        /// so the host is not updated twice with the same value.
        /// </summary>
        DateTime lastTimeSent;
        public LD6LCDLabel lbl_TimeValue = new LD6LCDLabel();

        #endregion Private Variables      

        #region Construction

        /// <summary>
        /// Builds only the parts that need no receiver: the position set with its features, the
        /// NMEA filter and the NMEA socket. The proxy, monitor and timers are left to
        /// InitialiseOem6.
        /// </summary>
        public VeltaVel()
            : base(threadID)
        {
            ci                       = CultureInfo.InvariantCulture;
            positions                = new PositionSet();
            positions.AddFeature(new DOPFeature());
            positions.AddFeature(new DiffInfoFeature());
            nmeaFilter              = new NMEAFilter();
            nmeaSocket              = new CheckedClientSocketDevice(Lorlerix.LD6.Infrastructure.Settings.App.GnssHost, nmeaPort);
     
        }

        public string GNSSTime
        {
            get
            {
                return gnssTime;
            }
            set
            {
                gnssTime = value;
                RaisePropertyChanged("GNSSTime");
            }
        }

        #endregion

        #region Static interface

        /// <summary>
        /// Lazy singleton accessor: the first read runs the constructor, and later reads return the
        /// same object.
        /// </summary>
        public static VeltaVel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new VeltaVel();
                }
                return instance;
            }
        }

        /// <summary>
        /// The checks are ordered. Demo mode reports Warning even when the controller is inactive.
        /// An inactive controller or a lost position solution reports Error. Only otherwise does
        /// the monitor's level count. For example, before InitialiseOem6 with demo mode off,
        /// ControllerActive is false and the result is Error without touching the still-null
        /// monitor.
        /// </summary>
        public ErrorLevelMode DeviceState
        {
            get
            {
                if (Lorlerix.LD6.Infrastructure.Settings.App.DemoMode)
                {
                    return ErrorLevelMode.Warning;
                }

                if (!ControllerActive)
                {
                    return ErrorLevelMode.Error;
                }
                else if(!SolutionFromGNSS)
                {
                    // Position firmware is running, but no fix achieved
                    return ErrorLevelMode.Error;
                }

                return monitor.ErrorLevel;
            }
        }

        /// <summary>
        /// Also raises DeviceState, since DeviceState is derived from this flag and has no setter
        /// of its own.
        /// </summary>
        public bool ControllerActive
        {
            get { return controllerActive; }
            set
            {
                controllerActive = value; 
                RaisePropertyChanged("ControllerActive");
                RaisePropertyChanged("DeviceState");
            }
        }

        /// <summary>
        /// Set by OnPosition on every position; like ControllerActive, it also notifies
        /// DeviceState.
        /// </summary>
        public bool SolutionFromGNSS
        {
            get { return bSolutionFromGNSS; }
            set 
            { 
                bSolutionFromGNSS = value;
                RaisePropertyChanged("SolutionFromGNSS");
                RaisePropertyChanged("DeviceState");
            }
        }

        public string HeadingOffset
        {
            get
            {
                return (headingOffset.Value.ToString() + "°");
            }
            set
            {
                headingOffset = Convert.ToDouble(value);
                RaisePropertyChanged("HeadingOffset");
            }
        }

        public double ElevationMask
        {
            get
            {
                return elevationMask;
            }
            set
            {
                elevationMask = value;
                RaisePropertyChanged("ElevationMask");
            }
        }

        /// <summary>
        /// Reads "disabled" whenever EventMarkerEnabled is false, whatever name is stored; the
        /// setter notifies only on a real change.
        /// </summary>
        public string EventMarker
        {
            get 
            {
                if (!EventMarkerEnabled)
                {
                    return "disabled";
                }
                return eventMarker;
            }
            set
            {
                if(eventMarker != value)
                {
                    eventMarker = value;
                    RaisePropertyChanged("EventMarker");
                }
            }
        }

        /// <summary>
        /// The getter maps the receiver's DQI value 2 to op980cm and 5 to op2095cm, and shows any
        /// other value as op980cm. The setter only records the matching code in pppDqi; a string
        /// matching neither name leaves it unchanged.
        /// </summary>
        public string OEM6PPPDqi
        {
            get 
            {
                if (oem6.Control.DQI.Value == 2)
                {
                    return NMEAPPPDQI.op980cm.ToString();
                }
                else if (oem6.Control.DQI.Value == 5)
                {
                    return NMEAPPPDQI.op2095cm.ToString();
                }
                else
                {
                    return NMEAPPPDQI.op980cm.ToString();
                }
            }
            set 
            { 
                if(value == NMEAPPPDQI.op980cm.ToString())
                {
                    pppDqi = 2;
                }
                else if(value == NMEAPPPDQI.op2095cm.ToString())
                {
                    pppDqi = 5;
                }
            }
        }
        
        /// <summary>
        /// The getter maps receiver precision 5, 6, 7 and 8 to Decimeter, Centimeter,
        /// HalfCentimeter and Millimeter, and shows anything else as Decimeter. The setter reverses
        /// that mapping into nmeaPrecision, again falling back to 5.
        /// </summary>
        public string OEM6NMEAPrecision
        {
            get { 
                
                if(oem6.Control.Precision.Value == 5)
                {
                    return NMEAPrecision.Decimeter.ToString();
                }
                else if(oem6.Control.Precision.Value == 6)
                {
                    return NMEAPrecision.Centimeter.ToString();
                }
                else if (oem6.Control.Precision.Value == 7)
                {
                    return NMEAPrecision.HalfCentimeter.ToString();
                }
                else if(oem6.Control.Precision.Value == 8)
                {
                    return NMEAPrecision.Millimeter.ToString();
                }
                else 
                {
                    return NMEAPrecision.Decimeter.ToString();
                }
            }
            set { 
                if(value == NMEAPrecision.Decimeter.ToString())
                {
                    nmeaPrecision = 5;
                }
                else if (value == NMEAPrecision.Centimeter.ToString())
                {
                    nmeaPrecision = 6;
                }
                else if (value == NMEAPrecision.HalfCentimeter.ToString())
                {
                    nmeaPrecision = 7;
                }
                else if(value == NMEAPrecision.Millimeter.ToString())
                {
                    nmeaPrecision = 8;
                }
                else
                {
                    nmeaPrecision = 5;
                }
            }
        }

        /// <summary>
        /// The setter tests for the case-sensitive substring "Enable". "Enabled" and the SBASState
        /// value "Enable" turn the flag on; "Disabled" and "Disable" do not contain it and turn it
        /// off.
        /// </summary>
        public string SBASEnabled
        {
            get 
            {
                if(!sbasEnabled)
                {
                    return "Disabled";
                }
                else
                {
                    return "Enabled";
                }
            }
            set 
            {
                if (value.Contains("Enable"))
                {
                    sbasEnabled = true;
                }
                else
                {
                    sbasEnabled = false;
                }
            }
        }

        /// <summary>
        /// Reports the verb form of the flag, which the SBASEnabled setter accepts back.
        /// </summary>
        public string SBASState
        {
            get 
            {
                if (!sbasEnabled)
                {
                    return "Disable";
                }
                else
                {
                    return "Enable";
                }

            }                
        }

        public PPSInterval PulsePerSecond
        {
            get
            {
                return this.oem6.Control.PPS.Interval;
            }
        }

        /// <summary>
        /// Any polarity other than High2Low, not just Low2High itself, is reported as "Low2High".
        /// </summary>
        public string PPSPolarity
        {
            get
            {
                if (this.oem6.Control.PPS.Polarity != MarkerPolarity.High2Low)
                {
                    return "Low2High";
                }
                else
                {
                    return "High2Low";
                }
            }
        }

        public PPPSolutionType OEM6PPPType
        {
            get
            {
                return this.oem6.Control.PPPType.Value;
            }
        }

        /// <summary>
        /// Returns the Version of the first add-in token whose name contains "Oem6"
        /// (case-sensitive), or an empty string when no token matches.
        /// </summary>
        public string LorlerixControllerVersion
        {
            get
            {
                string controllerVersion = string.Empty;

            
                foreach (System.AddIn.Hosting.AddInToken tok in DeviceManager.Instance.AddInTokens)
                {
                    if (tok.Name.Contains("Oem6"))
                    {
                        return tok.Version;
                    }
                }
                return controllerVersion;
            }
        }

        /// <summary>
        /// The count lives in gpsMonitor rather than in a field, so the ranged monitor sees each
        /// value written here, including the zero written when the position monitor reports Error.
        /// </summary>
        public int GPSCount
        {
            get
            {
                return (int)gpsMonitor.MonitoredValue;
            }
            set
            {
                gpsMonitor.MonitoredValue = value;
                RaisePropertyChanged("GPSCount");
            }
        }

        /// <summary>
        /// Same arrangement as GPSCount, backed by glonassMonitor.
        /// </summary>
        public int GlonassCount
        {
            get
            {
                return (int)glonassMonitor.MonitoredValue;
            }
            set
            {
                glonassMonitor.MonitoredValue = value;
                RaisePropertyChanged("GlonassCount");
            }
        }

        /// <summary>
        /// Also notifies EventMarker, because that getter's result depends on this flag.
        /// </summary>
        public bool EventMarkerEnabled
        {
            get { 
                return eventMarkerEnabled; 
            }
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
        /// <summary>
        /// Pass-through to the proxy, usable only after InitialiseOem6 has set oem6; the same holds
        /// for Observation and Module below.
        /// </summary>
        public IControl Control
        {
            get
            {
                return oem6.Control;
            }
        }

        public IObservation Observation
        {
            get
            {
                return oem6.Observation;
            }
        }

        public Lorlerix.API.Device.IOemSixModuleInformation Module
        {
            get
            {
                return oem6.Module;
            }
        }

        /// <summary>
        /// The setter ignores its value and only raises the notification, prompting binders to
        /// re-read Module.Model.
        /// </summary>
        public string Oem6ModelNumber
        {
            get
            {
                return Module.Model;
            }
            set
            {
                RaisePropertyChanged("Oem6ModelNumber");
            }
        }

        /// <summary>
        /// True when the module's display name contains "OEM617D" (case-sensitive); CurrentHeading
        /// and HeadingVisible both depend on it.
        /// </summary>
        public bool IsHeadingCard
        {
            get
            {
                if(oem6.Module.DisplayName.Contains("OEM617D"))
                {
                    return true;
                }
                return false;
            }
        }

         public Visibility HeadingVisible
        {
            get
            {
                if(IsHeadingCard == true)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        public string SatStatus
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// The getter maps the Apex2, Ultra2 and Glonass service names to "Apex", "Ultra" and
        /// "Standard", each followed by a superscript two. Failing those, a proxy whose current
        /// position is in SBAS mode reads "SBAS". Anything else, such as the "None" or "QC Mode"
        /// written by checkPositionValid, is returned unchanged.
        /// </summary>
        public string CurrentSolution
        {
            get
            {
                if (currentSolution == PositionService.Apex2.ToString())
                {
                    return "Apex\xB2";
                }
                if (currentSolution == PositionService.Ultra2.ToString())
                {
                    return "Ultra\xB2";
                }

                if (currentSolution == PositionService.Glonass.ToString())
                {
                    return "Standard\xB2";
                }

                if (oem6 != null && oem6.Position.FixInfo.Mode == PositionMode.SBAS)
                {
                    return "SBAS";
                }
                return currentSolution;
            }
            set
            {
                currentSolution = value;
                RaisePropertyChanged("CurrentSolution");
            }
        }

        /// <summary>
        /// OnPosition fills these three with formatted text, and checkPositionValid empties them.
        /// </summary>
        public string CurrentLat
        {
            get { return currentLat; }
            set { currentLat = value; RaisePropertyChanged("CurrentLat"); }
        }

        public string CurrentLong
        {
            get { return currentLong; }
            set { currentLong = value; RaisePropertyChanged("CurrentLong"); }
        }

        public string CurrentHeight
        {
            get { return currentHeight; }
            set { currentHeight = value; RaisePropertyChanged("CurrentHeight"); }
        }

        /// <summary>
        /// Keeps its last value when a position carries no satellite count.
        /// </summary>
        public int NmrSVUsed
        {
            get { return nmrSVs; }
            set { nmrSVs = value; RaisePropertyChanged("NmrSVUsed"); }
        }

        /// <summary>
        /// Current heading from GNSS receiver, formatted for display.
        /// </summary>
        public string CurrentHeading
        {
            get
            {
                // Non-heading cards always show the placeholder. On a heading card an empty value
                // also falls back to it, and OnPosition's "---.--" gives the same text once the
                // degree sign is added.
                if (IsHeadingCard == true)
                {
                    if (!string.IsNullOrEmpty(currentHeading))
                    {
                        return currentHeading + "°";
                    }
                    else
                    {
                        return "---.--°";
                    }
                }
                else
                {
                    return "---.--°";
                }
            }
            set
            {
                currentHeading = value;
                RaisePropertyChanged("CurrentHeading");
            }
        }

        /// <summary>
        /// The three DOP strings hold two-decimal text from OnPosition and are left unchanged when
        /// a position carries a zero DOP.
        /// </summary>
        public string HDOP
        {
            get { return hDOP; }
            set
            {
                hDOP = value;
                RaisePropertyChanged("HDOP");
            }
        }

        public string PDOP
        {
            get { return pDOP; }
            set
            {
                pDOP = value;
                RaisePropertyChanged("PDOP");
            }
        }

        public string VDOP
        {
            get { return vDOP; }
            set
            {
                vDOP = value;
                RaisePropertyChanged("VDOP");
            }
        }
        /// <summary>
        /// These three getters format the receiver's mask values with "{0}" on each read; their
        /// ValueChanged handlers only raise the notification.
        /// </summary>
        public string TrackElvMask
        {
            get { return string.Format("{0}", oem6.Control.TrackingElevMask.Value); }           
        }

        public string PSRElvMask
        {
            get { return string.Format("{0}", oem6.Control.PSRElevMask.Value); }
        }

        public string PPPElvMask
        {
            get { return string.Format("{0}", oem6.Control.PPPElevMask.Value); }
        }
        /// <summary>
        /// The field is read on each NMEA message and on each comms cycle, so a replacement filter
        /// takes effect on the next call.
        /// </summary>
        public NMEAFilter NmeaFilter
        {
            get { return nmeaFilter; }
            set { nmeaFilter = value; }
        }
        #endregion Static interface
   
        #region Local interface

        /// <summary>
        /// Wires the proxy into this object and starts background work; call it once before using
        /// members that reach oem6 or monitor. The steps run in order: UI timer, proxy event
        /// subscriptions, status monitor, NMEA and telegram hooks, periodic timers, optional demo
        /// setup, settings read, and ControllerActive last.
        /// </summary>
        public void InitialiseOem6(RemoteOem6 proxy, IConnectivity connections)
        {
            // Need a UI timer:
            if (!IXMETRA.Timer.HasUI)
            {                
                // A UI timer is created only if none exists, so that FireEvery and StartUI below
                // have one to schedule on.
                IXMETRA.Timer.InitUITimer(100);
            }

            // Assigned before the subscriptions below, because the handlers read oem6 when they
            // run.
            oem6 = proxy;
            oem6.Initialised += Oem6Initialised;
 

            // Positions and measurement sets go to OnPosition and OnMeasurementReceived; messages
            // from the control device go to OnMessageReceived for text parsing.
            oem6.Observation.PositionReceived += OnPosition;
            oem6.Observation.MeasChanged += OnMeasurementReceived;
            oem6.Control.Device.MessageReceived += OnMessageReceived;

            // Each control value's change handler refreshes the matching display property, and
            // several of them read oem6.Control again inside.
            oem6.Control.PvtElevMask.ValueChanged += ElevationMaskChanged;
            oem6.Control.PPS.ParametersChangedFromDevice += OnPPSParametersChanged;
            oem6.Control.SBASMode.ValueChanged += SBASMode_ValueChanged;
            oem6.Control.PPPType.ValueChanged += PPPType_ValueChanged;
            oem6.Control.Precision.ValueChanged += Precision_ValueChanged;
            oem6.Control.DQI.ValueChanged += Dqi_ValueChanged;            
            oem6.Control.TrackingElevMask.ValueChanged += TrackingElevMask_ValueChanged;
            oem6.Control.PSRElevMask.ValueChanged += PSRElevMask_ValueChanged;
            oem6.Control.PPPElevMask.ValueChanged += PPPElevMask_ValueChanged;
            oem6.Control.HeadOffset.ValueChanged += HeadOffset_ValueChanged;
           

            // Set up the Watchdog
            watchDog = new WatchDogBase(true);
         
            // Status monitor read by DeviceState and StatusMonitors. Its position monitor zeroes
            // the satellite counts on Error, and its own changes re-notify DeviceState.
            monitor = new RemoteGNSSStatusMonitor();
            monitor.StatusName = "Oem6 Status";
            monitor.PositionMonitor.StatusChange += positionMonitor_StatusChange;
            monitor.StatusChange += monitor_StatusChange;
            
            // NMEA bytes from the socket are decoded and parsed by the filter; telegrams from the
            // decoder are handed to OnTelegram.
            nmeaSocket.OnBytes += OnNMEAReceived;
            decoder = new TelegramDecoder();
            decoder.TelegramReceived += OnTelegram;

            // CommsCycle polls the monitor and sockets every 200 ms and KeepAlive runs every 15 s,
            // both on the UI timer that StartUI then runs.
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromMilliseconds(200), CommsCycle);
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(15), KeepAlive);

            IXMETRA.Timer.StartUI();

            // In demo mode, real positions are unhooked so they cannot overwrite simulated values.
            // DemoModeMonitor is added as a second status handler and is called once here to seed
            // the counts straight away.
            if(Lorlerix.LD6.Infrastructure.Settings.App.DemoMode)
            {
                // Sim block:
                oem6.Observation.PositionReceived -= OnPosition;
                monitor.StatusChange += DemoModeMonitor;
                // Turned off because DemoModeMonitor writes the simulated count into this monitor
                // itself.
                monitor.SVCountMonitor.Enabled = false;

                DemoModeMonitor(monitor);
            }

           

            eventMarkerStream = AddInUI.Settings.Read("EventMarkerStream", "Stream4");

            // Set last, so DeviceState stops reporting Error only after the monitor, decoder and
            // timers are in place.
            ControllerActive = true;    
        
        }

        /// <summary>
        /// Schedules almanac, iono/UTC and ephemeris handlers as repeating jobs on the current
        /// IXMETRA timer. InitialIonoUtc has an empty body, so only the almanac and ephemeris jobs
        /// send requests.
        /// </summary>
        public void RequestResetForAlgorithms()
        {
            IXMETRA.Timer.Current.AddRepeat(10000, 60000, 5, InitialAlmanac);
            IXMETRA.Timer.Current.AddRepeat(25000, 60000, 3, InitialIonoUtc);
            IXMETRA.Timer.Current.AddRepeat(40000, 60000, 5, InitialEphemeris);
        }

        /// <summary>
        /// Sends a fixed batch of receiver commands, each as ASCII text ending in CRLF. The batch
        /// opens with the save, then the SV, position and DOP queries routed with COM2. It ends
        /// with the elevation, PPP and DGNSS mask, NMEA command list, precision, DQI, module, PPS,
        /// SBAS, PPP and heading-offset queries. The EventArgs signature lets it be attached
        /// directly to an event.
        /// </summary>
        public void RefreshMMI(object sender, EventArgs e)
        {
            ICollection<StdMessage> initialMessages = new Collection<StdMessage>()
            {
                new StdMessage("save Config",       Encoding.ASCII.GetBytes("SAVECONFIG\r\n")),
                new StdMessage("Query SV Info",     Encoding.ASCII.GetBytes("LOG COM2 RANGEB ONTIME 1\r\n")),
                new StdMessage("Query Position Info", Encoding.ASCII.GetBytes("LOG COM2 BESTXYZB ONTIME 1\r\n")),
                new StdMessage("Query DOP",         Encoding.ASCII.GetBytes("LOG COM2 PSRDOP2B ONCHANGED\r\n")),
                new StdMessage("Query Elevation Mask data", Encoding.ASCII.GetBytes("LOG ELEVATIONCUTOFFB\r\n")),
                new StdMessage("Query PPP Mask data", Encoding.ASCII.GetBytes("LOG PPPELEVMASKB\r\n")),
                new StdMessage("Query DGNSS Mask data", Encoding.ASCII.GetBytes("LOG PSRELEVMASKB\r\n")),
                new StdMessage("Query NMEA Commands",     Encoding.ASCII.GetBytes("LOG LOGLISTB\r\n")),
                new StdMessage("Query NMEA Precision", Encoding.ASCII.GetBytes("LOG NMEAFORMATB\r\n")),
                new StdMessage("Query DQI", Encoding.ASCII.GetBytes("LOG GGAQUALITYB\r\n")),
                new StdMessage("Query Module data", Encoding.ASCII.GetBytes("LOG VERSIONB\r\n")),
                new StdMessage("Query PPS Config",  Encoding.ASCII.GetBytes("LOG PPSCONTROLB\r\n")),
                new StdMessage("Query SBAS Config", Encoding.ASCII.GetBytes("LOG SBASCONTROLB\r\n")),
                new StdMessage("Query PPP configuration", Encoding.ASCII.GetBytes("LOG PPPSOURCEB\r\n")),
                new StdMessage("Query Heading Offset", Encoding.ASCII.GetBytes("LOG HEADINGOFFSETB\r\n")),
         
            };




            // Messages go out in list order, so the save is queued before the queries.
            foreach (StdMessage m in initialMessages)
            {
                oem6.Control.Device.SendMessage(m);
            }

        }

        #region Status monitors


        /// <summary>
        /// Status of PVT Position. 
        /// Use this for IsOK before using position.
        /// </summary>
        public RemoteGNSSStatusMonitor StatusMonitors
        {
            get
            {
                return monitor;
            }
        }

        /// <summary>
        /// Field initialisers run before the constructor body, so GPSCount and GlonassCount always
        /// have a monitor to read and write.
        /// </summary>
        RangedValueMonitor gpsMonitor = new RangedValueMonitor();
        RangedValueMonitor glonassMonitor = new RangedValueMonitor();

        public RangedValueMonitor GPSMonitor
        {
            get
            {
                return gpsMonitor;
            }
        }

        public RangedValueMonitor GlonassMonitor
        {
            get
            {
                return glonassMonitor;
            }
        }
        #endregion Status monitors

        private void Oem6Initialised(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Run by the repeating job from RequestResetForAlgorithms; it asks the observation control
        /// for the almanac.
        /// </summary>
        private void InitialAlmanac(object sender, EventArgs args)
        {
            this.oem6.Control.ObsControl.RequestAlmanac();
        }

        private void InitialIonoUtc(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Run by the repeating job from RequestResetForAlgorithms; it asks the observation control
        /// for ephemerides.
        /// </summary>
        private void InitialEphemeris(object sender, EventArgs args)
        {
            this.oem6.Control.ObsControl.RequestEphemerides();
        }
        /// <summary>
        /// Runs every 200 ms from the UI timer, in the order monitor, NMEA socket, then each
        /// subscriber's output socket. An exception at any stage skips the rest of that tick and is
        /// logged, and the next tick starts over.
        /// </summary>
        private void CommsCycle(object sender, EventArgs args)
        {
            try
            {
                monitor.Cycle();
                nmeaSocket.Cycle();
                foreach (ISubscriber sub in nmeaFilter.Subscribers)
                {
                    sub.socketOut.Cycle();
                }
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }
        }

        /// <summary>
        /// Called when the status of the position changes.
        /// </summary>
        /// <param name="monitor"></param>
        private void positionMonitor_StatusChange(IStatusMonitor monitor)
        {
            // clear satellites visible:
            if (monitor.ErrorLevel == ErrorLevelMode.Error)
            {
                // Both counts drop to zero so that a lost position does not leave stale satellite
                // numbers on screen; other levels leave the counts as they are.
                GPSCount = 0;
                GlonassCount = 0;
            }
        }

        private void KeepAlive(object Sender, EventArgs args)
        {

        }

        /// <summary>
        /// Appends CRLF only when the message does not already end with one. For example,
        /// "getEventParameters\r\n" is sent as is, while "getEventParameters" gains the terminator.
        /// </summary>
        private void SendASCII(string description, string msg)
        {
            if (!msg.EndsWith("\r\n"))
            {
                msg += "\r\n";
            }
            oem6.Control.Device.SendMessage(new AsciiMessage(description, msg));
        }
      

        /// <summary>
        /// DeviceState is re-notified on every status change; SatStatus and CN0 are raised only
        /// when the level reaches Error.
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

        /// <summary>
        /// Handle a measurement set: passes a new GNSS time on to the host.
        /// </summary>
        /// <param name="meas">The measurement set received.</param>
        private void OnMeasurementReceived(IGNSSMeasSet meas)
        {
            // GPS time is preferred. A non-zero, changed GPS time is pushed to the host and the
            // method returns, so the Glonass set in the same measurement is ignored. Only when GPS
            // is absent, zero or unchanged is the Glonass set's time considered.
            if (meas.GPS != null)
            {
                if(meas.GPS.GPSTime.IsZero == false)
                {
                    if(meas.GPS.GPSTime.UTC != lastTimeSent)
                    {
                        AddInUI.Instance.Host.UTCTime = meas.GPS.GPSTime.UTC;
                        lastTimeSent = meas.GPS.GPSTime.UTC;
                        return;
                    }                
                }
            }
            if (meas.Glonass != null)
            {
                if(meas.Glonass.GPSTime.IsZero == false)
                {
                    // Compared with the same lastTimeSent, so a time already pushed from GPS is
                    // not pushed again.
                    if(meas.Glonass.GPSTime.UTC != lastTimeSent)
                    {
                        AddInUI.Instance.Host.UTCTime = meas.Glonass.GPSTime.UTC;
                        lastTimeSent = meas.Glonass.GPSTime.UTC;
                    }
                }
            }
        }

        /// <summary>
        /// Parses a receiver text reply: the content is decoded, trimmed and split on CRLF into
        /// lines. Each block below tests the whole text for its own keyword, so one reply can feed
        /// several blocks. Any exception is traced with the raw text and logged, and it skips the
        /// blocks after the one that threw for that reply.
        /// </summary>
        private void OnMessageReceived(IMessage message)
        {

            string messageText = "";
            try
            {
                messageText = message.Content.DirectString().Trim();
                string[] stringSeparators = new string[] { "\r\n" };
                string[] lines = messageText.Split(stringSeparators,
                                                StringSplitOptions.None);

                // The mask comes from the second line split on commas; its third field is the
                // angle when that line mentions PVT, and for replies containing "get" the third
                // line is tried instead. For example, a third field of "15.5" parses to 15.5 and
                // is stored as 15, while a field that fails to parse stores 0.
                if (messageText.Contains("ElevationMask"))
                {
                    string msgline = lines[1];
                    string[] lineParts = msgline.Split(',');

                    double msgElevMask = 0;
                    //EC + constillation + Elevation angle+ wait time + Experting time

                    if (msgline.Contains("PVT"))
                    {
                        double.TryParse(lineParts[2], out msgElevMask);
                        this.ElevationMask = (int)msgElevMask;
                    }
                    else if (messageText.Contains("get"))
                    {
                        msgline = lines[2];
                        lineParts = msgline.Split(',');

                        if (msgline.Contains("PVT"))
                        {
                            double.TryParse(lineParts[2], out msgElevMask);
                            this.ElevationMask = (int)msgElevMask;
                        }
                    }
                }

                if (messageText.Contains("SBFOutput"))
                {
                    string tests = messageText.ToLower();
                    string currentEventMarker = eventMarker.ToLower();
                    // The marker name and "extevent" are matched case-insensitively; the "off"
                    // check runs on the original text.
                    if (tests.Contains(currentEventMarker) && tests.Contains("extevent") && !messageText.EndsWith("off"))
                    {
                        // Enabled only when all three tests pass; any other SBFOutput reply turns
                        // it off.
                        EventMarkerEnabled = true;

                    }
                    else
                    {
                        EventMarkerEnabled = false;
                    }

                }

                // The marker name is the trimmed third comma-separated field of the second line;
                // with two fields or fewer, the stored name is kept.
                if(messageText.Contains("EventParameters"))
                {
                    string msgline = lines[1];
                    string[] lineParts = msgline.Split(',');
                    if (lineParts.Length > 2)
                    {
                        EventMarker = lineParts[2].Trim();
                    }
                }

                // The first line decides: "ENABLE" sets SBASMode to "True", "DISABLE" sets it to
                // "False", and neither leaves it as it is. SBASMode_ValueChanged then updates
                // SBASEnabled.
                if (messageText.Contains("SBASCONTROL"))
                {
                    string msgline = lines[0];
                    string[] lineParts = msgline.Split(' ');

                    if (msgline.Contains("ENABLE"))
                    {
                        oem6.Control.SBASMode.Value = "True";
                    }
                    else if(msgline.Contains("DISABLE"))
                    {
                        oem6.Control.SBASMode.Value = "False";
                    }
                }

                // APEX or ULTRA in the first line selects that PPP type; any other PPPSOURCE reply
                // sets Apex.
                if (messageText.Contains("PPPSOURCE"))
                {
                    string msgline = lines[0];
                    string[] lineParts = msgline.Split(' ');

                    if(msgline.Contains("APEX"))
                    {
                        oem6.Control.PPPType.Value = PPPSolutionType.Apex;
                    }
                    else if(msgline.Contains("ULTRA"))
                    {
                        oem6.Control.PPPType.Value = PPPSolutionType.Ultra;
                    }
                    else
                    {
                        oem6.Control.PPPType.Value = PPPSolutionType.Apex;
                    }
                }

                // The third space-separated token of the first line loses its first character, and
                // the rest is parsed as the precision code that OEM6NMEAPrecision then renders.
                // For example, a token whose remainder is "6" sets precision 6, shown as
                // Centimeter.
                if (messageText.Contains("NMEAFORMAT GGA_LATITUDE"))
                {
                    string msgline = lines[0];
                    string[] lineParts = msgline.Split(' ');
                    lineParts[2] = lineParts[2].Substring(1);
                    oem6.Control.Precision.Value = Convert.ToInt32(lineParts[2]);
                    RaisePropertyChanged("OEM6NMEAPrecision");                                        
                }

                // The tenth space-separated token of the first line is parsed as the DQI code; for
                // example, 5 reads back through OEM6PPPDqi as op2095cm.
                if(messageText.Contains("GGAQUALITY"))
                {
                    string msgline = lines[0];
                    string[] lineParts = msgline.Split(' ');
                    oem6.Control.DQI.Value = Convert.ToUInt32(lineParts[9]);
                    RaisePropertyChanged("OEM6PPPDqi");
                }

                if(messageText.Contains("HEADINGOFFSET"))
                {
                    string offset = messageText.Substring(messageText.IndexOf("HEADINGOFFSET"));
                    offset = offset.Trim("HEADINGOFFSET".ToCharArray());
                    oem6.Control.HeadOffset.Value = Convert.ToDouble(offset, CultureInfo.InvariantCulture);
                    RaisePropertyChanged("HeadingOffset");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Oem6: Error decoding '" + messageText + "': " + ex.Message + "\r\n" + ex.Source);
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }


        }

        /// <summary>
        /// Handle position events.
        /// </summary>
        /// <param name="position">The Position specified.</param>

        void OnPosition(IPosition position)
        {
            // Counts only satellites flagged as tracked, so five SVs with three tracked gives 3.
            // When a constellation's info is null, its count keeps the previous value.
            IGPSSVInfoSet gpsInfo = position.Constellation.GPS;
            if (gpsInfo != null)
            {
                int count = 0;
                for (int sv = 0; sv < gpsInfo.NmrSV; sv++)
                {
                    IGPSSVInfo satellite = gpsInfo.GetSV(sv);
                    if (satellite.IsTracked)
                    {
                        count++;
                    }
                }
                GPSCount = count;
            }

            IGlonassSVInfoSet glonassInfo = position.Constellation.Glonass;
            if (glonassInfo != null)
            {
                int count = 0;
                for (int sv = 0; sv < glonassInfo.NmrSV; sv++)
                {
                    IGlonassSVInfo satellite = glonassInfo.GetSV(sv);
                    if (satellite.IsTracked)
                    {
                        count++;
                    }
                }
                GlonassCount = count;
            }

            string solution = ServiceDirectory.GetDesc(position).Name;

            // The solution comes from the proxy's own current position rather than from the
            // position argument. Reading CurrentSolution goes through its getter, so the host
            // receives the display text, for example "Apex²", rather than the raw service name.
            CurrentSolution = oem6.Position.FixInfo.Service.ToString();
            AddInUI.Instance.Host.ServiceType = CurrentSolution;

            // The mode is compared by its name; "NoPosition" clears SolutionFromGNSS, which makes
            // DeviceState report Error.
            if (position.FixInfo.Mode.ToString() == "NoPosition")
            {
                SolutionFromGNSS = false;
            }
            else
            {
                SolutionFromGNSS = true;
            }

            // Latitude and longitude use the "dms4" format of their coordinate type; height uses
            // two decimals and a " m" suffix.
            CurrentLat = string.Format("{0:dms4}", position.Geog.Latitude);
            CurrentLong = string.Format("{0:dms4}", position.Geog.Longitude);
            CurrentHeight = string.Format("{0:f2} m", position.Geog.Height);

            if (position.FixInfo.HasNmrSV)
            {
                NmrSVUsed = position.FixInfo.NmrSV;
            }

            // A heading that rounds to "360.00", such as 359.996, is shown as "0.00", keeping the
            // text between 0.00 and 359.99. Without a heading, the placeholder is stored.
            if(position.FixInfo.HasHeading)
            {
                string hdgString = string.Format("{0:f2}", position.FixInfo.Hdg.Value);
                if(hdgString == "360.00")
                {
                    hdgString = "0.00";
                }
                CurrentHeading = hdgString;
            }
            else
            {
                CurrentHeading = "---.--";
            }

            // The found feature is read as a DOPFeature. The three strings change only when HDOP,
            // PDOP and VDOP are all non-zero, so a set containing a zero keeps the previous
            // values.
            IPositionFeature feature = position.Features.Find(106);
            if (feature != null)
            {
                DOPFeature dop = feature as DOPFeature;
                if(dop.DOP.HDOP != 0 && dop.DOP.PDOP != 0 && dop.DOP.VDOP !=0)
                {
                    HDOP = dop.DOP.HDOP.ToString("F2");
                    PDOP = dop.DOP.PDOP.ToString("F2");
                    VDOP = dop.DOP.VDOP.ToString("F2");
                }
            }


            IXMETRA.Timer.Current.SetToFireAfter(checkPositionValid, 3000); // Clear the display if no further position arrives

        }


        /// <summary>
        /// Copies the receiver's PVT mask, in degrees, into ElevationMask; failures are traced and
        /// logged rather than thrown back to the proxy.
        /// </summary>
        private void ElevationMaskChanged(object sender, EventArgs args)
        {
            try
            {
                ElevationMask = oem6.Control.PvtElevMask.Value.Value;                
            }
            catch (Exception e)
            {
                Trace.WriteLine("Oem6: Error handling elevation mask change");
                AddInUI.LogEvent("Caught exception", e.Message, EventType.Error);
            }
        }
        /// <summary>
        /// Formats the new offset to two decimals and passes it through the HeadingOffset setter,
        /// which parses it back; any exception is discarded without logging.
        /// </summary>
        private void HeadOffset_ValueChanged(object sender, EventArgs args)
        {
            try
            {
                HeadingOffset = string.Format("{0:f2}", oem6.Control.HeadOffset.Value.Value);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Decodes the received bytes to text and hands them to the current filter.
        /// </summary>
        private void OnNMEAReceived(Bytes nmeaMessageBytes)
        {
            string message = nmeaMessageBytes.DirectString();
            nmeaFilter.ParseMsg(message);
        }

        #region Optional Parameters

        /// <summary>
        /// Only raises notifications; PulsePerSecond and PPSPolarity read the proxy again when
        /// binders refresh.
        /// </summary>
        private void OnPPSParametersChanged()
        {
            try
            {
                RaisePropertyChanged("PulsePerSecond");
                RaisePropertyChanged("PPSPolarity");
            }
            catch (Exception e)
            {
                Trace.WriteLine("Oem6: Error handling PPS parameters change");
                AddInUI.LogEvent("Caught exception", e.Message, EventType.Error);
            }
        }

        /// <summary>
        /// Maps the receiver's precision code to its enum name with the same table as the
        /// OEM6NMEAPrecision getter. It writes the name through the setter, which records the
        /// numeric code in nmeaPrecision before binders are notified.
        /// </summary>
        private void Precision_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (oem6.Control.Precision.Value == 5)
                {
                    OEM6NMEAPrecision = NMEAPrecision.Decimeter.ToString();
                }
                else if (oem6.Control.Precision.Value == 6)
                {
                    OEM6NMEAPrecision = NMEAPrecision.Centimeter.ToString();
                }
                else if (oem6.Control.Precision.Value == 7)
                {
                    OEM6NMEAPrecision = NMEAPrecision.HalfCentimeter.ToString();
                }
                else if (oem6.Control.Precision.Value == 8)
                {
                    OEM6NMEAPrecision = NMEAPrecision.Millimeter.ToString();
                }
                else
                {
                    OEM6NMEAPrecision = NMEAPrecision.Decimeter.ToString();
                }
                RaisePropertyChanged("OEM6NMEAPrecision");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Oem6: Error handling NMEA Precision change");
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }
           
        }

        /// <summary>
        /// Same pattern for the quality code: 2 and any unknown value go through the setter as
        /// op980cm, and 5 as op2095cm, updating pppDqi before notifying.
        /// </summary>
        private void Dqi_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (oem6.Control.DQI.Value == 2)
                {
                    OEM6PPPDqi = NMEAPPPDQI.op980cm.ToString();
                }
                else if (oem6.Control.DQI.Value == 5)
                {
                    OEM6PPPDqi = NMEAPPPDQI.op2095cm.ToString();
                }
                else
                {
                    OEM6PPPDqi = NMEAPPPDQI.op980cm.ToString();
                }
                RaisePropertyChanged("OEM6PPPDqi");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Oem6: Error handling NMEA Precision change");
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }
        }

        /// <summary>
        /// Only the exact string "True" counts as enabled; anything else, including "true", writes
        /// Disabled.
        /// </summary>
        private void SBASMode_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (oem6.Control.SBASMode.Value == "True")
                {
                    SBASEnabled = SBASStatus.Enabled.ToString();
                }
                else
                {
                    SBASEnabled = SBASStatus.Disabled.ToString();
                }
                RaisePropertyChanged("SBASEnabled");
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Oem6: Error handling SBAS Mode change");
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }
        }

        /// <summary>
        /// This and the mask handlers below just raise the notification for the matching display
        /// property, logging any exception a handler throws.
        /// </summary>
        private void PPPType_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                RaisePropertyChanged("OEM6PPPType");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Oem6: Error handling PPP solution type change");
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }
        }

        private void TrackingElevMask_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                RaisePropertyChanged("TrackElvMask");
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }
        }

        private void PSRElevMask_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Logs the new DGNSS mask value at debug level before notifying.
                AddInUI.LogEvent("Call PSRElevMask_ValueChanged() after reboot - " + oem6.Control.PSRElevMask.Value.ToString(), EventType.Debug);
                RaisePropertyChanged("PSRElvMask");
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }
        }

        private void PPPElevMask_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                RaisePropertyChanged("PPPElvMask");
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.Message, EventType.Error);
            }
        }
        #endregion


        #region Event Marker Functions
        /// <summary>
        /// Strips CR and LF from the polarity and treats null as empty, so the value stays on one
        /// command line; for example, "low\r\nx" is sent as "lowx". The command labelled "Saving
        /// changes" is sent after the set command.
        /// </summary>
        public void SetEventMarker(string newPolarity)
        {
            string polarity = (newPolarity ?? string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
            SendASCII("Setting event marker", $"setEventParameters,all,{polarity}\r\n");
            SendASCII("Saving changes", "exeCopyConfigFile,Current,Boot\r\n");
        }

        /// <summary>
        /// The reply is handled by the EventParameters block in OnMessageReceived, which updates
        /// EventMarker.
        /// </summary>
        public void GetEventMarker()
        {
            SendASCII("Getting event marker", "getEventParameters\r\n");
        }

        #endregion

        #region Elevation Mask Functions

        /// <summary>
        /// Wraps the angle in a Degree and delegates to the overload below.
        /// </summary>
        public void SetElevMask(double angle)
        {
            SetElevMask(new Degree(angle));
        }

        /// <summary>
        /// Writes the receiver's PVT mask. ElevationMaskChanged, subscribed to this value's
        /// ValueChanged, copies any reported change back into ElevationMask.
        /// </summary>
        public void SetElevMask(Degree angle)
        {
            this.oem6.Control.PvtElevMask.Value = angle;
        }
        #endregion
        #region Demo mode functions

        /// <summary>
        /// Generates simulated satellite counts while in demo mode.
        /// </summary>
        /// <param name="updatedMonitor"></param>
        public void DemoModeMonitor(IStatusMonitor updatedMonitor)
        {
            // Reads the field monitor rather than the argument. Error means no simulated
            // satellites. Any other level gives a random GPS count from 6 to 10 inclusive, written
            // to both GPSCount and the SV count monitor.
            bool pvtStatus = ((monitor.ErrorLevel == ErrorLevelMode.Error) ? false : true);

            RaisePropertyChanged("DeviceState");

            // Generate some fake visible satellites:
            if (pvtStatus)
            {
                Random random = new Random();

                int sats = random.Next(6, 11);
                GPSCount = sats;
                monitor.SVCountMonitor.MonitoredValue = sats;
            }
            else
            {
                GPSCount = 0;
                monitor.SVCountMonitor.MonitoredValue = 0;
            }
        }

        #endregion

        /// <summary>
        /// Decodes a telegram body into the position set, and only primary telegrams with at least
        /// one position go further. The loop keeps scanning after a match, so the last position
        /// flagged current is chosen; for example, index 2 of [current, not current, current].
        /// Finding one ends the method, and finding none logs an error with the position count.
        /// </summary>
        private void OnTelegram(Telegram telegram)
        {
            bool isPrimary = positions.Decode(telegram.Body);

            if (!isPrimary)
            {
                return;
            }

            if (positions.NmrPosition == 0)
            {
                return;
            }

            // Now find the current one:
            IPosition current = null;
            for (int index = 0; index < positions.NmrPosition; index++)
            {
                IPosition position = positions[index];
                if (position.FixInfo.IsCurrent)
                {
                    current = position;
                    continue; // find the last current one.
                }
            }

            if (current != null)
            {
                return;
            }

            // If we get here, the position we wanted was not here.
            AddInUI.LogEvent("System error-trap failure", "No active position out of " + positions.NmrPosition, EventType.Error);

            return;
        }

        /// <summary>
        /// Runs when the timer armed by OnPosition fires and blanks the position display.
        /// Stand-alone and unrecognised modes set both the host service type and CurrentSolution to
        /// "None". QC mode shows "QC Mode" and leaves the host's service type alone.
        /// </summary>
        void checkPositionValid(Object sender, EventArgs e)
        {
            if (Lorlerix.LD6.Infrastructure.Settings.App.Mode == LD6Mode.StandAloneMode)
            {
                //set the LD6 MMI service type to none
                AddInUI.Instance.Host.ServiceType = "None";
                this.CurrentSolution = "None";
            }
            else if (Lorlerix.LD6.Infrastructure.Settings.App.Mode == LD6Mode.QCMode)
            {
                this.CurrentSolution = "QC Mode";
            }
            else
            {
                AddInUI.Instance.Host.ServiceType = "None";
                this.CurrentSolution = "None";
            }

            this.CurrentLat = String.Empty;
            this.CurrentLong = String.Empty;
            this.CurrentHeight = String.Empty;
            this.NmrSVUsed = 0;
            // An empty heading makes CurrentHeading show its "---.--°" placeholder.
            this.CurrentHeading = "";
            // Removes itself from the timer, so it stays idle until OnPosition arms it again.
            IXMETRA.Timer.Current.Remove(checkPositionValid);
        }
        #endregion Local interface

        public void NmeaFilterAddSubscriber(ISubscriber sub)
        {

        }

        public void NmeaFilterRemoveSubscriber(ISubscriber sub)
        {

        }

        #region Implementation of INotify
        /// <summary>
        /// Invokes handlers synchronously with this object as sender, and does nothing when there
        /// are none. It is public, so code outside the property setters can force a refresh, as the
        /// control-value handlers do.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
