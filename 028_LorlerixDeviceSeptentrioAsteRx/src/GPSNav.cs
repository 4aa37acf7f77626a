/*
 * Holds the raw fields of one GPSNav ephemeris block and turns them into a GPSEphemeride. SetFrom
 * clears the record and refuses queries and other block types. It then reads every field in the
 * block's order into private storage without conversion; a failed read zeroes the record and
 * returns false. GetEphemeride converts afterwards: it rejects the record when the two
 * issue-of-data bytes differ, resolves the reference times against the time of week, and wraps
 * angle and harmonic terms in SemiCircle or Radian types. The parameterless GetEphemeride wraps
 * this in a new object or returns null.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    //  GPSNav stuff :: see IS-GPS-200H :: Section 20.3.3.3.3 Ephemeris and SV Clock Correction Parameters
    public class GPSNav : GPSInfo, ISeptentrioInfo
    {
        public static string Type = "GPSNav";
        public static int Ident = 5891;
        public static Message Query = new Message(Type, true);

        // Message stuff
        public GPSNav() : base(Ident, Type , Type )
        {
            this.Zero();
        }

        /// <summary>
        /// Resets every private field; the TypeHolder fields are cleared through Reset rather than
        /// by assignment.
        /// </summary>
        public void Zero()
        {
            this.tow = 0;
            this.wnc = 0;
            this.prn = 0;
            this.reserved = 0;
            this.wn.Reset();
            this.caOrPonL2 = 0;
            this.ura = 0; 
            this.health = 0;
            this.l2DataFlag = 0;
            this.iodc = 0;
            this.iode2 = 0;
            this.iode3 = 0;
            this.curveFit = 0;
            this.notUsed = 0;
            this.tgd.Reset();
            this.toc = 0;
            this.af2.Reset();
            this.af1.Reset();
            this.af0.Reset();
            this.crs.Reset();
            this.deltaN.Reset();
            this.m0.Reset();
            this.cuc.Reset();
            this.e.Reset();
            this.cus.Reset();
            this.sqrtA.Reset();
            this.toe = 0; 
            this.cic.Reset();
            this.omega0.Reset();
            this.cis.Reset();
            this.i0.Reset();
            this.crc.Reset();
            this.omega.Reset();
            this.omegaDot.Reset();
            this.iDot.Reset();
            this.wnt_oc = 0;
            this.wnt_oe = 0;
        }

        public virtual bool SetFrom(Message message)
        {
            // Zeroing up front means a refused query or foreign block returns with an empty record
            // rather than the previous satellite's data.
            Zero();

            if (message.IsQuery)
                return false;

            if (message.GetType() != Type)
                return false;

            try
            {
                Bytes bytes = message.Data;
                BytesReader bytesReader = new BytesReader(bytes);
                OrderedBinaryReader reader = new OrderedBinaryReader(bytesReader, ByteOrder.PC);

                this.When = message.When;

                // The reads must follow the block's field order exactly; each read advances the
                // reader, so inserting or reordering one misplaces every field after it. m0, e,
                // sqrtA, omega0, i0 and omega are read as doubles, while the other orbit terms are
                // singles.
                this.tow = reader.ReadULong();
                this.wnc = reader.ReadUShort();
                this.prn = reader.ReadByte();
                this.reserved = reader.ReadByte();
                this.wn = reader.ReadShort();
                this.caOrPonL2 = reader.ReadByte();
                this.ura = reader.ReadByte();
                this.health = reader.ReadByte();
                this.l2DataFlag = reader.ReadByte();
                this.iodc = reader.ReadUShort();
                this.iode2 = reader.ReadByte();
                this.iode3 = reader.ReadByte();
                this.curveFit = reader.ReadByte();
                this.notUsed = reader.ReadByte();
                this.tgd = reader.ReadSingle();
                this.toc = reader.ReadULong();
                this.af2 = reader.ReadSingle();
                this.af1 = reader.ReadSingle();
                this.af0 = reader.ReadSingle();
                this.crs = reader.ReadSingle();
                this.deltaN = reader.ReadSingle();
                this.m0 = reader.ReadDouble();
                this.cuc = reader.ReadSingle();
                this.e = reader.ReadDouble();
                this.cus = reader.ReadSingle();
                this.sqrtA = reader.ReadDouble();
                this.toe = reader.ReadULong();
                this.cic = reader.ReadSingle();
                this.omega0 = reader.ReadDouble();
                this.cis = reader.ReadSingle();
                this.i0 = reader.ReadDouble();
                this.crc = reader.ReadSingle();
                this.omega = reader.ReadDouble();
                this.omegaDot = reader.ReadSingle();
                this.iDot = reader.ReadSingle();
                this.wnt_oc = reader.ReadUShort();
                this.wnt_oe = reader.ReadUShort();
            }
            catch (Exception)
            {
                Zero();
                return false;
            }
            return true;
        }

        public bool GetEphemeride(GPSEphemeride ephem)
        {
            // When iode2 and iode3 differ, false is returned before anything is written to ephem,
            // so the caller's object is left as it was.
            if (this.iode2 != this.iode3)            // from AVR
                return false;

            // ToA is the time of week scaled by 0.001 within week wnc; for example, tow 172800000
            // gives 172800.0 s. It is the reference for the two time conversions below, so it must
            // be set first.
            ephem.ToA = new GPSTime(this.wnc, 0.001*this.tow);
            ephem.PRN = new PRN(this.prn);
            ephem.IODE = this.iode2;
            // toe is only a seconds value, so ToA.GetClosest supplies the GPSTime for it.
            ephem.ToE = ephem.ToA.GetClosest(this.toe); // Extract exactly the same way as the AVR
            ephem.RootA = this.sqrtA;
            ephem.E = this.e;
            // These orbit angles and rates are stored raw and read as semicircles here, while the
            // four harmonic correction terms below are treated as radians and crc and crs are
            // copied as plain numbers.
            ephem.M0 = new SemiCircle(this.m0);
            ephem.Omega0 = new SemiCircle(this.omega0);
            ephem.I0 = new SemiCircle(this.i0);
            ephem.Omega = new SemiCircle(this.omega);
            ephem.DeltaN = new SemiCircle(this.deltaN);
            ephem.OmegaDot = new SemiCircle(this.omegaDot);
            ephem.IDot = new SemiCircle(this.iDot);
            ephem.Crc = this.crc;
            ephem.Crs = this.crs;
            ephem.Cuc = new Radian(this.cuc);
            ephem.Cus = new Radian(this.cus);
            ephem.Cic = new Radian(this.cic);
            ephem.Cis = new Radian(this.cis);
            ephem.IODC = this.iodc;
            // toc is resolved the same way as toe, against ToA.
            ephem.ToC = ephem.ToA.GetClosest(this.toc);
            ephem.Tgd = this.tgd;
            ephem.Af2 = this.af2;
            ephem.Af1 = this.af1;
            ephem.Af0 = this.af0;
            ephem.URA = this.ura;
            ephem.Health = this.health;
            ephem.FitInterval = this.curveFit;
            ephem.L2Codes = this.caOrPonL2;
            // Any flag value other than exactly 1, such as 0 or 2, gives false.
            ephem.HasL2PData = this.l2DataFlag == 1;

            return true;
        }
        /// <summary>
        /// Returns a new GPSEphemeride, or null when the IODE check in the other overload fails.
        /// </summary>
        public IGPSEphemeride GetEphemeride()
        {
            GPSEphemeride gpsEph = new GPSEphemeride();
            if (this.GetEphemeride(gpsEph))
                return gpsEph;

            return null;
        }

        /// <summary>
        /// Raw decoded values that GetEphemeride reads; they hold data only between a successful
        /// SetFrom and the next Zero.
        /// </summary>
        private UInt32 tow;
        private UInt16 wnc;
        private byte prn;
        private byte reserved;
        private TypeHolder<Int16> wn;
        private byte caOrPonL2;
        private byte ura;
        private byte health;
        private byte l2DataFlag;
        private UInt16 iodc;
        private byte iode2;
        private byte iode3;
        private byte curveFit;
        private byte notUsed;
        private TypeHolder<Single> tgd;
        private UInt32 toc;
        private TypeHolder<Single> af2;
        private TypeHolder<Single> af1;
        private TypeHolder<Single> af0;
        private TypeHolder<Single> crs;
        private TypeHolder<Single> deltaN;
        private TypeHolder<Double> m0;
        private TypeHolder<Single> cuc;
        private TypeHolder<Double> e;
        private TypeHolder<Single> cus;
        private TypeHolder<Double> sqrtA;
        private UInt32 toe;
        private TypeHolder<Single> cic;
        private TypeHolder<Double> omega0;
        private TypeHolder<Single> cis;
        private TypeHolder<Double> i0;
        private TypeHolder<Single> crc;
        private TypeHolder<Double> omega;
        private TypeHolder<Single> omegaDot;
        private TypeHolder<Single> iDot;
        private UInt16 wnt_oc;
        private UInt16 wnt_oe;

    }
}
