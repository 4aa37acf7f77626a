/*
 * Collects decoded NMEA GGA, VTG, HDT and GSV sentences and turns them into fields of a Position.
 * NMEAMessageData holds the latest sentence of one type with its arrival time and a run count and
 * raises MessageChanged when it changes; NMEAData groups four such holders, and NMEADataFeature
 * attaches an NMEAData to a Position. NMEAPosition receives each sentence in OnNMEAMessage, stores
 * it in the position's NMEA feature, updates the matching position fields, re-arms a 10 s timer
 * for that sentence type and raises PositionChanged. When a timer fires, the matching No* handler
 * resets the position fields fed by that sentence and removes its timer entry.
 */
using System;
using System.Collections.Generic;
//
using System.IO;
//
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;

using Lorlerix.API.Device;
using IXMETRA.GNSS;
using Lorlerix.API;
using IXMETRA.Coord;


namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Holds the most recent message of one NMEA type; Count numbers consecutive non-null messages
    /// and returns to 0 when null is stored. Its flattening members carry no bytes: BytesRequired
    /// is 0, Encode returns empty Bytes and ReadFrom and WriteTo touch no stream.
    /// </summary>
    public class NMEAMessageData<T> : INMEAMessageData<T>, IRegularClass<INMEAMessageData<T>>, ICloneable, IFlattenable
    {
        private T message;
        //
        private int count;
        private DateTime arrive;
        private EventHandler handler;

        //------------

        public NMEAMessageData()
        {
            message = default(T);
            // Arrival starts at construction time, so Age counts from here until the first
            // message.
            arrive = Timer.Now;
            count = 0;
        }

        public NMEAMessageData(INMEAMessageData<T> data)
        {
            // Copy raises MessageChanged, but no handler can be attached yet at this point.
            Copy(data);
        }

        //-------------
        // Properties:


        public bool IsValid
        {
            // False before the first message and after Reset or after storing null.
            get { return (message != null); }
        }

        public T Message
        {
            get { return message; }
            set { SetMessage(value); }
        }

        public DateTime Arrival
        {
            get { return arrive; }
        }

        public int Count
        {
            get { return count; }
        }

        public double Age
        {
            get { return (Timer.Now - arrive).TotalSeconds; }
        }

        //----------

        public void SetMessage(T _message)
        {
            // Storing null over null is ignored: no new timestamp, no count change and no event.
            if ((message == null) && (_message == null))
                return;

            arrive = Timer.Now;
            message = _message;

            // Example: three messages in a row give Count 3; storing null then resets it to 0 and
            // still stamps the time and raises the event.
            if (message == null)
                count = 0; else
                count++;

            OnMessageChanged();
        }

        public void OnMessageChanged()
        {
            // The delegate is copied first so an unsubscribe between the null check and the call
            // cannot leave a null to invoke; listeners get ValueArgs carrying the current message.
            EventHandler handler2 = handler;

            if (handler2 != null)
                handler2(this,
                    new ValueArgs<T>(message));
        }

        //-------------

        public event EventHandler MessageChanged
        {
            add
            {
                handler += value;
            }
            remove
            {
                handler -= value;
            }
        }

        //-------------
        // IRegularClass<>

        public INMEAMessageData<T> CreateDefault()
        {
            return new NMEAMessageData<T>();
        }

        public INMEAMessageData<T> Clone()
        {
            return new NMEAMessageData<T>(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public void SetToDefault()
        {
            Reset();
        }

        //--------------
        // IReadOnlyRegularClass<>

        public void Copy(INMEAMessageData<T> data)
        {
            // Takes message, count and arrival as they are; the arrival time is not restamped to
            // now.
            message = data.Message;
            count = data.Count;
            arrive = data.Arrival;
            //
            OnMessageChanged();
        }

        //--------------

        public void Reset()
        {
            // Reset raises MessageChanged even if the holder was already empty.
            message = default(T);
            count = 0;
            arrive = Timer.Now;
            OnMessageChanged();
        }

        //------------------
        // IFlattenable:

        public int BytesRequired
        {
            get { return 0; }
        }

        public bool Decode(Bytes bytes)
        {
            // The bytes are ignored and the holder is reset, so decoding always leaves it empty.
            Reset();
            return true;
        }

        public Bytes Encode() { return new Bytes(); }

        public bool ReadFrom(BinaryReader reader)
        {
            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
        }
    }

    //-------------------

    public class NMEAData : INMEAData, IRegularClass<INMEAData>, ICloneable, IFlattenable
    {
        /// <summary>
        /// One holder per sentence type, created once in Init; SetToDefault and Copy change their
        /// contents but never replace the objects, so references obtained from GGA, VTG, HDT and
        /// GSV keep tracking this instance.
        /// </summary>
        private NMEAMessageData<GGAMessage> gga;
        private NMEAMessageData<VTGMessage> vtg;
        private NMEAMessageData<HDTMessage> hdt;
        private NMEAMessageData<GSVMessage> gsv;
        /// <summary>
        /// SetToDefault replaces it with a new Almanac; Copy leaves it as it was.
        /// </summary>
        private Almanac almanac;



        public NMEAData()
        {
            // Init must run before SetToDefault or Copy, both of which call into the holders.
            Init();
            SetToDefault();
        }

        public NMEAData(INMEAData data)
        {
            Init();
            Copy(data);
        }

        private void Init()
        {
            gga = new NMEAMessageData<GGAMessage>();
            vtg = new NMEAMessageData<VTGMessage>();
            hdt = new NMEAMessageData<HDTMessage>();
            gsv = new NMEAMessageData<GSVMessage>();
        }

        public INMEAMessageData<GGAMessage> GGA
        {
            get { return gga; }
        }

        public INMEAMessageData<VTGMessage> VTG
        {
            get { return vtg; }
        }

        public INMEAMessageData<HDTMessage> HDT
        {
            get { return hdt; }
        }

        public INMEAMessageData<GSVMessage> GSV
        {
            get { return gsv; }
        }

        //----------
        // IRegularClass<>

        public INMEAData CreateDefault()
        {
            return new NMEAData();
        }

        public INMEAData Clone()
        {
            return new NMEAData(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        //-----------
        // Lorlerix.APISupport

        public Almanac Almanac
        {
            get { return almanac; }
            set { almanac = value; }
        }

        // --------


        public void SetToDefault()
        {
            gga.SetToDefault();
            vtg.SetToDefault();
            hdt.SetToDefault();
            gsv.SetToDefault();

            almanac = new Almanac();
        }

        // ------------------

        public void Copy(INMEAData data)
        {
            // Each holder raises its own MessageChanged in turn while copying.
            gga.Copy(data.GGA);
            vtg.Copy(data.VTG);
            hdt.Copy(data.HDT);
            gsv.Copy(data.GSV);
        }

        //--------
        // Setters


        public void SetGGA(GGAMessage message)
        {
            gga.SetMessage(message);
        }

        public void SetVTG(VTGMessage message)
        {
            vtg.SetMessage(message);
        }

        public void SetHDT(HDTMessage message)
        {
            hdt.SetMessage(message);
        }

        public void SetGSV(GSVMessage message)
        {
            gsv.SetMessage(message);
        }

        //-------------

        public int BytesRequired
        {
            get
            {
                // Each holder reports 0, so the sum is 0 and Decode accepts input of any length.
                return (gga.BytesRequired + vtg.BytesRequired);
            }
        }

        public bool Decode(Bytes bytes)
        {
            if (bytes.Length < BytesRequired)
                return false;

            Stream stream = new BytesReader(bytes);
            // ByteOrder.PC is used for both reading and writing, so Encode and Decode agree on
            // byte order.
            OrderedBinaryReader r = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(r);
        }

        public Bytes Encode()
        {
            Bytes result = new Bytes();
            result.Capacity = BytesRequired;
            Stream stream = new BytesWriter(result);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(writer);
            return result;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            // Only the GGA holder takes part in reading and writing, and its ReadFrom succeeds
            // without consuming bytes.
            if (!gga.ReadFrom(reader))
                return false;

            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            gga.WriteTo(writer);
        }
    }

    //------------------

    public class NMEAPosition : INMEAPosition
    {
        private IXMETRA.Timer timer;
        private NMEAData nmeaData;
        private Position position;
        private Almanac almanac;
        //
        private EventHandler positionChanged;
        //
        private EventHandler noGGA;
        private EventHandler noVTG;
        private EventHandler noHDT;
        private EventHandler noGSV;

        //------------

        public NMEAPosition()
        {
            // The current timer is captured once; all four watchdogs are armed and removed on this
            // instance.
            timer = IXMETRA.Timer.Current;

            // The DOP, differential, heading and NMEA-data features added here are the ones the
            // update methods and No* handlers later look up with Find.
            position = new Position();
            position.AddFeature(new DOPFeature());
            position.AddFeature(new DiffInfoFeature());
            position.AddFeature(new HeadingInfoFeature());

            position.AddFeature(new NMEADataFeature());

            // Keeps the NMEAData held inside the feature; the message handlers look the feature up
            // again on every call.
            NMEADataFeature feature = position.Find<NMEADataFeature>(NMEADataFeature.NMEADATA_ID);

            if (feature != null)
                nmeaData = feature.Value as NMEAData;

            //
            noGGA = new EventHandler(NoGGA);
            noVTG = new EventHandler(NoVTG);
            noHDT = new EventHandler(NoHDT);
            noGSV = new EventHandler(NoGSV);

            // Each watchdog runs its No* handler after 10 s unless the matching sentence arrives
            // first and re-arms it.
            timer.SetToFireAfter(noGGA, TimeSpan.FromSeconds(10));
            timer.SetToFireAfter(noVTG, TimeSpan.FromSeconds(10));
            timer.SetToFireAfter(noHDT, TimeSpan.FromSeconds(10));
            timer.SetToFireAfter(noGSV, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// PositionChanged is raised at the end of every call, including unknown sentence types and
        /// messages whose cast fails.
        /// </summary>
        public void OnNMEAMessage(IXMETRA.IO.NMEA.IMessage message)
        {
            // Type picks the branch, and the 'as' cast must also succeed; otherwise nothing is
            // stored, updated or re-armed for that message.
            if (message.Type == "GGA")
            {
                GGAMessage ggaMessage = message as GGAMessage;

                if (ggaMessage != null)
                {
                    NMEADataFeature feature = position.Find<NMEADataFeature>(NMEADataFeature.NMEADATA_ID);

                    if (feature != null)
                    {
                        NMEAData nmeaData = feature.Value as NMEAData;

                        if (nmeaData != null)
                        {
                            // The raw sentence is stored before UpdateFromGGA derives position
                            // fields from it.
                            nmeaData.SetGGA(ggaMessage);
                        }
                    }

                    UpdateFromGGA(ggaMessage);

                    // Pushes the GGA watchdog another 10 s out; the other branches do the same for
                    // their own type.
                    timer.SetToFireAfter(noGGA, TimeSpan.FromSeconds(10));
                }
            }
            else if (message.Type == "GSV")
            {
                GSVMessage gsvMessage = message as GSVMessage;

                if (gsvMessage != null)
                {
                    NMEADataFeature feature = position.Find<NMEADataFeature>(NMEADataFeature.NMEADATA_ID);

                    if (feature != null)
                    {
                        NMEAData nmeaData = feature.Value as NMEAData;

                        if (nmeaData != null)
                        {
                            nmeaData.SetGSV(gsvMessage);
                        }
                    }

                    UpdateFromGSV(gsvMessage);

                    timer.SetToFireAfter(noGSV, TimeSpan.FromSeconds(10));
                }
            }
            else if (message.Type == "VTG")
            {
                VTGMessage vtgMessage = message as VTGMessage;

                if (vtgMessage != null)
                {
                    NMEADataFeature feature = position.Find<NMEADataFeature>(NMEADataFeature.NMEADATA_ID);

                    if (feature != null)
                    {
                        NMEAData nmeaData = feature.Value as NMEAData;

                        if (nmeaData != null)
                        {
                            nmeaData.SetVTG(vtgMessage);
                        }
                    }

                    UpdateFromVTG(vtgMessage);

                    timer.SetToFireAfter(noVTG, TimeSpan.FromSeconds(10));
                }
            }
            else if (message.Type == "HDT")
            {
                HDTMessage hdtMessage = message as HDTMessage;

                if (hdtMessage != null)
                {
                    NMEADataFeature feature = position.Find<NMEADataFeature>(NMEADataFeature.NMEADATA_ID);

                    if (feature != null)
                    {
                        NMEAData nmeaData = feature.Value as NMEAData;

                        if (nmeaData != null)
                        {
                            nmeaData.SetHDT(hdtMessage);
                        }
                    }

                    UpdateFromHDT(hdtMessage);

                    timer.SetToFireAfter(noHDT, TimeSpan.FromSeconds(10));
                }
            }

            //
            OnPositionChanged(this, EventArgs.Empty);
        }

        public void Reset()
        {
            // Re-arms all four watchdogs and empties the stored sentences, but the position's
            // Geog, fix, velocity and constellation keep their current values.
            timer.SetToFireAfter(noGGA, TimeSpan.FromSeconds(10));
            timer.SetToFireAfter(noVTG, TimeSpan.FromSeconds(10));
            timer.SetToFireAfter(noHDT, TimeSpan.FromSeconds(10));
            timer.SetToFireAfter(noGSV, TimeSpan.FromSeconds(10));

            NMEADataFeature feature = position.Find<NMEADataFeature>(NMEADataFeature.NMEADATA_ID);

            if (feature != null)
            {
                NMEAData nmeaData = feature.Value as NMEAData;

                if (nmeaData != null)
                {
                    nmeaData.SetToDefault();
                }
            }
        }

        public void Cycle(object sender, EventArgs args)
        {
        }

        public void OnPositionChanged(object sender, EventArgs args)
        {
            EventHandler h = positionChanged;

            if (h != null)
                h(sender, args);
        }


        public IPosition Position
        {
            get { return position; }
        }

        public event EventHandler PositionChanged
        {
            add
            {
                positionChanged += value;
            }
            remove
            {
                positionChanged -= value;
            }
        }


        //-----------
        // Lorlerix.APISupport

        private void UpdateFromHDT(HDTMessage hdtMessage)
        {
            // HDT changes only the heading feature; no other position field is touched.
            HeadingInfoFeature heading = position.Find<HeadingInfoFeature>(110);

            if (heading != null)
            {
                heading.Value.SetHeading(hdtMessage.Heading);
            }
            else
            {
                heading.Value.Reset();
            }
        }

        private void UpdateFromGGA(GGAMessage ggaMessage)
        {
            if (ggaMessage.HasPosition)
            {
                // Latitude and longitude angles plus height form a new Geog; without a position
                // the previous Geog stays.
                position.Geog = new Geog(
                    new Latitude(ggaMessage.TheLatitude.AsAngle),
                    new Longitude(ggaMessage.TheLongitude.AsAngle),
                    ggaMessage.TheHeight);
            }

            if (ggaMessage.HasTime)
            {
                TimeOfDay tod = ggaMessage.Time;
                // ResolveToNow turns the sentence's time of day into a full UTC DateTime; FixInfo
                // gets its own resolution further down.
                DateTime utc = tod.ResolveToNow();
                position.UTCTime = utc;
            }

            // Without a satellite count only the HasNmrSV flag is cleared here.
            if (ggaMessage.HasNmrSV)
            {
                position.FixInfo.NmrSV = ggaMessage.NmrSV;
            }
            else
            {
                position.FixInfo.HasNmrSV = false;
            }

            if (ggaMessage.HasTime)
            {
                position.FixInfo.UTCTime = ggaMessage.Time.ResolveToNow();
            }
            else
            {
                position.FixInfo.HasUTC = false;
            }

            if (ggaMessage.HasQuality)
            {
                // Quality 3 and 4 map to RTK and 5 (float RTK) to Float; 6, 7 and 8 (estimated,
                // manual and simulated fixes) are Unknown; 0 and any unknown value mean Invalid.
                switch (ggaMessage.Quality)
                {
                    // Quality 1 is an autonomous fix and 2 a differential one.
                    case 1:
                        position.FixInfo.Mode = PositionMode.StandAlone;
                        break;
                    case 2:
                        position.FixInfo.Mode = PositionMode.Differential;
                        break;
                    case 3:
                    case 4:
                        position.FixInfo.Mode = PositionMode.RTK;
                        break;
                    case 5:
                        position.FixInfo.Mode = PositionMode.Float;
                        break;
                    case 6:
                    case 7:
                    case 8:
                        position.FixInfo.Mode = PositionMode.Unknown;
                        break;
                    case 0:
                    default:
                        position.FixInfo.Mode = PositionMode.NoPosition;
                        break;
                }
            }
            else
            {
                // A missing quality field is treated the same as quality 0.
                position.FixInfo.Mode = PositionMode.NoPosition;
            }

            DiffInfoFeature diffInfo = position.Find<DiffInfoFeature>(108);

            if (diffInfo != null)
            {
                // The differential age in seconds becomes GPSLatency, e.g. 2.5 gives 2.5 s; a
                // missing age gives zero.
                if (ggaMessage.HasAge)
                    diffInfo.Value.GPSLatency = TimeSpan.FromSeconds(ggaMessage.Age);
                else
                    diffInfo.Value.GPSLatency = TimeSpan.Zero;
            }

            if (ggaMessage.HasDOP)
            {
                // The GGA DOP is horizontal, so it goes to SetHDOP here and to the DOP feature
                // below.
                position.FixInfo.SetHDOP(ggaMessage.DOP);
            }
            else
            {
                position.FixInfo.ResetDOP();
            }

            DOPFeature dop = position.Find<DOPFeature>(106);

            if (dop != null)
            {
                if (ggaMessage.HasDOP)
                    dop.Value.Set(ggaMessage.DOP, true);
                else
                    dop.Value.Reset();
            }
        }

        private void UpdateFromVTG(VTGMessage vtgMessage)
        {
            // A fresh Velocity built from speed in km/h and course over ground replaces the old
            // one on each VTG.
            Velocity v = new Velocity();
            v.Set(vtgMessage.KMH, new Heading(vtgMessage.COG));
            position.Velocity = v;
        }

        private void UpdateFromGSV(GSVMessage gsvMessage)
        {
            Constellation c = new Constellation();

            string talker = gsvMessage.Talker;

            // Only talker "GP" is handled; GSV from other talkers leaves Constellation unchanged,
            // though OnNMEAMessage still re-arms the GSV watchdog.
            if (String.Compare(talker, "GP") == 0)
            {
                int nmrSVs = gsvMessage.NmrSV;

                // Loops over NmrSV; the indexer holds that many entries, all satellites of the GSV
                // set.
                for (int i = 0; i < nmrSVs; i++)
                {
                    GSVMessage.SV sv = gsvMessage[i];

                    // Flags start empty for each satellite and collect HasSNR and Unhealthy.
                    SVInfoFlags flags = 0;

                    if (sv.HasSNR)
                    {
                        flags = flags | SVInfoFlags.HasSNR;
                    }

                    PRN prn = new PRN(sv.PRN);

                    if (almanac != null)
                    {
                        IAlmanacGPSSV almSV = almanac.FindGPSSV(prn);

                        // Any nonzero almanac health marks the satellite unhealthy; a satellite
                        // not found in the almanac stays unflagged.
                        if ((almSV != null) && (almSV.Health != 0))
                        {
                            flags = flags | SVInfoFlags.Unhealthy;
                        }
                    }

                    c.AddSV(prn, sv.Elevation, sv.Azimuth, sv.SNR, flags);
                }

                // The whole constellation is replaced, so satellites absent from this message drop
                // out.
                position.Constellation = c;
            }
        }

        /// <summary>
        /// Clears position, fix, differential and DOP data, then removes its own timer entry; the
        /// next GGA arms it again through SetToFireAfter.
        /// </summary>
        private void NoGGA(object sender, EventArgs args)
        {
            position.Geog.SetToDefault();
            position.FixInfo.SetToDefault();

            DiffInfoFeature diffInfo = position.Find<DiffInfoFeature>(108);

            if (diffInfo != null)
            {
                diffInfo.SetToDefault();
            }

            DOPFeature dop = position.Find<DOPFeature>(106);

            if (dop != null)
            {
                dop.Value.Reset();
            }

            timer.Remove(noGGA);

            OnPositionChanged(this, EventArgs.Empty);
        }

        private void NoVTG(object sender, EventArgs args)
        {
            // When VTG stops, only velocity is cleared.
            position.Velocity.SetToDefault();

            timer.Remove(noVTG);

            OnPositionChanged(this, EventArgs.Empty);
        }

        private void NoHDT(object sender, EventArgs args)
        {
            // HDT silence changes no position data; it only drops the watchdog entry and notifies
            // listeners.
            timer.Remove(noHDT);

            OnPositionChanged(this, EventArgs.Empty);
        }

        private void NoGSV(object sender, EventArgs args)
        {
            // When GSV stops, the constellation is reset to its default.
            position.Constellation.SetToDefault();

            timer.Remove(noGSV);

            OnPositionChanged(this, EventArgs.Empty);
        }
    }


    //-----------------------
    // A position feature can be added to the position to include the NMEA data.
    //

    public class NMEADataFeature : PositionFeature<INMEAData>
    {
        /// <summary>
        /// Returned as TypeID and passed to Find by NMEAPosition to locate this feature on a
        /// position.
        /// </summary>
        public const int NMEADATA_ID = 109;

        public NMEADataFeature()
            : base(new NMEAData()) { }

        /// <summary>
        /// Starts with a fresh NMEAData, then SetValue puts the given instance in its place.
        /// </summary>
        public NMEADataFeature(NMEAData nmea)
            : base(new NMEAData()) { this.SetValue(nmea); }

        public NMEADataFeature(IPositionFeature nmea)
            : base(new NMEAData()) { this.Copy(nmea); }

        /* TypeID override  */
        public override int TypeID
        {
            get { return NMEADATA_ID; }
        }

        public override string Description
        {
            get { return "NMEA Data"; }
        }

        public override IPositionFeature CreateDefault()
        {
            return new NMEADataFeature();
        }

        public override IPositionFeature Clone()
        {
            return new NMEADataFeature(this);
        }

        public override void Copy(IPositionFeature toCopy)
        {
            try
            {
                // If toCopy is not an NMEADataFeature the cast throws; the exception is swallowed
                // and Value stays as it was.
                NMEADataFeature nmea = (NMEADataFeature)toCopy;
                // Value gets a clone with new holders, so later changes to the source's holders do
                // not reach this feature.
                this.Value = nmea.Value.Clone();
            }
            catch (Exception) { }
        }

        // and the rest of the NMEADataFeature class is simple delegation
        public override void SetToDefault()
        {
            // Resets the NMEAData in place, including a new Almanac, then raises the value-changed
            // notification.
            this.Value.SetToDefault();
            OnValueChanged();
        }

        public override int BytesRequired
        {
            get { return this.Value.BytesRequired; }
        }

        public override bool ReadFrom(BinaryReader reader)
        {
            return Value.ReadFrom(reader);
        }

        public override void WriteTo(BinaryWriter writer)
        {
            Value.WriteTo(writer);
        }
    }
}
