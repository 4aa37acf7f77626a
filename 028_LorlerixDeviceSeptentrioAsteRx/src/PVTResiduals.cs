/*
 * Parses a PVTResiduals block: a header with time, week, sub-block count and two sub-block
 * lengths, followed by that many Type1 sub-blocks, each followed by up to three Type2 sub-blocks.
 * Bits in each Type1 block's measInfo byte decide which Type2 blocks follow it. Both sub-block
 * kinds skip trailing bytes up to the lengths given in the header. SetFrom passes the same reader
 * down to each sub-block in turn, so every parse step depends on the step before it leaving the
 * reader at the right position. The parsed Type1 blocks are kept in a list exposed by index and by
 * enumeration.
 */
using System;
using System.Collections.Generic;
using IXMETRA.GNSS;
using IXMETRA.IO;
using IXMETRA;
using Lorlerix.API;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class PVTResiduals : GPSPositionInfo, ISeptentrioInfo
    {
        /// <summary>
        /// Also used to scale the Type2 w_i field, not only the header time of week.
        /// </summary>
        public const double TowScaleFactor = 0.001;

        public static string Type = "PVTResiduals";
        public static int Ident = 4009;

        /// <summary>
        /// Being a struct, each Type1SubBlock is copied on assignment, when added to the list and
        /// when returned by GetSubBlock, so changing a returned block does not alter the stored
        /// one.
        /// </summary>
        public struct Type1SubBlock
        {
            public void Reset()
            {
                svid = 0;
                freqNr = 0;
                type = 0;
                refSVID = 0;
                refFreqNr = 0;
                measInfo = 0;
                iode = 0;
                corrAge = 0;
                pseudoRange = new Type2SubBlock(Type2SubBlock.Type.PseudoRange);
                carrierPhase = new Type2SubBlock(Type2SubBlock.Type.CarrierPhase);
                doppler = new Type2SubBlock(Type2SubBlock.Type.Doppler);
            }
            /// <summary>
            /// Reads 10 bytes of fixed fields, skips padding up to length, then reads the Type2
            /// blocks flagged in measInfo, each sb2length bytes long; if length is below 10, no
            /// padding is skipped.
            /// </summary>
            public bool SetFrom(OrderedBinaryReader reader, int length, int sb2length)
            {
                Reset();
                bool ok = true;
                try
                {
                    int cnt = 0;

                    svid = reader.ReadByte(); cnt++;
                    freqNr = reader.ReadByte(); cnt++;
                    type = reader.ReadByte(); cnt++;
                    refSVID = reader.ReadByte(); cnt++;
                    refFreqNr = reader.ReadByte(); cnt++;
                    measInfo = reader.ReadByte(); cnt++;
                    iode = reader.ReadUInt16(); cnt += 2;
                    corrAge = reader.ReadUInt16(); cnt += 2;
                    // An unavailable correction age marks the result as failed, but reading
                    // continues so the reader still ends after this sub-block's Type2 blocks.
                    if (corrAge == UInt16.MaxValue)
                        ok = false;
                    while (cnt < length)
                    {
                        reader.ReadByte(); cnt++;
                    }
                }
                catch (Exception )
                {
                    return false;
                }

                this.pseudoRange = new Type2SubBlock(Type2SubBlock.Type.PseudoRange);
                this.carrierPhase = new Type2SubBlock(Type2SubBlock.Type.CarrierPhase);
                this.doppler = new Type2SubBlock(Type2SubBlock.Type.Doppler);

                // The order pseudorange, carrier phase, Doppler must match the data. For example,
                // measInfo 0x14 sets the 0x04 and 0x10 bits, so a pseudorange block and then a
                // Doppler block are read, and the carrier phase block keeps its zero values.
                if (this.HasPseudoRange && !this.pseudoRange.SetFrom(reader, sb2length))
                    return false;
                if (this.HasCarrierPhase && !this.carrierPhase.SetFrom(reader, sb2length))
                    return false;
                if (this.HasDoppler && !this.doppler.SetFrom(reader, sb2length))
                    return false;

                return ok;
            }
            public bool HasPseudoRange { get { return (measInfo & 0x04) == 0x04; } }
            public bool HasCarrierPhase { get { return (measInfo & 0x08) == 0x08; } }
            public bool HasDoppler { get { return (measInfo & 0x10) == 0x10; } }

            public int SVID { get { return svid; } }
            public byte FreqNr { get { return freqNr; } }
            public byte Type { get { return type; } }
            public byte RefSVID { get { return refSVID; } }
            public byte RefFreqNr { get { return refFreqNr; } }
            public byte MeasInfo { get { return measInfo; } }
            public int Iode { get { return iode; } }
            public int CorrAge { get { return corrAge; } }
            public Type2SubBlock PseudoRange { get { return pseudoRange; } }
            public Type2SubBlock CarrierPhase { get { return carrierPhase; } }
            public Type2SubBlock Doppler { get { return doppler; } }

            public SignalType TypeOfSignal {  get { return (SignalType)SignalNumber; } }
            /// <summary>
            /// The low five bits give the signal number and the high three bits the antenna;
            /// AntennaID is masked but not shifted, so type 0x23 gives SignalNumber 3 and AntennaID
            /// 32.
            /// </summary>
            public int SignalNumber { get { return (type & 0x1F); } }
            public int AntennaID { get { return (type & 0xE0); } }

            public byte svid;
            public byte freqNr;
            public byte type;
            public byte refSVID;
            public byte refFreqNr;
            public byte measInfo;
            public UInt16 iode;
            public UInt16 corrAge;

            private Type2SubBlock pseudoRange;
            private Type2SubBlock carrierPhase;
            private Type2SubBlock doppler;
        }

        public struct Type2SubBlock
        {
            // For signal type not supported, pseudorange residual = -214748. 348 m; carrier 
            // phase and Doppler residuals = -2147483.648 m. The multipath bias of 0xffff means 
            // that the MP value is not available.
            public enum Type { PseudoRange, Doppler, CarrierPhase };
            /// <summary>
            /// A struct constructor must assign every field, so the zero values are set here too;
            /// Reset later clears the values but keeps the block type.
            /// </summary>
            public Type2SubBlock(Type2SubBlock.Type _type)
            {
                this.type = _type;
                e_i = (TypeHolder<float>)(float)0;
                w_i = 0;
                mdb = 0;
            }
            public void Reset()
            {
                e_i = (TypeHolder<float>)(float)0;
                w_i = 0;
                mdb = 0;
            }
            /// <summary>
            /// Reads 8 bytes of fixed fields, then discards bytes until length is reached, so a
            /// longer sub-block is still consumed in full.
            /// </summary>
            public bool SetFrom(OrderedBinaryReader reader, int length)
            {
                Reset();
                try
                {
                    int cnt = 0;
                    this.e_i = (TypeHolder<float>)(float)reader.ReadSingle(); cnt += 4;
                    this.w_i = reader.ReadUInt16(); cnt += 2;
                    this.mdb = reader.ReadUInt16(); cnt += 2;
                    while (cnt < length)
                    {
                        reader.ReadByte(); cnt ++;
                    }
                    
                }
                catch (Exception )
                {
                    return false;
                }
                return true;
            }

            public double E_i { get { return e_i; } }
            /// <summary>
            /// Scaled by 0.001, so a raw 1500 gives 1.5.
            /// </summary>
            public double W_i { get { return w_i * PVTResiduals.TowScaleFactor; } }
            /// <summary>
            /// The resolution depends on the block type: a raw mdb of 250 gives 25.0 for
            /// pseudorange and 2.5 for carrier phase or Doppler.
            /// </summary>
            public double MBD 
            {
                get 
                {
                    switch (this.type)
                    {
                        case Type.PseudoRange : return mdb * 0.1; 
                        case Type.CarrierPhase: return mdb * 0.01;
                        case Type.Doppler     : return mdb * 0.01;
                        default:                return mdb;
                    }
                }
            }
            public Type BlockType { get { return type; } set { this.type = value; } }

            private Type type;
            private TypeHolder<float> e_i; // meters 
            private UInt16 w_i; // seconds from TOW
            private UInt16 mdb; // multipath parameter
            // 10 cm resolution for pseudorange (E_i) block type
            // 0.01 cm/s resolution for Doppler and carrier  
            // phase (E_i) block type.
        }

        /// <summary>
        /// Zero can run before the list exists because it does not touch subBlocks.
        /// </summary>
        public PVTResiduals()
            : base(Type)
        {
            Zero();
            subBlocks = new List<Type1SubBlock>();
        }

        public void Zero()
        {
            this.tow = 0;
            this.wnc = 0;
            this.n = 0;
            this.sb1Length = 0;
            this.sb2Length = 0;
        }

        public virtual bool SetFrom(Message message)
        {
            // The list is cleared first so blocks from two messages are never mixed.
            Zero();
            subBlocks.Clear();
            if (message.IsQuery)
                return false;

            if (message.GetType() != Type)
                return false;

            bool ok = true;

            // This single reader is handed to each sub-block in turn, so all reads share one
            // position.
            OrderedBinaryReader reader = message.Reader;

            this.When = message.When;

            try
            {
                this.tow = reader.ReadULong();
                // An all-ones time or week marks the header invalid; the sub-blocks are still
                // read, and the record is zeroed at the end.
                if (this.tow == UInt32.MaxValue)
                    ok = false;

                this.wnc = reader.ReadUShort();
                if (this.wnc == UInt16.MaxValue)
                    ok = false;

                this.n = reader.ReadByte();
                this.sb1Length = reader.ReadByte();
                this.sb2Length = reader.ReadByte();
                reader.ReadBytes(3); // three bytes reserved

                long start = reader.BaseStream.Position;
                // Reads n sub-blocks back to back; an n of zero gives an empty list and a true
                // result when the header is valid.
                for (int i = 0; i < this.n; i++)
                {
                    Type1SubBlock sb = new Type1SubBlock();
                    if (!sb.SetFrom(reader, this.sb1Length, this.sb2Length))
                        return false;
                    subBlocks.Add(sb);
                }
            }
            catch (Exception)
            {
                ok = false;
            }

            if (!ok)
                Zero();

            return ok;
        }

        /// <summary>
        /// Time of week in seconds; for example, a raw 3600500 gives 3600.5.
        /// </summary>
        public double ToW { get { return TowScaleFactor * tow; } }
        public UInt16 WNc { get { return wnc; } }
        public byte N { get { return n; } }
        public byte SB1Length { get { return sb1Length; } }
        public byte SB2Length { get { return sb2Length; } }
        public Type1SubBlock GetSubBlock(int index) { return subBlocks[index]; }
        /// <summary>
        /// Counts the blocks held in the list, while N is the count given in the header.
        /// </summary>
        public int NmrResids { get { return subBlocks.Count; } }
        public IEnumerable<Type1SubBlock> Resids { get { return subBlocks; } }

        private UInt32 tow;
        private UInt16 wnc;
        private byte n;
        private byte sb1Length;
        private byte sb2Length;
        List<Type1SubBlock> subBlocks;

    }
}
