/*
 * Merges GNSS NMEA sentences, a separate heading feed, RTCM type 59 messages and L-band decoder
 * status into one system status. Each parser or decoder callback writes into the `working` status
 * and stamps an ArrivalMonitor for that input. Monitor state changes are copied back into
 * `working`. Cycle checks every monitor against its own age limit using the shared timer age.
 * FireStatusChanged copies `working` into `current`, the snapshot exposed through Status, and then
 * notifies subscribers; the `decoding` flag lets a whole message decode end in a single
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXMETRA.IO;
using IXMETRA.IO.NMEA;
using IXMETRA.IO.RTCM;
using IXMETRA.Coord;
using Telegram = IXMETRA.IO.NMEA.Telegram;

using Dravonix.LBandDecoder;


namespace Dravonix.Work {
    /// <summary>
    /// Holds two status objects: `working`, which every handler edits, and `current`, which only
    /// changes when FireStatusChanged copies `working` into it.
    /// </summary>
    public class Converter {
        
        /// <summary>
        /// Static, so it is shared by every Converter. When true, type 59 arrival is taken from the
        /// L-band decoder in Cycle and RTCM messages are dropped in rtcmParser_MessageOut.
        /// </summary>
        public static bool UseLorlerixSubscriptionMessage { get { return useLorlerixSubscriptionMessage; } set { useLorlerixSubscriptionMessage = value; } }
        private static bool useLorlerixSubscriptionMessage = true;

        /// <summary>
        /// Backing delegate for StatusChanged; the event accessors change it with compare-exchange
        /// retry loops instead of a lock.
        /// </summary>
        private EventHandler statusChanged;

        private IDevice device;

        private IDevice headingDevice;

        private IDevice rtcmDevice;
        private IDevice lbandDevice;
        //the text/nmea handler
        private NMEAParser parser;
        private NMEAParser headingParser;
        private LBR1Component lbandDecoder;
        //the rtcm type59 text handler
        private IXMETRA.IO.RTCM.Parser rtcmParser;

        private StandardSystemStatus working, current;

        private ZDAMessage.Builder zdaBuilder;
        private GSAMessage.Builder gsaBuilder;
        private GSTMessage.Builder gstBuilder;
        private VTGMessage.Builder vtgBuilder;
        private THSMessage.Builder thsBuilder;

        
        private bool decoding; //indicates that a status 'report' which will be followed by a status 'update' is underway


        /// <summary>
        /// The same 2000 ms limit also decides when the main input may take over heading from the
        /// heading device.
        /// </summary>
        private static double InputTimeOutMS = 2000;

        private double msInputLimit;

        //tell us when the last ZDA,GGA,GST,GSV and GSA messages arrived
        private ArrivalMonitor zdaInput, ggaInput, gstInput, gsvInput, gsaInput;

        //tell us when the last usable VTG message arrived
        private static double VTGInitTimeOutMS = 30000;
        /// <summary>
        /// Replaces the 30000 ms initial VTG limit once the first OK or Incomplete VTG arrives.
        /// </summary>
        private static double VTGTimeOutMS = 2000;
        /// <summary>
        /// If no VTG has passed SetFromVTG for longer than this, Cycle downgrades an OK VTG state
        /// to Incomplete.
        /// </summary>
        private static double VTGValidTimeOutMS = 5000;
        private double msInputLimitValidVTG, msInputLimitVTG;
        private ArrivalMonitor vtgInput;

        //heading input
        private static double HeadingInitTimeOutMS = 30000;
        /// <summary>
        /// HeadingInitTimeOutMS above is static but is overwritten by every constructor from that
        /// instance's user config, so the most recently built Converter sets it for all.
        /// </summary>
        private static double HeadingTimeOutMS = 2000;
        private double msInputLimitHeading;
        private ArrivalMonitor headingInput;

        //type 59 input
        private static double Type59InitTimeOutMS = 900000;
        /// <summary>
        /// Type 59 starts with a 900000 ms (15 minute) limit and switches to 21600000 ms (6 hours)
        /// after the first OK arrival.
        /// </summary>
        private static double Type59TimeOutMS = 21600000;
        private double msInputLimitType59;
        private ArrivalMonitor type59Input;

        //lband decoder input
        private static double LBandTimeOutMS = 30000;
        /// <summary>
        /// The L-band limit is fixed at 30000 ms and is never changed by the code shown.
        /// </summary>
        private double msInputLimitLBand;
        private ArrivalMonitor lbandStatusInput;

        //for timing low speed detection with the vtg message age
        private double lastVTGValidMS;

        private IWorker worker;

        private PositionBuffer positionBuffer;

        /// <summary>
        /// Once the main input has supplied heading, it keeps doing so whatever the heading
        /// device's age. It stops only when a heading-device message clears this flag.
        /// </summary>
        private Boolean usingMainInputForHeading;


        /// <summary>
        /// Collects GSA sentences per mode so a joined extended GSA can be used when one is
        /// available.
        /// </summary>
        private GSAMessageJoinerCollection gsaJoiner; 


        public Converter()
            : this((IWorker)null) {
        }
        /// <summary>
        /// `worker` is read straight away for UserConfig and LorlerixConfig, so it must be assigned
        /// before the position buffer and limits are set up. Every limit starts at its initial
        /// value.
        /// </summary>
        public Converter(IWorker worker) {
            this.worker = worker;

            gsaJoiner = new GSAMessageJoinerCollection();
            
            positionBuffer = new PositionBuffer(this.worker.UserConfig);

            decoding = false;

            TimeManager.Initialise();
            
            device = null;
            headingDevice = null;
            rtcmDevice = null;

            parser = new NMEAParser();
            parser.MessageDecoded += new MessageCallback(parser_MessageDecoded);

            headingParser = new NMEAParser();
            headingParser.MessageDecoded += new MessageCallback(headingParser_MessageDecoded);

            rtcmParser = new IXMETRA.IO.RTCM.Parser();
            rtcmParser.MessageOut += new IXMETRA.IO.Parser.OnMessage(rtcmParser_MessageOut);

            lbandDecoder = new LBR1Component();
            lbandDecoder.StatusUpdated += new EventHandler(lbandComponent_StatusChanged);


            // Converts the configured maximum age to milliseconds, e.g. a value of 10 gives 10000.
            HeadingInitTimeOutMS = worker.UserConfig.HeadingInputMaxAge * 1000;
            msInputLimit = InputTimeOutMS;
            msInputLimitType59 = Type59InitTimeOutMS;
            msInputLimitVTG = VTGInitTimeOutMS;
            msInputLimitValidVTG = VTGValidTimeOutMS;
            msInputLimitHeading = HeadingInitTimeOutMS;
            msInputLimitLBand = LBandTimeOutMS;

            zdaBuilder = new ZDAMessage.Builder();
            gsaBuilder = new GSAMessage.Builder();
            gstBuilder = new GSTMessage.Builder();
            vtgBuilder = new VTGMessage.Builder();
            thsBuilder = new THSMessage.Builder();

            zdaInput = new ArrivalMonitor();
            ggaInput = new ArrivalMonitor();
            gstInput = new ArrivalMonitor();
            gsvInput = new ArrivalMonitor();
            gsaInput = new ArrivalMonitor();
            vtgInput = new ArrivalMonitor();
            headingInput = new ArrivalMonitor();
            type59Input = new ArrivalMonitor();
            lbandStatusInput = new ArrivalMonitor();
            // The five core sentence monitors share one handler, which re-copies all five states
            // whenever any one of them changes.
            zdaInput.StateChanged += new EventHandler(InputStateChanged);
            ggaInput.StateChanged += new EventHandler(InputStateChanged);
            gstInput.StateChanged += new EventHandler(InputStateChanged);
            gsvInput.StateChanged += new EventHandler(InputStateChanged);
            gsaInput.StateChanged += new EventHandler(InputStateChanged);
            vtgInput.StateChanged += new EventHandler(VTGInputStateChanged);
            headingInput.StateChanged += new EventHandler(HeadingInputStateChanged);
            type59Input.StateChanged += new EventHandler(Type59InputStateChanged);
            lbandStatusInput.StateChanged += new EventHandler(LBandStatusInputStateChanged);

            working = new StandardSystemStatus();
            current = new StandardSystemStatus();

            // Both status objects get the same VTG buffer length from the config.
            working.VTGBuffer.BufferMaxLength = this.worker.LorlerixConfig.VTGBufferLength;
            current.VTGBuffer.BufferMaxLength = this.worker.LorlerixConfig.VTGBufferLength;
        }


        /// <summary>
        /// All monitor handlers update `working` but publish only when no decode is running. During
        /// a decode, the decoding method publishes once at its end.
        /// </summary>
        private void LBandStatusInputStateChanged(object sender, EventArgs e) {
            working.LBandStatus = lbandStatusInput.State;
            if (!decoding) FireStatusChanged();
        }

        private void Type59InputStateChanged(object sender, EventArgs e) {
            // The long type 59 limit is chosen only on the change from NotReceived to OK. Nothing
            // here lowers it again.
            if (working.Type59 == ArrivalState.NotReceived && type59Input.State == ArrivalState.OK) {
                msInputLimitType59 = Type59TimeOutMS;
            }
            working.Type59 = type59Input.State;
            if (!decoding) FireStatusChanged();
        }
        private void VTGInputStateChanged(object sender, EventArgs e) {
            // The first OK or Incomplete VTG after NotReceived shortens the VTG limit from the
            // initial 30000 ms to 2000 ms.
            if (working.VTG == ArrivalState.NotReceived) {
                if (vtgInput.State == ArrivalState.OK || vtgInput.State == ArrivalState.Incomplete) {
                    //it is the first valid input
                    msInputLimitVTG = VTGTimeOutMS;
                }
            }
            working.VTG = vtgInput.State;
            if (!decoding) FireStatusChanged();
        }
        private void HeadingInputStateChanged(object sender, EventArgs e) {
            // Every OK heading state applies the short limit. Cycle restores the initial limit
            // only when heading input is disabled.
            if (headingInput.State == ArrivalState.OK) {
                msInputLimitHeading = HeadingTimeOutMS;
            }
            working.HeadingArrival = headingInput.State;
            if (!decoding) FireStatusChanged();
        }
        private void InputStateChanged(object sender, EventArgs e) {
            working.ZDA = zdaInput.State;
            working.GGA = ggaInput.State;
            working.GST = gstInput.State;
            working.GSV = gsvInput.State;
            working.GSA = gsaInput.State;
            if (!decoding) FireStatusChanged();
        }
        
        /// <summary>
        /// Ages every monitor against its current limit, using one timer reading `a` so all checks
        /// share the same instant.
        /// </summary>
        public void Cycle() {
            bool headingEnabled = worker.UserConfig.HeadingInputEnabled;

            double a = IXMETRA.Timer.AgeMS;
            zdaInput.Check(a, msInputLimit);
            ggaInput.Check(a, msInputLimit);
            gstInput.Check(a, msInputLimit);
            gsvInput.Check(a, msInputLimit);
            gsaInput.Check(a, msInputLimit);
            // Example: a = 12000 and the last valid VTG at 6000 give g = 6000, which is more than
            // 5000. An OK VTG then becomes Incomplete, and the normal Check is skipped for this
            // cycle.
            double g = a - lastVTGValidMS;
            if (g > msInputLimitValidVTG && vtgInput.State == ArrivalState.OK) {
                vtgInput.SetState(ArrivalState.Incomplete);
            } else {
                vtgInput.Check(a, msInputLimitVTG);
            }
            if (headingEnabled) {
                // While heading is enabled but has never arrived, the monitor is stamped with a
                // failed update at the current age before Check runs.
                if (headingInput.State == ArrivalState.NotReceived) {
                    headingInput.Updated(a, false);
                }
                headingInput.Check(a, msInputLimitHeading);
            } else {
                // When heading is disabled, the monitor is cleared and the long initial limit is
                // restored, so re-enabling gets the full grace period again.
                headingInput.Reset();
                msInputLimitHeading = HeadingInitTimeOutMS;
            }

            //Used the subscription message (RTCM 1700) to determine subscription info, rather than parsing type 59
            //message.
            if (useLorlerixSubscriptionMessage) {
                // In subscription-message mode, type 59 is marked received from the decoder's
                // HasType59 flag, using the decoder's subscription message age as the update time.
                double lastMessageAge = lbandDecoder.LastSubscriptionMessageAgeMS;
                
                if (lbandDecoder.HasType59) {
                    type59Input.Updated(lastMessageAge, true);
                }
            }

            type59Input.Check(a, msInputLimitType59, true);
            lbandStatusInput.Check(a, msInputLimitLBand, true);

        }

        public void UpdateConfig() {
            positionBuffer.UpdateConfig();
        }
        
        /// <summary>
        /// Handles RTCM output for type 59 only, and only when the subscription-message mode is
        /// off.
        /// </summary>
        private void rtcmParser_MessageOut(object message) {
            //Ignore RTCM messages when the subscription status comes from the subscription message.
            if (useLorlerixSubscriptionMessage) {
                return;
            }

            bool valid = false;

            decoding = true;
            
            IXMETRA.IO.RTCM.Message messageRTCM = message as IXMETRA.IO.RTCM.Message;
            // This is the RTCM message's own GetType, which returns an int message number compared
            // with Type59.Type, not object.GetType.
            int type = messageRTCM.GetType();

            if (type == Type59.Type) {
                Type59 type59 = new Type59();
                if (type59.SetFrom(messageRTCM)) {
                    int userCode = type59.Usercode;
                    type59Input.Updated(IXMETRA.Timer.AgeMS, true);
                    valid = true;
                }
            }

            decoding = false;
            // Publishes only when a type 59 message decoded successfully; other RTCM types change
            // nothing.
            if (valid) FireStatusChanged();
        }
        
        /// <summary>
        /// Handles the dedicated heading device. The enabled check returns before `decoding` is
        /// set, so an early exit leaves the flag false.
        /// </summary>
        private void headingParser_MessageDecoded(IMessage message) {
            bool valid = false;
            HeadingType receivedType = worker.UserConfig.HeadingInputType;
            if ( !worker.UserConfig.HeadingInputEnabled ) {
                return;
            }
            decoding = true;

            if ( receivedType == HeadingType.HDT ) {
                HDTMessage hdt = message as HDTMessage;
                if ( hdt != null ) {
                    // A message from the heading device takes heading back from the main-input
                    // fallback.
                    usingMainInputForHeading = false;
                    bool check = working.SetFromHDT(hdt);
                    headingInput.Updated(headingParser.StartMS, check);
                    valid = true;
                }
            } else if ( receivedType == HeadingType.THS ) {
                IXMETRA.IO.NMEA.Message mess = message as IXMETRA.IO.NMEA.Message;
                if ( mess != null ) {
                    Telegram tel = mess.TheTelegram;
                    // THS is rebuilt from the raw telegram with the builder rather than cast from
                    // the decoded message. Messages with NotValid mode are ignored.
                    if ( thsBuilder.Accepts(tel.Type) ) {
                        THSMessage ths = thsBuilder.Construct(tel) as THSMessage;
                        if ( ( ( ths != null ) ) && ( ths.Mode != THSMode.NotValid ) ) {
                            usingMainInputForHeading = false;
                            bool check = working.SetFromTHS(ths);
                            headingInput.Updated(headingParser.StartMS, check);
                            valid = true;
                        }
                    }
                }
            }


            decoding = false;
            if ( valid ) FireStatusChanged();
        }

        /// <summary>
        /// Always copies the decoder status into `working` and stamps the monitor. It publishes
        /// only when the tracker status differs from the last published one; other changes wait for
        /// the next publish.
        /// </summary>
        private void lbandComponent_StatusChanged(Object sender, EventArgs args) {
            bool valid = false;

            ILBandStatus lBandStatus = lbandDecoder.Status;
            if ( lBandStatus != null ) {
                if ( ( current.LBandTrackerStatus != lBandStatus.TrackerStatus ) ) {
                    valid = true;
                }
                working.SetFromLBand(lBandStatus);
                lbandStatusInput.Updated(IXMETRA.Timer.AgeMS, true);
            }

            if ( valid ) FireStatusChanged();
        }

        /// <summary>
        /// One message is tested against every branch in turn. Each matching branch updates
        /// `working` and its monitor, and a single publish happens at the end if any branch
        /// succeeded.
        /// </summary>
        private void parser_MessageDecoded(IMessage message) {
            decoding = true;
            HeadingType headingType = worker.UserConfig.HeadingInputType;
            // Heading from the main input is used only as a fallback, and only when heading input
            // and the fallback option are both enabled.
            bool headingComplementary = ( worker.UserConfig.HeadingInputEnabled ) && ( worker.LorlerixConfig.UseFallbackHeading );

            bool valid = false;
            GGAMessage gga = message as GGAMessage;
            if ( gga != null ) {
                bool check = working.SetFromGGA(gga);
                ggaInput.Updated(parser.StartMS, check);
                
                
                // A position fix is buffered with the antenna offset negated (right and forward)
                // and the worker's current heading. A GGA without a position still adds a null
                // entry timestamped now.
                if ( gga.HasPosition ) {
                    Geog geog = new Geog(gga.TheLatitude, gga.TheLongitude, gga.HeightDP);

                    //We can add details of the antenna offset and heading in the GGA
                    positionBuffer.Add(geog, TimeManager.UTCNow, new Offset(-worker.TargetsConfig.AntOffsetRight, -worker.TargetsConfig.AntOffsetForward, 0.0), worker.Heading);
                }
                else {
                    positionBuffer.Add(null, TimeManager.UTCNow);
                }
                
                valid = true;
            }
            GSVMessage gsv = message as GSVMessage;
            if ( gsv != null ) {
                bool check = working.SetFromGSV(gsv);
                gsvInput.Updated(parser.StartMS, check);
                valid = true;
            }
            if ( headingComplementary && ( headingType == HeadingType.HDT ) ) {
                HDTMessage hdt = message as HDTMessage;
                if ( hdt != null ) {
                    // Fallback rule: the main HDT is used when the heading device's last update is
                    // more than msInputLimit old, or when fallback is already active. Example:
                    // last heading at 10000 and StartMS 12500 give an age of 2500, which exceeds
                    // 2000, so the main input takes over.
                    if ( ( headingInput.GetAge(parser.StartMS) > msInputLimit ) || ( usingMainInputForHeading ) ) {
                        usingMainInputForHeading = true;
                        bool check = working.SetFromHDT(hdt);
                        headingInput.Updated(parser.StartMS, check);
                        valid = true;
                    }
                }
            }
            IMessage gen = message;
            if ( gen != null ) {
                // The message is turned back into a telegram so the ZDA, GSA, GST, VTG and THS
                // builders can check its type and construct their own message objects.
                Telegram telegram = gen.CreateTelegram();
                if ( zdaBuilder.Accepts(telegram.Type) ) {
                    ZDAMessage zda = zdaBuilder.Construct(telegram) as ZDAMessage;
                    if ( zda != null ) {
                        bool check = working.SetFromZDA(zda);
                        zdaInput.Updated(parser.StartMS, check);
                        valid = true;
                    }
                }
                if ( gsaBuilder.Accepts(telegram.Type) ) {
                    GSAMessage gsa = gsaBuilder.Construct(telegram) as GSAMessage;
                    if ( gsa != null ) {
                        gsaJoiner.AddMessage(gsa);
                        // The joiner for this GSA's mode is used in its extended form if it has
                        // one. Otherwise the single GSA is applied as is.
                        GSAMessageJoiner joiner = gsaJoiner.GetMessageJoiner(gsa.Mode);
                        if ( joiner.IsExtended ) {
                            GSAMessageExtended extendedGSA = joiner.ExtendedMessage;
                            bool check = working.SetFromGSA(extendedGSA);
                            gsaInput.Updated(parser.StartMS, check);
                        }
                        else {
                            bool check = working.SetFromGSA(gsa);
                            gsaInput.Updated(parser.StartMS, check);
                        }

                        valid = true;
                    }
                }

                if ( gstBuilder.Accepts(telegram.Type) ) {
                    GSTMessage gst = gstBuilder.Construct(telegram) as GSTMessage;
                    if ( gst != null ) {
                        // The GST is applied with the user's input and output SD modes.
                        bool check = working.SetFromGST(gst, worker.UserConfig.InSDMode, worker.UserConfig.OutSDMode );
                        gstInput.Updated(parser.StartMS, check);
                        valid = true;
                    }
                }
                if ( vtgBuilder.Accepts(telegram.Type) ) {
                    VTGMessage vtg = vtgBuilder.Construct(telegram) as VTGMessage;
                    // A VTG telegram that cannot be built still stamps the monitor as a failed
                    // arrival, but it does not trigger a publish.
                    if ( vtg == null ) {
                        vtgInput.Updated(parser.StartMS, false);
                    }
                    else {
                        bool check = working.SetFromVTG(vtg);
                        vtgInput.Updated(parser.StartMS, check);
                        // Uses the timer age rather than parser.StartMS, so it matches the clock
                        // Cycle compares it with.
                        if ( check ) lastVTGValidMS = IXMETRA.Timer.AgeMS;
                        valid = true;
                    }
                }
                // THS fallback follows the same age and flag rule as the HDT fallback above.
                if ( ( headingComplementary ) && ( headingType == HeadingType.THS ) && ( thsBuilder.Accepts(telegram.Type) ) ) {
                    THSMessage ths = thsBuilder.Construct(telegram) as THSMessage;
                    if ( ( ths != null ) && ( ths.Mode != THSMode.NotValid ) ) {
                        if ( ( headingInput.GetAge(parser.StartMS) > msInputLimit ) || ( usingMainInputForHeading ) ) {
                            usingMainInputForHeading = true;
                            bool check = working.SetFromTHS(ths);
                            headingInput.Updated(parser.StartMS, check);
                            valid = true;
                        }
                    }
                }
            }
            decoding = false;
            if ( valid ) FireStatusChanged();
        }



        /// <summary>
        /// Detaches the parser from the old device before attaching the new one; assigning null
        /// just detaches.
        /// </summary>
        public IDevice Device { get { return device; } set { SetDevice(value); } }
        private void SetDevice(IDevice value) {
            if ( device != null ) parser.RemoveFrom(device);
            device = value;
            if ( device != null ) parser.ConnectTo(device);
        }

        public IDevice HeadingDevice { get { return headingDevice; } set { SetHeadingDevice(value); } }
        private void SetHeadingDevice(IDevice value) {
            if ( headingDevice != null ) headingParser.RemoveFrom(headingDevice);
            headingDevice = value;
            if ( headingDevice != null ) headingParser.ConnectTo(headingDevice);
        }


        public IDevice RTCMDevice { get { return rtcmDevice; } set { SetRTCMDevice(value); } }
        private void SetRTCMDevice(IDevice value) {
            if ( rtcmDevice != null ) rtcmParser.RemoveFrom(rtcmDevice);
            rtcmDevice = value;
            if ( rtcmDevice != null ) rtcmParser.ConnectTo(rtcmDevice);
        }


        /// <summary>
        /// No parser is attached to the L-band device; the device is passed to the decoder, which
        /// raises StatusUpdated itself.
        /// </summary>
        public IDevice LBandDevice { get { return lbandDevice; } set { SetLBandDevice(value); } }
        private void SetLBandDevice(IDevice value) {
            lbandDevice = value;
            lbandDecoder.LBandDevice = lbandDevice;
        }


        /// <summary>
        /// Returns the published snapshot, not `working`, so readers see the state as of the last
        /// publish.
        /// </summary>
        public ISystemStatus Status { get { 
            return current; 
        } }


        /// <summary>
        /// Lock-free subscribe: read the delegate, combine, and swap only if no other thread
        /// changed it in the meantime; otherwise retry. Remove uses the same loop.
        /// </summary>
        public event EventHandler StatusChanged {
            add {
                EventHandler subscribers;
                EventHandler subscribersOriginal;
                do {
                    subscribers = this.statusChanged;
                    EventHandler subscribersNew = (EventHandler)EventHandler.Combine(subscribers,value);
                subscribersOriginal = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.statusChanged, subscribersNew, subscribers);
                } while ( subscribersOriginal != subscribers );
            }
            remove {
                EventHandler subscribers;
                EventHandler subscribersOriginal;
                do {
                    subscribers = this.statusChanged;
                    EventHandler subscribersNew = (EventHandler)EventHandler.Remove(subscribers,value);
                    subscribersOriginal = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.statusChanged, subscribersNew, subscribers);
                } while ( subscribersOriginal != subscribers );
            }
        }

        public IPositionBuffer PositionBuffer { get { return positionBuffer; } }

        /// <summary>
        /// Replaces the working status from an outside source and publishes it at once.
        /// </summary>
        internal void SetStatus(ISystemStatus status) {
            working.Copy(status); 
            FireStatusChanged();
        }

        /// <summary>
        /// The delegate is read into a local variable, so a concurrent unsubscribe cannot null it
        /// between the check and the call.
        /// </summary>
        private void FireStatusChanged() {
            current.Copy(working);

            EventHandler subscribers = this.statusChanged;
            if (subscribers != null) {
                subscribers(this, EventArgs.Empty);
            }
        }
    }
}
