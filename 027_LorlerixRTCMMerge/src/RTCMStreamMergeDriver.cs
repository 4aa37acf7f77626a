/*
 * Merges five RTCM correction feeds into one output. Each feed's bytes arrive on a client socket
 * and are parsed into messages. A message is forwarded to the GNSS data socket only when its feed
 * is the selected index, its type filter accepts it, and no mode-switch lock is held. Accepted
 * messages also update per-feed timestamps, and each timer Cycle turns their ages into Good,
 * Warning or Error statuses and picks the feed in fixed priority. When the selection crosses
 * between the three Lorlerix feeds and the two third-party feeds, the receiver's COM3 interface
 * mode is changed and ModeSwitch.Lock holds back output until a 3-second timer clears it. Type
 * lists from the LBR1 proxy rebuild the Lorlerix filters, PPP type changes from the OEM6 proxy
 * choose which PPP slot is checked, and diagnostic text goes to an optional merged socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;

using IXMETRA.IO;
using RTCM = IXMETRA.IO.RTCM;
using IXMETRA.GNSS;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Tools;

using Lorlerix.Device.VeltaVel;
using Lorlerix.Device.SeptentrioLBR1;

using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.RTCMMerge
{
    /// <summary>
    /// Owns all feed state. The constructor wires every socket and parser and registers Cycle with
    /// the supplied timer, so status updates and switching happen from timer ticks and parser
    /// callbacks.
    /// </summary>
    public class RtcmStreamMergeDriver
    {
        /// <summary>
        /// The numeric values are used as indices into rtcmStream, so this order must match the
        /// streams list and the fixed indices 0..4 used by the handlers.
        /// </summary>
        public enum Stream { LBAND, XRTCM1, XRTCM2, MF, UHF }
        /// <summary>
        /// Kept per feed and per Solution. Uninitialised means no age has been computed yet, or the
        /// slot was reset by UpdateRTCMTypes.
        /// </summary>
        public enum StreamStatus { Uninitialised, Good, Warning, Error }
        
        /// <summary>
        /// Values index Status (all three) and LastPPP (APEX=0 and ULTRA=1, since LastPPP has two
        /// entries). STANDARD ages come from LastDGNSS instead.
        /// </summary>
        private enum Solution { APEX, ULTRA, STANDARD }
        
        /// <summary>
        /// Milliseconds the output stays locked after an interface-mode command, used as the timer
        /// interval.
        /// </summary>
        private const int MODE_SWITCH_TIMEOUT = 3000;

        /// <summary>
        /// Age in seconds of latest PPP message before the stream will be considered to be warning.
        /// </summary>
        private int pppWarning = 100;

        /// <summary>
        /// Age in seconds of latest PPP message before the stream will be considered to be erroneous.
        /// </summary>
        private int pppError = 300;

        /// <summary>
        /// Age in seconds of latest DGNSS message before the stream is considered to be warning.
        /// </summary>
        private int stndWarning = 60;
        
        /// <summary>
        /// Age in seconds of latest DGNSS message before the stream is considered to be erroneous.
        /// </summary>
        private int stndError = 80;

        /// <summary>
        /// Set by the first parsed message from any feed. Until then index stays LBAND, and
        /// Initialise does its work just once.
        /// </summary>
        private bool initialised = false;      
        /// <summary>
        /// Written into each outgoing header and wrapped modulo 8, so it runs 0..7.
        /// </summary>
        private int sequenceNumber = 0;
        /// <summary>
        /// Passed by reference into every Encode call, so their values carry from one encoded
        /// message to the next.
        /// </summary>
        private bool was29 = false, was30 = false;

        /// <summary>
        /// The feed currently forwarded to the GNSS data socket; changed by Initialise and Switch.
        /// </summary>
        private Stream index = Stream.LBAND;
        /// <summary>
        /// Set by pppType_ValueChanged; picks which LastPPP and Status slot CheckLorlerixPPP
        /// examines.
        /// </summary>
        private Solution pppMode = Solution.APEX;

        /// <summary>
        /// Latest type list received from the LBR1 proxy, compared as a multiset to detect a real
        /// change.
        /// </summary>
        private List<int> lastTypes = new List<int>();

        /// <summary>
        /// Order must equal the Stream enum values, because the constructor appends one RTCMStream
        /// per entry and the class indexes rtcmStream by (int)stream.
        /// </summary>
        private List<Stream> streams = new List<Stream> { Stream.LBAND, Stream.XRTCM1, Stream.XRTCM2, Stream.MF, Stream.UHF};
        /// <summary>
        /// Iterated by UpdateStatus; each value doubles as the index into Status.
        /// </summary>
        private List<Solution> solutions = new List<Solution>{Solution.APEX, Solution.ULTRA, Solution.STANDARD};

        /// <summary>
        /// One entry per feed, indexed by its Stream value.
        /// </summary>
        private List<RTCMStream> rtcmStream = new List<RTCMStream>();

        /// <summary>
        /// Optional text channel for diagnostic lines; every write checks it for null.
        /// </summary>
        private ServerSocketDevice mergedRtcmSocket;
        /// <summary>
        /// Receives the encoded RTCM bytes of the selected feed.
        /// </summary>
        private ServerSocketDevice gnssDataSocket;

        private RemoteOem6 oemProxy;
        private RemoteLBR1 lbrProxy;

        /// <summary>
        /// Time of the last once-per-second index report in Cycle. Starting at Zero makes the first
        /// cycle report straight away.
        /// </summary>
        private GPSTime then = GPSTime.Zero;

        /// <summary>
        /// Holds ModeSwitch.Lock for MODE_SWITCH_TIMEOUT after a mode change. It is stopped on its
        /// first Elapsed, so it acts as a one-shot.
        /// </summary>
        private Timer modeSwitchTimeout;

        /// <summary>
        /// Connection used in the constructor for the initial mode command.
        /// </summary>
        private System.Net.Sockets.TcpClient oemSixSock;

        /// <summary>
        /// Position mode read from the OEM6 proxy in each UpdateStatus; it decides which age limits
        /// apply to the PPP slots.
        /// </summary>
        private PositionMode solIsPpp;

        /// <summary>
        /// Builds the five feeds, connects the two device proxies on fixed ports 7003 and 7013,
        /// waits, sets the initial COM3 mode, then wires the handlers. Cycle is registered last,
        /// after every field it touches has been set.
        /// </summary>
        public RtcmStreamMergeDriver(IXMETRA.Timer timer) 
        {
            this.initialised = false;
            
            // Creating feeds in streams order makes rtcmStream[i] the feed for Stream value i.
            foreach (Stream stream in streams)
            {
                this.rtcmStream.Add(new RTCMStream(stream));
            }

            if (!string.IsNullOrEmpty(Settings.App.MergedRtcmPort.ToString()))
            {
                this.mergedRtcmSocket = new ServerSocketDevice(Settings.App.MergedRtcmPort);
            }

            this.lbrProxy = new RemoteLBR1(timer, Settings.App.Host, 7003);
            // Fires when the LBR1 reports a new set of RTCM types; see rtcm_MessageTypesChanged.
            this.lbrProxy.RTCMMessageTypesChanged += new DataUpdateHandler(rtcm_MessageTypesChanged);

            this.oemProxy = new RemoteOem6(timer, Settings.App.Host, 7013);
            // PPP type changes switch pppMode between APEX and ULTRA.
            this.oemProxy.Control.PPPType.ValueChanged += new EventHandler(pppType_ValueChanged);

            this.gnssDataSocket = new ServerSocketDevice(Settings.App.GNSSDataPort); 

            // Blocks the constructing thread for a full minute before the command connection below
            // is opened, so constructing the driver takes at least that long.
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(60));

            // Raw TCP connection to port 9013 on the same host. It is separate from the OEM6 proxy
            // that ChangeInterfaceMode uses later.
            this.oemSixSock = new System.Net.Sockets.TcpClient(Settings.App.Host, 9013);
            // Puts COM3 into LORLERIX_RTCM mode at startup, matching the default LBAND index.
            this.oemSixSock.Client.Send(System.Text.Encoding.ASCII.GetBytes("INTERFACEMODE COM3 LORLERIX_RTCM NOVATEL OFF\r\n"));
            this.oemSixSock.Client.Send(System.Text.Encoding.ASCII.GetBytes("SAVECONFIG\r\n"));

            // Timer here resolves to System.Timers.Timer; the IXMETRA timer parameter is a
            // different type.
            this.modeSwitchTimeout = new Timer();
            this.modeSwitchTimeout.Interval = MODE_SWITCH_TIMEOUT;
            this.modeSwitchTimeout.Elapsed += modeSwitchTimeout_Elapsed;

            // Indices follow the Stream order LBAND, XRTCM1, XRTCM2, MF, UHF. The ext handlers
            // serve the XRTCM feeds, iala serves MF and adl serves UHF.
            this.rtcmStream[0].Socket.OnBytes += lbandSocket_OnBytes;
            this.rtcmStream[1].Socket.OnBytes += ext1Socket_OnBytes;
            this.rtcmStream[2].Socket.OnBytes += ext2Socket_OnBytes;
            this.rtcmStream[3].Socket.OnBytes += ialaSocket_OnBytes;
            this.rtcmStream[4].Socket.OnBytes += adlSocket_OnBytes;

            // Each parser callback both forwards (when selected) and records ages, so every feed's
            // status keeps updating even while another feed is selected.
            this.rtcmStream[0].Parser.MessageOut += lbandParser_MessageOut;
            this.rtcmStream[1].Parser.MessageOut += ext1Parser_MessageOut;
            this.rtcmStream[2].Parser.MessageOut += ext2Parser_MessageOut;
            this.rtcmStream[3].Parser.MessageOut += ialaParser_MessageOut;
            this.rtcmStream[4].Parser.MessageOut += adlParser_MessageOut;

            timer.AddCycle(Cycle);
        }

        /// <summary>
        /// Raw bytes go straight to the feed's parser, which raises MessageOut for each complete
        /// message.
        /// </summary>
        private void lbandSocket_OnBytes(Bytes bytes)
        {
            this.rtcmStream[0].Parser.Parse(bytes);
        }
        /// <summary>
        /// The two external feeds are parsed only while the LBR1 proxy reports access enabled.
        /// Otherwise their bytes are dropped, no timestamps update, and any recorded times keep
        /// growing older.
        /// </summary>
        private void ext1Socket_OnBytes(Bytes bytes)
        {
            if(this.lbrProxy.AccessEnabled)
                this.rtcmStream[1].Parser.Parse(bytes);
        }
        private void ext2Socket_OnBytes(Bytes bytes)
        {
            if(this.lbrProxy.AccessEnabled)
                this.rtcmStream[2].Parser.Parse(bytes);
        }
        private void ialaSocket_OnBytes(Bytes bytes)
        {
            this.rtcmStream[3].Parser.Parse(bytes);
        }
        private void adlSocket_OnBytes(Bytes bytes)
        {
            this.rtcmStream[4].Parser.Parse(bytes);
        }

        /// <summary>
        /// Shared pattern of the five parser handlers. Ignore anything that is not an RTCM.Message,
        /// let the first message fix the initial index, and forward only if this feed is selected
        /// and its filter accepts the type. The message is then recorded for status ages whether or
        /// not it was forwarded.
        /// </summary>
        private void lbandParser_MessageOut(object message)
        {
            {
                var msg = message as RTCM.Message;

                if (msg != null)
                {

                    // Has effect only on the very first message from any feed.
                    this.Initialise(Stream.LBAND);

                    if (this.index == Stream.LBAND && this.rtcmStream[0].Filter.AcceptMessage(msg))
                    {
                        this.SendBytes(msg);
                    }                    

                    // Ages are recorded even when another feed is selected, which lets Switch
                    // compare all feeds.
                    this.UpdateStream(0, msg);
                }
            }
        }
        /// <summary>
        /// Same flow as lbandParser_MessageOut, for rtcmStream[1] (XRTCM1).
        /// </summary>
        private void ext1Parser_MessageOut(object message)
        {
            {
                var msg = message as RTCM.Message;

                if (msg != null)
                {

                    this.Initialise(Stream.XRTCM1);

                    if (this.index == Stream.XRTCM1 && this.rtcmStream[1].Filter.AcceptMessage(msg))
                    {
                        this.SendBytes(msg);
                    }

                    this.UpdateStream(1, msg);
                }
            }
        }
        /// <summary>
        /// Same flow as lbandParser_MessageOut, for rtcmStream[2] (XRTCM2).
        /// </summary>
        private void ext2Parser_MessageOut(object message)
        {
            {
                var msg = message as RTCM.Message;

                if (msg != null)
                {

                    this.Initialise(Stream.XRTCM2);

                    if (this.index == Stream.XRTCM2 && this.rtcmStream[2].Filter.AcceptMessage(msg))
                    {
                        this.SendBytes(msg);
                    }

                    this.UpdateStream(2, msg);
                }
            }
        }
        /// <summary>
        /// Same flow as lbandParser_MessageOut, for rtcmStream[3] (MF).
        /// </summary>
        private void ialaParser_MessageOut(object message)
        {
            {
                var msg = message as RTCM.Message;

                if (msg != null)
                {

                    this.Initialise(Stream.MF);

                    if (this.index == Stream.MF && this.rtcmStream[3].Filter.AcceptMessage(msg))
                    {
                        this.SendBytes(msg);
                    }

                    this.UpdateStream(3, msg);
                }
            }
        }
        /// <summary>
        /// Same flow as lbandParser_MessageOut, for rtcmStream[4] (UHF).
        /// </summary>
        private void adlParser_MessageOut(object message)
        {
            {
                var msg = message as RTCM.Message;

                if (msg != null)
                {

                    this.Initialise(Stream.UHF);

                    if (this.index == Stream.UHF && this.rtcmStream[4].Filter.AcceptMessage(msg))
                    {
                        this.SendBytes(msg);
                    }

                    this.UpdateStream(4, msg);
                }
            }
        }
        
        /// <summary>
        /// Stamps the next sequence number, encodes the message, and writes it to the GNSS data
        /// socket unless a mode switch holds the lock.
        /// </summary>
        private void SendBytes(RTCM.Message msg)
        {
            var bytes = new Bytes();

            if (msg == null)
            { throw new ArgumentNullException("IXMETRA.IO.RTCM.Message", "RtcmStreamMerge: RTCM Message Cannot Be Null"); }

            // The counter advances even when the lock below drops the bytes, so numbering
            // continues across the silent period. (7 + 1) % 8 = 0, so numbers run 0, 1, ..., 7, 0.
            msg.Header.SequenceNumber = this.sequenceNumber;
            this.sequenceNumber = (this.sequenceNumber + 1) % 8;
            msg.Encode(ref this.was29, ref this.was30, bytes, false, false);

            // While ChangeInterfaceMode holds ModeSwitch.Lock, encoded messages are discarded
            // rather than kept.
            if (ModeSwitch.Lock) { return; }
            {
                this.gnssDataSocket.SendBytes(bytes);
            }
        }

        /// <summary>
        /// Logs the new and previous type lists, then rebuilds filters only if the lists differ as
        /// multisets, so a reordering of the same types is ignored.
        /// </summary>
        private void rtcm_MessageTypesChanged()
        {
            if(this.mergedRtcmSocket != null && !ModeSwitch.Lock)
            {
                this.mergedRtcmSocket.SendBytes(new Bytes("New Telegram received: " + string.Join(",", this.lbrProxy.RTCMMessageTypes.Select(i => i.ToString()).ToArray()) + "\r\n"));
                this.mergedRtcmSocket.SendBytes(new Bytes("Existing RTCM types: " + string.Join(",", this.lastTypes.Select(i => i.ToString()).ToArray()) + "\r\n"));
            }

            if(!this.RTCMTypesAreEqual(this.lastTypes, this.lbrProxy.RTCMMessageTypes))
            {
                // A copy is stored, so later changes to the proxy's list do not alter lastTypes.
                this.lastTypes = new List<int>(this.lbrProxy.RTCMMessageTypes);

                this.UpdateRTCMTypes();
            }
        }
        
        /// <summary>
        /// Rebuilds the filters of the three Lorlerix streams from the latest type list. For each
        /// group of types no longer allowed, the matching timestamps, status and cached last
        /// message are reset, so Switch stops choosing that feed.
        /// </summary>
        private void UpdateRTCMTypes()
        {
            List<Stream> lorlerix = new List<Stream> { Stream.LBAND, Stream.XRTCM1, Stream.XRTCM2 };
            // The three groups decide which tracked values are reset. PPP types clear slot 0,
            // DGNSS telegram types clear slot 1, and IOD/DGNSS types clear the per-station times.
            List<int> pppTypes = new List<int> { 38, 39, 50, 51 };
            List<int> dgnssTypes = new List<int> { 44, 48, 49 };
            List<int> iodTypes = new List<int> { 1, 3, 9, 31, 32 };

            // Works on a copy, so the 9 added below never enters lastTypes and cannot affect the
            // next equality check.
            List<int> rtcmTypes = new List<int>(lastTypes);

            if (this.mergedRtcmSocket != null)
            {
                this.mergedRtcmSocket.SendBytes(new Bytes("Allowable RTCM Types updated: " + string.Join(",", rtcmTypes.Select(i => i.ToString()).ToArray()) + "\r\n"));
            }


            // Type 9 is allowed whenever type 1 is. Example: [1, 31] becomes [1, 9, 31] after the
            // sort.
            if (rtcmTypes.Contains(1))
            {
                rtcmTypes.Add(9);
                rtcmTypes.Sort();
            }

            foreach (Stream stream in lorlerix)
            {
                int index = (int)stream;

                // The Filter setter calls ClearTypes on the outgoing filter before swapping in
                // this one.
                this.rtcmStream[index].Filter = new TypedRTCMFilter(rtcmTypes);

                // When none of 38, 39, 50 or 51 is allowed, slot 0 is reset to Zero and
                // Uninitialised. UpdateStatus then skips it and CheckLorlerixPPP cannot pick it.
                // The cached message is dropped only if it is itself one of these types.
                if(rtcmTypes.Intersect(pppTypes).Count() == 0)
                {
                    this.rtcmStream[index].LastPPP[0] = GPSTime.Zero;
                    this.rtcmStream[index].Status[0] = StreamStatus.Uninitialised;

                    if(this.rtcmStream[index].LastMsg != null && pppTypes.Contains(this.rtcmStream[index].LastMsg.GetType()))
                    {
                        this.rtcmStream[index].LastMsg = null;
                    }
                }

                // Same reset for slot 1 when 44, 48 and 49 are all absent.
                if (rtcmTypes.Intersect(dgnssTypes).Count() == 0)
                {
                    this.rtcmStream[index].LastPPP[1] = GPSTime.Zero;
                    this.rtcmStream[index].Status[1] = StreamStatus.Uninitialised;

                    if (this.rtcmStream[index].LastMsg != null && dgnssTypes.Contains(this.rtcmStream[index].LastMsg.GetType()))
                    {
                        this.rtcmStream[index].LastMsg = null;
                    }
                }

                // With no IOD or DGNSS type allowed, the station map is emptied and the STANDARD
                // status reset. An empty map makes UpdateStatus skip the slot and the DGNSS checks
                // skip the feed.
                if (rtcmTypes.Intersect(iodTypes).Count() == 0)
                {
                    this.rtcmStream[index].LastDGNSS.Clear();
                    this.rtcmStream[index].Status[2] = StreamStatus.Uninitialised;

                    if (this.rtcmStream[index].LastMsg != null && iodTypes.Contains(this.rtcmStream[index].LastMsg.GetType()))
                    {
                        this.rtcmStream[index].LastMsg = null;
                    }
                }
            }
        }

        /// <summary>
        /// SynchroPPP selects the ULTRA slot, and every other type selects APEX. This decides which
        /// LastPPP entry CheckLorlerixPPP reads.
        /// </summary>
        private void pppType_ValueChanged(object sender, EventArgs e)
        {
            PPPSolutionType pppType = this.oemProxy.Control.PPPType.Value;

            if (pppType == PPPSolutionType.SynchroPPP)
            {
                this.pppMode = Solution.ULTRA;
            }
            else
            {
                this.pppMode = Solution.APEX;
            }

            if(this.mergedRtcmSocket != null)
            {
                this.mergedRtcmSocket.SendBytes(new Bytes("PPP Mode updated to " + this.pppMode.ToString() + "\r\n"));
            }
        }
        
        /// <summary>
        /// Does its work once, on the first parsed message: clears any lock, makes the sending feed
        /// the index, and lets ChangeInterfaceMode switch the receiver if that crosses groups.
        /// Example: a first message from MF moves index from LBAND to MF and sends the RTCM
        /// interface command.
        /// </summary>
        private void Initialise(Stream streamID)
        {
            if ((this.initialised)) { return; }
            
            // Clearing the lock lets the first message be sent, unless ChangeInterfaceMode sets it
            // again just below.
            ModeSwitch.Lock = false;
            this.initialised = true;

            Stream last = this.index;

            this.index = streamID;

            this.ChangeInterfaceMode(last);
        }
        
        /// <summary>
        /// Records when accepted messages arrive. Messages the filter rejects leave the timestamps
        /// and LastMsg untouched.
        /// </summary>
        private void UpdateStream(int id, RTCM.Message msg)
        {
            if (this.rtcmStream[id].Filter.AcceptMessage(msg))
            {
                // GetType here is the message's RTCM type number, not the .NET type.
                switch (msg.GetType())
                {
                    case 1:    //MsgType 1 DGNSS
                    case 9:    //Msg Type 9 Partial DGNSS
                    case 31:   //MsgType 31 IOD
                    {
                        // When the STANDARD status is Error, old stations are forgotten, so stale
                        // stations do not keep the averaged age high once fresh messages arrive.
                        if (this.rtcmStream[id].Status[2] == StreamStatus.Error)
                        {
                            this.rtcmStream[id].LastDGNSS.Clear();
                        }

                        // One entry per station ID; the STANDARD age is later averaged over all of
                        // them.
                        if (this.rtcmStream[id].LastDGNSS.ContainsKey(msg.Header.StationID)) //If the station is already in the dictionary...
                        {
                            this.rtcmStream[id].LastDGNSS[msg.Header.StationID] = msg.Header.GPSTime; //..update it with the station id and GPS Time
                        }
                        else
                        {
                            this.rtcmStream[id].LastDGNSS.Add(msg.Header.StationID, msg.Header.GPSTime);
                        }
                    }
                    break;

                    case 39: //MsgType 39 Apex PPP & SBAS
                    case 51: //MsgType 51 ultra Complex
                    {
                        // Both Apex and ultra messages write slot 0 (APEX).
                        this.rtcmStream[id].LastPPP[0] = msg.Header.GPSTime;
                    }
                    break;

                    case 44: //MsgType 44 DGPS Telegram
                    case 49:    //MsgType 49 Differential position information (Point Driver Applications)
                    {
                        // These telegram types write slot 1, which is the slot CheckLorlerixPPP
                        // reads when pppMode is ULTRA.
                        this.rtcmStream[id].LastPPP[1] = msg.Header.GPSTime;
                    }
                    break;
                }

                // Any accepted type, including ones with no case above, becomes the cached last
                // message.
                this.rtcmStream[id].LastMsg = (RTCM.Message)msg;
            }
        }

        /// <summary>
        /// Recomputes every feed's three statuses from message ages, then calls Switch. Slots with
        /// no data keep their previous status.
        /// </summary>
        private void UpdateStatus()
        {
            this.solIsPpp = this.oemProxy.Observation.Position.FixInfo.Mode;

            GPSTime now = this.Now();

            foreach (Stream stream in this.streams)
            {
                int st = (int)stream;
                foreach (Solution solution in this.solutions)
                {
                    int? age = null;
                    int warningTimeout = this.pppWarning;
                    int errorTimeout = this.pppError;

                    switch (solution)
                    {
                        case Solution.APEX:
                        case Solution.ULTRA:
                        {
                            // PPP slots use the longer 100/300 s limits only while the receiver
                            // reports a PPP-converging or precise fix; otherwise the standard
                            // 60/80 s limits apply.
                            if (this.solIsPpp != PositionMode.PPP_Converging && this.solIsPpp != PositionMode.Precise)
                            {
                                warningTimeout = this.stndWarning;
                                errorTimeout = this.stndError;
                            }

                            // continue moves on to the next solution, so a Zero slot keeps its
                            // status.
                            if (this.rtcmStream[st].LastPPP[(int)solution].IsZero) { continue; }
                            {
                                // Whole seconds, truncated toward zero by the cast.
                                TimeSpan t = now - this.rtcmStream[st].LastPPP[(int)solution];
                                age = (int)t.TotalSeconds;
                            }
                        }
                        break;

                        case Solution.STANDARD:
                        {
                            // No stations tracked: skip, keeping the previous status.
                            if (this.rtcmStream[st].LastDGNSS.Values.Count == 0) { continue; }

                            warningTimeout = this.stndWarning;
                            errorTimeout = this.stndError;
                            // The age is the mean of per-station ages, each truncated to whole
                            // seconds, with integer division. Example: stations 50 s and 75 s old
                            // give 125 / 2 = 62, above 60 and at most 80, so Warning.
                            int accumulator = 0;
                            foreach (GPSTime lastGPSTime in this.rtcmStream[st].LastDGNSS.Values)
                            {
                                accumulator += (int)(now - lastGPSTime).TotalSeconds;
                            }

                            age = accumulator / this.rtcmStream[st].LastDGNSS.Values.Count;
                        }
                        break;
                    }

                    if (age.HasValue)
                    {
                        // Boundaries are inclusive. With 60/80, an age of 60 is Good, 80 is
                        // Warning and 81 is Error.
                        if (age <= warningTimeout && age.HasValue)
                        {
                            this.rtcmStream[st].Status[(int)solution] = StreamStatus.Good;
                        }
                        else if (age > warningTimeout && age <= errorTimeout && age.HasValue)
                        {
                            this.rtcmStream[st].Status[(int)solution] = StreamStatus.Warning;
                        }
                        else
                        {
                            this.rtcmStream[st].Status[(int)solution] = StreamStatus.Error;
                        }
                    }
                }
            }

            // Selection runs after every feed's status has been refreshed in this pass.
            this.Switch();
        }

        /// <summary>
        /// Picks the output stream in fixed priority: Lorlerix PPP, then Lorlerix DGNSS, then
        /// third-party DGNSS, and LBAND if none qualifies. The previous index is kept so
        /// ChangeInterfaceMode can detect a change between groups.
        /// </summary>
        private void Switch()
        {
            // Each check writes index directly when it succeeds, so the first passing check wins.
            Stream last = this.index;

            bool setIfValid = this.CheckLorlerixPPP();

            if (!setIfValid) { setIfValid = this.CheckLorlerixDGNSS(); }

            if (!setIfValid) { setIfValid = this.CheckThirdParty(); }

            if (!setIfValid) { this.index = Stream.LBAND; } //if there is no good used LBAND as default
            
            this.ChangeInterfaceMode(last);
        }

        /// <summary>
        /// Looks only at the pppMode slot of the three Lorlerix feeds. Any Good candidate, in
        /// LBAND, XRTCM1, XRTCM2 order, beats any Warning one, and Error or Uninitialised never
        /// qualify. Example: LBAND Warning and XRTCM2 Good selects XRTCM2.
        /// </summary>
        private bool CheckLorlerixPPP()
        {
            if(!this.rtcmStream[(int)Stream.LBAND].LastPPP[(int)this.pppMode].IsZero && this.rtcmStream[(int)Stream.LBAND].Status[(int)this.pppMode] == StreamStatus.Good)
            {
                this.index = Stream.LBAND;
            }
            else if (!this.rtcmStream[(int)Stream.XRTCM1].LastPPP[(int)this.pppMode].IsZero && this.rtcmStream[(int)Stream.XRTCM1].Status[(int)this.pppMode] == StreamStatus.Good)
            {
                this.index = Stream.XRTCM1;
            }
            else if (!this.rtcmStream[(int)Stream.XRTCM2].LastPPP[(int)this.pppMode].IsZero && this.rtcmStream[(int)Stream.XRTCM2].Status[(int)this.pppMode] == StreamStatus.Good)
            {
                this.index = Stream.XRTCM2;
            }
            else if (!this.rtcmStream[(int)Stream.LBAND].LastPPP[(int)this.pppMode].IsZero && this.rtcmStream[(int)Stream.LBAND].Status[(int)this.pppMode] == StreamStatus.Warning)
            {
                this.index = Stream.LBAND;
            }
            else if (!this.rtcmStream[(int)Stream.XRTCM1].LastPPP[(int)this.pppMode].IsZero && this.rtcmStream[(int)Stream.XRTCM1].Status[(int)this.pppMode] == StreamStatus.Warning)
            {
                this.index = Stream.XRTCM1;
            }
            else if (!this.rtcmStream[(int)Stream.XRTCM2].LastPPP[(int)this.pppMode].IsZero && this.rtcmStream[(int)Stream.XRTCM2].Status[(int)this.pppMode] == StreamStatus.Warning)
            {
                this.index = Stream.XRTCM2;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same Good-before-Warning order over the STANDARD status of the Lorlerix feeds, and a
        /// feed must have at least one tracked station.
        /// </summary>
        private bool CheckLorlerixDGNSS()
        {
            int dgnss = (int)Solution.STANDARD;
            if (this.rtcmStream[(int)Stream.LBAND].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.LBAND].Status[dgnss] == StreamStatus.Good)
            {
                this.index = Stream.LBAND;
            }
            else if (this.rtcmStream[(int)Stream.XRTCM1].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.XRTCM1].Status[dgnss] == StreamStatus.Good)
            {
                this.index = Stream.XRTCM1;
            }
            else if (this.rtcmStream[(int)Stream.XRTCM2].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.XRTCM2].Status[dgnss] == StreamStatus.Good)
            {
                this.index = Stream.XRTCM2;
            }
            else if (this.rtcmStream[(int)Stream.LBAND].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.LBAND].Status[dgnss] == StreamStatus.Warning)
            {
                this.index = Stream.LBAND;
            }
            else if (this.rtcmStream[(int)Stream.XRTCM1].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.XRTCM1].Status[dgnss] == StreamStatus.Warning)
            {
                this.index = Stream.XRTCM1;
            }
            else if (this.rtcmStream[(int)Stream.XRTCM2].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.XRTCM2].Status[dgnss] == StreamStatus.Warning)
            {
                this.index = Stream.XRTCM2;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reached only when no Lorlerix feed qualifies; MF is preferred over UHF at each status
        /// level.
        /// </summary>
        private bool CheckThirdParty()
        {
            int dgnss = (int)Solution.STANDARD;
            if (this.rtcmStream[(int)Stream.MF].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.MF].Status[dgnss] == StreamStatus.Good)
            {
                this.index = Stream.MF;
            }
            else if (this.rtcmStream[(int)Stream.UHF].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.UHF].Status[dgnss] == StreamStatus.Good)
            {
                this.index = Stream.UHF;
            }
            else if (this.rtcmStream[(int)Stream.MF].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.MF].Status[dgnss] == StreamStatus.Warning)
            {
                this.index = Stream.MF;
            }
            else if (this.rtcmStream[(int)Stream.UHF].LastDGNSS.Values.Count != 0 && this.rtcmStream[(int)Stream.UHF].Status[dgnss] == StreamStatus.Warning)
            {
                this.index = Stream.UHF;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resends the feed's cached message through SendBytes, so it gets a fresh sequence number
        /// and is dropped while the lock is held. Nothing happens when no message is cached.
        /// </summary>
        private void SendLast(int id)
        {
            if (this.rtcmStream[id].LastMsg != null) { this.SendBytes(this.rtcmStream[id].LastMsg); }
        }

        /// <summary>
        /// Reconfigures the receiver only when the index crosses between Lorlerix feeds and
        /// third-party feeds. Moves within a group return early with no command and no settings
        /// save.
        /// </summary>
        private void ChangeInterfaceMode(Stream previous)
        {
            List<Stream> lorlerix = new List<Stream> { Stream.LBAND, Stream.XRTCM1, Stream.XRTCM2 };
            List<Stream> thirds = new List<Stream> { Stream.MF, Stream.UHF };

            string chosen = null;

            eRTCMType rtcmType = eRTCMType.LORLERIX_RTCM;

            // Only a move from a third-party feed to a Lorlerix feed, or the reverse, reaches the
            // command path. Every other case, including no change, returns.
            if (lorlerix.Contains(this.index) && thirds.Contains(previous))
            {
                chosen = "LORLERIX_RTCM";
                rtcmType = eRTCMType.LORLERIX_RTCM;
            }
            else if (thirds.Contains(this.index) && lorlerix.Contains(previous))
            {
                chosen = "RTCM";
                rtcmType = eRTCMType.RTCM;
            }
            else { return; }

            if (chosen != null)
            {
                // The lock stops SendBytes and some diagnostic lines until
                // modeSwitchTimeout_Elapsed clears it, so no RTCM output is written while the
                // receiver changes mode.
                ModeSwitch.Lock = true;

                this.oemProxy.Control.Device.SendMessage(new StdMessage("Set Interface Mode", Encoding.ASCII.GetBytes("INTERFACEMODE COM3 " + chosen + " NOVATEL OFF\r\n")));
                // SAVECONFIG follows, so the new mode is kept in the receiver's saved
                // configuration.
                this.oemProxy.Control.Device.SendMessage(new StdMessage("Save Config", Encoding.ASCII.GetBytes("SAVECONFIG\r\n")));

                // Starts the MODE_SWITCH_TIMEOUT countdown to releasing the lock.
                this.modeSwitchTimeout.Start();
            }

            // The chosen type is stored through RTCMSwitchState after the commands are sent.
            RTCMSwitchState.saveSettings(rtcmType);

            if(this.mergedRtcmSocket != null)
            {
                this.mergedRtcmSocket.SendBytes(new Bytes("RTCM Switch settings updated: " + rtcmType.ToString() + "\r\n"));
            }
        }

        /// <summary>
        /// Stopping first makes the timer fire once per mode change; clearing the lock resumes
        /// output.
        /// </summary>
        private void modeSwitchTimeout_Elapsed(object sender, EventArgs ea)
        {
            modeSwitchTimeout.Stop();
            ModeSwitch.Lock = false;
            
        }

        /// <summary>
        /// Compares two sequences as multisets: they are equal only if every value occurs the same
        /// number of times in both, order ignored. Example: [1,3,3] and [3,1,3] are equal, but
        /// [1,3] and [1,3,3] are not, because the extra 3 drives its count to -1. Two empty
        /// sequences are equal.
        /// </summary>
        public bool RTCMTypesAreEqual<T>(IEnumerable<T> list1, IEnumerable<T> list2)
        {
            var cnt = new Dictionary<T, int>();
            foreach (T s in list1)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]++;
                }
                else
                {
                    cnt.Add(s, 1);
                }
            }
            foreach (T s in list2)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]--;
                }
                else
                {
                    return false;
                }
            }
            return cnt.Values.All(c => c == 0);
        }

        #region ICycle

        /// <summary>
        /// Current system time converted to UTC and then to GPS time; used for all ages and for the
        /// once-per-second report.
        /// </summary>
        private GPSTime Now()
        {
            return GPSTime.FromUTC(DateTime.Now.ToUniversalTime());
        }

        /// <summary>
        /// Each timer tick first updates statuses and possibly switches, then lets every socket and
        /// proxy run its own cycle.
        /// </summary>
        public void Cycle(object sender, EventArgs args)
        {
            this.UpdateStatus();

            foreach (RTCMStream stream in this.rtcmStream)
            {
                stream.Socket.Cycle();
            }

            this.lbrProxy.Cycle(sender, args);
            this.oemProxy.Cycle(sender, args);
            this.gnssDataSocket.Cycle();

            if (this.mergedRtcmSocket != null)
            {
                this.mergedRtcmSocket.Cycle();

                // Reports the selected feed at most once per second, and not while a mode switch
                // holds the lock. A tick skipped for the lock still moves then forward.
                if((this.Now() - this.then).TotalSeconds >= 1)
                {
                    this.then = this.Now();

                    if(!ModeSwitch.Lock)
                    {
                        this.mergedRtcmSocket.SendBytes(new Bytes(this.Now().ToString() + "-> " + this.index.ToString() + "\r\n"));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Shape of one feed's state; RTCMStream implements it.
        /// </summary>
        public interface IRTCMStream
        {
            CheckedClientSocketDevice Socket { get; }
            RTCM.Parser Parser { get; }
            Lorlerix.API.Tools.TypedRTCMFilter Filter { get; set; }
            /// <summary>
            /// Status has one entry per Solution value, and LastPPP one entry each for APEX and
            /// ULTRA, as created by RTCMStream.
            /// </summary>
            List<StreamStatus> Status { get; set; }
            List<GPSTime> LastPPP { get; set; }
            Dictionary<int, GPSTime> LastDGNSS { get; set; }
            RTCM.Message LastMsg { get; set; }
        }

        /// <summary>
        /// Holds one feed: its client socket, parser and type filter, plus the timestamps and last
        /// message used for status and switching.
        /// </summary>
        public class RTCMStream : IRTCMStream
        {
            private CheckedClientSocketDevice socket;
            private RTCM.Parser parser;
            private TypedRTCMFilter filter;
            private List<StreamStatus> status;
            private List<GPSTime> lastPPP;
            private Dictionary<int, GPSTime> lastDGNSS;
            private RTCM.Message lastMsg;

            public RTCMStream(Stream id)
            {
                this.parser = new RTCM.Parser();
                
                // Until a type list arrives from the LBR1 proxy, every feed accepts only types 1,
                // 3, 9, 31 and 32. The third-party feeds keep this filter, since UpdateRTCMTypes
                // rebuilds only the three Lorlerix ones.
                this.filter = new TypedRTCMFilter(new List<int>() { 1, 3, 9, 31, 32 });
                // Three statuses indexed by Solution (APEX, ULTRA, STANDARD) and two PPP times
                // indexed by APEX and ULTRA, all starting unset.
                this.status = new List<StreamStatus>() { StreamStatus.Uninitialised, StreamStatus.Uninitialised, StreamStatus.Uninitialised };
                this.lastPPP = new List<GPSTime>() { GPSTime.Zero, GPSTime.Zero };
                this.lastDGNSS = new Dictionary<int, GPSTime>();

                int port = 0;

                // Each Stream value maps to its own configured port on the shared host.
                switch (id)
                {
                    case Stream.LBAND: { port = Settings.App.LbandPort; } break;
                    case Stream.XRTCM1: { port = Settings.App.Ext1Port; } break;
                    case Stream.XRTCM2: { port = Settings.App.Ext2Port; } break;
                    case Stream.MF: { port = Settings.App.IalaPort; } break;
                    case Stream.UHF: { port = Settings.App.AdlPort; } break;
                }

                
                this.socket = new CheckedClientSocketDevice(Settings.App.Host, port);               
            }

            public CheckedClientSocketDevice Socket { get { return this.socket; } }
            public RTCM.Parser Parser { get { return this.parser; } }
            /// <summary>
            /// Setting a filter calls ClearTypes on the current one before replacing it.
            /// </summary>
            public TypedRTCMFilter Filter { get { return this.filter; } set { this.filter.ClearTypes(); this.filter = value; } }
            public List<StreamStatus> Status { get { return this.status; } set { this.status = value; } }
            public List<GPSTime> LastPPP { get { return this.lastPPP; } set { this.lastPPP = value; } }
            public Dictionary<int, GPSTime> LastDGNSS { get { return this.lastDGNSS; } set { this.lastDGNSS = value; } }
            public RTCM.Message LastMsg { get { return this.lastMsg; } set { this.lastMsg = value; } }
        }        
    }
}
