/*
 * Wires a receiver-specific decoder and controller to three nodes: a bytes I/O node, a message I/O
 * node and an info output node. The constructor picks the Ashtech, Septentrio or generic GNSS pair
 * from settings.GPSType. Outgoing commands from controllers, and messages raised on the message
 * node, are encoded to bytes and sent on the bytes node, and the MessageSent callback is notified.
 * Decoded receiver messages enter through OnDecodeMessage and are forwarded on the message node.
 * Non-queries are also decoded into info objects, which the controller sees before they go out on
 * the info node. Controllers derive from GPSRxController, whose send methods call back into the
 * owning component.
 */
using System;
using System.Text;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.AppDefn;
using Lorlerix.API;
using GNSSDevice = Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;
using Lorlerix.Work.Ashtech;
using Lorlerix.Work.GNSS;
using Lorlerix.Work.Septentrio;

namespace Lorlerix.Work
{
    public abstract class GPSRxController
    {
        /// <summary>
        /// Every send method below forwards to this component, so it must be supplied by the
        /// constructor.
        /// </summary>
        private GPSComponent controller = null;

        /// <summary>
        /// These are plain delegate fields exposed through get/set properties rather than events,
        /// so "x.NumberSVChanged += h" reads the delegate, combines it with h and writes the result
        /// back.
        /// </summary>
        private EventHandler numberSVChanged;
        private EventHandler serialNumberChanged;
        private EventHandler firmwareVersionChanged;

        private bool trackSVs;
        private Int32 nmrSV;
        private String serialNumber;
        private String firmwareVersion;

        public GPSRxController(GPSComponent parent)
        {
            controller = parent;
            this.nmrSV = 0;
            // Starting false means the first "TrackSVs = true" is a real change, so it reaches
            // EnableSVTracking.
            this.trackSVs = false;
        }

        /// <summary>
        /// This is non-virtual and delegates to DerivedCycle, which subclasses override.
        /// GPSComponent.Cycle calls it after the decoder's Cycle.
        /// </summary>
        public void Cycle()
        {
            this.DerivedCycle();
        }

        public virtual void OnOpen()
        { }  // Do anything when open happens

        public virtual void Initialise()
        { } // Do something the very first time...

        public virtual void DerivedCycle()
        { }   // Like a cycle method...in derived classes only

        public virtual void SetupForQC()
        {
        }

        // Override if you want info objects to be offered to the controller
        public virtual void OnGPSInfo(GPSInfo info)
        { }

        // Common things all receivers do
        public abstract void EnableSVTracking();
        public abstract void DisableSVTracking();
        public abstract void RequestEphemeris();
        public abstract void RequestAlmanac();
        public abstract void SetRTCMAgeLimit(Int32 value);
        public abstract void SetElevMask(Int32 mask, Int32 zenith);
        public abstract void SetSNRMask(Int32 mask);
        public abstract void SetHDOP(Int32 dop);
        public abstract void SetPDOP(Int32 dop);

        public virtual void SetNMEA(String nmea, Boolean enabled)
        { }

        public virtual Boolean GetNMEA(String nmea)
        {
            return false;
        }

        /// <summary>
        /// In the base class this forwards unchanged, and GPSComponent encodes the message with
        /// msg.Encode before sending the bytes.
        /// </summary>
        public virtual void SendMessage(GPSMessage msg, String desc, Int32 ident)
        {
            controller.SendMessage(msg, desc, ident);
        }

        public virtual void SendAscii(String ascii, String desc, Int32 ident)
        {
            controller.SendAscii(ascii, desc, ident);
        }

        public virtual void SendBytes(Bytes bytes, String desc, Int32 ident)
        {
            controller.SendBytes(bytes, desc, ident);
        }

        /// <summary>
        /// Unlike SendBytes, this reaches GPSComponent.SendBytesDirect, which sends on the node
        /// without raising MessageSent.
        /// </summary>
        public void SendBytesDirect(Bytes bytes)
        {
            controller.SendBytesDirect(bytes);
        }

