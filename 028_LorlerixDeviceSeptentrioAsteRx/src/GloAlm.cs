/*
 * Parses a GloAlm block into private GLONASS almanac fields, exposes them through read-only
 * properties and copies them into an AlmanacGlonassSV. SetFrom rejects queries and other block
 * types and reads the payload in its fixed order. It treats an all-ones time of week or week count
 * as invalid; any invalid marker or read failure ends with Zero and a false result. Extract resets
 * the target and fills it from the properties, and GetGlonassAlmanac wraps that in a new object.
 */
using System;
using IXMETRA.GNSS;
using IXMETRA.IO;
using IXMETRA;
using Lorlerix.API;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    //  GloAlm stuff
    public class GloAlm : GPSInfo, ISeptentrioInfo
    {
        public static string Type = "GloAlm";
        public static int Ident = 4005;
        public static Message Query = new Message(Type, true);
        public GloAlm()
            : base(Ident, Type, Type)
        {
            this.Zero();
        }

        /// <summary>
        /// Resets all thirteen private fields, the same set that a successful SetFrom overwrites.
        /// </summary>
        public void Zero()
        {
            this.toi = GPSTime.Zero;
            this.slot = Slot.Null;
            this.channel = 0;
            this.health = 0;
            this.dna = 0;
            this.lambda = Angle.Zero;
            this.tLambda = 0;
            this.eccent = 0;
            this.perigee = Angle.Zero;
            this.deltaI = Angle.Zero;
            this.deltaDrac = 0;
            this.deltaDracDot = 0;
            this.tauN = 0;
        }

        public virtual bool SetFrom(Message message)
        {
            // A query, or a block of another type, is refused and leaves the record zeroed.
            if (message.IsQuery || message.GetType() != Type)
            {
                this.Zero();
                return false;
            }
            // ok gathers every failure reason; reading continues after an invalid time marker so
            // the final test can zero the record in one place.
            bool ok = true;
            try
            {
                Bytes bytes = message.Data;
                BytesReader bytesReader = new BytesReader(bytes);
                OrderedBinaryReader reader = new OrderedBinaryReader(bytesReader, ByteOrder.PC);

                this.When = message.When;

                UInt32 tow = reader.ReadULong();
                // UInt32.MaxValue marks an unknown time of week, and UInt16.MaxValue below marks
                // an unknown week; either makes the whole call fail even though the rest of the
                // block is still read.
                if (tow == UInt32.MaxValue)
                    ok = false;
                UInt16 wnc = reader.ReadUShort(); 
                if (wnc == UInt16.MaxValue)
                    ok = false;
                byte slot = reader.ReadByte();
                byte chan = reader.ReadByte();
                TypeHolder<Single> eccent = reader.ReadSingle();
                UInt32 t_a = reader.ReadULong();
                TypeHolder<Single> delta_i_s = reader.ReadSingle();
                TypeHolder<Single> lambda_s = reader.ReadSingle();
                TypeHolder<Single> tlambda = reader.ReadSingle();
                TypeHolder<Single> perigee_s = reader.ReadSingle();
                TypeHolder<Single> delta_drac = reader.ReadSingle();
                TypeHolder<Single> delta_drac_dot = reader.ReadSingle();
                TypeHolder<Single> tau_n = reader.ReadSingle();
                // Bytes read without being stored are skipped only to keep the following reads
                // aligned.
                reader.ReadByte();
                byte health = reader.ReadByte();
                UInt16 dna = reader.ReadUShort();
                reader.ReadByte();
                reader.ReadByte();

                // Work out more:
                this.toi = new GPSTime(wnc, 0.001 * tow);
                // The raw slot is reduced by 37 and the raw channel by 8, so a slot byte of 38
                // gives Slot 1 and a channel byte of 15 gives channel 7.
                this.slot = new Slot(slot - 37);
                this.channel = chan - 8;
                this.health = health;
                this.dna = dna;
                // lambda, perigee and deltaI arrive as semicircle values and are stored as Angle
                // objects; the other floating values are stored unchanged.
                this.lambda = new Angle(new SemiCircle(lambda_s));
                this.tLambda = tlambda;
                this.eccent = eccent;
                this.perigee = new Angle(new SemiCircle(perigee_s));
                this.deltaI = new Angle(new SemiCircle(delta_i_s));
                this.deltaDrac = delta_drac;
                this.deltaDracDot = delta_drac_dot;
                this.tauN = tau_n;
            }
            catch (Exception ) {
                ok = false;
            }
            // On success every field has just been assigned, so zeroing is needed only on failure.
            if (!ok)
                this.Zero();
            return ok;
        }
        /// <summary>
        /// Resets the target before filling it so no value from an earlier use survives; it returns
        /// true in every case, including for a zeroed record.
        /// </summary>
        public bool Extract(AlmanacGlonassSV gloSV)
        {
            gloSV.Reset();
            gloSV.ToI = this.TOI;
            gloSV.Slot = this.Slot;
            gloSV.Channel = this.Channel;
            gloSV.Health = this.Health;
            gloSV.DNA = this.Dna;         // NB lower case name
            gloSV.Lambda = this.Lambda;
            gloSV.TLambda = this.TLambda;
            gloSV.Eccent = this.Eccent;
            gloSV.Perigee = this.Perigee;
            gloSV.DeltaI = this.DeltaI;
            gloSV.DeltaDrac = this.DeltaDrac;
            gloSV.DeltaDracDot = this.DeltaDracDot;
            gloSV.TauN = this.TauN;
            return true;
        }

        /// <summary>
        /// Returns a new AlmanacGlonassSV filled by Extract, or null when Extract reports false.
        /// </summary>
        public IAlmanacGlonassSV GetGlonassAlmanac()
        {
            AlmanacGlonassSV sv = new AlmanacGlonassSV();
            if (this.Extract(sv))
                return sv;

            return null;
        }

        public GPSTime TOI { get { return toi; } }
        public Slot Slot { get { return slot; } }
        public int Channel { get { return channel; } }
        public int Health { get { return health; } }
        public int Dna { get { return dna; } }
        public SAngle Lambda { get { return lambda; } }
        public double TLambda { get { return tLambda; } }
        public double Eccent { get { return eccent; } }
        public SAngle Perigee { get { return perigee; } }
        public SAngle DeltaI { get { return deltaI; } }
        public double DeltaDrac { get { return deltaDrac; } }
        public double DeltaDracDot { get { return deltaDracDot; } }
        public double TauN { get { return tauN; } }

        private GPSTime toi;
        private Slot slot;                  // Slot number
        private int channel;                // Frequency number
        private int health;
        private int dna;
        private SAngle lambda;              // Longitude
        private double tLambda;
        private double eccent;              // Eccentricity
        private SAngle perigee;
        private SAngle deltaI;
        private double deltaDrac ;
        private double deltaDracDot;
        private double tauN;
    }
}
