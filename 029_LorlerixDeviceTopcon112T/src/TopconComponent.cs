/*
 * Connects the receiver's byte stream to the decoder and keeps the latest receiver state for the
 * rest of the application. Incoming bytes arrive through the IO node callback. They are first
 * offered to the command queue for response matching, then fed one by one into the decoder. Each
 * completed message is raised through MessageReceived and, by its identifier or reply text,
 * updates satellite counts, DOP values, satellite lists or receiver settings before the matching
 * Topcon112T.Instance notification is called. Outgoing commands go through SendMessage, which
 * terminates text with CR LF and logs send failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using IXMETRA.AppDefn;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using System.Windows;
using IXMETRA.IO.NMEA;

namespace Lorlerix.Device.Topcon112T
{
    public class TopconComponent : Component, IDeviceDirect, IDeviceListener
    {
        /// <summary>
        /// Outcome of handling one byte: Details means a message updated stored state, and Other
        /// means a complete message or reply that no handler claimed.
        /// </summary>
        public enum RxReturn
        {
            Searching, Reading, Fail, Details,
            Other = 1000
        };

        Decoder decoder;
        Node<Bytes> bytesIO;
        Geog position = new Geog();
        private double hDOP = 0;
        private double pDOP = 0;
        private double vDOP = 0;
        //Number of visible satellites.
        private int numberSV = 0;
        /// <summary>
        /// Time of the last satellite index message that reported more than three satellites.
        /// </summary>
        private DateTime lastMessage;
        private double cog = 0;
        private List<GNSSStatus.SV> gpsList = new List<GNSSStatus.SV>();
        private List<GNSSStatus.SV> glonassList = new List<GNSSStatus.SV>();
        private SatIndex satIndex;

        private string firmwareVersion;
        private string serialNumber;
        private int elevationMask;
        private Polarity pol;
        bool pulseState;

        private GGAMessage.Builder ggaBuilder = new GGAMessage.Builder();
        private GGAMessage ggaMessage;
        private VTGMessage.Builder vtgBuilder = new VTGMessage.Builder();
        private VTGMessage vtgMessage;

        /// <summary>
        /// threadID goes to the base component. The receive callback is registered only after the
        /// decoder exists, so incoming bytes always find a decoder.
        /// </summary>
        public TopconComponent(int threadID)
            : base(threadID)
        {
            // Create one IO node. We need no downstream
            // messages, so do not create them.

            this.bytesIO = base.AddIONode<Bytes>();
            this.satIndex = new SatIndex();

            decoder = new Decoder();

            // Associate methods (delegates) with the nodes.

            this.bytesIO.SetReceiveAction(new Callback<Bytes>(OnNodeBytesIn));
        }

        #region Properties

        public Decoder Decoder
        {
            get
            {
                return this.decoder;
            }
        }

        public Node<Bytes> BytesIO
        {
            get
            {
                return this.bytesIO;
            }
        }

        public Geog Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position = value;
            }
        }

        public int ElevationMask
        {
            get
            {
                return this.elevationMask;
            }
            set
            {
                this.elevationMask = value;
            }
        }

        public Polarity Polarity
        {
            get
            {
                return pol;
            }
            set
            {
                pol = value;
            }
        }

        public bool PulseState
        {
            get
            {
                return this.pulseState;
            }
            set
            {
                this.pulseState = value;
            }
        }

        public double HDOP
        {
            get
            {
                return this.hDOP;
            }
            set
            {
                this.hDOP = value;
            }
        }

        public double PDOP
        {
            get
            {
                return this.pDOP;
            }
            set
            {
                this.pDOP = value;
            }
        }

        public double VDOP
        {
            get
            {
                return this.vDOP;
            }
            set
            {
                this.vDOP = value;
            }
        }

        public String FirmwareVersion
        {
            get
            {
                return this.firmwareVersion;
            }
            set
            {
                this.firmwareVersion = value;
            }
        }

        public String SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
            set
            {
                this.serialNumber = value;
            }
        }

        public int NumberSV
        {
            get
            {
                return this.numberSV;
            }
            set
            {
                this.numberSV = value;
            }
        }

        public double COG
        {
            get
            {
                return this.cog;
            }
            set
            {
                this.cog = value;
            }
        }

        public DateTime LastMessage
        {
            get
            {
                return this.lastMessage;
            }
        }

        public List<GNSSStatus.SV> GPSList
        {
            get
            {
                return this.gpsList;
            }
        }

        public List<GNSSStatus.SV> GLONASSList
        {
            get
            {
                return this.glonassList;
            }
        }

        public GGAMessage GGAMessage
        {
            get
            {
                return this.ggaMessage;
            }
        }

        public VTGMessage VTGMessage
        {
            get
            {
                return this.vtgMessage;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Appends CR LF when missing and UTF-8 encodes the text. Example: "print,/par/pos/elm:on"
        /// goes out as that text followed by bytes 13 and 10.
        /// </summary>
        public void SendMessage(String message)
        {
            if (!message.EndsWith("\r\n"))
            {
                message += "\r\n";
            }

            Bytes bytes = new Bytes();
            byte[] data = System.Text.Encoding.UTF8.GetBytes(message);
            bytes.Add(data);

            SendMessage(bytes);
        }

        /// <summary>
        /// Send errors are logged to the event log and swallowed, so callers get no signal that the
        /// write failed.
        /// </summary>
        public void SendMessage(Bytes message)
        {
            try
            {
                BytesIO.Send(message);
            }
            catch (Exception exception)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", exception.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        /// <summary>
        /// Counts GPS plus GLONASS satellites found in the message. LastMessage moves only when at
        /// least four are present, while the notification fires on every accepted SI message.
        /// </summary>
        private bool SatIndexUpdate(Message message)
        {
            if (satIndex.SetFrom(message))
            {
                NumberSV = satIndex.NmrGPS + satIndex.NmrGlonass;
                if (NumberSV > 3)
                {
                    lastMessage = DateTime.Now;
                }
                Topcon112T.Instance.OnNumberSVChanged();
                return true;
            }
            return false;
        }

        private bool DOPUpdate(Message message)
        {
            DOP dop;

            try
            {
                // A DOP that cannot be decoded throws; the exception is logged and becomes false,
                // so AddChar reports Fail. Example of the PDOP step: hdop 3 and vdop 4 give 5.
                dop = new DOP(message);
                this.hDOP = dop.hdop;
                // PDOP is derived from the decoded horizontal and vertical dilution values.
                this.pDOP = System.Math.Sqrt(dop.hdop * dop.hdop + dop.vdop * dop.vdop);
                this.vDOP = dop.vdop;
                Topcon112T.Instance.OnDOPValuesChanged();
                return true;
            }
            catch (Exception exception)
            {
                AddInUI.LogEvent("Caught exception", exception.ToString(), EventType.Error);
            }
            return false;
        }

        private bool GNSSStatusUpdate(Message message, bool isGPS)
        {
            GNSSStatus gnssStatus;

            try
            {
                gnssStatus = new GNSSStatus(message, isGPS);

                if (isGPS)
                {
                    // Replaces the list object rather than refilling it, so references taken
                    // earlier from GPSList or GLONASSList keep the old satellites.
                    this.gpsList = gnssStatus.sv;
                }
                else
                {
                    this.glonassList = gnssStatus.sv;
                }
                Topcon112T.Instance.OnSatellites();
                return true;
            }
            catch (Exception exception)
            {
                AddInUI.LogEvent("Caught exception", exception.ToString(), EventType.Error);
            }
            return false;
        }

        private void FirmwareUpdate(String reply)
        {
            // The value is the text after the first '='; with no '=', IndexOf gives -1 and the
            // whole reply is used.
            int pos = reply.IndexOf("=");
            FirmwareVersion = reply.Substring(pos + 1, reply.Length - pos - 1);
            Topcon112T.Instance.OnFirmwareVersionChanged();
        }

        private void ElevationMaskUpdate(String reply)
        {
            int pos = reply.IndexOf("=");
            int result;

            // A value that does not parse as an integer sets the mask to 0; the notification is
            // raised either way.
            if (int.TryParse(reply.Substring(pos + 1, reply.Length - pos - 1), out result))
            {
                ElevationMask = result;
            }
            else
            {
                ElevationMask = 0;
            }
            Topcon112T.Instance.OnElevationMask();
        }

        private void EventEnableStateUpdate(String reply)
        {
            int pos = reply.IndexOf("=");
            // Enabled only when the value equals "on", ignoring case; any other text means
            // disabled.
            Topcon112T.Instance.EventEnableState = ((String.Compare(reply.Substring(pos + 1, reply.Length - pos - 1), "on", true) == 0) ? 1 : 0) != 0;
        }

        private void PulsePerSecondUpdate(String reply)
        {
            int pos = reply.IndexOf("=");
            // Only "off", ignoring case, turns the pulse state off; any other value counts as on.
            PulseState = ((String.Compare(reply.Substring(pos + 1, reply.Length - pos - 1), "off", true) == 0) ? 0 : 1) != 0;
            Topcon112T.Instance.OnPulsePerSecond();
        }

        private void EventMarkerUpdate(String reply)
        {
            int pos = reply.IndexOf("=");
            // Only "fall", ignoring case, selects High2Low; any other value gives Low2High.
            Polarity = (String.Compare(reply.Substring(pos + 1, reply.Length - pos - 1), "fall", true) == 0) ? Polarity.High2Low : Polarity.Low2High;
            Topcon112T.Instance.OnEventMarker();
        }

        /// <summary>
        /// Feeds one byte to the decoder and, when a frame completes, pulls it out and dispatches
        /// it. This must happen before the next byte, because the decoder reuses its buffer and its
        /// message object.
        /// </summary>
        private RxReturn AddChar(byte ch)
        {
            switch (decoder.AddChar(ch, DateTime.Now))
            {
                case Decoder.Return.Searching:
                {
                    // No message start found yet.

                    return RxReturn.Searching;
                }
                case Decoder.Return.Reading:
                {
                    // We can ignore that.

                    return RxReturn.Reading;
                }
                case Decoder.Return.Fail:
                {
                    return RxReturn.Fail;
                }
                case Decoder.Return.NewMessage:
                {
                    // MessageReceived subscribers see every complete message before the stored
                    // state is updated.
                    if (decoder.HasMessage())
                    {
                        Message message = decoder.GetMessage();

                        if (messageReceived != null)
                        {
                            messageReceived(message);
                        }

                        string type = message.GetIdent();

                        // SI, DP, NS and GS have handlers, and a failing handler gives Fail; any
                        // other identifier, including NMEA sentences, gives Other.
                        switch(type)
                        {
                            case "SI":
                                if (SatIndexUpdate(message))
                                {
                                    return RxReturn.Details;
                                }
                                break;
                            case "DP":
                                if (DOPUpdate(message))
                                {
                                    return RxReturn.Details;
                                }
                                break;
                            case "NS":
                                if (GNSSStatusUpdate(message, false))
                                {
                                    return RxReturn.Details;
                                }
                                break;
                            case "GS":
                                if (GNSSStatusUpdate(message, true))
                                {
                                    return RxReturn.Details;
                                }
                                break;
                            default:
                                return RxReturn.Other;
                        }
                        return RxReturn.Fail;
                    }
                    break;
                }
                case Decoder.Return.NewReply:
                {
                    // A reply to a command was received.

                    if (decoder.HasMessage())
                    {
                        Message message = decoder.GetMessage();
                        if (messageReceived != null)
                        {
                            messageReceived(message);
                        }

                        // Replies are recognised by substring, tested in this order, and the first
                        // match wins; a reply text containing several of these keys goes to the
                        // earliest one.
                        String type = message.Content.DirectString();

                        if (type.Contains("main"))
                        {
                            FirmwareUpdate(type);
                            return RxReturn.Details;
                        }
                        else if (type.Contains("elm"))
                        {
                            ElevationMaskUpdate(type);
                            return RxReturn.Details;
                        }
                        else if (type.Contains("event/a/in"))
                        {
                            EventEnableStateUpdate(type);
                            return RxReturn.Details;
                        }
                        else if (type.Contains("edge"))
                        {
                            EventMarkerUpdate(type);
                            return RxReturn.Details;
                        }
                        else if (type.Contains("pps"))
                        {
                            PulsePerSecondUpdate(type);
                            return RxReturn.Details;
                        }
                        return RxReturn.Other;
                    }
                    return RxReturn.Other;
                }
            }
            return RxReturn.Fail;
        }

        /// <summary>
        /// The raw block is checked against the pending command first and only then decoded; the
        /// per-byte results of AddChar are not used here.
        /// </summary>
        void OnNodeBytesIn(Bytes bytes)
        {
            int total = bytes.Length;
            string str = bytes.DirectString();
            Bytes strBytes = new Bytes();
            byte[] responseData = System.Text.Encoding.UTF8.GetBytes(str);
            strBytes.Add(responseData);

            Topcon112T.Instance.CommandQueue.CheckResponse(strBytes);

            if (total >= 1)
            {
                for (int i = 0; i < total; i++)
                {
                    AddChar(bytes[i]);
                }
            }
        }

        #endregion

        #region Integration_Interfaces

        #region IDeviceDirect

        private MessageHandler messageReceived;

        public event MessageHandler MessageReceived
        {
            // Subscribing and unsubscribing lock the component instance, so handler changes from
            // different threads do not interleave.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.messageReceived += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.messageReceived -= value; }
        }

        private MessageHandler messageSent;

        public event MessageHandler MessageSent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.messageSent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.messageSent -= value; }
        }

        /// <summary>
        /// A null message or null content is ignored without raising MessageSent; otherwise
        /// subscribers are told before the bytes are written.
        /// </summary>
        public void SendMessage(Lorlerix.API.Device.IMessage message)
        {
            if (message == null)
            {
                return;
            }
            if (message.Content == null)
            {
                return;
            }

            if (messageSent != null)
            {
                messageSent(message);
            }

            this.SendMessage(message.Content);
        }

        #endregion

        #endregion
    }
}