        public void SendInfoOut(GPSInfo info)
        {
            controller.SendInfoOut(info);
        }


        public Int32 NumberSV
        {
            get { return this.nmrSV; }
            set 
            {
                // Every assignment raises the handler, even when the value is unchanged. The
                // delegate is copied to a local first so the null check and the Invoke use the
                // same instance.
                this.nmrSV = value;
                EventHandler h = this.numberSVChanged;
                if (h != null)
                    h.Invoke(this, new ValueArgs<Int32>(value));
            }
        }

        public String SerialNumber
        {
            get { return this.serialNumber; }
            set
            {
                // Raises serialNumberChanged with the new value wrapped in ValueArgs<String>.
                this.serialNumber = value;
                EventHandler h = this.serialNumberChanged;
                if (h != null)
                    h.Invoke(this, new ValueArgs<String>(this.serialNumber));
            }
        }

        public String FirmwareVersion
        {
            get { return this.firmwareVersion; }
            set
            {
                this.firmwareVersion = value;
                EventHandler h = this.firmwareVersionChanged;
                if (h != null)
                    h.Invoke(this, new ValueArgs<String>(this.firmwareVersion));
            }
        }

        public EventHandler NumberSVChanged
        {
            get { return this.numberSVChanged; }
            set { this.numberSVChanged = value; }
        }

        public EventHandler SerialNumberChanged
        {
            get { return this.serialNumberChanged; }
            set { this.serialNumberChanged = value; }
        }

        public EventHandler FirmwareVersionChanged
        {
            get { return this.firmwareVersionChanged; }
            set { this.firmwareVersionChanged = value; }
        }

        public Boolean TrackSVs
        {
            get { return this.trackSVs; }
            set
            {
                // Returns early on an unchanged value, so setting true twice calls
                // EnableSVTracking only once.
                if (this.trackSVs == value)
                    return;

                this.trackSVs = value;
                this.SVTrackingChanged();
            }
        }

        /// <summary>
        /// Because this is public and skips the change check, it can be called to resend the
        /// current tracking state.
        /// </summary>
        public void SVTrackingChanged()
        {
            if (this.trackSVs)
            {
                this.EnableSVTracking();
            }
            else
            {
                this.DisableSVTracking();
            } 
        }
    }

    public partial class GPSComponent : Component
    {
        /// <summary>
        /// Both are set once in the constructor, and every forwarding method below relies on them.
        /// </summary>
        private GPSRxDecoder decoder = null;
        private GPSRxController controller = null;

        /// <summary>
        /// The callback receives the caller's description, the local time of sending and the bytes
        /// that were sent.
        /// </summary>
        public delegate void StdMessageHandler(String desc, DateTime stamp, Bytes content);
        private StdMessageHandler msgSentEvt;

        // These are the external links to the outside world.
        private Node<Bytes> bytesIO;
        private Node<GPSMessage> messageIO;
        private Node<GPSInfo> infoOut;

        // The component that maintains the GPS receiver -
        // it decodes messages that can then be understood by other
        // objects and components and establishes a configured GPS receiver
        // 
        // It also provides for encoding message objects to
        // bytes that can be sent to the device.

