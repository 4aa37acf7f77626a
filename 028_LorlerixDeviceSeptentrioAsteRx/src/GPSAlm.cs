/*
 * Decodes one binary GPSAlm block from a Message into public almanac fields and copies them into
 * an AlmanacGPSSV. SetFrom clears every field with Zero and refuses queries and blocks of other
 * types. It then reads the payload in strict field order, turning angles into semicircle-based
 * Angle values and building TOA and TOI from the week counts. A read failure or a null PRN leaves
 * the record zeroed and returns false. Extract and GetGPSAlmanac only copy what SetFrom last
 * stored, so they belong after a successful SetFrom.
 */
using System;
using IXMETRA.GNSS;
using IXMETRA.IO;
using IXMETRA;
using Lorlerix.API;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class GPSAlm : GPSAlmanacSVInfo, ISeptentrioInfo
    {
        public static string Type = "GPSAlm";
        public static int Ident = 5892;
        public static Message Query = new Message(Type, true);

        public GPSTime TOI;
        public PRN PRN;
        public GPSTime TOA;
        public int Health;
        public double Eccent;
        public SAngle I0;
        public SAngle OmegaDot;
        public double RootA;
        public SAngle Omega0;
        public SAngle Omega;
        public SAngle M0;
        public double AF0;
        public double AF1;

        public GPSAlm()
            : base(Type)
        {
            this.Zero();
        }

        /// <summary>
        /// Resets all thirteen public almanac fields to zero or null values, which is also the
        /// state a refused message leaves behind.
        /// </summary>
        public void Zero()
        {
            this.TOI = GPSTime.Zero;
            this.PRN = PRN.Null;
            this.TOA = GPSTime.Zero;
            this.Health = 0;
            this.Eccent = 0;
            this.I0 = SAngle.Zero;
            this.OmegaDot = SAngle.Zero;
            this.RootA = 0;
            this.Omega0 = SAngle.Zero;
            this.Omega = SAngle.Zero;
            this.M0 = SAngle.Zero;
            this.AF0 = 0;
            this.AF1 = 0;
        }

        public virtual bool SetFrom(Message message)
        {
            // Clearing first means a refused or broken message never leaves values from an earlier
            // block in the record.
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

                // Each read advances the reader, so the order of these reads must match the block
                // layout exactly; moving or dropping one read shifts every later field.
                this.tow = reader.ReadULong();
                this.wnc = reader.ReadUShort();
                int svid = reader.ReadByte();
                // The byte read here is discarded, as are the other unassigned byte reads below;
                // they keep the next reads aligned.
                reader.ReadByte();
                float e = reader.ReadSingle();
                UInt32 t_a = reader.ReadULong();
                float delta_i_s = reader.ReadSingle();
                float dotOmega_0_s = reader.ReadSingle();
                float sqrt_A = reader.ReadSingle();
                float omega_0_s = reader.ReadSingle();
                float omega_s = reader.ReadSingle();
                float M_0_s = reader.ReadSingle();
                float af1 = reader.ReadSingle();
                float af0 = reader.ReadSingle();
                byte wn_a = reader.ReadByte();
                reader.ReadByte();
                int health = reader.ReadByte();
                reader.ReadByte();

                // Work out more:
                this.PRN = new PRN(svid);
                this.Eccent = e;
                // The inclination field is an offset added to 0.3 semicircles, so a field value of
                // 0.01 yields an I0 of 0.31 semicircles.
                this.I0 = new Angle(new SemiCircle(0.3 + delta_i_s));
                this.OmegaDot = new Angle(new SemiCircle(dotOmega_0_s));
                this.RootA = sqrt_A;
                this.Omega0 = new Angle(new SemiCircle(omega_0_s));
                this.Omega = new Angle(new SemiCircle(omega_s));
                this.M0 = new Angle(new SemiCircle(M_0_s));
                this.AF1 = af1;
                this.AF0 = af0;
                this.Health = health;

                // wn_a fits in one byte, so it is matched against the full week count wnc through
                // Number.ModuloSynchInt with modulus 256 before TOA is built from it and t_a.
                int weekNumber = Number.ModuloSynchInt(wnc, wn_a, 256);
                TOA = new GPSTime(weekNumber, t_a);
                // tow is scaled by 0.001, so a raw 345600000 becomes 345600.0 within week wnc.
                TOI = new GPSTime(wnc, tow * 0.001);
            }
            catch (Exception)
            {
                Zero();
                return false;
            }
            // A read that succeeded can still yield a PRN that reports IsNull; such a record is
            // zeroed and refused like a failed read.
            if (PRN.IsNull)
            {
                Zero();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies every decoded field into the caller's object and returns true in every case,
        /// without checking whether SetFrom succeeded.
        /// </summary>
        public override bool Extract(AlmanacGPSSV sv)
        {
            sv.PRN = this.PRN;
            sv.ToI = this.TOI;
            sv.ToA = this.TOA;
            sv.Health = this.Health;
            sv.Eccent = this.Eccent;
            sv.I0 = this.I0;
            sv.OmegaDot = this.OmegaDot;
            sv.RootA = this.RootA;
            sv.Omega0 = this.Omega0;
            sv.Omega = this.Omega;
            sv.M0 = this.M0;
            sv.Af0 = this.AF0;
            sv.Af1 = this.AF1;
            return true;
        }

        /// <summary>
        /// Returns a fresh AlmanacGPSSV filled by Extract, or null when Extract reports false.
        /// </summary>
        public IAlmanacGPSSV GetGPSAlmanac()
        {
            AlmanacGPSSV sv = new AlmanacGPSSV();
            if (this.Extract(sv))
                return sv;

            return null;
        }

        /// <summary>
        /// Raw time of week and week count from the last parse, used to build TOI.
        /// </summary>
        private UInt32 tow;
        private UInt16 wnc;
    }
}
