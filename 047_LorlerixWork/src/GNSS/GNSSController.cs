/*
 * Adapts a GNSS device proxy to the receiver-controller base, so the rest of the application can
 * drive it like any other GPS receiver. The constructor wires the proxy to a TelegramDevice whose
 * Device is a GNSSIO. Incoming blocks travel from decoder.AddBlock through BlockInput and GNSSIO
 * into the telegram layer and on to the proxy. Outgoing bytes travel from GNSSIO.SendBytes through
 * SendBytesOut to SendBytesDirect. The proxy's measurement, position, almanac and module events
 * come back to the handlers here, which update NumberSV, SerialNumber and FirmwareVersion and push
 * info objects out through SendInfoOut. The setting methods write straight into the proxy's
 * control items.
 */
using System;
using System.Diagnostics;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Work.GNSS
{
    public class GNSSController : GPSRxController
    {
        private GPSRxController parent;
        private GNSSDecoder decoder;
        private GNSSDeviceProxy gnss;
        private TelegramDevice teleDevice;
        private GNSSIO ioDevice;

        public GNSSController(GPSComponent parent, GNSSDecoder decoder)
            : base(parent)
        {
            // The decoder needs this back-reference before any block arrives, because its AddBlock
            // forwards to BlockInput on this controller.
            this.decoder = decoder;
            this.decoder.SetController(this);
            gnss = new GNSSDeviceProxy();
            IGPSMeasSet gps = gnss.Observation.Meas.GPS;
            // Initial satellite count: the CA entry count if HasCA, otherwise the L1 entry count
            // if HasL1, otherwise 0; MeasSetReceived applies the same rule to each new set.
            NumberSV = gps.HasCA ? gps.CA.Count : gps.HasL1 ? gps.L1.Count : 0;
            // Serial number and firmware version are copied once here and refreshed later only by
            // the two change handlers at the end of the class.
            SerialNumber = gnss.Module.SerialNumber;
            FirmwareVersion = gnss.Module.FirmwareVersion;
            gnss.Observation.MeasChanged += MeasSetReceived;
            gnss.Observation.PositionReceived += PositionReceived;
            gnss.Observation.AlmanacChanged += AlmanacUpdated;
            gnss.Module.SerialNumberChanged += HandleSerialNumberChanged;
            gnss.Module.FirmwareVersionChanged += HandleFirmwareVersionChanged;
            // GNSSIO receives this controller so its SendBytes can reach SendBytesOut; the
            // telegram device then wraps it and is handed to the proxy as its transport.
            ioDevice = new GNSSIO(this);
            teleDevice = new TelegramDevice();
            teleDevice.Device = ioDevice;
            gnss.TelegramDevice = teleDevice;
        }

        public override void RequestEphemeris()
        {
            gnss.Control.ObsControl.RequestGPSEphemeris(PRN.Null);
        }

        public override void RequestAlmanac()
        {
            gnss.Control.ObsControl.RequestAlmanac();
        }

        public override void SetRTCMAgeLimit(int value)
        {
        }

        public override void SetElevMask(int mask, int zenith)
        {
            // The whole-number mask is widened to double and then converted to Degree, so a mask
            // of 10 becomes 10.0.
            var a = (Degree) (double) mask;
            gnss.Control.PvtElevMask.Value = a;
        }

        public override void SetSNRMask(int mask)
        {
            gnss.Control.SNRMask.Value = mask;
        }

        public override void SetHDOP(int dop)
        {
            // SetHDOP and SetPDOP both write the same DOPMask item, so whichever of the two is
            // called later decides its value.
            gnss.Control.DOPMask.Value = dop;
        }

        public override void SetPDOP(int dop)
        {
            gnss.Control.DOPMask.Value = dop;
        }

        public override void SetNMEA(string nmea, bool enabled)
        {
            // Changes go to the stored port configuration found by the current port's Ident; if
            // there is no current port, no configuration or no message of that name, nothing
            // changes.
            IPortConfig pc = null;
            IPort port = gnss.Control.Port.Current;
            if (port != null)
            {
                pc = gnss.Control.Port.Find(port.Ident);
            }
            else
                return;
            if (pc != null)
            {
                IMessageSupportConfig msg = pc.Find(nmea);
                if (msg != null)
                    msg.IsEnabled = enabled;
            }
        }

        public override bool GetNMEA(string nmea)
        {
            // Reads the flag from the live current port rather than from its stored configuration;
            // returns false when there is no current port or it lacks the named message.
            IPort port = gnss.Control.Port.Current;
            if (port != null)
            {
                IMessageSupport msg = port.Find(nmea);
                if (msg != null)
                    return msg.IsEnabled;
            }
            return false;
        }

        public override void SetupForQC()
        {
            gnss.Control.ObsControl.InitForQC();
        }

        public override void OnGPSInfo(GPSInfo info)
        {
        }

        public override void EnableSVTracking()
        {
        }

        public override void DisableSVTracking()
        {
        }

        public IObservation Observation
        {
            get { return gnss.Observation; }
        }

        public IDeviceDirect Device
        {
            get { return gnss.Control.Device; }
        }

        public IDataItem<PPPSolutionType> PPPType
        {
            // The cast requires the proxy's control object to implement IControlViewer; otherwise
            // the getter throws InvalidCastException.
            get { return ((IControlViewer) gnss.Control).PPPType; }
        }

        public IDataItem<Degree> SVMask
        {
            get { return gnss.Control.PvtElevMask; }
        }

        //====================================================

        public void BlockInput(Bytes bytes)
        {
            // Entry point for raw receiver bytes passed in by GNSSDecoder.AddBlock; they go to the
            // IO device as one block.
            ioDevice.ReceiveBytesAsBlock(bytes);
        }

        // from ioDevice
        public void SendBytesOut(Bytes bytes)
        {
            // Called by GNSSIO.SendBytes for each chunk of bytes the proxy writes towards the
            // receiver.
            SendBytesDirect(bytes);
        }

        public void MeasSetReceived(IGNSSMeasSet gnssMeas)
        {
            IGPSMeasSet gps = gnssMeas.GPS;
            // Example: a set with HasCA and 8 CA entries gives NumberSV 8; a set with no CA but 6
            // L1 entries gives 6.
            int num = gps.HasCA ? gps.CA.Count : gps.HasL1 ? gps.L1.Count : 0;
            int nsv = num;
            NumberSV = nsv;
            string dispName = gnss.Module.DisplayName;
            // The info sent carries only the module's display name; the measurements themselves
            // stay readable through Observation.
            var item = new GPSRawInfo(dispName);
            SendInfoOut(item);
        }

        public void PositionReceived(IPosition position)
        {
            string dispName = gnss.Module.DisplayName;
            var item = new GPSPositionInfo(dispName);
            SendInfoOut(item);
        }

        public void AlmanacUpdated(Object sender, EventArgs args)
        {
            // Only a ValueArgs<AlmanacElement> carries the changed element; an argument of any
            // other type is ignored.
            var vargs = args as ValueArgs<AlmanacElement>;
            if (vargs == null)
                return;
            AlmanacElement element = vargs.Value;
            Debug.WriteLine("GNSS Almanac Update: " + element);
            // IsAll is tested first, so a whole-almanac change sends one info per GPS satellite
            // and one per GLONASS satellite, whatever the GPS or GLONASS flags say.
            if (element.IsAll)
            {
                string module = gnss.Module.DisplayName;
                foreach (IAlmanacGPSSV i in gnss.Observation.Almanac.SV)
                {
                    var info = new StandardGPSAlmanacSVInfo(module, i);
                    SendInfoOut(info);
                }
                foreach (IAlmanacGlonassSV i in gnss.Observation.Almanac.GloSV)
                {
                    var info = new StandardGlonassAlmanacSVInfo(module, i);
                    SendInfoOut(info);
                }
            }
            else if (element.IsGPS)
            {
                PRN prn = element.PRN;
                IAlmanacGPSSV alm = gnss.Observation.Almanac.FindGPSSV(prn);
                // If no almanac entry is stored for the element, nothing is sent.
                if (alm == null)
                    return;
                string module = gnss.Module.DisplayName;
                var info = new StandardGPSAlmanacSVInfo(module, alm);
                SendInfoOut(info);
            }
            else if (element.IsGlonass)
            {
                Slot slot = element.Slot;
                IAlmanacGlonassSV alm = gnss.Observation.Almanac.FindGloSV(slot);
                if (alm == null)
                    return;
                string module = gnss.Module.DisplayName;
                var info = new StandardGlonassAlmanacSVInfo(module, alm);
                SendInfoOut(info);
            }
        }

        public void HandleSerialNumberChanged()
        {
            SerialNumber = gnss.Module.SerialNumber;
        }

        public void HandleFirmwareVersionChanged()
        {
            FirmwareVersion = gnss.Module.FirmwareVersion;
        }
    }
}