        public GPSComponent(IGPSSettings settings, Int32 threadID)
            : base(threadID)
        {
            // Stays false unless every step succeeds. If any step throws, the finally block
            // disposes the half-built component and the exception still propagates, because there
            // is no catch.
            Boolean ok = false;
            try
            {
                this.bytesIO = this.AddIONode<Bytes>();
                this.bytesIO.Internal += this.OnNodeBytesIn;
                this.messageIO = this.AddIONode<GPSMessage>();
                // Messages raised on this node's Internal event reach OnNodeMessageIn, which
                // encodes them and sends them to the receiver.
                this.messageIO.Internal += this.OnNodeMessageIn;
                this.infoOut = this.AddOutputNode<GPSInfo>();

                // Because of ToUpper, "Ashtech" and "ashtech" both match; any other value,
                // including an unrecognised one, falls through to the GNSS default.
                if (settings.GPSType.ToUpper() == "ASHTECH")
                {
                    this.decoder = new Ashtech.Decoder();
                    this.controller = new Ashtech.Controller(this);
                }
                else if (settings.GPSType.ToUpper() == "ASTERX")
                {
                    this.decoder = new Septentrio.Decoder();
                    this.controller = new Septentrio.Controller(this);
                }
                else // Default - GNSS works well with all standard messages
                {
                    GNSSDecoder d = new GNSSDecoder();
                    this.decoder = d;
                    // The GNSS controller receives the same decoder instance that this component
                    // cycles.
                    this.controller = new GNSSController(this, d);
                }

                // Set controller needs
                this.controller.NumberSVChanged += this.UpdateNumberSV;
                // The NumberSV handler is subscribed first. Since trackSVs starts false, this
                // assignment calls the chosen controller's EnableSVTracking once.
                this.controller.TrackSVs = true;

                // Start them up
                this.decoder.Initialise();
                // Initialisation runs decoder first, then controller; ok is set only after both
                // return.
                this.controller.Initialise();
                ok = true;
            }
            finally
            {
                if (!ok)
                    this.Dispose(true);
            }
        }

        public Node<Bytes> BytesIO
        {
            get { return this.bytesIO; }
        }

        public Node<GPSMessage> MessageIO
        {
            get { return this.messageIO; }
        }

        public Node<GPSInfo> InfoOut
        {
            get { return this.infoOut; }
        }

        public override void Cycle()
        {
            // The decoder is cycled before the controller in each pass.
            this.decoder.Cycle();
            this.controller.Cycle();
        }

        public GPSRxDecoder Decoder
        {
            get { return this.decoder; }
        }

        public void ControllerOpen(Boolean isOpen)
        {
            // Only an open is acted on; false is ignored.
            if (isOpen)
            {
                controller.OnOpen();
            }
        }

        public void OnDecodeMessage(GPSMessage message)
        {
            // The raw message is always forwarded first, even when decoding yields nothing.
            this.messageIO.Send(message);

            // Keep an eye open for interesting stuff
            // RxController can see all info messages first

            if (!message.IsQuery)
            {
                // With the Ashtech decoder this is null for any type other than SAL, ALM, MSB, PBN
                // or MCA, or when SetFrom fails. In that case nothing reaches the controller or
                // the info node.
                GPSInfo info = this.decoder.DecodeMessage(message);
                if (info != null)
                {
                    // The controller sees the info before it is sent out.
                    this.controller.OnGPSInfo(info);
                    this.SendInfoOut(info);
                }
            }
        }

        public void RequestEphemeris()
        {
            // This and the setters below pass straight through to the receiver-specific
            // controller.
            this.controller.RequestEphemeris();
        }

        public void RequestAlmanac()
        {
            this.controller.RequestAlmanac();
        }

        public void SetRTCMAgeLimit(Int32 value)
        {
            this.controller.SetRTCMAgeLimit(value);
        }

        public void SetElevMask(Int32 mask, Int32 zenith)
        {
            this.controller.SetElevMask(mask, zenith);
        }

        public void SetSNRMask(Int32 mask)
        {
            this.controller.SetSNRMask(mask);
        }

        public void SetHDOP(Int32 dop)
        {
            this.controller.SetHDOP(dop);
        }

        public void SetPDOP(Int32 dop)
        {
            this.controller.SetPDOP(dop);
        }

        public void SetNMEA(String nmea, Boolean enabled)
        {
            this.controller.SetNMEA(nmea, enabled);
        }

        public Boolean GetNMEA(String nmea)
        {
            return this.controller.GetNMEA(nmea);
        }

