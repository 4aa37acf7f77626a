using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.SeptentrioAsteRx {
    /// <summary>
    /// Represents a MeasEpoch message from a Septentrio AsteRx GPS Receiver.
    /// It contains the raw code, carrier phase, Doppler and signal measurements of each tracked satellite.
    /// </summary>
    public class MeasEpoch : GPSRawInfo, ISeptentrioInfo {

        #region RxIdentifer
        public static string RxType = "MeasEpoch";
        public static int Ident = 4027;
        #endregion

        private uint tow;
        private ushort wnc;
        private bool isValid;
        private byte flags;
        private List<SV> sv; 
        #region Support Types

        #region Type 1 Sub Block
        /// <summary>
        /// Type 1 sub block structure.
        /// Do not change.
        /// </summary>
        public struct Type1SubBlock {
            /// <summary>
            /// Receiver channel number
            /// </summary>
            public byte rxChannel;
            /// <summary>
            /// Basic signal type
            /// </summary>
            public byte type;
            /// <summary>
            /// Satellite ID
            /// </summary>
            public byte svid;
            /// <summary>
            /// 4 bits CodeMSB
            /// </summary>
            public byte misc;
            /// <summary>
            /// Code bits 0 - 31
            /// </summary>
            public uint codeLSB;
            /// <summary>
            /// Doppler in 0.0001 m/s
            /// 31 -1 = do not use
            /// </summary>
            public TypeHolder<int> doppler;
            /// <summary>
            /// Carrier Phase bits 0 - 15
            /// </summary>
            public ushort carrierLSB;
            /// <summary>
            /// Carrier phase bits 16 - 24.
            /// -128 = do not use
            /// </summary>
            public sbyte carrierMSB;
            /// <summary>
            /// Carrier to noise ratio. 
            /// DB Hz = 10 +(cn0 * 0.25) dB/HZ
            /// 255 = do not use
            /// </summary>
            public byte cn0;
            /// <summary>
            /// Number of seconds that the signal has been continously tracked
            /// 65535 if unknown.
            /// 0 if cycle slip.
            /// </summary>
            public ushort locktime;
            /// <summary>
            /// Observation information field
            /// </summary>
            public byte obsInfo;
            /// <summary>
            /// Number of type 2 sub blocks
            /// </summary>
            public byte nType2;
            /// <summary>
            /// Clears properties back to default.
            /// </summary>
            public void Reset() {
                rxChannel = 0;
                type = 0;
                svid = 0;
                misc = 0;
                codeLSB = 0;
                doppler.Reset();
                carrierLSB = 0;
                carrierMSB = 0;
                cn0 = 0;
                locktime = 0;
                obsInfo = 0;
                nType2 = 0;
            }
            /// <summary>
            /// Attempts to read data from the reader into this structure.
            /// </summary>
            /// <param name="reader">Source of data.</param>
            /// <param name="length">Expected length of the data.</param>
            /// <returns>If true then data was read correctly.</returns>
            public bool SetFrom(OrderedBinaryReader reader, int length) {
                // Reset first so a failed or partial read leaves no fields from an earlier block.
                Reset();
                try {
                    // read date into structure
                    int size = 0;
                    // Fields are read in wire order; reordering these reads shifts every later
                    // field of the block and of all blocks after it.
                    rxChannel = reader.ReadByte();
                    size++;
                    type = reader.ReadByte();
                    size++;
                    svid = reader.ReadByte();
                    size++;
                    misc = reader.ReadByte();
                    size++;
                    codeLSB = reader.ReadULong();
                    size += 4;
                    doppler = reader.ReadLong();
                    size += 4;
                    carrierLSB = reader.ReadUShort();
                    size += 2;
                    carrierMSB = reader.ReadSByte();
                    size++;
                    cn0 = reader.ReadByte();
                    size++;
                    locktime = reader.ReadUShort();
                    size += 2;
                    obsInfo = reader.ReadByte();
                    size++;
                    nType2 = reader.ReadByte();
                    size++;
                    // discard extra bytes
                    while (size < length) {
                        reader.ReadByte();
                        size++;
                    } // while
                }
                catch (Exception) {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region Type 2 Sub Block
        /// <summary>
        /// Type 2 sub block
        /// Do not change.
        /// </summary>
        public struct Type2SubBlock {
            /// <summary>
            /// Basic signal type
            /// </summary>
            public byte type;
            /// <summary>
            /// Number of seconds that the signal has been continously tracked
            /// 255 = unknown
            /// 0 = cycle slip
            /// </summary>
            public byte locktime;
            /// <summary>
            /// Carrier to noise ratio in dB Hz = 10 + (cn0 * 0.25) dB/Hz
            /// 255 = do not use
            /// </summary>
            public byte cn0;
            /// <summary>
            /// 3 Bit code offset MSB + 5 bits doppler offset MSB
            /// </summary>
            public byte offsetsMSB;
            /// <summary>
            /// Carrier phase bits 16 - 24
            /// -128 = do not use
            /// </summary>
            public sbyte carrierMSB;
            /// <summary>
            /// Observation infromation field.
            /// </summary>
            public byte obsInfo;
            /// <summary>
            /// Code offset bits 0 - 15
            /// </summary>
            public ushort codeOffsetLSB;
            /// <summary>
            /// Carrier phase bits 0 - 15
            /// </summary>
            public ushort carrierLSB;
            /// <summary>
            /// Doppler offset bits 0 - 15
            /// </summary>
            public ushort dopplerOffsetLSB;
            /// <summary>
            /// Clears properties back to zero.
            /// </summary>
            public void Reset() {
                type = 0;
                locktime = 0;
                cn0 = 0;
                offsetsMSB = 0;
                carrierMSB = 0;
                obsInfo = 0;
                codeOffsetLSB = 0;
                carrierLSB = 0;
                dopplerOffsetLSB = 0;
            }
            /// <summary>
            /// Attempts to read data from the reader into this structure.
            /// </summary>
            /// <param name="reader">Source of data.</param>
            /// <param name="length">Expected length of the data.</param>
            /// <returns>If true then data was read correctly.</returns>
            public bool SetFrom(OrderedBinaryReader reader, int length) {
                // Reset first so a failed read leaves no fields from an earlier block.
                Reset();
                try {
                    // read date into structure
                    int size = 0;
                    // Fields are read in wire order; reordering these reads shifts every later
                    // block.
                    type = reader.ReadByte();
                    size++;
                    locktime = reader.ReadByte();
                    size++;
                    cn0 = reader.ReadByte();
                    size++;
                    offsetsMSB = reader.ReadByte();
                    size++;
                    carrierMSB = reader.ReadSByte();
                    size++;
                    obsInfo = reader.ReadByte();
                    size++;
                    codeOffsetLSB = reader.ReadUShort();
                    size += 2;
                    carrierLSB = reader.ReadUShort();
                    size += 2;
                    dopplerOffsetLSB = reader.ReadUShort();
                    size += 2;
                    // discard extra bytes
                    while (size < length) {
                        reader.ReadByte();
                        size++;
                    }
                }
                catch (Exception) {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region SV
        /// <summary>
        /// Represents a satelite.
        /// </summary>
        public class SV {
            private Type1SubBlock type1;
            private List<Type2SubBlock> type2;
            /// <summary>
            /// Constructor.
            /// </summary>
            public SV() {
                type1 = new Type1SubBlock();
                type2 = new List<Type2SubBlock>();
            }
            /// <summary>
            /// Clears properties back to defaults.
            /// </summary>
            public void Reset() {
                type1.Reset();
                type2.Clear();
            }
            /// <summary>
            /// Attempts to set properties based on data from given parameters.
            /// </summary>
            /// <param name="reader">The source of the data.</param>
            /// <param name="length1">Expected length of the type1 sub block.</param>
            /// <param name="length2">Expected length of the type2 sub block.</param>
            /// <returns>If true then the data was read correctly and the properties
            /// as set.</returns>
            public bool SetFrom(OrderedBinaryReader reader, int length1, int length2) {
                // Clears the type 2 list so sub blocks from an earlier read are not kept.
                Reset();
                try { 
                    // read front part
                    if (!type1.SetFrom(reader, length1)) return false;
                    // The type 2 sub blocks follow their type 1 block directly, and their count
                    // comes from that block, so they must be read before the next satellite.
                    int max = type1.nType2;
                    // The first failed sub block fails the whole satellite, because the reader
                    // position past it can no longer be trusted.
                    for (int i = 0; i < max; i++) {
                        Type2SubBlock block = new Type2SubBlock();
                        if (block.SetFrom(reader, length2)) {
                            type2.Add(block);
                        }
                        else return false;
                    }
                }
                catch (Exception) { return false; }
                return true;
            }
            /// <summary>
            /// Searches the type2 sub-blocks for the one representing the given frequency.
            /// </summary>
            /// <param name="freq">The frequency to search for.</param>
            /// <returns>The index of the sub-block or -1 if not found.</returns>
            public int FindFreq(GPSFreqy freq) {
                int max = type2.Count;
                for (int i = 0; i < max; i++) {
                    // Only the low 5 bits of the type byte give the signal type.
                    SignalType signal = (SignalType)(type2[i].type & 0x1F);
                    // The first matching sub block is returned, so a duplicate signal after it is
                    // ignored.
                    if(freq == GPSFreqy.CA && signal == SignalType.GPS_L1CA)
                        return i;
                    if(freq == GPSFreqy.L1 && signal == SignalType.GPS_L1PY)
                        return i;
                    if(freq == GPSFreqy.L2 && signal == SignalType.GPS_L2PY)
                        return i;
                    
                }
                return -1;
            }
            /// <summary>
            /// Searches the type2 sub-blocks for the one representing the given frequency.
            /// </summary>
            /// <param name="freq">The frequency to search for.</param>
            /// <returns>The index of the sub-block or -1 if not found.</returns>
            public int FindFreq(GlonassFrequency freq) {
                int max = type2.Count;
                for (int i = 0; i < max; i++) {
                    SignalType signal = (SignalType)(type2[i].type & 0x1F);
                    if(freq == GlonassFrequency.CA && signal == SignalType.GLO_L1CA)
                        return i;
                    if(freq == GlonassFrequency.L1 && signal == SignalType.GLO_L1P)
                        return i;
                    if(freq == GlonassFrequency.L2 && signal == SignalType.GLO_L2CA)
                        return i;
                }
                return -1;
            }
            /// <summary>
            /// Gets the type 1 sub-block.
            /// </summary>
            public Type1SubBlock Type1 { get { return type1; } }
            /// <summary>
            /// Gets the type2 sub-blocks.
            /// </summary>
            public List<Type2SubBlock> Type2 { get { return type2; } }
        }
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public MeasEpoch()
            : base(RxType) {
            sv = new List<SV>();
            Zero();
        }
        #endregion

        #region Lorlerix Impl.
        /// <summary>
        /// Zeroes out the information in this object.
        /// </summary>
        public void Zero() {
            tow = 0;
            wnc = 0;
            isValid = false;
            flags = 0;
            sv.Clear();
        }
        /// <summary>
        /// Parses a message from the GPS Receiver to extract the appropriate data
        /// into this structure.
        /// </summary>
        /// <param name="message">The message form the GPS Receiver.</param>
        /// <returns>True if no parsing error or false otherwise.</returns>
        public virtual bool SetFrom(Message message) {
            Zero();
            // Queries and non-raw messages are rejected before any field is read.
            if (message.IsQuery) return false;
            if (message.GetType() != "Raw") return false;
            isValid = true;
            try {
                Bytes bytes = message.Data;
                BytesReader reader = new BytesReader(bytes);
                OrderedBinaryReader binaryReader = new OrderedBinaryReader(reader, ByteOrder.PC);
                // read main part of message
                When = message.When;
                // An all-ones time of week or week number marks the time as unknown. The rest is
                // still read so the reader stays aligned, but the result is then dropped.
                tow = binaryReader.ReadULong();
                if (tow == uint.MaxValue) isValid = false;
                wnc = binaryReader.ReadUShort();
                if (wnc == ushort.MaxValue) isValid = false;

                // Header layout: the satellite count, the type 1 and type 2 block lengths, flags,
                // then two bytes that are skipped.
                int n1 = binaryReader.ReadByte();
                int length1 = binaryReader.ReadByte(); // size of TYPE1SUBBLOCK
                int length2 = binaryReader.ReadByte(); // size of TYPE2SUBBLOCK
                flags = binaryReader.ReadByte();
                binaryReader.ReadByte();
                binaryReader.ReadByte();
                // read content of message
                for (int i = 0; i < n1; i++) {
                    SV visibleSV = new SV();
                    if (visibleSV.SetFrom(binaryReader, length1, length2))
                        sv.Add(visibleSV);
                    else {
                        Zero();
                        return false;
                    }
                }
            } catch (Exception) { isValid = false; }
            if (!isValid) Zero();
            return isValid;
        }
        #endregion

        #region GPS Measurements
        /// <summary>
        /// Retreives the GPS measurements as a new measurement set.
        /// </summary>
        /// <returns>The measurement set of the latest GPS measurements.</returns>
        public IGPSMeasSet GetMeasSet() {
            GPSMeasSet measSet = new GPSMeasSet();
            if(!GetMeasSet(measSet))
                return null;
            return measSet;
        }
        /// <summary>
        /// Retreives the GPS measrement from the most recently sighted
        /// satellites an places it into the given measurement set.
        /// </summary>
        /// <param name="measSet">Measurement set to accept the new measurements.</param>
        /// <returns>If true then the measurement set has changed.</returns>
        public bool GetMeasSet(GPSMeasSet measSet) {
            // An invalid epoch leaves the caller's set untouched and returns false.
            if (!isValid) return false;
            measSet.SetTime(GPS);
            // Old satellites are cleared before refilling, so the set holds only this epoch.
            measSet.ResetSVs();
            int n = sv.Count;
            for(int i = 0; i < n; ++i) {
                SV v = sv[i];
                Type1SubBlock s1 = v.Type1;
                PRN prn = new PRN(s1.svid);
                // Only ids that PRN accepts as valid are passed on; the rest are skipped.
                if (prn.IsValid)
                    Set(measSet, v);
            }
            return true;
        }
        /// <summary>
        /// Retreives the GLONASS measurements as a new measurement set.
        /// </summary>
        /// <returns>The measurement set of the latest GLONASS measurements.</returns>
        public IGlonassMeasSet GetGlonassMeasSet() {
            GlonassMeasSet measSet = new GlonassMeasSet();
            if (!GetGlonassMeasSet(measSet))
                return null;
            return measSet;
        }
        /// <summary>
        /// Retreives the GLONASS measrements from the most recently sighted
        /// satellites and places them into the given measurement set.
        /// </summary>
        /// <param name="measSet">Measurement set to accept the new measurements.</param>
        /// <returns>If true then the measurement set has changed.</returns>
        public bool GetGlonassMeasSet(GlonassMeasSet measSet) {
            if (!isValid) return false;
            measSet.SetTime(GPS);
            measSet.ResetSVs();
            int n = sv.Count;
            for(int i = 0; i < n; ++i) {
                SV v = sv[i];
                // No filter is applied here; Set rejects ids that give no valid slot.
                Set(measSet, v);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Gets the GPS time.
        /// </summary>
        public GPSTime GPS {
            get {
                // The time of week is held in milliseconds; for example 345600000 gives 345600.0
                // seconds.
                return new GPSTime(wnc, tow * TowScaleFactor);
            }
        }
        #region local implementation
        /// <summary>
        /// Fills the CA measurement from the type 1 block, then L1 and L2 from the type 2 blocks;
        /// their values are offsets from the type 1 values.
        /// </summary>
        private bool Set(GPSMeasSet measSet, SV s) {
            Type1SubBlock s1 = s.Type1;
            PRN prn = new PRN(s1.svid);
            // type1 contains CA signal
            uint codeMSB = (uint)(s1.misc & 0x0F);
            // get doppler
            bool hasDoppler = s1.doppler.IsValid;
            double doppler = 0;
            bool hasLockTime = s1.locktime != 0xFFFF;
            int lockTime = s1.locktime;
            bool hasCarrierPhase = false;
            double phase = 0;

            bool hasCodePhase = false;
            double code = 0;
            // Code, phase and Doppler from the type 1 block are only derived when it carries the
            // L1 CA signal. The L1 and L2 offsets below depend on those values.
            SignalType type = (SignalType)(s1.type & 0x1F);
            if (type == SignalType.GPS_L1CA) {
                GPSMeas m1 = measSet.AddMeas(prn, GPSFreqy.CA);
                // A zero in either the MSB or the LSB part counts as no code. This differs from
                // the GLONASS path, which needs both to be zero.
                hasCodePhase = (codeMSB != 0 && s1.codeLSB != 0);
                if (hasCodePhase) {
                    // The code is a 36-bit count of 0.001 m: 4 MSB bits times 2^32 plus the 32 LSB
                    // bits. For example MSB 5 and LSB 100 give (21474836480 + 100) * 0.001 m.
                    code = ((codeMSB * 4294967296L) + s1.codeLSB) * TowScaleFactor;
                    // Bit 0 of obsInfo marks a smoothed range.
                    if ((s1.obsInfo & 0x01) == 0x01)
                        m1.SetSmoothRange(code);
                    else
                        m1.SetRange(code);
                }
                if (hasDoppler) {
                    doppler = ((int)s1.doppler) * 0.0001;
                    // The Doppler sign is flipped before storing.
                    m1.SetDoppler(-doppler);
                }
                if (s1.cn0 != 255)
                    m1.SetSNR(10 + (s1.cn0 * 0.25d));
                if (hasLockTime) {
                    m1.SetLockTime(lockTime);
                    // A lock time of zero means a cycle slip.
                    m1.SetCycleSlip(lockTime == 0 ? CycleSlip.Yes : CycleSlip.No);
                } // lockTime
                hasCarrierPhase = s1.carrierLSB != 0 && s1.carrierMSB != -128;
                if (hasCodePhase && hasCarrierPhase) {
                    double ca = GPSFreqy.CA.WaveLength;
                    // Phase in cycles is the code range in wavelengths plus a signed 24-bit offset
                    // in 0.001 cycles: carrierMSB times 65536 plus carrierLSB.
                    phase = (code / ca) + ((s1.carrierMSB * 65536) + s1.carrierLSB) * TowScaleFactor;
                    m1.SetPhase(phase);
                } // has phase
            }
            int sbL1 = s.FindFreq(GPSFreqy.L1);
            if (sbL1 > -1) {
                Type2SubBlock s2L1 = s.Type2[sbL1];
                GPSMeas m2 = measSet.AddMeas(prn, GPSFreqy.L1);
                // The offsets byte packs a 3-bit code offset MSB in the low bits and a 5-bit
                // Doppler offset MSB in the high bits. Each is sign-extended using its top bit.
                byte codeOffsetMSB = (byte)(s2L1.offsetsMSB & 0x07);
                byte doppOffsetMSB = (byte)((s2L1.offsetsMSB >> 3) & 0x1F);
                sbyte cOffset = 0;
                sbyte dOffset = 0;
                if ((codeOffsetMSB & 0x04) == 0x04) {
                    cOffset = (sbyte)(codeOffsetMSB | 0xF8);
                }
                else cOffset = (sbyte)codeOffsetMSB;
                if ((doppOffsetMSB & 0x10) == 0x10) {
                    dOffset = (sbyte)(doppOffsetMSB | 0xE0);
                }
                else dOffset = (sbyte)doppOffsetMSB;
                // The most negative code offset with a zero LSB (-4, 0) marks no offset.
                bool hasCodeOffset = (hasCodePhase && (cOffset != -4 || s2L1.codeOffsetLSB != 0));
                double codeRange = 0;
                if (hasCodeOffset) {
                    codeRange = code + ((cOffset * 65536) + s2L1.codeOffsetLSB) * TowScaleFactor;
                    if ((s2L1.obsInfo & 0x01) == 0x01)
                        m2.SetSmoothRange(codeRange);
                    else
                        m2.SetRange(codeRange);
                }
                // The pair (-16, 0) marks no Doppler offset.
                bool hasDoppOffset = (dOffset != -16 || s2L1.dopplerOffsetLSB != 0);
                if (hasDoppler && hasDoppOffset) {
                    double ratio = GPSFreqy.CA.WaveLength / GPSFreqy.L1.WaveLength;
                    // The CA Doppler is scaled by the wavelength ratio, then the offset is added
                    // in 0.0001 m/s units. The MSB part is multiplied by 65535, not 65536.
                    double dopp = (doppler * ratio) + ((dOffset * 65535) + s2L1.dopplerOffsetLSB) * 0.0001;
                    m2.SetDoppler(-dopp);
                }
                else if (hasDoppler)
                    m2.SetDoppler(-doppler);
                if (s2L1.cn0 != 255)
                    m2.SetSNR(s2L1.cn0 * 0.25);
                // A type 2 lock time of 255 means unknown, so the type 1 lock time is used
                // instead.
                if (s2L1.locktime != 255) {
                    m2.SetLockTime(s2L1.locktime);
                    m2.SetCycleSlip(s2L1.locktime == 0 ? CycleSlip.Yes : CycleSlip.No);
                }
                else if (hasLockTime) {
                    m2.SetLockTime(lockTime);
                    m2.SetCycleSlip(lockTime == 0 ? CycleSlip.Yes : CycleSlip.No);
                }
                bool hasCarrierOffset = (s2L1.carrierMSB != -128 || s2L1.carrierLSB != 0);
                if (hasCodeOffset && hasCarrierOffset) {
                    double lambda = GPSFreqy.L1.WaveLength;
                    double p = (codeRange / lambda) + ((s2L1.carrierMSB * 65536) + s2L1.carrierLSB) * TowScaleFactor;
                    m2.SetPhase(p);
                }
                else if (hasCarrierPhase) {
                    m2.SetPhase(phase);
                }
            } // add l1 measurements
            int sbL2 = s.FindFreq(GPSFreqy.L2);
            if (sbL2 > -1) {
                Type2SubBlock s2L2 = s.Type2[sbL2];
                GPSMeas m2 = measSet.AddMeas(prn, GPSFreqy.L2);
                byte codeOffsetMSB = (byte)(s2L2.offsetsMSB & 0x07);
                byte doppOffsetMSB = (byte)((s2L2.offsetsMSB >> 3) & 0x1F);
                sbyte cOffset = 0;
                sbyte dOffset = 0;
                if ((codeOffsetMSB & 0x04) == 0x04) {
                    cOffset = (sbyte)(codeOffsetMSB | 0xF8);
                }
                else cOffset = (sbyte)codeOffsetMSB;
                if ((doppOffsetMSB & 0x10) == 0x10) {
                    dOffset = (sbyte)(doppOffsetMSB | 0xE0);
                }
                else dOffset = (sbyte)doppOffsetMSB;
                bool hasCodeOffset = (hasCodePhase && (cOffset != -4 || s2L2.codeOffsetLSB != 0));
                double codeRange = 0;
                if (hasCodeOffset) {
                    codeRange = code + ((cOffset * 65536) + s2L2.codeOffsetLSB) * TowScaleFactor;
                    if ((s2L2.obsInfo & 0x01) == 0x01)
                        m2.SetSmoothRange(codeRange);
                    else
                        m2.SetRange(codeRange);
                }
                bool hasDoppOffset = (dOffset != -16 || s2L2.dopplerOffsetLSB != 0);
                if (hasDoppler && hasDoppOffset) {
                    // This ratio uses frequencies, while the L1 path uses wavelengths.
                    double ratio = GPSFreqy.L2.Freq / GPSFreqy.L1.Freq;
                    double dopp = (doppler * ratio) + ((dOffset * 65535) + s2L2.dopplerOffsetLSB) * 0.0001;
                    m2.SetDoppler(-dopp);
                }
                // Unlike L1, L2 has no fallback to the CA Doppler, lock time or phase.
                if (s2L2.cn0 != 255)
                    m2.SetSNR(s2L2.cn0 * 0.25);
                if (s2L2.locktime != 255) {
                    m2.SetLockTime(s2L2.locktime);
                    m2.SetCycleSlip(s2L2.locktime == 0 ? CycleSlip.Yes : CycleSlip.No);
                }
                bool hasCarrierOffset = (s2L2.carrierMSB != -128 || s2L2.carrierLSB != 0);
                if (hasCodeOffset && hasCarrierOffset) {
                    double lambda = GPSFreqy.L2.WaveLength;
                    double p = (codeRange / lambda) + ((s2L2.carrierMSB * 65536) + s2L2.carrierLSB) * TowScaleFactor;
                    m2.SetPhase(p);
                }
            } // has l2 signals
            return true;
        }
        private bool Set(GlonassMeasSet measSet, SV s) {
            Type1SubBlock s1 = s.Type1;
            // The GLONASS slot is the svid less 37; ids that give an invalid slot are dropped.
            Slot slot = new Slot(s1.svid - 37);
            if (!slot.IsValid()) return false;
            // type1 contains CA signal
            int codeMSB = (s1.misc & 0x0F);
            // get doppler
            bool hasDoppler = s1.doppler.IsValid;
            double doppler = 0;
            if(hasDoppler) {
                doppler = ((int)s1.doppler) * 0.0001;
            }
            bool hasLockTime = s1.locktime != 0xFFFF;
            int lockTime = s1.locktime;
            bool hasCarrierPhase = false;
            double phase = 0;

            bool hasCodePhase = false;
            double code = 0;
            // Bits 3 to 7 of obsInfo, less 8, give the frequency channel used for the wavelength.
            int byteSignal = (s1.obsInfo >> 3) & 0x1F;
            byteSignal = byteSignal - 8;
            SignalType type = (SignalType)(s1.type & 0x1F);
            GlonassFrequency freq = null;
            GlonassMeas measType1 = null;
            switch(type) {
                case SignalType.GLO_L1CA:
                    freq = GlonassFrequency.CA;
                    measType1 = measSet.AddFreq(slot, freq, byteSignal);
                    break;
                case SignalType.GLO_L1P:
                    freq = GlonassFrequency.L1;
                    measType1 = measSet.AddFreq(slot, freq, byteSignal);
                    break;
                case SignalType.GLO_L2P:
                case SignalType.GLO_L2CA:
                    freq = GlonassFrequency.L2;
                    measType1 = measSet.AddFreq(slot, freq, byteSignal);
                    break;
                default:
                    // A type 1 signal that is not GLONASS rejects the satellite, type 2 blocks
                    // included.
                    return false;
            }

            // Unlike the GPS path, code counts as present when either part is nonzero.
            hasCodePhase = (codeMSB != 0 || s1.codeLSB != 0);
            if (hasCodePhase) {
                code = ((codeMSB * 4294967296L) + s1.codeLSB) * TowScaleFactor;
                if (measType1 != null) {
                    // For GLONASS, bit 1 of obsInfo is used as the smoothing flag.
                    if ((s1.obsInfo & 0x02) == 0x02)
                        measType1.SetSmoothRange(code);
                    else
                        measType1.SetRange(code);
                }
            }
            if (hasDoppler) {
                doppler = ((int)s1.doppler) * 0.0001;
                if (measType1 != null)
                    measType1.SetDoppler(-doppler);
            }
            if (measType1 != null && s1.cn0 != 255)
                measType1.SetSNR(10 + (s1.cn0 * 0.25d));
            if (measType1 != null) {
                if (hasLockTime) {
                    measType1.SetLockTime(lockTime);
                    measType1.SetCycleSlip(lockTime == 0 ? CycleSlip.Yes : CycleSlip.No);
                } // lockTime
            }
            // Carrier counts as present unless both parts hold their do-not-use values.
            hasCarrierPhase = s1.carrierLSB != 0 || s1.carrierMSB != -128;
            if (hasCodePhase && hasCarrierPhase) {
                double waveLen = freq.CalcWaveLength(byteSignal);
                phase = (code / waveLen) + ((s1.carrierMSB * 65536) + s1.carrierLSB) * TowScaleFactor;
                if (measType1 != null)
                    measType1.SetPhase(phase);
            } // has phase
            if (measType1 != null) {
                // The type 1 measurement is added only after all of its fields are set.
                measSet.AddMeas(measType1);
            }

#region frequency two signal.
            // Walks every type 2 block, not just the first match per signal, so duplicate signals
            // produce more than one measurement.
            int max = s.Type1.nType2;
            for (int i = 0; i < max; ++i) {
                Type2SubBlock s2 = s.Type2[i];
                SignalType st2 = (SignalType)(s2.type & 0x1F);
                GlonassFrequency f2 = new GlonassFrequency();
                GlonassMeas m2 = null;
                switch(st2) {
                    case SignalType.GLO_L1CA:
                        f2 = GlonassFrequency.CA;
                        m2 = measSet.AddFreq(slot, f2, byteSignal);
                        break;
                    case SignalType.GLO_L1P:
                        f2 = GlonassFrequency.L1;
                        m2 = measSet.AddFreq(slot, f2, byteSignal);
                        break;
                    case SignalType.GLO_L2P:
                    case SignalType.GLO_L2CA:
                        f2 = GlonassFrequency.L2;
                        m2 = measSet.AddFreq(slot, f2, byteSignal);
                        break;
                    default:
                        // Ignore other signals.
                        continue;
                }
                if (m2 == null) continue;
                byte codeOffsetMSB = (byte)(s2.offsetsMSB & 0x07);
                byte doppOffsetMSB = (byte)((s2.offsetsMSB >> 3) & 0x1F);
                sbyte cOffset = 0;
                sbyte dOffset = 0;
                if ((codeOffsetMSB & 0x04) == 0x04) {
                    cOffset = (sbyte)(codeOffsetMSB | 0xF8);
                }
                else cOffset = (sbyte)codeOffsetMSB;
                if ((doppOffsetMSB & 0x10) == 0x10) {
                    dOffset = (sbyte)(doppOffsetMSB | 0xE0);
                }
                else dOffset = (sbyte)doppOffsetMSB;
                bool hasCodeOffset = (hasCodePhase && (cOffset != -4 || s2.codeOffsetLSB != 0));
                double codeRange = 0;
                if (hasCodeOffset) {
                    codeRange = code + ((cOffset * 65536) + s2.codeOffsetLSB) * TowScaleFactor;
                    if ((s2.obsInfo & 0x02) == 0x02)
                        m2.SetSmoothRange(codeRange);
                    else
                        m2.SetRange(codeRange);
                }
                bool hasDoppOffset = (dOffset != -16 || s2.dopplerOffsetLSB != 0);
                if (hasDoppler && hasDoppOffset) {
                    // The ratio is the type 2 wavelength over the type 1 wavelength, ignoring the
                    // channel.
                    double ratio = f2.CalcWaveLength(0) / freq.CalcWaveLength(0);
                    double dopp = (doppler * ratio) + ((dOffset * 65535) + s2.dopplerOffsetLSB) * 0.0001;
                    m2.SetDoppler(-dopp);
                }
                else if (hasDoppler)
                    m2.SetDoppler(-doppler);
                if (s2.cn0 != 255)
                    m2.SetSNR(10 + (s2.cn0 * 0.25));
                if (s2.locktime != 255) {
                    m2.SetLockTime(s2.locktime);
                    m2.SetCycleSlip(s2.locktime == 0 ? CycleSlip.Yes : CycleSlip.No);
                } else  if(hasLockTime) {
                    m2.SetLockTime(lockTime);
                    m2.SetCycleSlip(lockTime == 0 ? CycleSlip.Yes : CycleSlip.No);
                }
                bool hasCarrierOffset = (s2.carrierMSB != -128 || s2.carrierLSB != 0);
                if (hasCodeOffset && hasCarrierOffset) {
                    // Here the channel wavelength from the type 1 block is used.
                    double lambda = f2.CalcWaveLength(byteSignal);
                    double p = (codeRange / lambda) + ((s2.carrierMSB * 65536) + s2.carrierLSB) * TowScaleFactor;
                    m2.SetPhase(p);
                }
                else if (hasCarrierPhase) {
                    m2.SetPhase(phase);
                }
                // Save this object now.
                measSet.AddMeas(m2);
            } // has l2 signals
#endregion

            return true;
        }
        #endregion

        #region params
        /// <summary>
        /// Gets the seconds of the week.
        /// </summary>
        public double ToW {
            // Converts milliseconds to seconds.
            get { return TowScaleFactor * tow; }
        }
        /// <summary>
        /// Gets the number of weeks.
        /// </summary>
        public ushort WNc {
            get { return wnc; }
        }
        #endregion

        #region Wire Constants
        /// <summary>
        /// TOW = ToW * this.
        /// </summary>
        public const double TowScaleFactor = 0.001;
        /// <summary>
        /// 1111 1000
        /// </summary>
        public const byte Mask3 = (byte)0xF8;
        /// <summary>
        /// 1110 0000
        /// </summary>
        public const byte Mask5 = (byte)0xE0;
        #endregion
    }
}
