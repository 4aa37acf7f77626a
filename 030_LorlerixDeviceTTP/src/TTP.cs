using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using IXMETRA;
using IXMETRA.AppDefn.IO;
using Lorlerix.API.Logging;
using Lorlerix.Device.TTP.Code;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP
{
    /// <summary>
    /// The router board, one per process. InitDriver links the protocol component to a TCP socket
    /// on the router's configuration port; the socket is cycled on the UI timer, so replies are
    /// decoded and InfoArrived is raised on the UI thread. What the router reports is kept in the
    /// static The* collections.
    /// </summary>
    public class TTP : IOComponent, INotifyPropertyChanged
    {
        private const int threadID = 101;
        private static readonly TimeSpan cycleInterval = TimeSpan.FromMilliseconds(100);
        private static readonly TimeSpan heartbeatInterval = TimeSpan.FromSeconds(1);

        private static TTP instance = null;
        private static ConnectionState connectionState;
        private static TTPComponent ttpComp = null;
        private static TTPDriver driver = null;

        private bool routingEnabled;
        private TTPMessages messages;

        public static readonly ModuleList TheModules = new ModuleList();
        public static readonly ComPortList TheComPorts = new ComPortList();
        public static readonly DeviceList TheDevices = new DeviceList();
        public static readonly ThermalList TheThermalInfo = new ThermalList();
        public static readonly SensorList TheSensorInfo = new SensorList();
        public static readonly FanList TheFanInfo = new FanList();
        public static readonly BridgeList TheBridge = new BridgeList();
        public static readonly Backlight TheBackLight = new Backlight();
        public static readonly Dictionary<string, object> TheVersion = new Dictionary<string, object>();
        public static readonly SoundDevice TheSoundDevice = new SoundDevice();

        /// <summary>
        /// Source named in the reports written through Log.
        /// </summary>
        public static string EventSource = "TTP";

        /// <summary>
        /// Where Log writes; without one, reports go to trace.
        /// </summary>
        public static IEventLog Logger = null;

        public delegate void InfoArrivedHandler(ITTPInfo info);

        /// <summary>
        /// Raised for every decoded reply and for every prompt that ends a reply.
        /// </summary>
        public event InfoArrivedHandler InfoArrived;

        public event PropertyChangedEventHandler PropertyChanged;

        public static TTP Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TTP();
                }
                return instance;
            }
        }

        private TTP()
            : base(threadID)
        {
        }

        /// <summary>
        /// Connects to the router at host:port. The component and driver are made on the first
        /// call; a later call with another host or port moves the link.
        /// </summary>
        public void InitDriver(string host, int port, IConfigurationDB config)
        {
            if (ttpComp == null)
            {
                ttpComp = new TTPComponent(threadID, config);
                driver = new TTPDriver(ttpComp);
            }
            ConnectToClientSocket(host, port);
            Timer.UI.Remove(OnCycle);
            Timer.UI.FireEvery(cycleInterval, OnCycle);
        }

        private void ConnectToClientSocket(string host, int port)
        {
            if ((connectionState == ConnectionState.unKnown) ||
                (Param.IoType != IXMETRA.IO.StandardParam.IOType.ClientSocket) ||
                (!host.Equals(Param.Host)) ||
                (Param.Port != port))
            {
                connectionState = ConnectionState.unKnown;
                ttpComp.BytesIO.DisconnectAll();
                Param = IXMETRA.IO.StandardParam.ClientSocket(host, port);
                ttpComp.BytesIO.DualConnect(BytesIO);
                connectionState = ConnectionState.ttpTCP;
            }
        }

        private void OnCycle(object sender, EventArgs args)
        {
            // A failure in one cycle is logged and the next cycle carries on.
            try
            {
                Cycle();
            }
            catch (Exception e)
            {
                Log("Caught exception", "Error cycling router link: " + e.Message, EventType.Debug);
            }
        }

        #region reports

        public void FireInfo(ITTPInfo info)
        {
            if (messages != null)
            {
                Prompt prompt = info as Prompt;
                messages.Add(prompt == null ? info.TheType : "Prompt after " + prompt.OriginalType);
            }
            InfoArrivedHandler handler = InfoArrived;
            if (handler != null)
            {
                handler(info);
            }
        }

        /// <summary>
        /// An error header from the router: logged, not handed on as data.
        /// </summary>
        public void FireError(ErrorCode code, string detail)
        {
            if (messages != null)
            {
                messages.Add("Error " + code + ": " + detail);
            }
            Log("Router error " + code, detail, EventType.Error);
        }

        public void OnVersion()
        {
            RaisePropertyChanged("TheVersion");
        }

        public void OnThermal()
        {
            RaisePropertyChanged("TheThermalInfo");
        }

        public bool RoutingEnabled
        {
            get { return routingEnabled; }
            set
            {
                routingEnabled = value;
                RaisePropertyChanged("RoutingEnabled");
            }
        }

        /// <summary>
        /// The debug window of router traffic, made on first use.
        /// </summary>
        public TTPMessages msgs
        {
            get
            {
                if (messages == null)
                {
                    messages = new TTPMessages();
                }
                return messages;
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static void Log(string desc, string param)
        {
            Log(desc, param, EventType.Error);
        }

        public static void Log(string desc, string param, EventType type)
        {
            IEventLog log = Logger;
            if (log != null)
            {
                log.Add(new EventReport(desc, type, EventSource, param));
            }
            else
            {
                Trace.WriteLine(EventSource + " " + type + ": " + desc + " " + param);
            }
        }

        #endregion

        #region port look-ups

        /// <summary>
        /// The TCP port the router maps to the COM port, or 0.
        /// </summary>
        public static int GetTCPPortForComPort(COMPorts comPort)
        {
            int index = TheComPorts.GetIndex(comPort);
            return index < 0 ? 0 : TheComPorts[index].TCPPort;
        }

        /// <summary>
        /// The device whose port mapping has the COM port's TCP port, or None.
        /// </summary>
        public static DeviceType GetDeviceOnComPort(COMPorts comPort)
        {
            DevicePortMapping mapping = DevicePortMapping.GetPortMapping(GetTCPPortForComPort(comPort));
            return mapping == null ? DeviceType.None : mapping.DeviceType;
        }

        public static DevicePort GetDevicePortOnComPort(COMPorts comPort)
        {
            DevicePortMapping mapping = DevicePortMapping.GetPortMapping(GetTCPPortForComPort(comPort));
            return mapping == null ? DevicePort.None : mapping.DevicePort;
        }

        /// <summary>
        /// The model of the module that owns the COM port, or None when no module does.
        /// </summary>
        public static DeviceModel GetDeviceModelOnComPort(COMPorts comPort)
        {
            DeviceType deviceType = GetDeviceOnComPort(comPort);
            int index = deviceType == DeviceType.None ? -1 : TheModules.GetIndex(deviceType);
            return index < 0 ? DeviceModel.None : TheModules[index].DeviceModel;
        }

        #endregion

        #region commands

        /// <summary>
        /// Turns the driver's one-second status poll on or off.
        /// </summary>
        public void EnableHeartbeat(bool enabled)
        {
            Timer.UI.Remove(driver.OnTick);
            if (enabled)
            {
                Timer.UI.FireEvery(heartbeatInterval, driver.OnTick);
            }
        }

        public void RestartRoutingService() { driver.RestartRoutingService(); }

        public void GetSerialLine(COMPorts comPort) { driver.GetSerialLine(comPort); }
        public void SetSerialLine(COMPorts comPort, COMPortState comPortState) { driver.SetSerialLine(comPort, comPortState); }
        public void GetSerialExt(COMPorts comPort) { driver.GetSerialExt(comPort); }
        public void SetSerialExt(COMPorts comPort, BaudRate baudRate, DataBits dataBits, StopBits stopBits, Parity parity) { driver.SetSerialExt(comPort, baudRate, dataBits, stopBits, parity); }
        public void GetSerialInt(DeviceType deviceType) { driver.GetSerialInt(deviceType); }
        public void SetSerialInt(DeviceType deviceType, DevicePort devicePort, BaudRate baudRate, DataBits dataBits, StopBits stopBits, Parity parity) { driver.SetSerialInt(deviceType, devicePort, baudRate, dataBits, stopBits, parity); }
        public void GetAntennaBias() { driver.GetAntennaBias(); }
        public void SetAntennaBias(DeviceType deviceType, bool state) { driver.SetAntennaBias(deviceType, state); }
        public void GetModuleReset() { driver.GetModuleReset(); }
        public void SetModuleReset(DeviceType deviceType, bool state) { driver.SetModuleReset(deviceType, state); }
        public void GetSerialMapping() { driver.GetSerialMapping(); }
        public void SetSerialMapping(COMPorts comPort, int tcpPort) { driver.SetSerialMapping(comPort, tcpPort); }
        public void SetSerialMapping(COMPorts comPort) { driver.SetSerialMapping(comPort); }
        public void GetConfigAccess() { driver.GetConfigAccess(); }
        public void SetConfigAccess(DeviceType deviceType, bool access) { driver.SetConfigAccess(deviceType, access); }
        public void GetVersion() { driver.GetVersion(); }
        public void GetModules() { driver.GetModules(); }
        public void GetThermal() { driver.GetThermal(); }
        public void SetThermal(int setP1, int setP2, int setP3) { driver.SetThermal(setP1, setP2, setP3); }
        public void GetBacklightBoost() { driver.GetBacklightBoost(); }
        public void SetBacklightBoost(bool state) { driver.SetBacklightBoost(state); }
        public void GetTCPBridge() { driver.GetTCPBridge(); }
        public void SetTCPBridge(int tcp1, int tcp2) { driver.SetTCPBridge(tcp1, tcp2); }
        public void SetTCPBridge(int tcp1, int tcp2, bool state) { driver.SetTCPBridge(tcp1, tcp2, state); }
        public void GetModulePower() { driver.GetModulePower(); }
        public void SetModulePower(DeviceType deviceType, bool state) { driver.SetModulePower(deviceType, state); }
        public void GetRouting() { driver.GetRouting(); }
        public void EnableRouting(bool enabled) { driver.EnableRouting(enabled); }

        /// <summary>
        /// Switches off every bridge the router has reported, so a configured list can be set up
        /// from scratch.
        /// </summary>
        public void ResetTCPBridge()
        {
            foreach (BridgeItem bridge in TheBridge.ToArray())
            {
                driver.SetTCPBridge(bridge.TCPPort1, bridge.TCPPort2, false);
            }
        }

        #endregion
    }
}
