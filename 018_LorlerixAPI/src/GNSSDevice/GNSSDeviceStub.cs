/*
 * Bridges a local GNSS device controller and a telegram link. Incoming telegrams are sorted by
 * header into control, ports, observation-control, module and observation traffic, and are applied
 * to the device or answered. Device events become outgoing telegrams. TelegramDevice and GNSS can
 * be set in either order and replaced later; each setter unhooks the old object before hooking the
 * new one. Nothing is received while no device is set, and Send drops telegrams while no link is
 * set. The settings list built in Attach is the shared state: it routes incoming change codes to
 * settings and finds the setting behind each change event.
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
    /// Serves a GNSS device object over a telegram device, for a GNSSDeviceProxy at the other
    /// end: module details, control settings, ports, PPS parameters, parser output, observation
    /// requests, positions, measurements, almanac and ephemerides. Settings changed by the proxy are set on the
    /// device as if by a user.
    /// </summary>
    public class GNSSDeviceStub
    {
        /// <summary>
        /// Link to the proxy; while it is null, Send silently drops every outgoing telegram.
        /// </summary>
        private TelegramDevice teleDevice;
        private IGNSSDeviceController gnss;
        /// <summary>
        /// Rebuilt by Attach and emptied by Detach. It stays empty when the device has no control,
        /// and then control telegrams match no setting.
        /// </summary>
        private List<RemoteControlItem> controlItems = new List<RemoteControlItem>();
        /// <summary>
        /// The helper stubs follow the same link and take the device's PPS parameters and direct
        /// device. Their telegrams are not dispatched here.
        /// </summary>
        private PPSParametersStub ppsStub = new PPSParametersStub();
        private DeviceDirectStub directStub = new DeviceDirectStub();

        /// <summary>
        /// Each filter pairs the shared first header part with one subject. The same filter matches
        /// incoming telegrams and creates outgoing ones, so a reply carries its request's subject.
        /// </summary>
        private TelegramFilter controlFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ControlID);
        private TelegramFilter portsFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.PortsID);
        private TelegramFilter obsControlFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ObsControlID);
        private TelegramFilter parserFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ParserID);
        private TelegramFilter moduleFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ModuleID);
        private TelegramFilter observationFilter = new TelegramFilter(RemoteGNSS.OneID, RemoteGNSS.ObservationID);

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set
            {
                // Returning on the same value keeps HandleTelegramReceived from being subscribed
                // twice to one link.
                if (teleDevice == value)
                    return;
                if (teleDevice != null)
                    teleDevice.TelegramReceived -= HandleTelegramReceived;
                teleDevice = value;
                // The helper stubs follow the link, including a change to null.
                ppsStub.TelegramDevice = value;
                directStub.TelegramDevice = value;
                if (teleDevice != null)
                    teleDevice.TelegramReceived += HandleTelegramReceived;
            }
        }

        /// <summary>
        /// The device served.
        /// </summary>
        public IGNSSDeviceController GNSS
        {
            get { return gnss; }
            set
            {
                if (gnss == value)
                    return;
                // Detach runs before gnss is replaced, so it unhooks from the old device's
                // objects.
                if (gnss != null)
                    Detach();
                gnss = value;
                if (gnss != null)
                    Attach();
            }
        }

        /// <summary>
        /// The EventHandler shape lets this be hooked straight to a timer tick; the direct-access
        /// stub only advances when it is called.
        /// </summary>
        public void Cycle(object sender, EventArgs args)
        {
            directStub.Cycle();
        }

        private void Attach()
        {
            IControl control = gnss.Control;
            if (control != null)
            {
                // The list order is the order SendControlInit writes the settings in, so both ends
                // must build it identically.
                controlItems = RemoteControlItem.ListOf(control);
                foreach (RemoteControlItem item in controlItems)
                    item.AddValueChanged(HandleControlValueChanged);
                control.ParserOutput += HandleParserOutput;
                // With no ports config, port changes are not relayed and HandlePortsTelegram
                // ignores port telegrams.
                if (control.Port != null)
                    control.Port.CurrentChanged += HandlePortsChanged;
                ppsStub.PPSParameters = control.PPS;
                directStub.Device = control.Device;
            }
            // Module and observation events are hooked even when the device has no control.
            IModuleInformation module = gnss.Module;
            if (module != null)
            {
                module.DisplayNameChanged += SendModule;
                module.SerialNumberChanged += SendModule;
                module.FirmwareVersionChanged += SendModule;
                module.BootloaderVersionChanged += SendModule;
                module.DecoderVersionChanged += SendModule;
            }
            IObservation observation = gnss.Observation;
            if (observation != null)
            {
                observation.PositionReceived += SendPosition;
                observation.MeasChanged += SendMeas;
                observation.AlmanacChanged += HandleAlmanacChanged;
                observation.GPSEphemerisChanged += HandleGPSEphemerisChanged;
                observation.GlonassEphemerisChanged += HandleGlonassEphemerisChanged;
            }
        }

        /// <summary>
        /// Mirrors Attach and reads Control, Module and Observation again from the device still in
        /// gnss.
        /// </summary>
        private void Detach()
        {
            foreach (RemoteControlItem item in controlItems)
                item.RemoveValueChanged(HandleControlValueChanged);
            // A fresh empty list means control telegrams arriving after detaching match no
            // setting.
            controlItems = new List<RemoteControlItem>();
            IControl control = gnss.Control;
            if (control != null)
            {
                control.ParserOutput -= HandleParserOutput;
                if (control.Port != null)
                    control.Port.CurrentChanged -= HandlePortsChanged;
            }
            ppsStub.PPSParameters = null;
            directStub.Device = null;
            IModuleInformation module = gnss.Module;
            if (module != null)
            {
                module.DisplayNameChanged -= SendModule;
                module.SerialNumberChanged -= SendModule;
                module.FirmwareVersionChanged -= SendModule;
                module.BootloaderVersionChanged -= SendModule;
                module.DecoderVersionChanged -= SendModule;
            }
            IObservation observation = gnss.Observation;
            if (observation != null)
            {
                observation.PositionReceived -= SendPosition;
                observation.MeasChanged -= SendMeas;
                observation.AlmanacChanged -= HandleAlmanacChanged;
                observation.GPSEphemerisChanged -= HandleGPSEphemerisChanged;
                observation.GlonassEphemerisChanged -= HandleGlonassEphemerisChanged;
            }
        }

        private void Send(Telegram telegram)
        {
            if (teleDevice != null)
                teleDevice.SendTelegram(telegram);
        }

        #region Receiving

        /// <summary>
        /// Only the first matching filter is handled, and telegrams matching none are ignored. Any
        /// exception is traced and swallowed, so a malformed body never escapes into the link's
        /// event.
        /// </summary>
        private void HandleTelegramReceived(Telegram telegram)
        {
            if (gnss == null)
                return;
            try
            {
                if (controlFilter.Matches(telegram))
                    HandleControlTelegram(telegram);
                else if (portsFilter.Matches(telegram))
                    HandlePortsTelegram(telegram);
                else if (obsControlFilter.Matches(telegram))
                    HandleObsControlTelegram(telegram);
                else if (moduleFilter.Matches(telegram))
                {
                    // For module and observation telegrams, only a Request is answered; every
                    // other type is ignored.
                    if ((ModuleMessageType)telegram.Head.three == ModuleMessageType.Request)
                        SendModule();
                }
                else if (observationFilter.Matches(telegram))
                {
                    if ((RemoteObservationMessageType)telegram.Head.three == RemoteObservationMessageType.Request)
                        SendObservation();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("GNSSDeviceStub: " + e.Message);
            }
        }

        private void HandleControlTelegram(Telegram telegram)
        {
            ControlMessageType type = (ControlMessageType)telegram.Head.three;
            // An InitRequest is answered with every setting in one InitData telegram.
            if (type == ControlMessageType.InitRequest)
            {
                SendControlInit();
                return;
            }
            // Linear search by change code; items with a null Code never match. The bool from
            // SetFromOutside, false when no value could be read, is not used here.
            foreach (RemoteControlItem item in controlItems)
            {
                if (item.Code == type)
                {
                    item.SetFromOutside(telegram.Reader);
                    return;
                }
            }
        }

        private void HandlePortsTelegram(Telegram telegram)
        {
            IPortsConfig ports = gnss.Control.Port;
            if (ports == null)
                return;
            switch ((PortsMessageType)telegram.Head.three)
            {
                case PortsMessageType.Request:
                    SendPorts();
                    break;
                case PortsMessageType.PortUpdate:
                    // The whole configuration is sent back only when UpdateSingle reports true.
                    if (PortsConfig.UpdateSingle(telegram.Reader, ports))
                        SendPorts();
                    break;
                case PortsMessageType.CurrentPort:
                    // The body holds a port name; an unknown name leaves the current port
                    // unchanged.
                    IPort current = ports.Find(telegram.Reader.ReadString());
                    if (current != null)
                        ports.Current = current;
                    break;
            }
        }

        private void HandleObsControlTelegram(Telegram telegram)
        {
            IObsControl obsControl = gnss.Control.ObsControl;
            if (obsControl == null)
                return;
            switch ((ObsControlMessageType)telegram.Head.three)
            {
                // Requests are only passed on to the device. Their results come back through the
                // observation change events and go out through SendFlat.
                case ObsControlMessageType.RequestAlm:
                    obsControl.RequestAlmanac();
                    break;
                case ObsControlMessageType.RequestEphemerides:
                    obsControl.RequestEphemerides();
                    break;
                case ObsControlMessageType.RequestGPSEphem:
                    // The body is a single Int32 satellite number.
                    obsControl.RequestGPSEphemeris(new PRN(telegram.Reader.ReadInt32()));
                    break;
                case ObsControlMessageType.RequestGlonassEphem:
                    obsControl.RequestGlonassEphemeris(new Slot(telegram.Reader.ReadInt32()));
                    break;
            }
        }

        #endregion

        #region Sending

        /// <summary>
        /// Writes every setting in list order, including those without a change code; this is the
        /// only path by which those reach the proxy.
        /// </summary>
        private void SendControlInit()
        {
            Telegram telegram = controlFilter.Create((int)ControlMessageType.InitData);
            OrderedBinaryWriter writer = telegram.Writer;
            foreach (RemoteControlItem item in controlItems)
                item.Flat.WriteTo(writer);
            // The writer is closed to finish the body before the telegram is sent.
            writer.Close();
            Send(telegram);
        }

        /// <summary>
        /// A setting with its own change code goes alone; any other change sends the whole set.
        /// </summary>
        private void HandleControlValueChanged(object sender, EventArgs args)
        {
            // The setting behind the event is found by reference equality between the sender and
            // each item's flat form.
            foreach (RemoteControlItem item in controlItems)
            {
                if (!ReferenceEquals(item.Flat, sender))
                    continue;
                // For example, a change of RTKEnabled, which has no code, resends the whole
                // InitData set.
                if (item.Code == null)
                {
                    SendControlInit();
                    return;
                }
                // The change code doubles as the message type, so the proxy gets the same code it
                // uses to send that setting.
                Telegram telegram = controlFilter.Create((int)item.Code.Value);
                OrderedBinaryWriter writer = telegram.Writer;
                item.Flat.WriteTo(writer);
                writer.Close();
                Send(telegram);
                return;
            }
        }

        private void HandlePortsChanged(object sender, EventArgs args)
        {
            SendPorts();
        }

        private void SendPorts()
        {
            IPortsConfig ports = gnss.Control.Port;
            if (ports == null)
                return;
            Telegram telegram = portsFilter.Create((int)PortsMessageType.InitData);
            OrderedBinaryWriter writer = telegram.Writer;
            PortsConfig.Write(writer, ports);
            writer.Close();
            Send(telegram);
        }

        private void HandleParserOutput(ParserBlock block)
        {
            Telegram telegram = parserFilter.Create((int)RemoteParserMessageType.DataBlock);
            // Each parser block travels unchanged as the body of its own DataBlock telegram.
            telegram.SetBody(block);
            Send(telegram);
        }

        private void SendModule()
        {
            // Also runs as a module change handler, so it checks gnss itself, unlike the other
            // senders.
            IModuleInformation module = gnss == null ? null : gnss.Module;
            if (module == null)
                return;
            Telegram telegram = moduleFilter.Create((int)ModuleMessageType.Data);
            OrderedBinaryWriter writer = telegram.Writer;
            writer.Write(module.Slot);
            // Null strings are written as empty strings, so the reader always finds six strings
            // after the slot.
            writer.Write(module.DisplayName ?? "");
            writer.Write(module.SerialNumber ?? "");
            writer.Write(module.FirmwareVersion ?? "");
            writer.Write(module.BootloaderVersion ?? "");
            writer.Write(module.DecoderVersion ?? "");
            // Only OEM6 module information carries a model and valid models. Other modules send an
            // empty model and a count of 0.
            IOemSixModuleInformation oemSix = module as IOemSixModuleInformation;
            writer.Write(oemSix == null ? "" : oemSix.Model ?? "");
            List<string> validModels = oemSix == null || oemSix.ValidModels == null ? new List<string>() : oemSix.ValidModels;
            writer.Write(validModels.Count);
            foreach (string model in validModels)
                writer.Write(model ?? "");
            writer.Close();
            Send(telegram);
        }

        private void SendObservation()
        {
            // Answers an observation request with the current state. Each part that is null is
            // skipped, and for the SendFlat parts that includes a non-flattenable almanac.
            IObservation observation = gnss.Observation;
            if (observation == null)
                return;
            if (observation.Position != null)
                SendPosition(observation.Position);
            // An almanac that is not IFlattenable casts to null, so SendFlat sends nothing for it.
            SendFlat(RemoteObservationMessageType.Almanac, observation.Almanac as IFlattenable);
            SendFlat(RemoteObservationMessageType.GPSEphemeris, observation.GPSEphemeris);
            SendFlat(RemoteObservationMessageType.GlonassEphemeris, observation.GlonassEphemeris);
            if (observation.Meas != null)
                SendMeas(observation.Meas);
        }

        private void SendPosition(IPosition position)
        {
            SendFlat(RemoteObservationMessageType.Position, position);
        }

        private void SendMeas(IGNSSMeasSet meas)
        {
            Telegram telegram = observationFilter.Create((int)RemoteObservationMessageType.Meas);
            // The measurement epoch uses RemoteMeasSet's byte layout, not IFlattenable.
            telegram.SetBody(RemoteMeasSet.Encode(meas));
            Send(telegram);
        }

        private void HandleAlmanacChanged(object sender, EventArgs args)
        {
            // The change handlers ignore their arguments and send the device's current value.
            SendFlat(RemoteObservationMessageType.Almanac, gnss.Observation.Almanac as IFlattenable);
        }

        private void HandleGPSEphemerisChanged(object sender, EventArgs args)
        {
            SendFlat(RemoteObservationMessageType.GPSEphemeris, gnss.Observation.GPSEphemeris);
        }

        private void HandleGlonassEphemerisChanged(object sender, EventArgs args)
        {
            SendFlat(RemoteObservationMessageType.GlonassEphemeris, gnss.Observation.GlonassEphemeris);
        }

        private void SendFlat(RemoteObservationMessageType type, IFlattenable flat)
        {
            // Nothing is sent for a null value.
            if (flat == null)
                return;
            Telegram telegram = observationFilter.Create((int)type);
            telegram.SetBody(flat.Encode());
            Send(telegram);
        }

        #endregion
    }
}
