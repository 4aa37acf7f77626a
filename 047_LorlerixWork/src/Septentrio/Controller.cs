/*
 * Sends commands to the receiver through two queues that UI timer callbacks drain. GPSMessage
 * commands wait in messages until the port is known and are then encoded to bytes. Every byte
 * command sits in bytes and is resent in rotation until OnGPSInfo sees a Reply whose Response
 * equals its trimmed text. The port name is held in statics of the namespace-level Message class,
 * so Decoder.HandleReply and every controller share it. Until the port is set, Initialise polls
 * with GetCOMSettings, and DerivedCycle stops that poll once PortKnown is true.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Work.Septentrio
{
	public class Controller : GPSRxController
	{
        #region Private & Protected Member Variables

        /// <summary>
        /// This text is both the port request and the Response value that OnGPSInfo and
        /// Decoder.HandleReply recognise, so changing it changes both sides.
        /// </summary>
        public static string GetCOMSettings = "GetCOMSettings";

        #endregion

        public Controller(GPSComponent parent)
            : base(parent)
	{
            messages = new List<Message>();
            bytes = new List<Message>();
            handleMessages = new EventHandler(HandleMessages);
            handleBytes  = new EventHandler(HandleBytes);
            
            Timer.UI.AddRepeat(   0, 1000, handleMessages);
            Timer.UI.AddRepeat( 500, 1000, handleBytes);

            // A value of -1 means no elevation mask has been requested yet; SetElevMask records
            // its first value here and SetupForQC replays it.
            initElevMask = -1;
        }

        public override void Initialise()
	{
            if (requestPort == null)
            {
                // Kept in a field so Initialise does not register a second poll and DerivedCycle
                // can hand the same delegate to Timer.UI.Remove.
                requestPort = new EventHandler(RequestPort);
                Timer.UI.AddRepeat(1000, requestPort);
            }
        }

        /// <summary>
        /// A queue entry carrying either an unencoded GPSMessage or encoded Bytes, with a
        /// description and an ident. An ident above zero acts as a slot key, because SendBytes
        /// overwrites the entry with that ident instead of adding one.
        /// </summary>
        public class Message
        {
            private int ident;

            private GPSMessage message;
            private Bytes      theByte;
            private string     desc;

            public Message(Bytes _byte, string _desc, int _ident)
            {
                Set(_byte, _desc, _ident);
            }

            public Message(GPSMessage _message, string _desc, int _ident)
            {
                this.message = _message;
                this.theByte = null;
                this.desc = _desc;
                this.TheIdent = _ident;
            }

            /// <summary>
            /// Clears the GPSMessage so IsBytes turns true; SendBytes uses this to replace a queued
            /// command in place.
            /// </summary>
            public void Set(Bytes _byte, string _desc, int _ident)
            {
                this.message = null;
                this.theByte = _byte;
                this.desc = _desc;
                this.TheIdent = _ident;
            }

            public bool IsBytes
            {
                get
                {
                    return (theByte != null);
                }
            }

            public GPSMessage TheMessage
            {
                get
                {
                    return message;
                }
            }

            public Bytes TheBytes
            {
                get
                {
                    return theByte;
                }
            }

            public string TheDesc
            {
                get
                {
                    return desc;
                }
            }

            public int TheIdent
            {
                get
                {
                    return ident;
                }
                set
                {
                    ident = value;
                }
            }
        }

        public override void DerivedCycle()
        {
            if ((requestPort != null) && PortKnown)
            {
                Timer.UI.Remove(requestPort);
                requestPort = null;
            }
        }

        public override void RequestEphemeris()
        {
            SendMessage(GPSNav.Query, "Request Ephemeris", 0);
        }

        public override void RequestAlmanac()
        {
            SendMessage(GPSAlm.Query, "Request Almanac", 0);
        }

        public override void SetRTCMAgeLimit(int value)
        {
        }

        /// <summary>
        /// Ident 101 makes each new mask overwrite any still-queued mask command, so only the
        /// latest value keeps being resent.
        /// </summary>
        public override void SetElevMask(int mask, int zenith)
        {
            if (initElevMask < 0)
            {
                initElevMask = mask;
            }

            SendAscii("setElevationMask,all," + mask, "Set Elevation Mask", 101);
        }

        /// <summary>
        /// Clamps out-of-range values before sending, for example 75 becomes 68 and -3 becomes 0.
        /// </summary>
        public override void SetSNRMask(int mask)
        {
            // 0 .. 68

            if (mask > 68)
                mask = 68;
            if (mask < 0)
                mask = 0;

            SendAscii("setcn0mask,all," + mask, "Set SNR Mask", 102);
        }

        public override void SetHDOP(int dop)
        {
        }

        public override void SetPDOP(int dop)
        {
        }

        public void SetupForQC(object sender, EventArgs args)
        {
            SetupForQC();
        }

        /// <summary>
        /// With the port known, it configures three output streams on that port. It then re-applies
        /// the stored elevation mask, or 0 if none was set, calls SVTrackingChanged, saves the
        /// current configuration as the boot configuration and cancels any retry timer. Without a
        /// port it registers itself as a repeating retry, but only if none exists, so repeated
        /// calls do not stack timers.
        /// </summary>
        public override void SetupForQC()
        {
            if (PortKnown)
            {
                // Ident 100 is shared with EnableSVTracking and DisableSVTracking, so whichever of
                // these Stream9 settings was queued last replaces the others.
                this.SendAscii(@"setSBFOutput,Stream9," + Port + @",ReceiverTime+PosCovCartesian+DOP+PVTResiduals+RAIMStatistics,sec1", "Initialise Time", 100);
                this.SendAscii(@"setSBFOutput,Stream8," + Port + @",measepoch+measextra,sec1", "Initialise Measurements", 0);
                this.SendAscii(@"setSBFOutput,Stream10," + Port + @",GLOAlm+GPSAlm+GLONav+GPSNav,OnChange", "Initialise Almanac & Ephemeris", 0);

                int elevMask = initElevMask < 0 ? 0 : initElevMask;
                SetElevMask(elevMask, 90);

                SVTrackingChanged();

                this.SendAscii(@"exeCopyConfigFile,Current,Boot", "Save Current Setup", 0);
              
                if (setupForQC != null)
                {
                    Timer.UI.Remove(setupForQC);
                    setupForQC = null;
                }
            }
            else if (setupForQC == null)
            {
                setupForQC = new EventHandler(SetupForQC);
                Timer.UI.AddRepeat(1000, setupForQC);
            }
        }

        #region Handle Received GPSInfo

        public override void OnGPSInfo(GPSInfo info)
        {
            try
            {
                string txt;

                Reply reply = info as Reply;
                if (reply != null)
                {
                    string keyboard = reply.Response;

                    // The line GetLine(4) returns, minus its last character, becomes the shared
                    // port name.
                    if (keyboard == GetCOMSettings)
                    {
                        txt = reply.GetLine(4);
                        Port = txt.Substring(0, txt.Length - 1);
                    }

                    // Walks backwards so RemoveAt does not shift entries still to be checked. Trim
                    // strips the CRLF that SendAscii appended, so the stored text can equal the
                    // Response. Each match is removed, which stops HandleBytes resending it.
                    for (int i = bytes.Count - 1; i >= 0; --i)
                    {
                        if (bytes[i].TheBytes.DirectString().Trim() == keyboard)
                        {
                            bytes.RemoveAt(i);
                        }
                    }
                }

                RxSetup setup = info as RxSetup;
                if (setup != null)
                {
                    this.FirmwareVersion = setup.Firmware;
                    this.SerialNumber = setup.SerialNumber;
                }

                PVTCartesian pvt = info as PVTCartesian;
                if (pvt != null)
                {
                    this.NumberSV = pvt.NmrSV;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }

        #endregion
		
        public override void EnableSVTracking()
        {
            if (PortKnown)
            {
                this.SendAscii(@"setSBFOutput,Stream9," + Port + @",PVTCartesian+ReceiverTime,sec1", "Enable Position Output", 100);
            }
        }
		
        public override void DisableSVTracking()
        {
            if (PortKnown)
            {
                this.SendAscii(@"setSBFOutput,Stream9," + Port + @",ReceiverTime,sec1", "Disable Position Output", 100);
            }
        }

        /// <summary>
        /// Before the port is known the message is parked; HandleMessages calls this again later,
        /// and then it is encoded and queued as bytes.
        /// </summary>
        public override void SendMessage(GPSMessage msg, string desc, int ident)
        {
            if (PortKnown)
            {
                SendBytes(msg.Encode(), desc, ident);
            }
            else
            {
                messages.Add(new Message(msg, desc, ident));
            }
        }

        /// <summary>
        /// Ensures a CRLF ending, so "setcn0mask,all,30" is sent as "setcn0mask,all,30\r\n".
        /// </summary>
        public override void SendAscii(string ascii, string desc, int ident)
        {
            {
                int length = ascii.Length;

                if (("\r\n" == ascii.Substring(length - 2)) == false)
                {
                    ascii += "\r\n";
                }
            }

            Bytes tmp = new Bytes();
            tmp.Add(ascii);

            this.SendBytes(tmp, desc, ident);
        }

        /// <summary>
        /// This only queues the command, and HandleBytes transmits it. With ident 0 each call
        /// appends a new entry, even for identical text.
        /// </summary>
        public override void SendBytes(Bytes bytes, string desc, int ident)
        {
            if (ident > 0)
            {
                foreach (Message entry in this.bytes)
                {
                    if (entry.TheIdent == ident)
                    {
                        entry.Set(bytes, desc, ident);
                        return; // DONE
                    }
                }
            }

            this.bytes.Add(new Message(bytes, desc, ident));
        }

        public void RequestPort()
        {
            SendAscii(GetCOMSettings, "Get COM Settings", 0);
        }

        public void RequestPort(object sender, EventArgs args)
        {
            RequestPort();
        }

        /// <summary>
        /// Reads the statics of the namespace-level Message class, not the nested
        /// Controller.Message.
        /// </summary>
        public static bool PortKnown
        {
            get
            {
                return Lorlerix.Work.Septentrio.Message.PortKnown;
            }
        }

        public static string Port
        {
            get
            {
                return Lorlerix.Work.Septentrio.Message.Port;
            }
            set
            {
                Lorlerix.Work.Septentrio.Message.Port = value;
            }
        }

        /// <summary>
        /// Releases at most one deferred message per tick, oldest first, and only once the port is
        /// known.
        /// </summary>
        public void HandleMessages()
        {
            if ((messages.Count > 0) && PortKnown)
            {
                Message next = messages[0];

                SendMessage(next.TheMessage, next.TheDesc, next.TheIdent);
                messages.RemoveAt(0);
            }
        }

        public void HandleMessages(object sender, EventArgs args)
        {
            HandleMessages();
        }

        /// <summary>
        /// Moves the head to the tail before sending, so the queue works as a ring. With pending A,
        /// B and C, the ticks send A, B, C, A and so on until replies remove them. It calls
        /// base.SendBytes because this.SendBytes would only queue the entry again.
        /// </summary>
        public void HandleBytes()
        {
            if (bytes.Count > 0)
            {
                Message next = bytes[0];

                bytes.RemoveAt(0);
                bytes.Add(next);

                base.SendBytes(next.TheBytes, next.TheDesc, next.TheIdent);
            }
        }

        public void HandleBytes(object sender, EventArgs args)
        {
            HandleBytes();
        }

        #region Member Varialbes

        private GPSRxController parent;
        private List<Message> messages;
        private List<Message> bytes;

        private EventHandler requestPort;
        private EventHandler handleMessages;
        private EventHandler handleBytes;
        private EventHandler setupForQC;
 
        private int initElevMask;

        #endregion
    }
}
