/*
 * Mirrors a remote GNSS device over a TelegramDevice: module details, observation data, settings
 * and ports, watchdog, PPS and direct device access. The TelegramDevice setter hands the device to
 * the nested RemoteControl and WatchDogProxy and clears every init flag. The owner must call Cycle
 * repeatedly; each part is re-requested through RequestUntil until it arrives. Incoming telegrams
 * are routed by filter to the module, observation or control handlers. Local changes go out
 * through Send. The Initialised event is raised once per device, after both module data and
 * control InitData have arrived.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Mirrors a GNSS device served by a GNSSDeviceStub at the other end of a telegram device.
    /// Cycle asks for each part until it has arrived once; later changes are pushed by the stub.
    /// Settings set here are sent to the device, and come back once the device has taken them.
    /// </summary>
    public class GNSSDeviceProxy : IGNSSDeviceController
    {
        private TelegramDevice teleDevice;
        private IXMETRA.Timer timer;
        private RemoteControl control;
        /// <summary>
        /// Local objects that the interface members return; received telegrams update them in
        /// place.
        /// </summary>
        private RemoteModule module = new RemoteModule();
        private WatchDogProxy watchDog = new WatchDogProxy();
        private Observation observation = new Observation();

        /// <summary>
        /// Both filters share RemoteGNSS.OneID and differ only in their second id, which is how
        /// HandleTelegramReceived routes a telegram.
        /// </summary>
        private TelegramFilter moduleFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ModuleID);
        private TelegramFilter observationFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ObservationID);
        /// <summary>
        /// Each flag stops the request loop for its part once that part has arrived.
        /// </summary>
        private bool moduleInit;
        private bool observationInit;
        /// <summary>
        /// Negative infinity makes the first age infinite, so the first Cycle requests both parts
        /// at once.
        /// </summary>
        private double lastModuleRequestMS = double.NegativeInfinity;
        private double lastObservationRequestMS = double.NegativeInfinity;

        public GNSSDeviceProxy()
        {
            // The control calls back into this proxy for RequestUntil, Send and CheckInitialised.
            control = new RemoteControl(this);
        }

        /// <summary>
        /// The timer is the one the owner cycles this proxy on.
        /// </summary>
        public GNSSDeviceProxy(IXMETRA.Timer timer)
            : this()
        {
            this.timer = timer;
        }

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set
            {
                // Returning on the same device keeps the handlers from being doubled;
                // RemoteControl.SetTelegramDevice has no such check of its own.
                if (teleDevice == value)
                    return;
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                // Cleared together so a new device is asked for everything again and may raise
                // Initialised again.
                moduleInit = false;
                observationInit = false;
                initialisedRaised = false;
                control.SetTelegramDevice(value);
                watchDog.TelegramDevice = value;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }

        /// <summary>
        /// True once module details and settings have arrived; Initialised is raised then.
        /// </summary>
        public bool IsInitialised
        {
            // Observation data is not part of this test, so Initialised can fire before any
            // position arrives.
            get { return moduleInit && control.IsInitialised; }
        }

        public event EventHandler Initialised;

        private bool initialisedRaised;

        /// <summary>
        /// Called after module data and after control InitData; only the call that finds both
        /// present raises the event. Example: module data arrives first and returns here early,
        /// then InitData arrives and raises it.
        /// </summary>
        internal void CheckInitialised()
        {
            if (initialisedRaised || !IsInitialised)
                return;
            // The flag is set before the handlers run, so a handler that triggers another check
            // does not raise the event twice.
            initialisedRaised = true;
            // Copied to a local so the null check and the call use the same delegate.
            EventHandler handler = Initialised;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void Cycle(object sender, EventArgs args)
        {
            // Run before the null check so the watchdog can still mark a lost link when there is
            // no device.
            watchDog.Cycle(sender, args);
            control.Cycle(sender, args);
            if (teleDevice == null)
                return;
            // Each part has its own timestamp, so the two requests keep separate intervals.
            RequestUntil(moduleInit, moduleFilter, (int)ModuleMessageType.Request, ref lastModuleRequestMS);
            RequestUntil(observationInit, observationFilter, (int)RemoteObservationMessageType.Request, ref lastObservationRequestMS);
        }

        /// <summary>
        /// Shared with RemoteControl; lastMS is passed by ref so each caller keeps its own
        /// timestamp and the send updates it.
        /// </summary>
        internal void RequestUntil(bool done, TelegramFilter filter, int request, ref double lastMS)
        {
            if (done || teleDevice == null)
                return;
            double age = IXMETRA.Timer.AgeMS - lastMS;
            // A negative age means the timer moved back, and this resends instead of waiting for
            // it to catch up.
            if (age > RemoteGNSS.RequestInterval || age < 0)
            {
                teleDevice.SendTelegram(filter.Create(request));
                lastMS = IXMETRA.Timer.AgeMS;
            }
        }

        /// <summary>
        /// Without a device the telegram is dropped without an error.
        /// </summary>
        internal void Send(Telegram telegram)
        {
            if (teleDevice != null)
                teleDevice.SendTelegram(telegram);
        }

        #region IGNSSDeviceController

        public IOemSixModuleInformation Module { get { return module; } }
        IModuleInformation IGNSSDevice.Module { get { return module; } }
        public IWatchDog WatchDog { get { return watchDog; } }
        public IControl Control { get { return control; } }
        IControlViewer IGNSSDevice.Control { get { return control; } }
        public IPosition Position { get { return observation.Position; } }
        public IObservation Observation { get { return observation; } }

        #endregion

        /// <summary>
        /// Exceptions from decoding are traced here instead of reaching the code that raises the
        /// device's event.
        /// </summary>
        private void HandleTelegramReceived(Telegram telegram)
        {
            try
            {
                if (moduleFilter.Matches(telegram))
                {
                    // Only Data telegrams change the module; other module message types are
                    // ignored.
                    if ((ModuleMessageType)telegram.Head.three == ModuleMessageType.Data)
                    {
                        // If Read throws part way through, moduleInit stays false and Cycle keeps
                        // requesting.
                        module.Read(telegram.Reader);
                        moduleInit = true;
                        CheckInitialised();
                    }
                }
                else if (observationFilter.Matches(telegram))
                {
                    HandleObservationTelegram(telegram);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("GNSSDeviceProxy: " + e.Message);
            }
        }

        private void HandleObservationTelegram(Telegram telegram)
        {
            // Only a decoded Position sets observationInit, so almanac, ephemeris or measurement
            // telegrams alone do not stop the observation requests.
            switch ((RemoteObservationMessageType)telegram.Head.three)
            {
                case RemoteObservationMessageType.Position:
                    Position position = new Position();
                    // A body that fails to decode is dropped, and the last position stays in
                    // place.
                    if (position.Decode(telegram.Body))
                    {
                        observation.UpdatePosition(position);
                        observationInit = true;
                    }
                    break;
                case RemoteObservationMessageType.Almanac:
                    // The almanac is cast to IFlattenable to reach Decode; the changed notice goes
                    // out only when decoding succeeds.
                    if (((IFlattenable)observation.Almanac).Decode(telegram.Body))
                        observation.OnAlmanacChanged();
                    break;
                case RemoteObservationMessageType.GPSEphemeris:
                    if (observation.GPSEphemeris.Decode(telegram.Body))
                        observation.OnGPSEphemerisChanged();
                    break;
                case RemoteObservationMessageType.GlonassEphemeris:
                    if (observation.GlonassEphemeris.Decode(telegram.Body))
                        observation.OnGlonassEphemerisChanged();
                    break;
                case RemoteObservationMessageType.Meas:
                    // A null result means the measurement body could not be decoded, and it is
                    // skipped.
                    GNSSMeasSet meas = RemoteMeasSet.Decode(telegram.Body);
                    if (meas != null)
                        observation.UpdateMeas(meas.GPSSet, meas.GlonassSet, meas.GalileoSet, meas.BeidouSet, meas.QZSSSet);
                    break;
            }
        }

        /// <summary>
        /// Module details as last sent by the stub.
        /// </summary>
        private class RemoteModule : OemSixModuleInformation
        {
            public void Read(OrderedBinaryReader reader)
            {
                // Read in the stub's write order. Every value goes into a local first, so a read
                // that fails part way leaves the previous details untouched.
                int slot = reader.ReadInt32();
                string displayName = reader.ReadString();
                string serialNumber = reader.ReadString();
                string firmwareVersion = reader.ReadString();
                string bootloaderVersion = reader.ReadString();
                string decoderVersion = reader.ReadString();
                string model = reader.ReadString();
                // The valid models are sent as a count followed by that many strings.
                int count = reader.ReadInt32();
                List<string> validModels = new List<string>();
                for (int i = 0; i < count; i++)
                    validModels.Add(reader.ReadString());
                Slot = slot;
                Model = model;
                ValidModels = validModels;
                DisplayName = displayName;
                SerialNumber = serialNumber;
                FirmwareVersion = firmwareVersion;
                BootloaderVersion = bootloaderVersion;
                DecoderVersion = decoderVersion;
            }
        }

        /// <summary>
        /// The device's settings as last sent by the stub. A setting set here is sent to the
        /// device; its value here follows when the device reports it back.
        /// </summary>
        private class RemoteControl : IControl, IControlViewer, IObsControl
        {
            private GNSSDeviceProxy proxy;
            /// <summary>
            /// All four filters share RemoteGNSS.OneID; the second id tells settings, ports,
            /// observation requests and parser output apart.
            /// </summary>
            private TelegramFilter controlFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ControlID);
            private TelegramFilter portsFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.PortsID);
            private TelegramFilter obsControlFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ObsControlID);
            private TelegramFilter parserFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ParserID);
            /// <summary>
            /// Links each settings item to its wire form and change code; its order is the order of
            /// the values in InitData.
            /// </summary>
            private List<RemoteControlItem> items;
            private PortsConfig ports = new PortsConfig();
            private PPSParametersProxy pps = new PPSParametersProxy();
            private DeviceDirectProxy device = new DeviceDirectProxy();
            private TelegramDevice teleDevice;
            private bool controlInit;
            private bool portsInit;
            /// <summary>
            /// True while received port data is being applied, so the change handlers do not send
            /// that data straight back.
            /// </summary>
            private bool readingPorts;
            private double lastControlRequestMS = double.NegativeInfinity;
            private double lastPortsRequestMS = double.NegativeInfinity;

            private DataItem<Degree> pvtElevMask = new DataItem<Degree>();
            private DataItem<Degree> trackingElevMask = new DataItem<Degree>();
            private DataItem<double> dopMask = new DataItem<double>();
            private DataItem<int> snrMask = new DataItem<int>();
            private DataItem<int> precision = new DataItem<int>();
            private DataItem<string> accessCode = new DataItem<string>(string.Empty);
            private DataItem<PPPSolutionType> pppType = new DataItem<PPPSolutionType>();
            private DataItem<string> pvtMode = new DataItem<string>(string.Empty);
            private DataItem<Degree> psrElevMask = new DataItem<Degree>();
            private DataItem<Degree> pppElevMask = new DataItem<Degree>();
            private DataItem<uint> dqi = new DataItem<uint>();
            private DataItem<string> sbasMode = new DataItem<string>(string.Empty);
            private DataItem<string> nmeaMsg = new DataItem<string>(string.Empty);
            private DataItem<Degree> headOffset = new DataItem<Degree>();
            private DataItem<string> rtkEnabled = new DataItem<string>(string.Empty);
            private DataItem<string> com4BaudRate = new DataItem<string>(string.Empty);
            private DataItem<string> com1BaudRate = new DataItem<string>(string.Empty);
            private DataItem<string> com2BaudRate = new DataItem<string>(string.Empty);
            private DataItem<string> com2DataInOut = new DataItem<string>(string.Empty);
            private DataItem<string> rtcmV2Compatibility = new DataItem<string>(string.Empty);

            public RemoteControl(GNSSDeviceProxy proxy)
            {
                this.proxy = proxy;
                items = RemoteControlItem.ListOf(this);
                foreach (RemoteControlItem item in items)
                    item.AddChangedFromOutside(HandleChangedFromOutside);
                ports.ConfigChanged += HandlePortConfigChanged;
                ports.CurrentChanged += HandleCurrentPortChanged;
            }

            public bool IsInitialised { get { return controlInit; } }

            public void SetTelegramDevice(TelegramDevice value)
            {
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                // A new device must send InitData and port data again before they count as known.
                controlInit = false;
                portsInit = false;
                pps.TelegramDevice = value;
                device.TelegramDevice = value;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
            }

            public void Cycle(object sender, EventArgs args)
            {
                pps.Cycle(sender, args);
                device.Cycle();
                // InitRequest and port requests repeat on the proxy's interval until the matching
                // data has arrived.
                proxy.RequestUntil(controlInit, controlFilter, (int)ControlMessageType.InitRequest, ref lastControlRequestMS);
                proxy.RequestUntil(portsInit, portsFilter, (int)PortsMessageType.Request, ref lastPortsRequestMS);
            }

            private void HandleTelegramReceived(Telegram telegram)
            {
                try
                {
                    if (controlFilter.Matches(telegram))
                        HandleControlTelegram(telegram);
                    else if (portsFilter.Matches(telegram))
                    {
                        if ((PortsMessageType)telegram.Head.three == PortsMessageType.InitData)
                        {
                            readingPorts = true;
                            // portsInit takes the result of Read, so a failed read keeps the
                            // requests going; the finally block clears readingPorts even if Read
                            // throws.
                            try { portsInit = ports.Read(telegram.Reader); }
                            finally { readingPorts = false; }
                        }
                    }
                    else if (parserFilter.Matches(telegram))
                    {
                        if ((RemoteParserMessageType)telegram.Head.three == RemoteParserMessageType.DataBlock)
                        {
                            // Built empty and filled by Decode; only a block that decodes is
                            // passed to ParserOutput subscribers.
                            ParserBlock block = new ParserBlock(string.Empty);
                            if (block.Decode(telegram.Body))
                            {
                                ParserBlockHandler handler = ParserOutput;
                                if (handler != null)
                                    handler(block);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("GNSSDeviceProxy: " + e.Message);
                }
            }

            private void HandleControlTelegram(Telegram telegram)
            {
                ControlMessageType type = (ControlMessageType)telegram.Head.three;
                OrderedBinaryReader reader = telegram.Reader;
                // InitData carries every item in list order. The first failed read returns without
                // setting controlInit, so Cycle keeps requesting, though items read before it keep
                // their new values.
                if (type == ControlMessageType.InitData)
                {
                    foreach (RemoteControlItem item in items)
                        if (!item.Flat.ReadFrom(reader))
                            return;
                    controlInit = true;
                    proxy.CheckInitialised();
                    return;
                }
                // Any other type updates the single item whose code equals it; items without a
                // code never match, and unmatched types are ignored.
                foreach (RemoteControlItem item in items)
                {
                    if (item.Code == type)
                    {
                        item.Flat.ReadFrom(reader);
                        return;
                    }
                }
            }

            /// <summary>
            /// A setting set here goes to the device under its change code; settings without one
            /// are not carried to the device.
            /// </summary>
            private void HandleChangedFromOutside(object sender, EventArgs args)
            {
                foreach (RemoteControlItem item in items)
                {
                    // The item is found by the identity of the object that raised the change, not
                    // by its value.
                    if (!ReferenceEquals(item.Flat, sender) || item.Code == null)
                        continue;
                    Telegram telegram = controlFilter.Create((int)item.Code.Value);
                    OrderedBinaryWriter writer = telegram.Writer;
                    item.Flat.WriteTo(writer);
                    // The writer is closed before sending, as in every other send in this class.
                    writer.Close();
                    proxy.Send(telegram);
                    return;
                }
            }

            private void HandlePortConfigChanged(object sender, EventArgs args)
            {
                IPortConfig config = sender as IPortConfig;
                // Skipped while received ports are being applied, and for senders that are not an
                // IPortConfig.
                if (readingPorts || config == null)
                    return;
                Telegram telegram = portsFilter.Create((int)PortsMessageType.PortUpdate);
                OrderedBinaryWriter writer = telegram.Writer;
                PortConfig.Write(writer, config);
                writer.Close();
                proxy.Send(telegram);
            }

            private void HandleCurrentPortChanged(object sender, EventArgs args)
            {
                // With no current port there is nothing to send.
                if (readingPorts || ports.Current == null)
                    return;
                Telegram telegram = portsFilter.Create((int)PortsMessageType.CurrentPort);
                OrderedBinaryWriter writer = telegram.Writer;
                // Only the port's Ident is sent.
                writer.Write(ports.Current.Ident);
                writer.Close();
                proxy.Send(telegram);
            }

            #region IObsControl

            public void InitForQC()
            {
            }

            public void RequestAlmanac()
            {
                // The request has no body; the type alone names it.
                proxy.Send(obsControlFilter.Create((int)ObsControlMessageType.RequestAlm));
            }

            public void RequestEphemerides()
            {
                proxy.Send(obsControlFilter.Create((int)ObsControlMessageType.RequestEphemerides));
            }

            public void RequestGPSEphemeris(PRN prn)
            {
                Telegram telegram = obsControlFilter.Create((int)ObsControlMessageType.RequestGPSEphem);
                OrderedBinaryWriter writer = telegram.Writer;
                // The PRN value is the whole body.
                writer.Write(prn.Value);
                writer.Close();
                proxy.Send(telegram);
            }

            public void RequestGlonassEphemeris(Slot slot)
            {
                Telegram telegram = obsControlFilter.Create((int)ObsControlMessageType.RequestGlonassEphem);
                OrderedBinaryWriter writer = telegram.Writer;
                // The slot value is the whole body.
                writer.Write(slot.Value);
                writer.Close();
                proxy.Send(telegram);
            }

            #endregion

            #region IControl

            /// <summary>
            /// Raised for each DataBlock telegram that decodes.
            /// </summary>
            public event ParserBlockHandler ParserOutput;

            /// <summary>
            /// IControl hands out the writable settings. IControlViewer below returns the same
            /// objects as read-only views, so both see the same values.
            /// </summary>
            public IDataItemConfig<Degree> PvtElevMask { get { return pvtElevMask; } }
            public IDataItemConfig<Degree> TrackingElevMask { get { return trackingElevMask; } }
            public IDataItemConfig<double> DOPMask { get { return dopMask; } }
            public IDataItemConfig<int> SNRMask { get { return snrMask; } }
            public IDataItemConfig<int> Precision { get { return precision; } }
            public IDeviceDirect Device { get { return device; } }
            public IPortsConfig Port { get { return ports; } }
            public IPPSParametersConfig PPS { get { return pps; } }
            public IDataItemConfig<string> AccessCode { get { return accessCode; } }
            public IObsControl ObsControl { get { return this; } }
            public IDataItemConfig<string> PVTMode { get { return pvtMode; } }
            public IDataItemConfig<string> COM4BaudRate { get { return com4BaudRate; } }
            public IDataItemConfig<PPPSolutionType> PPPType { get { return pppType; } }
            public IDataItemConfig<string> RTKEnabled { get { return rtkEnabled; } }
            public IDataItemConfig<Degree> PSRElevMask { get { return psrElevMask; } }
            public IDataItemConfig<Degree> PPPElevMask { get { return pppElevMask; } }
            public IDataItemConfig<uint> DQI { get { return dqi; } }
            public IDataItemConfig<string> SBASMode { get { return sbasMode; } }
            public IDataItemConfig<string> COM1BaudRate { get { return com1BaudRate; } }
            public IDataItemConfig<string> COM2BaudRate { get { return com2BaudRate; } }
            public IDataItemConfig<string> Com2DataInOut { get { return com2DataInOut; } }
            public IDataItemConfig<string> RTCMv2Compatibility { get { return rtcmV2Compatibility; } }
            public IDataItemConfig<string> NmeaMsg { get { return nmeaMsg; } }
            public IDataItemConfig<Degree> HeadOffset { get { return headOffset; } }

            #endregion

            #region IControlViewer

            /// <summary>
            /// Explicit implementations return the same fields as the IControl members above, typed
            /// for reading only.
            /// </summary>
            IDataItem<Degree> IControlViewer.PvtElevMask { get { return pvtElevMask; } }
            IDataItem<Degree> IControlViewer.TrackingElevMask { get { return trackingElevMask; } }
            IDataItem<double> IControlViewer.DOPMask { get { return dopMask; } }
            IDataItem<int> IControlViewer.SNRMask { get { return snrMask; } }
            IDataItem<int> IControlViewer.Precision { get { return precision; } }
            IDeviceListener IControlViewer.Device { get { return device; } }
            IPorts IControlViewer.Port { get { return ports; } }
            IPPSParameters IControlViewer.PPS { get { return pps; } }
            IDataItem<string> IControlViewer.AccessCode { get { return accessCode; } }
            IDataItem<PPPSolutionType> IControlViewer.PPPType { get { return pppType; } }
            IDataItem<string> IControlViewer.PVTMode { get { return pvtMode; } }
            IDataItem<string> IControlViewer.RTKEnabled { get { return rtkEnabled; } }
            IDataItem<string> IControlViewer.COM4BaudRate { get { return com4BaudRate; } }
            IDataItem<Degree> IControlViewer.PSRElevMask { get { return psrElevMask; } }
            IDataItem<Degree> IControlViewer.PPPElevMask { get { return pppElevMask; } }
            IDataItem<uint> IControlViewer.DQI { get { return dqi; } }
            IDataItem<string> IControlViewer.SBASMode { get { return sbasMode; } }
            IDataItem<string> IControlViewer.COM1BaudRate { get { return com1BaudRate; } }
            IDataItem<string> IControlViewer.COM2BaudRate { get { return com2BaudRate; } }
            IDataItem<string> IControlViewer.Com2DataInOut { get { return com2DataInOut; } }
            IDataItem<string> IControlViewer.RTCMv2Compatibility { get { return rtcmV2Compatibility; } }
            IDataItem<string> IControlViewer.NmeaMsg { get { return nmeaMsg; } }
            IDataItem<Degree> IControlViewer.HeadOffset { get { return headOffset; } }

            #endregion
        }
    }
}
