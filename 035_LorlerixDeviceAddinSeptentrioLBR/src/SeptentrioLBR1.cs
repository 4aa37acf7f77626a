/*
 * Holds the L-band device's state as one shared instance and republishes it as change-notifying
 * properties for the UI. The constructor creates the status monitor. StartController later
 * attaches the demodulator proxy, starts a UI timer that cycles the monitor every 50 ms, and
 * subscribes to the proxy's change events; each handler copies one value from the proxy into the
 * matching property. ProxyInitialised pulls every value at once when the proxy reports it is
 * ready. Each RaisePropertyChanged call also pushes frame sync, access and signal strength into
 * the LD6 monitor singleton, and in demo mode lock states come from the monitor's error level.
 */
using System;
using System.Collections.Generic;

using Lorlerix.LD6.Infrastructure;
using Lorlerix.API;
using System.ComponentModel;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.SeptentrioLBR1;
using IXMETRA;
using Lorlerix.API.Device;
using System.AddIn.Hosting;
using System.Windows.Threading;
using Lorlerix.API.Logging;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    public class SeptentrioLBR1 : ILBandDevice
    {
        /// <summary>
        /// Passed to RemoteLBandStatusMonitor when the monitor is created.
        /// </summary>
        public int ThreadID
        {
            get { return threadID; }
        }

        private string buttonTitle;

        #region Device Properties
        
        private string bootloaderVersion;
        private string firmwareVersion;
        private string decoderVersion;
        private string id = "";
        private string unitID = "";
        private string gnssFirmware;
        private bool frameSync;
        private bool signalLock;
        private bool accessEnabled;
        private string snr;
        private double signalStrength;
        private string serviceCode = "";

        /// <summary>
        /// The RTCM message type which are valid for this device
        /// </summary>
        private List<int> rtcmMessageTypes = new List<int>();

        #endregion
        
        #region Module Management

        /// <summary>
        /// Null until StartController assigns the proxy; members that read it need that call first.
        /// </summary>
        private IDemodulatorConfig lbr1Control;
        private RemoteLBandStatusMonitor monitor;
        /// <summary>
        /// Default lock thresholds, replaceable through LockThresholds.
        /// </summary>
        private Thresholds lockThresholds = new Thresholds(30, 60, 300);
        private int threadID = 101;
        private bool controllerActive;

        public bool ControllerActive
        {
            get { return controllerActive; }
            set 
            { 
                controllerActive = value;
                // Also raises DeviceState, because that value depends on this flag.
                RaisePropertyChanged("ControllerActive");
                RaisePropertyChanged("DeviceState");
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Created during static initialisation, so InitController, and with it
        /// RaisePropertyChanged's push to the LD6 monitor, runs at that point.
        /// </summary>
        private static SeptentrioLBR1 instance = new SeptentrioLBR1();

        public static SeptentrioLBR1 Instance
        {
            get
            {
                return instance;
            }
        }

        public SeptentrioLBR1()
        {
            // Creates the monitor before anything else can use it; StartController and OnLBR1Tick
            // rely on it.
            InitController();
        }


        public IDemodulatorConfig Controller
        {
            get { return lbr1Control; }
        }

        #endregion
        
        #region Device Properties

        public string ButtonTitle
        {
            // The getter always returns fixed text and ignores the stored value.
            get { return "Test"; }
            set { buttonTitle = value; }
        }

        public Lorlerix.API.Thresholds LockThresholds
        {
            get { return lockThresholds; }
            set { lockThresholds = value;}
        }

       

        public DeviceStates State
        {
            // Always reports RED; the setter discards its value.
            get { return DeviceStates.RED; }
            set { ;}

        }

        public ErrorLevelMode DeviceState
        {
            get
            {
                // Demo mode always reports Warning; otherwise an active controller reports the
                // monitor's level and an inactive one reports Disabled.
                if (Lorlerix.LD6.Infrastructure.Settings.App.DemoMode)
                {
                    return ErrorLevelMode.Warning;

                }
                else
                {
                    if (ControllerActive)
                        return monitor.ErrorLevel;
                    else
                        return ErrorLevelMode.Disabled;
                }

            }

        }

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set 
            {
                if (firmwareVersion != value)
                {
                    firmwareVersion = value;
                    RaisePropertyChanged("FirmwareVersion");
                }
            }
        }

        public string BootloaderVersion
        {
            get { return bootloaderVersion; }
            set 
            { 
                bootloaderVersion = value;
                RaisePropertyChanged("BootloaderVersion");
            }
        }

        public string DecoderVersion
        {
            get { return decoderVersion; }
            set 
            { 
                decoderVersion = value;
                RaisePropertyChanged("DecoderVersion");
            }
        }

        public string LorlerixControllerVersion
        {
            get
            {
                string version = string.Empty;
                ICollection<AddInToken> addIns = DeviceManager.Instance.AddInTokens;

                // Returns the Version of the first add-in token whose name contains "LBR", or an
                // empty string if none does.
                foreach (AddInToken addIn in addIns)
                {
                    if (addIn.Name.Contains("LBR"))
                    {
                        AppDomain domain = AppDomain.CurrentDomain;
                        return addIn.Version;
                    }
                }

                return version;
            }
        }

        public string UnitID
        {
            get { return unitID; }
            set 
            {
                // Compares before assigning, so the notification fires only on an actual change.
                bool changed = unitID != value;
                unitID = value;

                if (changed)
                {
                    RaisePropertyChanged("UnitID");
                }
            }
        }

        public string ServiceCode
        {
            get { return serviceCode; }
            set 
            {
                bool changed = serviceCode != value;
                serviceCode = value;

                if (changed)
                {
                    // A changed code is also written to the event log.
                    AddInUI.LogEvent("New service code received", "Code '" + serviceCode + "'", EventType.Event);
                    RaisePropertyChanged("ServiceCode");
                }
            }
        }

        /// <summary>
        /// Valid RTCM message types for this device
        /// </summary>
        public List<int> RTCMMessageTypes
        {
            get { return rtcmMessageTypes; }
            set
            {
                // Compares list references, so a different list instance notifies, while changes
                // made inside the same instance do not.
                bool changed = rtcmMessageTypes != value;
                rtcmMessageTypes = value;

                if (changed)
                {
                    RaisePropertyChanged("RTCMMessageTypes");
                }
            }

        }
        
        public string ID
        {
            get { return id; }
            set 
            { 
                if (id != value) 
                {
                    id = value;
                    RaisePropertyChanged("ID");
                    // Setting ID also sets UnitID, which notifies only if it differs.
                    UnitID = id;    //Keep unit id and ID in sync
                }
            }
        }

        public string GNSSFirmware
        {
            get { return gnssFirmware; }
            set 
            { 
                gnssFirmware = value;
                RaisePropertyChanged("GNSSFirmware");
            }
        }

        public bool FrameSync
        {
            get { return frameSync; }
            set 
            { 
                frameSync = value;
                RaisePropertyChanged("FrameSync");
            }
        }

        public bool SignalLock
        {
            get { return signalLock; }
            set 
            { 
                signalLock = value;
                RaisePropertyChanged("SignalLock");
            }
        }

        public bool AccessEnabled
        {
            get { return accessEnabled; }
            set 
            { 
                accessEnabled = value;
                RaisePropertyChanged("AccessEnabled");
            }
        }

        public string SNR
        {
            get
            {
                // Appends the unit to a stored value; a null or empty value shows the placeholder.
                if (!String.IsNullOrEmpty(snr))
                    return snr + " dB/Hz";
                else 
                    return "--.-- dB/Hz";
            }
            set 
            { 
                snr = value;
                RaisePropertyChanged("SNR");
            }
        }

        public double SignalStrength
        {
            get { return signalStrength; }
            set { signalStrength = value;
            RaisePropertyChanged("SignalStrength");
            }
        }

        public IChannel CurrentBeam
        {
            get
            {
                return lbr1Control.ActiveChannel;
            }
            // The assigned value is ignored: the getter always reads the controller's active
            // channel, so assigning only notifies the bindings that depend on it.
            set
            {
                RaisePropertyChanged("CurrentBeam");
                RaisePropertyChanged("BeamName");
                RaisePropertyChanged("BeamDataRate");
                RaisePropertyChanged("BeamFrequency");
                RaisePropertyChanged("StationListPopulated");
            }
        }

        public string ChannelID
        {
            get
            {
                if (lbr1Control.ActiveChannel == null)
                    return "";
                else
                    return lbr1Control.ActiveChannel.ChannelID;
            }
        }

        public string BeamName
        {
            get
            {
                // The name comes from the channel's channelname extra.
                if (CurrentBeam != null)
                    return CurrentBeam.ChannelExtras["channelname"];
                else
                    return "None Selected";
            }
        }

        public bool BeamListPopulated
        {
            get { return lbr1Control.ChannelCount > 0; }
        }

        public int BeamDataRate
        {
            // Reads the active channel without a null check, so it expects a channel to be active.
            get { return CurrentBeam.TransmissionRate; }
        }

        public string BeamFrequency
        {
            // Converts Hz to MHz with four decimals, e.g. 1545500000 gives "1545.5000".
            get { return (CurrentBeam.Frequency / 1000000.0).ToString("0.0000"); }
        }

        public bool StationListPopulated
        {
            get { return lbr1Control.ActiveChannel != null && lbr1Control.ActiveChannel.AllStations.Count > 0; }
        }

        #endregion
        
        #region Custom Methods

        private void InitController()
        {
            // The monitor is created with ThreadID, and its StatusChange raises DeviceState.
            monitor = new RemoteLBandStatusMonitor(ThreadID);


            monitor.StatusChange += new Lorlerix.API.Tools.StatusMonitor.MonitorChangeHandler(monitor_StatusChange);
            ControllerActive = true;
        }

        public RemoteLBandStatusMonitor StatusMonitors
        {
            get { return monitor; }
        }
        /// <summary>
        /// Start the monitoring functionality
        /// 
        /// Set thread correct thread to receive monitoring tick events.
        /// Register all necessary events to update local properties
        /// </summary>
        public void StartController(IConnectivity connections, RemoteLBR1 proxy)
        {
            // Stored as the controller interface; members that read lbr1Control work only after
            // this.
            lbr1Control = proxy;

            //Setup Fields which are not dependant on module proxy initialsation
            proxy.Initialised += new EventHandler(ProxyInitialised);

            // Creates the UI timer only if none exists, then starts it and registers OnLBR1Tick
            // every 50 ms, which cycles the monitor.
            if (!Timer.HasUI)
                Timer.InitUITimer(100);

            Timer.StartUI();
            Timer.UI.FireEvery(TimeSpan.FromMilliseconds(50.0), new EventHandler(OnLBR1Tick));


            // Each handler copies one proxy value into the matching property, which raises its
            // notification.
            lbr1Control.DecoderVersionChanged += new Lorlerix.API.DataUpdateHandler(DecoderVersionChanged);
            lbr1Control.FirmwareVersionChanged += new Lorlerix.API.DataUpdateHandler(FirmwareVersionChanged);
            lbr1Control.BootloaderVersionChanged += new Lorlerix.API.DataUpdateHandler(BootloaderVersionChanged);
            lbr1Control.HardwareInfoChanged += new Lorlerix.API.DataUpdateHandler(HardwareInfoChanged);
            lbr1Control.FrameSyncChanged += new Lorlerix.API.DataUpdateHandler(FrameSyncChanged);
            lbr1Control.SignalLockChanged += new Lorlerix.API.DataUpdateHandler(SignalLockChanged);
            lbr1Control.AccessEnabledChanged += new Lorlerix.API.DataUpdateHandler(AccessEnabledChanged);
            lbr1Control.ServiceCodeChanged += new Lorlerix.API.DataUpdateHandler(ServiceCodeChanged);
            lbr1Control.RTCMMessageTypesChanged += new Lorlerix.API.DataUpdateHandler(RTCMMessageTypesChanged);
            lbr1Control.ActiveChannelChanged += new Lorlerix.API.DataUpdateHandler(ActiveChannelChanged);
            lbr1Control.ChannelChanged += new Lorlerix.API.IndexedDataUpdateHandler(ChannelChanged);

            if (Lorlerix.LD6.Infrastructure.Settings.App.DemoMode)
            {
                // In demo mode DemoModeMonitor runs on each status change alongside
                // monitor_StatusChange, and the three monitors are disabled while DemoModeMonitor
                // sets those states.
                monitor.StatusChange += new Lorlerix.API.Tools.StatusMonitor.MonitorChangeHandler(DemoModeMonitor);

                monitor.FrameSyncMonitor.Enabled = false;
                monitor.SignalLockMonitor.Enabled = false;
                monitor.AccessEnabledMonitor.Enabled = false;
            }            
        }

        /// <summary>
        /// Tick event function
        /// </summary>
        protected void OnLBR1Tick()
        {
            try
            {
                // Exceptions from a cycle are logged here and do not leave this method.
                monitor.Cycle();
            }
            catch (Exception except)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", except.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        /// <summary>
        /// Initialsation function for all module properties
        /// </summary>
        private void ProxyInitialised(object sender, EventArgs args)
        {
            // Pulls every value once; setters that compare notify only when the value differs.
            DecoderVersion      = lbr1Control.DecoderVersion;
            FirmwareVersion     = lbr1Control.FirmwareVersion;
            BootloaderVersion   = lbr1Control.BootloaderVersion;
            HardwareInfoChanged();  //collect module hardware info: serial no: etc.            
            FrameSync           = lbr1Control.FrameSync;
            SignalLock          = lbr1Control.SignalLock;
            AccessEnabled       = lbr1Control.AccessEnabled;
            ServiceCode         = lbr1Control.ServiceCode;
            RTCMMessageTypes    = lbr1Control.RTCMMessageTypes;

            // Assigned only to raise the beam notifications; skipped while there is no active
            // channel.
            if(lbr1Control.ActiveChannel != null)
                CurrentBeam         = lbr1Control.ActiveChannel;
        }
        
        /// <summary>
        /// Monitor event, Update LD6 software status monitor
        /// </summary>
        /// <param name="monitor"></param>
        private void monitor_StatusChange(Lorlerix.API.Tools.StatusMonitor.IStatusMonitor monitor)
        {
            // Makes bindings read DeviceState again, which reads monitor.ErrorLevel.
            RaisePropertyChanged("DeviceState");
        }

        #endregion

        #region Callback Functions

        private void DecoderVersionChanged()
        {
            DecoderVersion = lbr1Control.DecoderVersion;
        }

        private void FirmwareVersionChanged()
        {
            FirmwareVersion = lbr1Control.FirmwareVersion;   
        }

        private void BootloaderVersionChanged()
        {
            BootloaderVersion = lbr1Control.BootloaderVersion;  
        }

        private void HardwareInfoChanged()
        {
            // ID also updates UnitID; GNSSFirmware is filled from the same proxy FirmwareVersion
            // as FirmwareVersion.
            ID              = lbr1Control.SerialNumber;
            GNSSFirmware    = lbr1Control.FirmwareVersion;
        }

        private void FrameSyncChanged()
        {
            FrameSync = lbr1Control.FrameSync;
        }

        private void SignalLockChanged()
        {
            SignalLock = lbr1Control.SignalLock;
        }

        private void AccessEnabledChanged()
        {
            AccessEnabled = lbr1Control.AccessEnabled;
        }

        private void ServiceCodeChanged()
        {
            ServiceCode = lbr1Control.ServiceCode;
        }

        private void RTCMMessageTypesChanged()
        {
            RTCMMessageTypes = lbr1Control.RTCMMessageTypes;
        }

        private void ActiveChannelChanged()
        {
            if (lbr1Control.ActiveChannel != null)
                CurrentBeam = lbr1Control.ActiveChannel;
            // Also updates SNR for the active channel through ChannelChanged.
            ChannelChanged(lbr1Control.ActiveChannelIndex);
        }

        private void ChannelChanged(int index)
        {
            // Only updates to the active channel are used; a negative index is ignored.
            if (index >= 0 && lbr1Control.ActiveChannelIndex == index)
            {
                IChannel channel = lbr1Control.ActiveChannel;

                // SNR keeps two decimals for display, e.g. 42.357 gives "42.36", while
                // SignalStrength keeps the raw value.
                SNR = channel.SNRatio.ToString("0.00");
                SignalStrength = channel.SNRatio;
            }
        }

        #endregion
        
        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoke Property changed events for local properties and
        /// LD6 exposed properties
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            // Runs on every call, whatever property changed, so the LD6 monitor stays in step with
            // these three values.
            LD6.SeptentrioLBR1Monitor statusMonitor = LD6.SeptentrioLBR1Monitor.Instance;
            statusMonitor.FrameSyncStatus = this.FrameSync;
            statusMonitor.AccessEnabledStatus = this.AccessEnabled;
            statusMonitor.SignalStrength = this.SignalStrength;
        }
        #endregion

        #region Old Functions
        /// <summary>
        /// Matches EventHandler so the UI timer can call it.
        /// </summary>
        public void OnLBR1Tick(object sender, EventArgs args)
        {
            OnLBR1Tick();
        }



        /// <summary>
        /// Function to control monitor events to support a demo mode
        /// states of Normal or Shutdown only.
        /// </summary>
        /// <param name="monitor"></param>
        public void DemoModeMonitor(Lorlerix.API.Tools.StatusMonitor.IStatusMonitor monitor)
        {
            // Every level below Error counts as locked, so demo mode shows either a full lock or
            // none.
            bool lockState = (monitor.ErrorLevel != ErrorLevelMode.Error);

            // Lock, access and frame sync all follow the single demo lock state.
            SignalLock = lockState;
            AccessEnabled = lockState;
            FrameSync = lockState;

            Random rand = new Random();
            // NextDouble is in [0, 1), so strength lies in [35, 45); 0.5 gives 40, and SNR "40.00"
            // when locked.
            double strength = 35 + (10 * rand.NextDouble());
            SignalStrength = strength;
            SNR = (lockState) ? strength.ToString("00.00") : "0.00";

            RaisePropertyChanged("DeviceState");
        }
        #endregion
    }
      
}