        public void SendMessage(GPSMessage msg, String desc, Int32 ident)
        {
            // An Ashtech query such as "SNV" encodes to "$PASHQ,SNV\r\n" before being sent.
            this.SendBytes(msg.Encode(), desc, ident);
        }

        // Match message format
        public void SendAscii(String ascii, String desc, Int32 ident)
        {
            // Wrapping the string in Bytes lets text commands take the same path and notification
            // as encoded messages.
            Bytes bytes = new Bytes();
            bytes.Add(ascii);
            this.SendBytes(bytes, desc, ident);
        }

        public void SendBytes(Bytes bytes, String desc, Int32 ident)
        {
            this.bytesIO.Send(bytes);
            StdMessageHandler h = this.msgSentEvt;
            if (h != null)
            {
                // The stamp is taken after the bytes were handed to the node.
                DateTime when = DateTime.Now;
                h(desc, when, bytes);
            }
        }

        public void SendDirectToControl(Bytes bytes, String desc, Int32 ident)
        {
           // This routes through the controller's SendBytes, which by default calls back into this
           // component's SendBytes, but a controller override can change the route.
           this.controller.SendBytes(bytes, desc, ident);
        }

        public void SendBytesDirect(Bytes bytes)
        {
          // This sends without raising MessageSent.
          this.bytesIO.Send(bytes);
        }

        public StdMessageHandler MessageSent
        {
            get { return this.msgSentEvt; }
            set { this.msgSentEvt = value; }
        }

        public void UpdateFirmwareVersion(String value)
        {
        }

        public void UpdateFirmwareVersion(Object sender, EventArgs args)
        {
            // Any args that are not ValueArgs<String> are ignored.
            ValueArgs<String> a = args as ValueArgs<String>;
            if (a != null)
                this.UpdateFirmwareVersion(a.Value);
        }

        public void UpdateSerialNumber(String value)
        {
        }

        public void UpdateSerialNumber(Object sender, EventArgs args)
        {
            ValueArgs<String> a = args as ValueArgs<String>;
            if (a != null)
                this.UpdateSerialNumber(a.Value);
        }

        public void UpdateNumberSV(Int32 value)
        {
        }

        public void UpdateNumberSV(Object sender, EventArgs args)
        {
            // This is the handler subscribed to NumberSVChanged in the constructor; args of any
            // other type are ignored.
            ValueArgs<Int32> a = args as ValueArgs<Int32>;
            if (a != null)
                this.UpdateNumberSV(a.Value);
        }

        public void SendInfoOut(GPSInfo info)
        {
            this.infoOut.Send(info);
        }

        public IObservation Observation
        {
            get
            {
                // Any controller that is not a GNSSController yields null.
                GNSSController c = this.controller as GNSSController;
                return (c == null) ? null : c.Observation;
            }
        }

        public IDeviceDirect Device
        {
            get
            {
                GNSSController c = this.controller as GNSSController;
                return (c == null) ? null : c.Device;
            }
        }

        public IDataItem<GNSSDevice.PPPSolutionType> PPPType
        {
            get
            {
                GNSSController c = this.controller as GNSSController;
                // Without a GNSS controller, each call returns a fresh NONE item, so changes made
                // to it are not kept.
                return (c == null) ? new DataItem<GNSSDevice.PPPSolutionType>(GNSSDevice.PPPSolutionType.NONE) : c.PPPType;
            }
        }

        public IDataItem<Degree> SVMask
        {
            get
            {
                GNSSController c = this.controller as GNSSController;
                // Likewise, each call returns a new Degree.Zero item when the controller is not a
                // GNSSController.
                return (c == null) ? new DataItem<Degree>(Degree.Zero) : c.SVMask;
            }
        }

        private void OnNodeMessageIn(GPSMessage message)
        {
            // Messages arriving from the node are encoded and sent with an empty description and
            // ident 0.
            this.SendMessage(message, String.Empty, 0);
        }
    }
}
