/*
 * Wraps a Topcon GNSS receiver as a device. A singleton IOComponent connects to the receiver's
 * control port, exposes its readings as change-notifying string properties, and sends
 * configuration commands through a TopconDriver and a CommandQueue. InitDriver must run once after
 * construction: it creates the shared TopconComponent and a second socket for secondary data, then
 * schedules Cycle every 100 ms and KeepAlive every 15 s on the UI timer. The public On... handlers
 * copy values from that component into the properties. Four status monitors feed a
 * StatusMonitorSet whose error level becomes DeviceState and turns several readings into
 * placeholder text.
 */
using System;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using IXMETRA;
using IXMETRA.AppDefn;
using IXMETRA.IO;
using IXMETRA.AppDefn.IO;
using Lorlerix.LD6.Infrastructure;
using System.IO.Ports;
using Parity = System.IO.Ports.Parity;
using StopBits = System.IO.Ports.StopBits;
using Lorlerix.Device.Generic;
using Lorlerix.API.Device;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.API.Tools.Commands;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.Topcon112T
{
    public class Topcon112T : IOComponent, IDevice, INotifyPropertyChanged, IModuleInformation
    {
        /// <summary>
        /// Thread identifier passed to the base IOComponent and to the secondary-data IOComponent
        /// created in InitDriver.
        /// </summary>
        private const int threadID = 101;
        
        /// <summary>
        /// These fields are static, so the singleton, the connection state, the receiver component,
        /// the secondary socket and the driver are shared by every Topcon112T object. The static
        /// Cycle, KeepAlive and Disconnect reach the object only through instance, and only the
        /// Instance getter assigns it.
        /// </summary>
        private static Topcon112T instance = null;
        private static ConnectionState connectionState;
        private static TopconComponent topComp = null;
        private static IOComponent ioData2Comp;
        private static TopconDriver driver = null;
        /// <summary>
        /// Invariant culture, so numeric text is formatted with '.' as the decimal separator
        /// whatever the machine locale is.
        /// </summary>
        private CultureInfo ci;
        public LD6LCDLabel timeLabel = new LD6LCDLabel();

        /// <summary>
        /// All four monitors below are registered in one StatusMonitorSet, and DeviceState and
        /// monitor_StatusChange read its combined error level.
        /// </summary>
        private DeviceDirectMonitor controlTester;
        private NMEAMonitor primaryDataTester;
        private TimedEventMonitor secondaryDataTester;
        private RangedValueMonitor satCountTester;
        private StatusMonitorSet monitor;

        private string firmwareVersion;
        private string noSat;
        private string hDOP;
        private string pDOP;
        private string vDOP;
        private string elevationMask;
        private string sMask;
        private string eventMarker;
        private string pulseperSecond;
        private string cn0;
        /// <summary>
        /// OnSatellites refills this same list object in place, so bindings to it see new contents
        /// without a SatelliteList change event.
        /// </summary>
        private List<GNSSStatus.SV> satelliteList = new List<GNSSStatus.SV>();
        /// <summary>
        /// Satellite whose C/N0 is shown; OnSatellites finds it again by PRN for GPS entries or by
        /// slot number otherwise.
        /// </summary>
        private GNSSStatus.SV currentSV;
        private bool eventEnableState;
        
        public CommandQueue commandQueue;
        private Decoder decoder;

        /// <summary>
        /// List of NMEA sentances
        /// </summary>
        public static List<string> ListOfNMEAStrings = null;

        private bool controllerActive;

        /// <summary>
        /// Topcon 112T instance
        /// </summary>
        public static Topcon112T Instance
        {
            get
            {
                // The first read creates both the singleton and the shared NMEA list; later reads
                // return the same object.
                if (instance == null)
                {
                    instance = new Topcon112T();
                    ListOfNMEAStrings = new List<string>();
                }

                return instance;
            }
        }

        #region Constructor
        /// <summary>
        /// Constructor for the Topcon Device
        /// </summary>
        public Topcon112T()
            : base(threadID)
        {
            ci = CultureInfo.InvariantCulture;
            decoder = new Decoder();

            monitor = new StatusMonitorSet();
            monitor.StatusName = "112T Status";

            controlTester = new DeviceDirectMonitor();
            monitor.AddMonitor(controlTester);

            primaryDataTester = new NMEAMonitor();
            monitor.AddMonitor(primaryDataTester);

            secondaryDataTester = new TimedEventMonitor();
            monitor.AddMonitor(secondaryDataTester);

            // This monitor is fed the live satellite count by OnNumberSVChanged, and its
            // ErrorLevel alone decides whether NoSat shows "timed out".
            satCountTester = new RangedValueMonitor();
            satCountTester.HighErrorLowGood = false;
            satCountTester.Thresholds = new Thresholds(5, 3, 0);            
            satCountTester.Start(0);
            monitor.AddMonitor(satCountTester);

            // Every status change refreshes DeviceState and, on error, the texts whose getters
            // depend on the monitors.
            monitor.StatusChange += monitor_StatusChange;

            // Setting the property rather than the field also raises ControllerActive and
            // DeviceState notifications. Subscribers that attach after construction only see later
            // changes.
            ControllerActive = true;
        }

        #endregion

        /// <summary>
        /// Version of the dll
        /// </summary>
        public static string LorlerixControllerVersion
        {
            get
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                AssemblyName asmName = asm.GetName();
                // Reports the four-part version of the assembly that contains this class.
                return asmName.Version.ToString(4);
            }
        }
        #region IDevice implementation

#pragma warning disable 0067

        public event BytesHandler OnBytes;
        public event BytesHandler OnSendBytes;
        public event TimedInputHandler TimedInputReceived;

/// <summary>
        /// Overriden from IDevice, not make sense here.
        /// </summary>
        public DeviceStates State
        {
            // Reads return RED and writes are discarded, so health is reported through DeviceState
            // instead.
            get { return DeviceStates.RED; }
            set { }
        }


        public ErrorLevelMode DeviceState
        {
            get
            {
                // Priority order: demo mode reports Good, then an inactive controller reports
                // Unknown. Only otherwise does the combined level of the monitor set apply.
                if(Settings.App.DemoMode) return ErrorLevelMode.Good;
                if(!this.ControllerActive) return ErrorLevelMode.Unknown;
                return this.monitor.ErrorLevel;
            }
        }

        /// <summary>
        /// Connection state of Controller
        /// </summary>
        public bool ControllerActive
        {
            get { return controllerActive; }
            set
            {
                controllerActive = value;
                // DeviceState reads this flag, so its listeners are notified too.
                RaisePropertyChanged("ControllerActive");
                RaisePropertyChanged("DeviceState");
            }
        }


        /// <summary>
        /// Selected mask
        /// </summary>
        public string SelectedMask
        {
            get { return sMask; }
            set
            {
                sMask = value;
                RaisePropertyChanged("SelectedMask");
            }
        }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber
        {
            get 
            {
                return string.Empty;
            }
        } 

        /// <summary>
        /// FirmwareVersion
        /// </summary>
        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set
            {
                firmwareVersion = value;
                RaisePropertyChanged("FirmwareVersion");
            }
        }

        /// <summary>
        /// HDOP Value
        /// </summary>
        public string HDOP
        {
            get 
            {
                return this.hDOP; 
            }

            set 
            {
                // The error check runs at assignment time. A value set while the monitors are in
                // Error is stored as "timed out" and stays so until the next set, even after the
                // monitors recover. PDOP and VDOP follow the same rule.
                if (DeviceState == ErrorLevelMode.Error)
                {
                    hDOP = "timed out";
                }
                else
                {
                    hDOP = value;
                }

                RaisePropertyChanged("HDOP");               
            }
        }

        /// <summary>
        /// PDOP Value
        /// </summary>
        public string PDOP
        {
            get
            {
                return this.pDOP;
            }

            set 
            {
                if (DeviceState == ErrorLevelMode.Error)
                {
                    pDOP = "timed out";
                }
                else
                {
                    pDOP = value;
                }

                RaisePropertyChanged("PDOP");            
            }
        }

        /// <summary>
        /// VDOP Value
        /// </summary>
        public string VDOP
        {
            get
            {
                return this.vDOP;
            }

            set 
            {
                if (DeviceState == ErrorLevelMode.Error)
                {
                    vDOP = "timed out";
                }
                else
                {
                    vDOP = value;
                }

                RaisePropertyChanged("VDOP");
            }
        }
        
        /// <summary>
        /// Current Elevation Mask
        /// </summary>
        public string ElevationMask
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
        /// Event Marker
        /// </summary>
        public string EventMarker
        {
            get
            {
                // Returns the stored marker only while EventEnableState is true; otherwise it
                // returns empty text. EventMarkerEnabled checks the raw field instead, so it can
                // be true while this getter returns empty text.
                if(EventEnableState)
                {
                    return eventMarker;
                }
                else
                {
                    return "";
                }
            }

            set 
            {
                eventMarker = value;
                RaisePropertyChanged("EventMarker");
            }
        }

        /// <summary>
        /// Checks whether the event mark is enabled or not.
        /// </summary>
        public bool EventMarkerEnabled
        {
            get
            {
                return !string.IsNullOrEmpty(eventMarker);
            }
        }

        /// <summary>
        /// Pulse Per Second
        /// </summary>
        public string PulsePerSecond
        {
            get
            {
                return pulseperSecond;
            }

            set 
            {
                pulseperSecond = value;
                RaisePropertyChanged("PulsePerSecond");
            }
        }

        /// <summary>
        /// Current C/N0 of the current SV
        /// </summary>
        public string CN0
        {
            get
            {
                // Error takes precedence over the stored value, and with no current satellite the
                // same placeholder is shown. The stored cn0 is visible only when a satellite is
                // selected and the monitors are not in Error.
                if (DeviceState == ErrorLevelMode.Error)
                {
                    return "No SV!";
                }

                if(currentSV != null)
                {
                    return cn0;
                }
                else
                {
                    return "No SV!";
                }
            }

            set 
            {
                cn0 = value;
                RaisePropertyChanged("CN0");            
            }
        }

        /// <summary>
        /// NoSat value
        /// </summary>
        public string NoSat
        {
            get
            {
                // Checks only the satellite-count monitor, not the whole set; monitor_StatusChange
                // raises NoSat on errors so bindings read this text again.
                return SVCountMonitor.ErrorLevel == ErrorLevelMode.Error ? "timed out" : noSat;                
            }

            set 
            {
                noSat = value;                
                RaisePropertyChanged("NoSat");
            }
        }

        public List<GNSSStatus.SV> SatelliteList
        {
            get
            {
                return satelliteList;
            }

            set 
            {
                satelliteList = value;
                RaisePropertyChanged("SatelliteList");
            }
        }

        public GNSSStatus.SV CurrentSV
        {
            get
            {
                return currentSV;
            }

            set 
            {
                currentSV = value;
                // Raises CN0 rather than CurrentSV because the CN0 getter changes with whether a
                // satellite is selected.
                RaisePropertyChanged("CN0");
            }
        }

        public bool EventEnableState
        {
            get
            { 
                return eventEnableState;
            }

            set 
            {
                // No change notification is raised here, so EventMarker bindings only refresh on
                // the next EventMarker set.
                eventEnableState = value;
            }
        }

        public int Slot { get; set; }

        public CommandQueue CommandQueue
        {
            get { return commandQueue; }
        }

        public TopconComponent TopComp
        {
            get { return topComp; }
        }

        public TopconDriver Driver
        {
            get { return driver; }
        }

        /// <summary>
        /// This method shoud be calld right after the intitianlizaion of 112T
        /// </summary>        
        public void InitDriver(IConnectivity connections)
        {
            // Initialises the UI timer only if none exists yet.
            if(!Timer.HasUI)
            {
                Timer.InitUITimer(100);
            }
            // The receiver component and the driver are static and created only on the first call,
            // over TCP to the configuration port. Later calls reuse them even if connections names
            // another host.
            if(topComp == null)
            {
                topComp = Topcon112T.Instance.ConnectToGPS(connections.Host, connections.ConfigPort);
                driver = new TopconDriver(topComp);
            }

            // A new secondary-data socket is created on every call and feeds OnData2Data, which
            // only counts arrivals for the secondary monitor.
            ioData2Comp = new IOComponent(threadID);
            ioData2Comp.Param = new StandardParam(StandardParam.IOType.ClientSocket, connections.Host, connections.SecondaryDataPort);
            ioData2Comp.Receive += OnData2Data;

            
            // Must follow the topComp setup above, because the sender wraps TopComp.SendMessage;
            // the one-second span given here is passed to the queue.
            Topcon112T.Instance.commandQueue = new CommandQueue(new DeviceCommandSender(Topcon112T.Instance.TopComp.SendMessage), TimeSpan.FromSeconds(1));

            // Cycle polls the components every 100 ms. KeepAlive asks for the firmware version
            // every 15 s, so the control link carries a request at least that often.
            Timer.UI.FireEvery(TimeSpan.FromMilliseconds(100), Cycle);
            Timer.UI.FireEvery(TimeSpan.FromSeconds(15), KeepAlive);
            Timer.StartUI();
            
            // The control monitor watches the receiver component, and the queue starts only after
            // its sender exists.
            controlTester.Device = topComp;
            commandQueue.Start();
        }

        public StatusMonitorSet StatusMonitors
        {
            get { return monitor; }
        }

        /// <summary>
        /// Checks the connection to data port
        /// </summary>
        public DeviceDirectMonitor ControlMonitor
        {
            get { return controlTester; }
        }

        public NMEAMonitor PrimaryDataMonitor
        {
            get { return primaryDataTester; }
        }

        public TimedEventMonitor SecondaryDataMonitor
        {
            get { return secondaryDataTester; }
        }

        /// <summary>
        /// No of Sattelites visible
        /// </summary>
        public RangedValueMonitor SVCountMonitor
        {
            get { return satCountTester; }
        }

        #endregion

        public IOComponent Data2Comms { get { return ioData2Comp; } }

        /// <summary>
        /// Cycle the components
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="args"></param>
        public static void Cycle(object Sender, EventArgs args)
        {
            try
            {
                // One try block covers all three calls, so an exception in an earlier call skips
                // the later ones for this tick. It is logged at Debug level and the handler
                // returns normally.
                instance.Cycle();
                ioData2Comp.Cycle();
                instance.primaryDataTester.Cycle();
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught exception", e.Message, EventType.Debug);
            }
        }

        public static void KeepAlive(object Sender, EventArgs args)
        {
            try
            {
                // GetReceiverSetup only asks the driver for the firmware version.
                instance.GetReceiverSetup();
            }
            catch (Exception e)
            {
                AddInUI.LogEvent("Caught exception", e.Message, EventType.Debug);
            }
        }


        /// <summary>
        /// Bytes go to the decoder one at a time, each with its arrival time. The decoded content
        /// is not used here, only the fact that a message or reply completed. An empty buffer does
        /// nothing.
        /// </summary>
        private void OnData2Data(Bytes message)
        {
            int len = message.Length;

            if (len >= 1)
            {
                for (int i = 0; i < len; ++i)
                {
                    switch (decoder.AddChar(message[i], DateTime.Now))
                    {
                        case Decoder.Return.NewMessage:
                        case Decoder.Return.NewReply:
                            secondaryDataTester.NewInputArrived();
                            break;
                    }
                }
            }            
        }

        /// <summary>
        /// The parameter is the monitor that changed and hides the monitor field. NoSat and CN0 are
        /// raised again on Error because their getters swap in placeholder text without any stored
        /// value changing.
        /// </summary>
        private void monitor_StatusChange(IStatusMonitor monitor)
        {
            RaisePropertyChanged("DeviceState");
            if (monitor.ErrorLevel == ErrorLevelMode.Error)
            {
                RaisePropertyChanged("NoSat");
                RaisePropertyChanged("CN0");
            }            
        }
        #region methods

        /// <summary>
        /// Clear the nmea list
        /// </summary>
        public void PrepareForCommissioningScript()
        {
            // Needs Instance to have been read first, since the list is created there.
            ListOfNMEAStrings.Clear();
        }

        public void OnFirmwareVersionChanged()
        {
            // Splits the receiver's version text at its first space onto two lines, so "AB CD EF"
            // becomes "AB", a line break, then "CD EF". The text must contain a space: with none,
            // IndexOf returns -1 and Substring(0, -1) throws ArgumentOutOfRangeException to the
            // caller.
            int pos = topComp.FirmwareVersion.IndexOf(' ');
            this.FirmwareVersion = topComp.FirmwareVersion.Substring(0, pos) + "\r\n" +
                topComp.FirmwareVersion.Substring(pos + 1, topComp.FirmwareVersion.Length - pos - 1);
        }

        public void OnNumberSVChanged()
        {
            // The count goes both to the displayed text and to the ranged monitor, whose level
            // then decides what NoSat shows.
            this.NoSat = topComp.NumberSV.ToString();
            satCountTester.MonitoredValue = topComp.NumberSV;
            if(topComp.NumberSV == 0)
            {
                TimeSpan deltaTime = DateTime.Now - topComp.LastMessage;
                if (deltaTime.Seconds > 15) //Try this for 15 seconds ... 
                {
                    State = DeviceStates.RED; //red
                }
            }
            else if(topComp.NumberSV < 4)
            {
                TimeSpan deltaTime = DateTime.Now - topComp.LastMessage;
                if (deltaTime.Seconds > 15) //Try this for 15 seconds ...
                {
                    State = DeviceStates.AMBER;
                }
            }
            else
            {
                State = DeviceStates.GREEN; //green
            }
        }

        public void OnDOPValuesChanged()
        {
            // Keeps only the text before the '.', so 1.75 becomes "1". Text without a '.' is kept
            // whole.
            this.HDOP = IntegerPart(Convert.ToString(topComp.HDOP, ci));
            this.PDOP = IntegerPart(Convert.ToString(topComp.PDOP, ci));
            this.VDOP = IntegerPart(Convert.ToString(topComp.VDOP, ci));
        }

        /// <summary>
        /// Callers format with ci, the invariant culture, so the separator searched for is '.' on
        /// any locale. A negative value such as "-0.5" becomes "-0".
        /// </summary>
        private static string IntegerPart(string text)
        {
            int pos = text.IndexOf('.');
            return pos < 0 ? text : text.Substring(0, pos);
        }

        public void OnElevationMask()
        {
            // Copies the acknowledged value from the receiver component and logs it as a command
            // response; OnEventMarker and OnPulsePerSecond follow the same pattern.
            this.ElevationMask = topComp.ElevationMask.ToString();
            AddInUI.LogEvent("Elevation mask change acknowledged", this.ElevationMask, EventType.CommandRsp);
        }

        public void OnEventMarker()
        {
            this.EventMarker = topComp.Polarity.ToString();
            AddInUI.LogEvent("Event marker change acknowledged", this.EventMarker, EventType.CommandRsp);
        }

        public void OnPulsePerSecond()
        {
            // Maps the receiver's flag to "on" or "off", the same words SetPulsePerSecond accepts.
            this.PulsePerSecond = topComp.PulseState ? "on" : "off";
            AddInUI.LogEvent("PPS change acknowledged", this.PulsePerSecond, EventType.CommandRsp);
        }

        public void OnSatellites()
        {
            // Clears and refills the same list object, so the SatelliteList setter and its
            // notification are not used. GLONASS entries are added before GPS entries, but the
            // sort below sets the final order.
            SatelliteList.Clear();

            for (int i = 0; i < topComp.GLONASSList.Count; i++)
            {
                SatelliteList.Add(topComp.GLONASSList[i]);
            }

            for (int i = 0; i < topComp.GPSList.Count; i++)
            {
                SatelliteList.Add(topComp.GPSList[i]);
            }

            // List.Sort is not stable, so a GPS PRN and a GLONASS slot with the same number can
            // end up in either order.
            SatelliteList.Sort(CompareSatelliteIDs);
            // The loop has no break, so the last matching entry wins; if nothing matches, CN0
            // keeps its previous text. A C/N0 of 7.5 is formatted as "07.50".
            if(CurrentSV != null)
            {
                for (int i = 0; i < SatelliteList.Count; i++)
                {
                    // GPS entries match on PRN and all others on slot number, the same keys the
                    // sort uses.
                    if (SatelliteList[i].IsGPS)
                    {
                        if (SatelliteList[i].sub.prn.NoPRN == CurrentSV.sub.prn.NoPRN)
                        {
                            CN0 = SatelliteList[i].sub.cn0.ToString("00.00", CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        if (SatelliteList[i].sub.slotno == CurrentSV.sub.slotno)
                        {
                            CN0 = SatelliteList[i].sub.cn0.ToString("00.00", CultureInfo.InvariantCulture); ;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts by one number per satellite: PRN for GPS, slot number otherwise. For a GPS PRN of
        /// 12 against a slot of 3 the result is 1, so the slot-3 satellite comes first. The result
        /// is -1, 0 or 1, found by comparison rather than by subtraction.
        /// </summary>
        private static int CompareSatelliteIDs(GNSSStatus.SV left, GNSSStatus.SV right)
        {
            int iLeft;
            int iRight;

            if (left.IsGPS)
            {
                iLeft = left.sub.prn.NoPRN;
            }
            else
            {
                iLeft = left.sub.slotno;
            }

            if (right.IsGPS)
            {
                iRight = right.sub.prn.NoPRN;
            }
            else
            {
                iRight = right.sub.slotno;
            }

            if (iLeft > iRight)
            {
                return 1;
            }
            else if (iLeft < iRight)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region Connection

        /// <summary>
        /// Gets Topcon
        /// </summary>
        private TopconComponent GetGPS()
        {
            // Creates the shared component once, passing this object's ThreadID, and reuses it
            // afterwards.
            if (topComp == null)
            {
                topComp = new TopconComponent(ThreadID);
            }
            return topComp;
        }

        /// <summary>
        /// Connect to Topcon
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public TopconComponent ConnectToGPS(string host, int port)
        {
            // The component exists before the socket is wired, so WireUpConnection has something
            // to link; the connection state is recorded only afterwards.
            TopconComponent gps = GetGPS();
            ConnectToClientSocket(host, port);
            connectionState = ConnectionState.gpsTCP;
            return gps;
        }

        /// <summary>
        /// Connect to Topcon Serial Port
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baud"></param>
        /// <param name="dataBits"></param>
        /// <param name="parity"></param>
        /// <param name="stopBits"></param>
        /// <returns></returns>
        public TopconComponent ConnectToGPS(string port, StandardParam.BaudRates baud, StandardParam.DataBits dataBits, Parity parity, StopBits stopBits)
        {
            // Same order as the TCP overload, recording a serial connection instead.
            TopconComponent gps = GetGPS();
            ConnectToSerialPort(port, baud, dataBits, parity, stopBits);
            connectionState = ConnectionState.gpsSerial;
            return gps;
        }

        /// <summary>
        /// Connect to CleintSocket
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        private void ConnectToClientSocket(string host, int port)
        {
            // Reconnects only when the state is unknown or the type, host or port differs; a call
            // with the current settings leaves the existing link in place. Disconnect runs before
            // Param is replaced, and the wiring comes after it.
            if ((connectionState == ConnectionState.unKnown) ||
				(instance.Param.IoType != StandardParam.IOType.ClientSocket) ||
				(!host.Equals(instance.Param.Host)) ||
				(instance.Param.Port != port))
			{
				Disconnect();
				instance.Param = new StandardParam(StandardParam.IOType.ClientSocket, host, port);
				WireUpConnection();
			}
         }

        /// <summary>
        /// Connect to Serial Port
        /// </summary>
		private void ConnectToSerialPort(string port, StandardParam.BaudRates baud, StandardParam.DataBits dataBits, Parity parity, StopBits stopBits)
		{
			// Same rule as the socket case: any difference in type, port name, baud, parity, data
			// bits or stop bits triggers a full disconnect and reconnect.
			if ((connectionState == ConnectionState.unKnown) ||
				(instance.Param.IoType != StandardParam.IOType.SerialPort) ||
				(port != instance.Param.ComPort) ||
				(instance.Param.Baud != baud) ||
				(instance.Param.Parity != parity) ||
				(instance.Param.TheDataBits != dataBits) ||
				(instance.Param.StopBits != stopBits))
			{
				Disconnect();
				instance.Param = new StandardParam(port, baud, dataBits, parity, stopBits);
				WireUpConnection();
			}
		}

        /// <summary>
        /// Disconnect from any port
        /// </summary>
        private static void Disconnect()
        {
            // The state is set to unknown first, so the next connect call always rewires;
            // RemoveAllNodes is then called on the receiver component, if one exists, and on this
            // component.
            connectionState = ConnectionState.unKnown;
            if(topComp != null)
            {
                topComp.RemoveAllNodes();
            }
            instance.RemoveAllNodes();
        }

        /// <summary>
        /// Try to connect to the port
        /// </summary>
        private static void WireUpConnection()
        {
            if(topComp != null)
            {
                // Links the receiver component's BytesIO with this component's BytesIO through
                // DualConnect; without a receiver component nothing is wired.
                topComp.BytesIO.DualConnect(Topcon112T.instance.BytesIO);
            }
        }
        #endregion
        /// <summary>
        /// Implementation of INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                        new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Get Receiver Setup
        /// </summary>
        public void GetReceiverSetup()
        {
            driver.GetFirmwareVersion();
        }

        public void GetFirmwareVersion()
        {
            driver.GetFirmwareVersion();
        }

        /// <summary>
        /// Get Serial Number
        /// </summary>
        public void GetSerialNumber()
        {
            driver.GetSerialNumber();
        }

        /// <summary>
        /// Set NMEA Output
        /// </summary>
        /// <param name="nmeaList"></param>
        public void SetNMEAOutput(List<string> nmeaList)
        {
            // The shared list is cleared before the new selection is sent, so GetNMEAOutput
            // returns an empty list right after this call.
            Topcon112T.ListOfNMEAStrings.Clear();
                        
            AddInUI.LogEvent("Setting NMEA output", string.Join(", ", nmeaList.ToArray()), EventType.CommandRsp);
            driver.SetNMEAOutput(nmeaList);
        }

        public List<string> GetNMEAOutput()
        {
            // Returns the shared static list itself, not a copy, so holders of the reference see
            // later clears.
            return Topcon112T.ListOfNMEAStrings;
        }

        public void GetEventEnableState()
        {
            driver.GetEventEnableState();
        }

        public void SetEventMarker(Polarity pol)
        {
            AddInUI.LogEvent("Requested event marker change", pol.ToString(), EventType.CommandRsp);
            driver.SetEventMarker(pol);
        }

        public void GetEventMarker()
        {
            driver.GetEventMarker();
        }

        public void SetPulsePerSecond(string interval)
        {
            AddInUI.LogEvent("Requested PPS change", interval, EventType.CommandRsp);
            // Case-insensitive match: "on" or "ON" sends true, while any other text, including
            // "off", "1" or null, sends false.
            driver.SetPulsePerSecond(string.Compare(interval, "on", true) == 0 ? true : false);
        }

        public void GetPulsePerSecond()
        {
            driver.GetPulsePerSecond();
        }

        public void GetElevationMask()
        {
            driver.GetElevationMask();
        }

        public void SetElevationMask(int angle)
        {
            // Each setter logs the request before handing it to the driver, and the matching On...
            // handler logs the acknowledgement.
            AddInUI.LogEvent("Requested elevation mask change", angle.ToString(), EventType.CommandRsp);
            driver.SetElevationMask(angle);
        }


        #region IModuleInformation support
        /// <summary>
        /// These IModuleInformation members return empty text; FirmwareVersion is the version text
        /// that OnFirmwareVersionChanged fills.
        /// </summary>
        public string BootloaderVersion
        {
            get { return string.Empty; }
        }

        public event DataUpdateHandler BootloaderVersionChanged;

        public string DecoderVersion
        {
            get { return string.Empty; }
        }

        public event DataUpdateHandler DecoderVersionChanged;

        public string DisplayName
        {
            get { return string.Empty; }
        }

        public event DataUpdateHandler DisplayNameChanged;

        public event DataUpdateHandler FirmwareVersionChanged;
        
        public event DataUpdateHandler SerialNumberChanged;
#pragma warning restore 0067
        #endregion
    }
}
