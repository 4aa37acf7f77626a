/*
 * Connects a set of receiver settings to the AsteRxController in both directions. Seven settings
 * and all seven ports are wired so that a change made from outside fires a handler that forwards
 * the new value to the controller. Values coming back from the receiver arrive through the
 * Update*, Confirm* and UpdateRTKEnabled methods, which store them with InternalSetValue and, for
 * the Update* methods when updateResponse is true, log and call controller.Persist. The first
 * Cycle after construction or Refresh sends the query commands once. Port and PPS replies arrive
 * as text lines and are split into fields by UpdatePorts and UpdatePPSParams. Settings this
 * receiver lacks are exposed as NotSupportedDataItem instances.
 */
using System;
using System.Collections.Generic;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using GPS = IXMETRA.GNSS;
using IXMETRA;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Tools;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class AsterRxReceiverControl : IControl, IControlViewer
    {
        /// <summary>
        /// Sets defaults for the two settable statics. The constructor reads InitialPPPType, so a
        /// value assigned before an instance is built becomes that instance's starting PPP type.
        /// </summary>
        static AsterRxReceiverControl()
        {
            InitialPPPType = PPPSolutionType.PALM3;
            ControlPortNMEAStream = "Stream1";
        }

        private const string cNone = "none";
        /// <summary>
        /// Copied from Settings in the constructor. When it is false, Initialise sends no PPP query
        /// and UpdatePPPType drops every reply.
        /// </summary>
        private bool pppSolutionSupported = true;
        public static PPPSolutionType InitialPPPType { get; set; }
        public static string ControlPortNMEAStream { get; set; }

        /// <summary>
        /// Creates each data item with its starting value, then hooks seven of them to the Set*
        /// handlers that push outside changes to the controller, then builds the ports. rtkEnabled
        /// gets no handler, so it changes only through UpdateRTKEnabled; accessCode and dopMask are
        /// not-supported items.
        /// </summary>
        public AsterRxReceiverControl(AsteRxController _receiver, Settings settings)
        {
            pvtElevMask = new DataItem<IXMETRA.Degree>(Degree.Zero, "°");
            trackingElevMask = new DataItem<IXMETRA.Degree>(Degree.Zero, "°");
            dopMask = new NotSupportedDataItem<double>();
            snrMask = new DataItem<int>(28, "dB/Hz");
            precision = new DataItem<int>(2);
            accessCode = new NotSupportedDataItem<string>();
            // Uses the static InitialPPPType at construction time, not Settings.PPPType.
            pppType = new DataItem<PPPSolutionType>(InitialPPPType);
            pvtMode = new DataItem<string>("");
            rtkEnabled = new DataItem<string>("0");
            com4BaudRate = new DataItem<string>("");
     
            pvtElevMask.ChangedFromOutside += SetPvtElevMask;
            trackingElevMask.ChangedFromOutside += SetTrackingElevationMask;
            snrMask.ChangedFromOutside += SetSNRMask;
            precision.ChangedFromOutside += SetPrecision;
            pppType.ChangedFromOutside += SetPPPType;
            pvtMode.ChangedFromOutside += SetPVTMode;
            com4BaudRate.ChangedFromOutside += SetCOM4BaudRate;

            controller = _receiver;

            ppsParams = new PPSParameters();
            // Whenever the PPS object raises ParametersChanged, the whole parameter set is sent to
            // the controller through OnPPSParamsChanged.
            ppsParams.ParametersChanged += OnPPSParamsChanged;
            
            pppSolutionSupported = settings.PPPSolutionSupported;

            CreatePorts();

            // With the flag false, the first Cycle sends the query commands.
            initialised = false;
        }
        
        private void OnPPSParamsChanged()
        {
            controller.UpdatePPSParams(ppsParams);
        }

        /// <summary>
        /// Builds seven ports; index 0 is DSK1 and indexes 1 to 4 are COM1 to COM4.
        /// </summary>
        private void CreatePorts()
        {
            ports = new AsteRxPorts(7);

            ports.SetPort(0, new AsteRxPort("DSK1", "Stream6"));
            ports.SetPort(1, new AsteRxPort("COM1", "Stream1"));
            ports.SetPort(2, new AsteRxPort("COM2", "Stream2"));
            ports.SetPort(3, new AsteRxPort("COM3", "Stream3"));
            // COM4 starts on the same stream name as COM1; UpdatePorts overwrites StreamID from
            // each reply.
            ports.SetPort(4, new AsteRxPort("COM4", "Stream1"));
            ports.SetPort(5, new AsteRxPort("USB1", "Stream4"));
            ports.SetPort(6, new AsteRxPort("USB2", "Stream5"));

            // Every port's Changed event goes to UpdatePort, which forwards the change to the
            // controller unless cardIsUpdatingPort is set.
            ports[0].Changed += UpdatePort;
            ports[1].Changed += UpdatePort;
            ports[2].Changed += UpdatePort;
            ports[3].Changed += UpdatePort;
            ports[4].Changed += UpdatePort;
            ports[5].Changed += UpdatePort;
            ports[6].Changed += UpdatePort;
        }

        /// <summary>
        /// Applies one data-in/out reply to the matching port. The code takes info[1] as the port's
        /// StreamID, info[2] as the port name and info[3] as the '+'-separated formats to enable.
        /// For example, "x, Stream3, COM3, NMEA+SBF" sets COM3 to Stream3, enables the NMEA and SBF
        /// entries that Find returns, and disables every other supported entry that was enabled.
        /// Replies with fewer than four fields change nothing.
        /// </summary>
        public void UpdatePorts(string line, bool updateResponse)
        {
            // setDataInOut, <port>, <streamID>, <inputFormat> + <inputFormat> + ... |
            //                                   <outputFormat> + <outputFormat> + ...
            string[] info = line.Split(new char[] { ',' });

            if (info.Length < 4)
            {
                return;
            }

            // The port named by Message.ControlPort, if it is one of these ports, becomes
            // ports.Current. This happens even when the reply is rejected further down.
            string basePort = Message.ControlPort;
            if (!string.IsNullOrEmpty(basePort))
            {
                IPortConfig port = ports.Find(basePort);
                if (null != port)
                {
                    ports.Current = port;
                }
            }

            string deviceName = info[2].Trim();
            if (deviceName.ToLower() == cNone)
            {
                // changing port inhibitted.
                return;
            }

            // The 'as' cast gives null for a port that is not an AsteRxPort, and the reply is then
            // dropped like an unknown name.
            AsteRxPort nodePort = ports.Find(deviceName) as AsteRxPort;
            if (null == nodePort)
            {
                return;
            }

            // in
            nodePort.StreamID = info[1].Trim();

            // Only the last character is used: "COM3" gives 3, "USB1" gives 1. USB and DSK names
            // therefore pass the 1 to 4 check; the formats are applied to the matched port itself.
            string instanceText = deviceName.Substring(deviceName.Length-1);
            int instance = 0;
            StringTo.Int(instanceText, ref instance);
            // If the digit does not parse, instance stays 0 and the reply is rejected.
            if (instance < 1 || instance > 4)
            {
                return;
            }

            string settings = info[3].Trim();
            // Only the whole field is trimmed, so any spaces around '+' stay part of each format
            // name when Find and Contains compare it.
            List<string> updatedMessages = new List<string>(settings.Split(new char[] { '+' }));

            // Set in appropriate values
            cardIsUpdatingPort = true;
            // cardIsUpdatingPort stays set through both loops. Any Changed event raised while the
            // reply is applied is then ignored by UpdatePort instead of being sent back to the
            // controller.
            foreach (string name in updatedMessages)
            {
                IMessageSupportConfig message = nodePort.Find(name);
                if (null != message)
                {
                    message.IsEnabled = true;
                }
            }

            // Switch off the rest (that add this port)
            foreach (IMessageSupportConfig message in nodePort.Configs)
            {
                // Only entries that are both supported and currently enabled are switched off.
                // List.Contains compares names case-sensitively.
                if (message.IsSupported && message.IsEnabled && !updatedMessages.Contains(message.Name))
                {
                    message.IsEnabled = false;
                }
            }
            cardIsUpdatingPort = false;

            // Logging and Persist happen only when updateResponse is true. The Update* methods
            // below follow the same rule.
            if (updateResponse)
            {
                AsteRxApp.Log("Port output updated", "Port " + instanceText + " - " + settings);
                controller.Persist();
            }
        }
        
        /// <summary>
        /// Each local starts from the current parameter value, so a field that parsing does not set
        /// keeps its old value. For example, ", off, HIGH2LOW, 10, X" gives Interval Off, Polarity
        /// High2Low and DelayNS 10, and leaves the alignment to whatever StringTo.Enumeration reads
        /// from X.
        /// </summary>
        public void UpdatePPSParams(string replyLine, bool updateResponse)
        {
            // "<command>, Interval, Polarity, Delay, TimingAlignment"
            string[] info = replyLine.Split(new char[] { ',' });

            if (info.Length < 5)
            {
                return;
            }

            PPSInterval interval = ppsParams.Interval;
            string intervalText = info[1].Trim();
            // "off" is matched in any letter case before the enum parse is tried.
            if (intervalText.ToLower() == "off")
            {
                interval = PPSInterval.Off;
            }
            else
            {
                StringTo.Enumeration<PPSInterval>(intervalText, ref interval);
            }

            MarkerPolarity polarity = ppsParams.Polarity;
            string polarityText = info[2].Trim();
            // Text matching neither spelling, ignoring case, keeps the current polarity.
            if (string.Compare(polarityText, "Low2High", true) == 0)
            {
                polarity = MarkerPolarity.Low2High;
            }
            else if (string.Compare(polarityText, "High2Low", true) == 0)
            {
                polarity = MarkerPolarity.High2Low;
            }
            
            double delay = ppsParams.DelayNS;
            string delayText = info[3].Trim();
            StringTo.Double(delayText, ref delay);

            PPSTimingAlignment timing = ppsParams.TimingAlignment;
            string timingText = info[4].Trim();
            StringTo.Enumeration<PPSTimingAlignment>(timingText, ref timing);

            // All four values are assigned first, and only then is UpdateFromDevice called.
            ppsParams.Interval = interval;
            ppsParams.Polarity = polarity;
            ppsParams.DelayNS = delay;
            ppsParams.TimingAlignment = timing;
            ppsParams.UpdateFromDevice();

            if (updateResponse)
            {
                AsteRxApp.Log("PPS settings updated", info[1] + ", " + info[2] + ", " + info[3] + ", " + info[4]);
                controller.Persist();
            }
        }

        /// <summary>
        /// Meant to be called repeatedly; it does work only on the first call after construction or
        /// Refresh.
        /// </summary>
        public void Cycle()
        {
            if (!initialised)
            {
                Initialise();
            }
        }

        /// <summary>
        /// Sends each query once through controller.SendAscii, with a description and a number. The
        /// flag is set only after all of them are sent, so Cycle does not repeat them until Refresh
        /// clears it.
        /// </summary>
        private void Initialise()
        {
            controller.SendAscii("getPVTMode", "Query PVT Mode", 20);

            controller.SendAscii( "GetNMEAOutput", "Query NMEA Output", 2 );
                       
            controller.SendAscii( "GetElevationMask", "Query Elevation Masks", 3 );          
            controller.SendAscii( "GetCN0Mask", "Query SNR Masks", 4 );
            controller.SendAscii( "GetNMEAPrecision", "Query Precision", 5 );
            controller.SendAscii("GetPPSParameters", "Query PPS Parameters", 6);

            controller.SendAscii("lif, Identification", "Query version data", 17 );
            controller.SendAscii("lif, Permissions", "Query permission data", 21 );

            controller.SendAscii("getCOMSettings, COM4", "Query COM4 settings", 11873);
            if ( pppSolutionSupported )
            {
                controller.SendAscii("getLBAS1PPPConfig", "Query PPP configuration", 16);
            }

            initialised = true;
        }

        /// <summary>
        /// Clearing the flag makes the next Cycle send every query again.
        /// </summary>
        public void Refresh()
        {
            initialised = false;
        }

        private bool cardIsUpdatingPort;
        /// <summary>
        /// The sender must be an IPortConfig. The controller receives that port's Ident together
        /// with the whole port set.
        /// </summary>
        private void UpdatePort(object sender, EventArgs args)
        {
            IPortConfig port = sender as IPortConfig;
            if (!cardIsUpdatingPort)
            {
                controller.UpdatePort(port.Ident, ports);
            }
        }

        #region IControlConfig Members

        /// <summary>
        /// Each setting is exposed twice and both return the same object: the public property as
        /// the writable config interface, and the explicit IControlViewer property as the viewer
        /// interface.
        /// </summary>
        public IDataItemConfig<IXMETRA.Degree> PvtElevMask
        {
            get { return pvtElevMask; }
        }
        IDataItem<IXMETRA.Degree> IControlViewer.PvtElevMask
        {
            get { return pvtElevMask; }
        }

        public IDataItemConfig<IXMETRA.Degree> TrackingElevMask
        {
            get { return trackingElevMask; }
        }
        IDataItem<IXMETRA.Degree> IControlViewer.TrackingElevMask
        {
            get { return trackingElevMask; }
        }

        public IDataItemConfig<double> DOPMask
        {
            get { return dopMask; }
        }
        IDataItem<double> IControlViewer.DOPMask
        {
            get { return dopMask; }
        }

        public IDataItemConfig<int> SNRMask
        {
            get { return snrMask; }
        }
        IDataItem<int> IControlViewer.SNRMask
        {
            get { return snrMask; }
        }

        public IDataItemConfig<int> Precision
        {
            get { return precision; }
        }
        IDataItem<int> IControlViewer.Precision
        {
            get { return precision; }
        }

        public IDeviceDirect Device
        {
            // Both views read controller.DeviceDirect on each access rather than caching it.
            get { return controller.DeviceDirect; }
        }
        IDeviceListener IControlViewer.Device
        {
            get { return controller.DeviceDirect; }
        }

        public IObsControl ObsControl
        {
            // The controller itself serves as the observation control.
            get { return controller; }
        }        

        #endregion
  
  
        #region IParserControl Members

        public event ParserBlockHandler ParserOutput;
        public void SendParserBlock(ParserBlock block)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot lead to invoking null.
            ParserBlockHandler handler = ParserOutput;
            if (null != handler)
            {
                handler(block);
            }
        }

        #endregion

        #region IControlViewer Members

        public IPortsConfig Port
        {
            get { return ports; }
        }
        IPorts IControlViewer.Port
        {
            get { return ports; }
        }

        public IPPSParametersConfig PPS
        {
            get { return ppsParams; }
        }
        IPPSParameters IControlViewer.PPS
        {
            get { return ppsParams; }
        }

        #endregion

        #region member variables

        private DataItem<IXMETRA.Degree> pvtElevMask;
        private DataItem<IXMETRA.Degree> trackingElevMask;
        private DataItem<int> snrMask;
        private DataItem<int> precision;
        private NotSupportedDataItem<double> dopMask;
        
        private AsteRxController controller;
        private AsteRxPorts ports;
        private PPSParameters ppsParams;
        private bool initialised;
        #endregion

        #region IControlViewer Members

        /// <summary>
        /// accessCode is a placeholder; the other four hold live values set by the constructor and
        /// the Update methods.
        /// </summary>
        NotSupportedDataItem<string> accessCode;
        DataItem<PPPSolutionType> pppType;
        DataItem<string> pvtMode;
        DataItem<string> rtkEnabled;
        DataItem<string> com4BaudRate;        

        public IDataItemConfig<string> AccessCode
        {
            get { return accessCode; }
        }
        IDataItem<string> IControlViewer.AccessCode
        {
            get { return accessCode; }
        }

        public IDataItemConfig<PPPSolutionType> PPPType
        {
            get { return pppType; }
        }
        IDataItem<PPPSolutionType> IControlViewer.PPPType
        {
            get { return pppType; }
        }

        public IDataItemConfig<string> PVTMode
        {
            get { return pvtMode; }
        }
        IDataItem<string> IControlViewer.PVTMode
        {
            get { return pvtMode; }
        }

        public IDataItemConfig<string> RTKEnabled
        {
            get { return rtkEnabled; }
        }
        IDataItem<string> IControlViewer.RTKEnabled
        {
            get { return rtkEnabled; }
        }
        public IDataItemConfig<string> COM4BaudRate
        {
            get { return com4BaudRate; }
        }
        IDataItem<string> IControlViewer.COM4BaudRate
        {
            get { return com4BaudRate; }
        }

        /// <summary>
        /// The Confirm* methods store a value with InternalSetValue only, never logging or
        /// persisting, unlike the Update* methods.
        /// </summary>
        public void ConfirmPvtElevMask(IXMETRA.Degree mask)
        {
            pvtElevMask.InternalSetValue(mask);
        }
        public void ConfirmTrackingElevationMask(IXMETRA.Degree mask)
        {
            trackingElevMask.InternalSetValue(mask);
        }
        public void ConfirmPrecision(int value)
        {
            precision.InternalSetValue(value);
        }

        /// <summary>
        /// ChangedFromOutside handlers: each reads the item's current Value and passes it to the
        /// matching controller setter.
        /// </summary>
        public void SetPvtElevMask(Object sender, EventArgs args)
        {
            IXMETRA.Degree value = pvtElevMask.Value;
            controller.SetPvtElevMask(value);
        }
        public void SetTrackingElevationMask(Object sender, EventArgs args)
        {
            IXMETRA.Degree value = trackingElevMask.Value;
            controller.SetTrackingElevMask(value);
        }
        public void SetSNRMask(Object sender, EventArgs args)
        {
            controller.SetSNRMask(snrMask.Value);
        }
        public void SetPrecision(Object sender, EventArgs args)
        {
            controller.SetPrecision(precision.Value);
        }
        public void SetPPPType(Object sender, EventArgs args)
        {
            controller.SetPPPType(pppType.Value);
        }
        public void SetPVTMode(Object sender, EventArgs args)
        {
            controller.SetPVTMode(pvtMode.Value);
        }
        public void SetCOM4BaudRate(Object sender, EventArgs args)
        {
            controller.SetCOM4BaudRate(com4BaudRate.Value);
        }

        public void UpdatePvtElevMask(IXMETRA.Degree update, bool updateResponse)
        {
            pvtElevMask.InternalSetValue(update);
            if (updateResponse)
            {
                AsteRxApp.Log("Solution Elevation mask updated", update.ToString());
                controller.Persist();
            }
        }
        public void UpdateTrackingElevMask(IXMETRA.Degree update, bool updateResponse)
        {
            trackingElevMask.InternalSetValue(update);
            if (updateResponse)
            {
                AsteRxApp.Log("Tracking Elevation mask updated", update.ToString());
                controller.Persist();
            }
        }
        public void UpdateSNRMask(int update, bool updateResponse)
        {
            snrMask.InternalSetValue(update);
            if (updateResponse)
            {
                AsteRxApp.Log("SNR mask updated", update.ToString());
                controller.Persist();
            }
        }
        public void UpdatePrecision(int update, bool updateResponse)
        {
            precision.InternalSetValue(update);
            if (updateResponse)
            {
                AsteRxApp.Log("Precision updated", update.ToString());
                controller.Persist();
            }
        }
        /// <summary>
        /// When PPP is unsupported, the reply is dropped without storing, logging or persisting.
        /// </summary>
        public void UpdatePPPType(PPPSolutionType newType, bool updateResponse)
        {
            if (!pppSolutionSupported)
            {
                return;
            }
            pppType.InternalSetValue(newType);
            if (updateResponse)
            {
                AsteRxApp.Log("PPP solution type updated", newType.ToString());
                controller.Persist();
            }
        }
        public void UpdatePVTMode(string mode, bool updateResponse)
        {
            pvtMode.InternalSetValue(mode);
            if (updateResponse)
            {
                AsteRxApp.Log("PVT mode updated", mode);
                controller.Persist();
            }
        }
        public void UpdateCOM4BaudRate(string baudRate, bool updateResponse)
        {
            com4BaudRate.InternalSetValue(baudRate);
            if (updateResponse)
            {
                AsteRxApp.Log("COM4 BaudRate updated", baudRate);
                controller.Persist();
            }
        }
        /// <summary>
        /// Takes no updateResponse flag, so it never logs or persists.
        /// </summary>
        public void UpdateRTKEnabled(string enabled)
        {
            rtkEnabled.InternalSetValue(enabled);
        }

        #endregion

        #region Items this receiver does not have

        /// <summary>
        /// Placeholders for settings with no counterpart on this receiver. Each is created once per
        /// instance and returned by both the config and viewer properties.
        /// </summary>
        private readonly NotSupportedDataItem<IXMETRA.Degree> psrElevMask = new NotSupportedDataItem<IXMETRA.Degree>();
        private readonly NotSupportedDataItem<IXMETRA.Degree> pppElevMask = new NotSupportedDataItem<IXMETRA.Degree>();
        private readonly NotSupportedDataItem<uint> dqi = new NotSupportedDataItem<uint>();
        private readonly NotSupportedDataItem<string> sbasMode = new NotSupportedDataItem<string>();
        private readonly NotSupportedDataItem<string> com1BaudRate = new NotSupportedDataItem<string>();
        private readonly NotSupportedDataItem<string> com2BaudRate = new NotSupportedDataItem<string>();
        private readonly NotSupportedDataItem<string> com2DataInOut = new NotSupportedDataItem<string>();
        private readonly NotSupportedDataItem<string> rtcmv2Compatibility = new NotSupportedDataItem<string>();
        private readonly NotSupportedDataItem<string> nmeaMsg = new NotSupportedDataItem<string>();
        private readonly NotSupportedDataItem<IXMETRA.Degree> headOffset = new NotSupportedDataItem<IXMETRA.Degree>();

        public IDataItemConfig<IXMETRA.Degree> PSRElevMask { get { return psrElevMask; } }
        IDataItem<IXMETRA.Degree> IControlViewer.PSRElevMask { get { return psrElevMask; } }
        public IDataItemConfig<IXMETRA.Degree> PPPElevMask { get { return pppElevMask; } }
        IDataItem<IXMETRA.Degree> IControlViewer.PPPElevMask { get { return pppElevMask; } }
        public IDataItemConfig<uint> DQI { get { return dqi; } }
        IDataItem<uint> IControlViewer.DQI { get { return dqi; } }
        public IDataItemConfig<string> SBASMode { get { return sbasMode; } }
        IDataItem<string> IControlViewer.SBASMode { get { return sbasMode; } }
        public IDataItemConfig<string> COM1BaudRate { get { return com1BaudRate; } }
        IDataItem<string> IControlViewer.COM1BaudRate { get { return com1BaudRate; } }
        public IDataItemConfig<string> COM2BaudRate { get { return com2BaudRate; } }
        IDataItem<string> IControlViewer.COM2BaudRate { get { return com2BaudRate; } }
        public IDataItemConfig<string> Com2DataInOut { get { return com2DataInOut; } }
        IDataItem<string> IControlViewer.Com2DataInOut { get { return com2DataInOut; } }
        public IDataItemConfig<string> RTCMv2Compatibility { get { return rtcmv2Compatibility; } }
        IDataItem<string> IControlViewer.RTCMv2Compatibility { get { return rtcmv2Compatibility; } }
        public IDataItemConfig<string> NmeaMsg { get { return nmeaMsg; } }
        IDataItem<string> IControlViewer.NmeaMsg { get { return nmeaMsg; } }
        public IDataItemConfig<IXMETRA.Degree> HeadOffset { get { return headOffset; } }
        IDataItem<IXMETRA.Degree> IControlViewer.HeadOffset { get { return headOffset; } }

        #endregion
    }
}
