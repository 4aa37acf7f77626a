using System;
using System.Collections.Generic;
using Lorlerix.API;
using IXMETRA.IO;
using IXMETRA;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// The PVT residuals. Novatel specific message.
    /// </summary>
    public class PVTResiduals : GPSPositionInfo, INovatelInfo
    {
        /// <summary>
        /// The time of week scale
        /// </summary>
        public const double TowScaleFactor = 0.001;

        #region Member Variables
        /// <summary>
        /// Time of week in milliseconds, scaled by TowScaleFactor in ToW.
        /// </summary>
        uint tow;
        ushort wnc;
        byte n;
        byte sb1Length;
        byte sb2Length;
        /// <summary>
        /// Zero clears this list, so it holds only the blocks of the last SetFrom call.
        /// </summary>
        List<Type1SubBlock> subBlocks;
        #endregion

        /// <summary>
        /// A value type, so Add stores a copy and GetSubBlock returns a copy; changing a returned
        /// block does not change the list.
        /// </summary>
        public struct Type1SubBlock 
        {
            /// <summary>
            /// SVID of measurement
            /// </summary>
            public byte svid;
            /// <summary>
            /// GLONASS frequency number of measurement
            /// </summary>
            public byte freqNr;
            /// <summary>
            /// Measurement information, bits 0-4, where:
            /// 0: GPS L1
            /// 1: GPS L2
            /// 2: GPS L5
            /// 3: GLONASS L1
            /// 4: GLONASS L2
            /// 5: COMPASS B1
            /// 6: COMPASS B2
            /// 7: GALILEO E1
            /// 10/11: GALILEO E5a/E5b
            /// </summary>
            public byte type;
            /// <summary>
            /// SVID of corresponding measurement (cross corr)
            /// </summary>
            public byte refSVID;
            /// <summary>
            /// GLONASS frequency number of corresponding measurement (cross corr)
            /// </summary>
            public byte refFreqNr;
            /// <summary>
            /// Field contining other measurement information
            /// </summary>
            public byte measInfo;
            /// <summary>
            /// Issue of ephemeris data (age of orbit, divided to 15min tags)
            /// </summary>
            public ushort iode;
            /// <summary>
            /// Age of corrections
            /// </summary>
            public ushort corrAge;

            /// <summary>
            /// The pseudo-range information
            /// </summary>
            Type2SubBlock pseudoRange;
            /// <summary>
            /// The carrier phase information
            /// </summary>
            Type2SubBlock carrierPhase;
            /// <summary>
            /// The doppler information
            /// </summary>
            Type2SubBlock doppler;

            /// <summary>
            /// Reset the parameters to defaults
            /// </summary>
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

                // The three residual blocks keep their fixed kinds, which later decide how MBD is
                // scaled.
                pseudoRange = new Type2SubBlock(Type2SubBlock.Type.PseudoRange);
                carrierPhase = new Type2SubBlock(Type2SubBlock.Type.CarrierPhase);
                doppler = new Type2SubBlock(Type2SubBlock.Type.Doppler);
            }

            /// <summary>
            /// Interprets the message to determine the relevant parameters
            /// </summary>
            /// <param name="message">The message to interpret</param>
            /// <returns>True if the message type was applicable, there were no errors interpreting the data and the message yielded usable parameters. Else false.</returns>
            public bool SetFrom(OrderedBinaryReader reader, int length, int sb2length)
            {
                Reset();
                bool rVal = true;
                try
                {
                    // The fixed header is 10 bytes: six single bytes and two 2-byte values.
                    int numRead = 0;
                    svid = reader.ReadByte();
                    ++numRead;
                    freqNr = reader.ReadByte();
                    ++numRead;
                    type = reader.ReadByte();
                    ++numRead;
                    refSVID = reader.ReadByte();
                    ++numRead;
                    refFreqNr = reader.ReadByte();
                    ++numRead;
                    measInfo = reader.ReadByte();
                    ++numRead;
                    iode = reader.ReadUInt16();
                    numRead += 2;
                    corrAge = reader.ReadUInt16();
                    numRead += 2;

                    // A correction age of ushort.MaxValue marks the block as unusable. Reading
                    // still goes on so that the stream stays aligned.
                    if (corrAge == ushort.MaxValue)
                        rVal = false;

                    // Skips padding up to the declared length of sub-block 1. If the length is 10
                    // or less, nothing is skipped.
                    while (numRead < length)
                    {
                        reader.ReadByte();
                        ++numRead;
                    }

                    
                }
                catch (Exception)
                {
                    // If the header cannot be read, the method returns at once without reading any
                    // type-2 blocks.
                    return false;
                }

                // The blocks are rebuilt so that each one starts from zero values with its kind
                // already set.
                pseudoRange = new Type2SubBlock(Type2SubBlock.Type.PseudoRange);
                carrierPhase = new Type2SubBlock(Type2SubBlock.Type.CarrierPhase);
                doppler = new Type2SubBlock(Type2SubBlock.Type.Doppler);

                // The type-2 blocks follow in a fixed order (pseudo-range, carrier phase,
                // Doppler), each present only when its measInfo bit is set. For example, measInfo
                // 0x0C gives a pseudo-range block and a carrier-phase block.
                if (HasPseudoRange)
                    if (!pseudoRange.SetFrom(reader, sb2length))
                        return false;

                if (HasCarrierPhase)
                    if (!carrierPhase.SetFrom(reader, sb2length))
                        return false;

                if (HasDoppler)
                    if (!doppler.SetFrom(reader, sb2length))
                        return false;

                return rVal;
            }
            /// <summary>
            /// Flag indicating the sub block contains residual data on pseudo-ranges
            /// </summary>
            public bool HasPseudoRange {
                // Bit 2 of measInfo.
                get { return (measInfo & 0x04) == 0x04; }
            }

            /// <summary>
            /// Flag indicating the sub block contains residual data on carrier phases
            /// </summary>
            public bool HasCarrierPhase
            {
                // Bit 3 of measInfo.
                get { return (measInfo & 0x08) == 0x08; }
            }

            /// <summary>
            /// Flag indicating the sub block contains residual data on Doppler offsets
            /// </summary>
            public bool HasDoppler
            {
                // Bit 4 of measInfo.
                get { return (measInfo & 0x10) == 0x10; }
            }

            /// <summary>
            /// The SV ID
            /// </summary>
            public int SVID
            {
                get { return svid; }
            }

            /// <summary>
            /// The GLONASS Freqency number (71 to -7, 255 if unknown)
            /// </summary>
            public byte FreqNr 
            {
                get { return freqNr; }
            }

            /// <summary>
            /// The measurement information
            /// </summary>
            public byte Type
            {
                get { return type; }
            }

            /// <summary>
            /// SVID of space vehicle for which a reference measurement is being observed to make a single difference (SV_ID from Table 87 of the OEM6 Family Manual).
            /// </summary>
            public byte RefSVID
            {
                get { return refSVID; }
            }

            /// <summary>
            /// The GLONASS Freqency number (71 to -7, 255 if unknown)
            /// </summary>
            public byte RefFreqNr
            {
                get { return refFreqNr; }
            }

            /// <summary>
            /// The measurement information
            /// </summary>
            public byte MeasInfo
            {
                get { return measInfo; }
            }

            /// <summary>
            /// Issue of ephemeris data (age of orbit, divided to 15min tags)
            /// </summary>
            public int Iode
            {
                get { return iode; }
            }

            /// <summary>
            /// Age of corrections
            /// </summary>
            public int CorrAge
            {
                get { return corrAge; }
            }

            /// <summary>
            /// The pseudo-range information
            /// </summary>
            public Type2SubBlock PseudoRange
            {
                get { return pseudoRange; }
            }

            /// <summary>
            /// The carrier phase information
            /// </summary>
            public Type2SubBlock CarrierPhase
            {
                get { return carrierPhase; }
            }

            /// <summary>
            /// The Doppler information
            /// </summary>
            public Type2SubBlock Doppler
            {
                get { return doppler; }
            }

            /// <summary>
            /// The measurement information, for clarity we cast the return of this.
            /// </summary>
            public SignalType TypeOfSignal {
                get { return (SignalType)SignalNumber; }
            }

            /// <summary>
            /// The measurement information value contained with the lower 5 bits
            /// </summary>
            public int SignalNumber
            {
                // The low 5 bits give the signal. For example, type 0x47 gives signal 7.
                get { return type & 0x1F; }
            }

            /// <summary>
            /// All measurements have a receiver antenna ID, 0-7
            /// </summary>
            public int AntennaID 
            {
                // The top 3 bits give the antenna. For example, type 0x47 gives antenna 2.
                get { return (type & 0xE0) >> 5; }
            }
        }
        
        public struct Type2SubBlock {
           
            /// <summary>
            /// THe enumeration of the type of block
            /// </summary>
            public enum Type
            {
                PseudoRange = 0,
                Doppler = 1,
                CarrierPhase = 2
            }

            /// <summary>
            /// The constructor
            /// </summary>
            /// <param name="_type">The sub block type</param>
            public Type2SubBlock(Type _type)
            {
                type = _type;
                e_i = 0.0f;
                w_i = 0;
                mdb = 0;
            }
            /// <summary>
            /// Reset the parameters to defaults
            /// </summary>
            public void Reset()
            {
                e_i = 0.0f;
                w_i = 0;
                mdb = 0;
            }

            /// <summary>
            /// Interprets the message to determine the relevant parameters
            /// </summary>
            /// <param name="message">The message to interpret</param>
            /// <returns>True if the message type was applicable, there were no errors interpreting the data and the message yielded usable parameters. Else false.</returns>
            public bool SetFrom(OrderedBinaryReader reader, int length)
            {
                Reset();
                try
                {
                    // The fixed part is 8 bytes: a float (4) and two 2-byte values. Any bytes
                    // beyond that, up to the declared length, are skipped.
                    int numRead = 0;
                    e_i = reader.ReadSingle();
                    numRead += 4;
                    w_i = reader.ReadUInt16();
                    numRead += 2;
                    mdb = reader.ReadUInt16();
                    numRead += 2;

                    while (numRead < length)
                    {
                        reader.ReadByte();
                        ++numRead;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// The error between the predicted and actual measurements (m, cycles, or m/s)
            /// </summary>
            public double E_i
            {
                // The float is read out of the holder and widened to double.
                get { return (float)e_i; }
            }

            /// <summary>
            /// The weight of the measurement
            /// </summary>
            public double W_i
            {
                // Scaled by 0.001. For example, w_i 500 gives 0.5.
                get { return w_i * TowScaleFactor; }
            }

            /// <summary>
            /// The measured minus expected value (pseudo-range value is in units of 0.01 maters, carrier phase and Doppler values are in units of 0.01 cycles).
            /// </summary>
            public double MBD
            {
                get 
                {
                    // The scale depends on the block kind. For example, mdb 250 gives 2.5 for a
                    // pseudo-range block and 2.5 for carrier phase or Doppler.
                    switch (type)
                    {
                        case Type.PseudoRange:
                            return mdb * 0.01;
                        case Type.CarrierPhase:
                            return mdb * 0.01;
                        case Type.Doppler:
                            return mdb * 0.01;
                        default:
                            return mdb;
                    }
                }
            }

            /// <summary>
            /// The type of block
            /// </summary>
            public Type BlockType
            {
                get { return type;  }
                set { type = value;  }
            }

            #region Member Variables
            TypeHolder<float> e_i;
            ushort w_i;
            ushort mdb;
            Type type;
            #endregion
        }

        #region Constructor
        /// <summary>
        /// The one and only empty constructor
        /// </summary>
        public PVTResiduals()
            : base(Type)
        {
            // The list is created first, since Zero clears it.
            subBlocks = new List<Type1SubBlock>();
            Zero();
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Reset to the default parameters
        /// </summary>
        public void Zero()
        {
            tow = 0;
            wnc = 0;
            n = 0;
            sb1Length = 0;
            sb2Length = 0;
            subBlocks.Clear();
        }

        /// <summary>
        /// Interprets the message to determine the relevant parameters
        /// </summary>
        /// <param name="message">The message to interpret</param>
        /// <returns>True if the message type was applicable, there were no errors interpreting the data and the message yielded usable parameters. Else false.</returns>
        public virtual bool SetFrom(Message message)
        {
            Zero();

            // Query?
            if (message.IsQuery)
                return false;

            // Correct message?
            if (message.GetType() != Type)
                return false;

            bool rVal = true;
            var reader = message.Reader;
            When = message.When;
            try
            {
                // A value of uint.MaxValue marks the time of week as not available.
                tow = reader.ReadULong();
                if (tow == uint.MaxValue)
                    rVal = false;

                wnc = reader.ReadUShort();
                if (wnc == ushort.MaxValue)
                    rVal = false;

                // n is a single byte, so there are at most 255 sub-blocks.
                n = reader.ReadByte();
                sb1Length = reader.ReadByte();
                sb2Length = reader.ReadByte();
                // Three reserved bytes come before the first sub-block.
                reader.ReadBytes(3);

                // And read in the blocks.
                long pos = reader.BaseStream.Position;
                for (int i = 0; i < n; ++i)
                {
                    Type1SubBlock block = new Type1SubBlock();
                    // A block that fails to read stops the loop and the message is zeroed; a block
                    // whose only fault is an unavailable correction age is kept.
                    if (!block.SetFrom(reader, sb1Length, sb2Length) && block.CorrAge != ushort.MaxValue)
                    {
                        rVal = false;
                        break;
                    }

                    subBlocks.Add(block);
                }
                reader.BaseStream.Position = pos + sb1Length;

            }
            catch (Exception)
            {
                rVal = false;
            }

            if (!rVal)
                Zero();

            return rVal;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Time in seconds since the start of the week
        /// </summary>
        public double ToW
        {
            get { return TowScaleFactor * tow; }
        }

        /// <summary>
        /// Weeknumber
        /// </summary>
        public ushort WNc
        {
            get { return wnc; }
        }

        /// <summary>
        /// Number of sub-blocks
        /// </summary>
        public byte N
        {
            get { return n; }
        }

        /// <summary>
        /// Length of sub-block 1 in bytes, 28 for this format
        /// </summary>
        public byte SB1Length
        {
            get { return sb1Length; }
        }

        /// <summary>
        /// Length of sub-block 2 in bytes, 12 for this format
        /// </summary>
        public byte SB2Length
        {
            get { return sb2Length; }
        }

        /// <summary>
        /// Return a particular residual
        /// </summary>
        /// <param name="index">The index of the residual</param>
        /// <returns>The residual information</returns>
        public Type1SubBlock GetSubBlock(int index)
        {
            return subBlocks[index];
        }
        #endregion // Properties

        #region Enumeration
        /// <summary>
        /// Return the number of residuals
        /// </summary>
        public int NmrResids
        {
            get { return subBlocks.Count; }
        }

        /// <summary>
        /// The IEnumerator for the residual list
        /// </summary>
        public IEnumerable<Type1SubBlock> Resids
        {
            get { return subBlocks; }
        }
        #endregion // Enumeration

        #region Static

        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static string Type = "PVTResiduals";
        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static int Ident = 4009;
        #endregion
    }
}
