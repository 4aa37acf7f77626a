/*
 * Decodes one satellite ephemeris message from a Message's raw Data into private fields, then
 * converts them into a GPSEphemeride. SetFrom must run first: it zeroes every field, rejects query
 * messages and any message whose type string is not this class's Type, and reads the fields in a
 * fixed order using the PC byte order. GetEphemeride then copies those fields out, scaling tow and
 * wrapping angle terms in SemiCircle or Radian. It refuses when the two IODE copies disagree.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.VeltaVel
{
    public class GPSEphem : Lorlerix.API.GPSInfo, IWelterexInfo
    {
        /// <summary>
        /// Type is both the name passed to the base constructor and the string SetFrom compares
        /// with message.GetType(), so a message is only accepted if its type string equals this
        /// value exactly.
        /// </summary>
        public static string Type = "GPSEphem";
        /// <summary>
        /// Ident 7 is the number this class is registered under in MessageTypeList.
        /// </summary>
        public static int Ident = 7;
        /// <summary>
        /// Shared query message for this type. It is built with isQuery true, so SetFrom rejects it
        /// if it is ever passed back in.
        /// </summary>
        public static Message Query = new Message(Type, true);
        /// <summary>
        /// tow and wnc stay as received; GetEphemeride scales tow by 0.001 when it builds ToA.
        /// </summary>
        private uint tow;
        private ushort wnc;
        private byte prn;
        private byte reserved;
        private TypeHolder<short> wn;
        private byte caOrPonL2;
        private byte ura;
        private byte health;
        private byte l2DataFlag;
        private ushort iodc;
        /// <summary>
        /// iode2 and iode3 must hold the same value, or GetEphemeride reports failure.
        /// </summary>
        private byte iode2;
        private byte iode3;
        private byte curveFit;
        private byte notUsed;
        private TypeHolder<float> tgd;
        private uint toc;
        private TypeHolder<float> af2;
        private TypeHolder<float> af1;
        private TypeHolder<float> af0;
        private TypeHolder<float> crs;
        private TypeHolder<float> deltaN;
        private TypeHolder<double> m0;
        private TypeHolder<float> cuc;
        private TypeHolder<double> e;
        private TypeHolder<float> cus;
        private TypeHolder<double> sqrtA;
        /// <summary>
        /// toe and toc stay raw numbers here and are only resolved against ToA in GetEphemeride.
        /// </summary>
        private uint toe;
        private TypeHolder<float> cic;
        private TypeHolder<double> omega0;
        private TypeHolder<float> cis;
        private TypeHolder<double> i0;
        private TypeHolder<float> crc;
        private TypeHolder<double> omega;
        private TypeHolder<float> omegaDot;
        private TypeHolder<float> iDot;
        private ushort wnt_oc;
        private ushort wnt_oe;

        public GPSEphem()
            : base(GPSEphem.Ident, GPSEphem.Type, GPSEphem.Type)
        {
            this.Zero();
        }

        public void Zero()
        {
            this.tow = 0U;
            this.wnc = (ushort)0;
            this.prn = (byte)0;
            this.reserved = (byte)0;
            this.wn.Reset();
            this.caOrPonL2 = (byte)0;
            this.ura = (byte)0;
            this.health = (byte)0;
            this.l2DataFlag = (byte)0;
            this.iodc = (ushort)0;
            this.iode2 = (byte)0;
            this.iode3 = (byte)0;
            this.curveFit = (byte)0;
            this.notUsed = (byte)0;
            this.tgd.Reset();
            this.toc = 0U;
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
            this.toe = 0U;
            this.cic.Reset();
            this.omega0.Reset();
            this.cis.Reset();
            this.i0.Reset();
            this.crc.Reset();
            this.omega.Reset();
            this.omegaDot.Reset();
            this.iDot.Reset();
            this.wnt_oc = (ushort)0;
            this.wnt_oe = (ushort)0;
        }

        public virtual bool SetFrom(Message message)
        {
            // Zeroed first, so a rejected or failed message leaves no values behind from an
            // earlier call.
            this.Zero();
            if (message.IsQuery)
                return false;
            if (message.GetType() != GPSEphem.Type)
                return false;
            try
            {
                IXMETRA.IO.Bytes bytes = message.Data;
                BytesReader bytesReader = new BytesReader(bytes);
                OrderedBinaryReader orderedBinaryReader = new OrderedBinaryReader((System.IO.Stream)bytesReader, ByteOrder.PC);
                // When is set before any field is read, and Zero does not reset it, so it keeps
                // message.When even if a later read throws.
                this.When = message.When;
                // The read order below is the wire layout. Each read advances the stream, so
                // inserting, removing or reordering one read shifts every later field. The
                // reserved and notUsed bytes are read only to keep those positions.
                this.tow = orderedBinaryReader.ReadULong();
                this.wnc = orderedBinaryReader.ReadUShort();
                this.prn = orderedBinaryReader.ReadByte();
                this.reserved = orderedBinaryReader.ReadByte();
                this.wn = (TypeHolder<short>)orderedBinaryReader.ReadShort();
                this.caOrPonL2 = orderedBinaryReader.ReadByte();
                this.ura = orderedBinaryReader.ReadByte();
                this.health = orderedBinaryReader.ReadByte();
                this.l2DataFlag = orderedBinaryReader.ReadByte();
                this.iodc = orderedBinaryReader.ReadUShort();
                this.iode2 = orderedBinaryReader.ReadByte();
                this.iode3 = orderedBinaryReader.ReadByte();
                this.curveFit = orderedBinaryReader.ReadByte();
                this.notUsed = orderedBinaryReader.ReadByte();
                this.tgd = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.toc = orderedBinaryReader.ReadULong();
                this.af2 = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.af1 = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.af0 = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.crs = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.deltaN = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.m0 = (TypeHolder<double>)orderedBinaryReader.ReadDouble();
                this.cuc = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.e = (TypeHolder<double>)orderedBinaryReader.ReadDouble();
                this.cus = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.sqrtA = (TypeHolder<double>)orderedBinaryReader.ReadDouble();
                this.toe = orderedBinaryReader.ReadULong();
                this.cic = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.omega0 = (TypeHolder<double>)orderedBinaryReader.ReadDouble();
                this.cis = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.i0 = (TypeHolder<double>)orderedBinaryReader.ReadDouble();
                this.crc = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.omega = (TypeHolder<double>)orderedBinaryReader.ReadDouble();
                this.omegaDot = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.iDot = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                this.wnt_oc = orderedBinaryReader.ReadUShort();
                this.wnt_oe = orderedBinaryReader.ReadUShort();
            }
            catch (Exception)
            {
                // A read past the end of a short Data buffer ends up here; every field is zeroed
                // again and false is returned.
                this.Zero();
                return false;
            }
            return true;
        }

        public bool GetEphemeride(GPSEphemeride ephem)
        {
            // The only check is IODE agreement. For example, 12 and 13 returns false and leaves
            // ephem untouched. A zeroed instance passes, since both copies are 0.
            if ((int)this.iode2 != (int)this.iode3)
                return false;
            // ToA must be set first because ToE and ToC below are derived from it. tow is scaled
            // by 0.001, so 345600000 gives 345600.0.
            ephem.ToA = new GPSTime((int)this.wnc, 0.001 * (double)this.tow);
            ephem.PRN = new PRN((int)this.prn);
            ephem.IODE = (int)this.iode2;
            // The raw toe value goes to ToA.GetClosest, so this line depends on ToA having been
            // assigned above.
            ephem.ToE = ephem.ToA.GetClosest((double)this.toe);
            ephem.RootA = (double)this.sqrtA;
            ephem.E = (double)this.e;
            // Orbit angles and their rates are wrapped as SemiCircle values, while Cuc, Cus, Cic
            // and Cis below use Radian; Crc and Crs are copied as plain doubles.
            ephem.M0 = (SAngle)new IXMETRA.SemiCircle((double)this.m0);
            ephem.Omega0 = (SAngle)new IXMETRA.SemiCircle((double)this.omega0);
            ephem.I0 = (SAngle)new IXMETRA.SemiCircle((double)this.i0);
            ephem.Omega = (SAngle)new IXMETRA.SemiCircle((double)this.omega);
            ephem.DeltaN = (SAngle)new IXMETRA.SemiCircle((double)this.deltaN);
            ephem.OmegaDot = (SAngle)new IXMETRA.SemiCircle((double)this.omegaDot);
            ephem.IDot = (SAngle)new IXMETRA.SemiCircle((double)this.iDot);
            ephem.Crc = (double)this.crc;
            ephem.Crs = (double)this.crs;
            ephem.Cuc = (SAngle)new Radian((double)this.cuc);
            ephem.Cus = (SAngle)new Radian((double)this.cus);
            ephem.Cic = (SAngle)new Radian((double)this.cic);
            ephem.Cis = (SAngle)new Radian((double)this.cis);
            ephem.IODC = (int)this.iodc;
            ephem.ToC = ephem.ToA.GetClosest((double)this.toc);
            ephem.Tgd = (double)this.tgd;
            ephem.Af2 = (double)this.af2;
            ephem.Af1 = (double)this.af1;
            ephem.Af0 = (double)this.af0;
            // URA, Health, FitInterval and L2Codes are copied as raw bytes, with no range checks.
            ephem.URA = this.ura;
            ephem.Health = this.health;
            ephem.FitInterval = this.curveFit;
            ephem.L2Codes = this.caOrPonL2;
            // Only a value of exactly 1 sets HasL2PData; 0 or any other value, such as 2, gives
            // false.
            ephem.HasL2PData = this.l2DataFlag == (byte)1;
            return true;
        }

        /// <summary>
        /// Allocates a fresh GPSEphemeride and returns null, instead of false, when the IODE copies
        /// differ.
        /// </summary>
        public IGPSEphemeride GetEphemeride()
        {
            GPSEphemeride ephem = new GPSEphemeride();
            if (this.GetEphemeride(ephem))
                return (IGPSEphemeride)ephem;
            else
                return (IGPSEphemeride)null;
        }
    }
}
