/*
 * Decodes a compressed range-measurement message into a list of per-satellite records and turns
 * them into GPS or GLONASS measurement sets. SetFrom must run first: it clears the list, takes
 * week and time of week from the message header, and reads a record count followed by one fixed
 * 24-byte record per satellite, each unpacked by sRangeRF.decompressRRFBytes. GetMeasSet and
 * GetGlonassMeasSet then walk the same list, stamp the set with the GPS time and pass each record
 * to the matching private Set overload. Both Set overloads overwrite the shared isL1Primary field
 * from the record's tracking-status word.
 */
using System;
using System.Collections.Generic;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// OEM6 RANGECMP loader
    /// </summary>
    public class RangeCmp : RangeCmpInfo, IWelterexInfo
    {

        #region Constants

        /*****************************
        *           CLASS
        *****************************/
        public static string type = "RangeCmp";

        /*****************************
        *           CLASS
        *****************************/
        public static int Ident = 140;

        /*****************************
        *           CONSTANTS
        *****************************/
        // number of ranging records
        private const int NO_OF_RANGE_RECORDS = 24;

        #endregion Constants

        #region Private Data

        /// <summary>
        /// wnc and tow are copied from the message header, not from the record bytes; tow is in
        /// milliseconds, see GPS.
        /// </summary>
        private int wnc = 0;
        private TypeHolder<double> tow = 0d;
        private uint obs = 0u;

        /// <summary>
        /// Overwritten by each Set call from bit 27 of a record's chTrkStat, so it only reflects
        /// the last record handled.
        /// </summary>
        private bool isL1Primary = false;

        /// <summary>
        /// Filled only by SetFrom and emptied after any failed load, so the measurement getters
        /// then produce sets with no satellites.
        /// </summary>
        private List<SV> sv;

        #endregion Private Data

        #region Constructor

        /// <summary>
        /// Class Constructor
        /// </summary>
        public RangeCmp() : base(type)
        {
            sv = new List<SV>();
            Zero();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Zero data vars
        /// </summary>
        public void Zero()
        {
            sv.Clear();
        }

        /// <summary>
        /// Load a message.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            // clear before firing off
            Zero();
            // A query carries no records, so it is rejected after Zero has already emptied the
            // list.
            if (message.IsQuery)
                return false;

            // message.GetType() is compared with the string "RangeCmp" here, so other message
            // kinds are refused.
            if (message.GetType() != type)
                return false;

            bool ok = true;

            try
            {
                // the "When" of a recorded message. If message is
                // Present in realtime, this will be invalid. 
                // Message.Time can be used to determine time present
                // in the recording
                OrderedBinaryReader reader = message.Reader;
                base.When = message.When;

                wnc = message.wnc;
                tow = (double)message.tow;

                // read the data
                obs = reader.ReadULong();

                // obs counts records, and each pass consumes exactly 24 bytes from the reader. A
                // count larger than the payload makes a record read fail, and the whole message is
                // then dropped; for obs of 0 the list stays empty and the method returns true.
                for (var n = 0; n < obs; n++)
                {
                    var range = new SV();
                    
                    if (range.SetFrom(reader))
                    {
                        sv.Add(range);
                    }
                    else
                    {
                        // Partial results are never kept: one bad record clears every record read
                        // so far.
                        Zero();
                        return false; // invalidates whole collection
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, for example from reading the count past the end of the payload,
                // lands here, and the list is cleared below.
                ok = false;
            }

            if (!ok)
                Zero();

            return ok;
        }


        public IGPSMeasSet GetMeasSet()
        {
            GPSMeasSet measSet = new GPSMeasSet();

            // The overload below returns true on every path, so this returns the filled set.
            if (!GetMeasSet(measSet))
                return null;
            else
                return measSet;
        }


        public bool GetMeasSet(GPSMeasSet measSet)
        {
            measSet.SetTime(GPS);

            measSet.ResetSVs();

            var len = sv.Count;

            for (var n = 0; n < len; ++n)
            {
                var s = sv[n];
                // Records are filtered only by whether prnSlot forms a valid PRN; the
                // satellite-system bits of chTrkStat are checked later, by FindFreq inside Set.
                var prn = new PRN(s.local.prnSlot);

                if (prn.IsValid)
                    Set(measSet, s);
            }



            return true;
        }

        public IGlonassMeasSet GetGlonassMeasSet()
        {
            GlonassMeasSet measSet = new GlonassMeasSet();

            if (!GetGlonassMeasSet(measSet))
                return null;
            else
                return measSet;
        }


        public bool GetGlonassMeasSet(GlonassMeasSet measSet)
        {
            measSet.SetTime(GPS);

            measSet.ResetSVs();

            

            var len = sv.Count;

            for (var n = 0; n < len; ++n)
            {
                var s = sv[n];

                // Every record is passed on; Set ignores those whose prnSlot minus 37 is not a
                // valid slot, or whose signal type is not one of the three it handles.
                Set(measSet, s);
            }

            return true;
        }

        #endregion Public Methods

        #region Public Properties


        public GPSTime GPS
        {
            get
            {
                // tow is held in milliseconds; for example 345600000 gives 345600.0 seconds.
                return new GPSTime(wnc, 0.001 * (double)tow);
            }
        }

        #endregion Public Properies

        #region Private Methods

        private bool Set(GPSMeasSet measSet, SV s)
        {
            PRN prn = new PRN(s.local.prnSlot);

            // Bit 27 (0x8000000) of the tracking status marks the record as the primary signal;
            // primary records are tried as L1 C/A and all others as L2.
            if ((s.local.chTrkStat & 0x8000000) == 0x8000000)
                isL1Primary = true;
            else
                isL1Primary = false;

            if (isL1Primary)
            {
                // FindFreq yields UNKNOWN unless the system bits say GPS, so a non-GPS record
                // whose slot happens to form a valid PRN adds nothing here.
                SignalType signal = s.FindFreq(GPSFreqy.CA);

                if (signal != SignalType.UNKNOWN)
                {
                    GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.CA);

                    // 255 is treated as the not-available marker; the decoder produces 20 plus a
                    // 5-bit value, so decoded C/No lies in 20 to 51.
                    if (s.local.cNo != 255)
                        meas.SetSNR(s.local.cNo);

                    if ((float)s.local.lockTime != 255f)
                    {
                        meas.SetLockTime((float)s.local.lockTime);
                        // A lock time of zero maps to CarrierSlip and any other value maps to
                        // NoSlip.
                        meas.SetCycleSlip((float)s.local.lockTime == 0f ? CycleSlip.CarrierSlip : CycleSlip.NoSlip);
                    }
                }
            }
            else
            {
                // Only L2 P(Y), including codeless, and L2C are accepted; L5 and any L1 C/A record
                // without the primary bit add nothing.
                SignalType signal = s.FindFreq(GPSFreqy.L2);

                if ((signal == SignalType.GPSL2P || signal == SignalType.GPSL2C) && !isL1Primary)
                {
                    GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.L2);

                    if (s.local.cNo != 255)
                        meas.SetSNR(s.local.cNo);

                    if ((float)s.local.lockTime != 255f)
                    {
                        meas.SetLockTime((float)s.local.lockTime);
                        meas.SetCycleSlip((float)s.local.lockTime == 0f ? CycleSlip.CarrierSlip : CycleSlip.NoSlip);
                    }
                }
            }

            return true;
        }

        private bool Set(GlonassMeasSet measSet, SV s)
        {
            // prnSlot is offset by 37 to form the GLONASS slot, so prnSlot 38 gives slot 1;
            // records that give an invalid slot are skipped with false.
            var slot = new Slot(s.local.prnSlot - 37);

            if (!slot.IsValid())
                return false;

            if ((s.local.chTrkStat & 0x8000000) == 0x8000000)
                isL1Primary = true;
            else
                isL1Primary = false;

            // Bits 21 to 25 hold the signal type, e.g. 0x00A00000 gives 5. The channel is taken
            // from bits 5 to 9, e.g. 0x1E0 gives 15.
            uint signalType = (s.local.chTrkStat & 0x3E00000) >> 21;
            int ch = ((int)s.local.chTrkStat & 0x3F0) >> 5;
            GlonassFrequency freq = null;
            GlonassMeas gmeas = null;

            switch (signalType)
            {
                // Only L1 C/A passes the channel value; the other signals pass zero.
                case 0:  //GLONASS_L1_CA
                    freq = GlonassFrequency.CA;
                    gmeas = measSet.AddFreq(slot, freq, ch);
                    break;

                case 1:  //GLONASS_L2_CA
                    freq = GlonassFrequency.L2;
                    gmeas = measSet.AddFreq(slot, freq, 0);
                    break;

                case 5:  //GLONASS_L2P
                    freq = GlonassFrequency.L2;
                    gmeas = measSet.AddFreq(slot, freq, 0);
                    break;

                // Any other signal type adds nothing and reports false, a result that
                // GetGlonassMeasSet ignores.
                default:
                    return false;
            }

            if (gmeas != null && s.local.cNo != 255)
                gmeas.SetSNR(s.local.cNo);

            if (gmeas != null)
                measSet.AddMeas(gmeas);

            return true;
        }

        #endregion Private Methods

        #region Nested Classes

        public struct sRangeRF
        {
            public byte prnSlot;        //<1 : UCHAR
            public TypeHolder<double> psr;               //<3 : DOUBLE
            public TypeHolder<double> psrStd;            //<11 : DOUBLE
            public TypeHolder<double> adr;               //<19 : DOUBLE
            public TypeHolder<float> adrStd;            //<27 : FLOAT
            public TypeHolder<float> dopp;              //<31 : FLOAT
            public byte cNo;               //<35 : UCHAR
            public TypeHolder<float> lockTime;          //<36 : FLOAT
            public uint chTrkStat;         //<40 =12 : ULONG

            /// <summary>
            /// Called before every decode, so a record never carries values over from an earlier
            /// one.
            /// </summary>
            public void Reset()
            {
                chTrkStat = 0;
                dopp = (float)0;
                psr = 0d;
                adr = 0d;
                psrStd = 0d;
                adrStd = 0f;
                prnSlot = 0;
                lockTime = 0f;
                cNo = 0;
            }

            /// <summary>
            /// Reads exactly 24 bytes one at a time and only then unpacks them; a short stream
            /// throws inside the loop and yields false with nothing unpacked.
            /// </summary>
            public bool SetFrom(OrderedBinaryReader reader)
            {
                Reset();

                byte[] tempBytes= new byte[NO_OF_RANGE_RECORDS];

                try
                {
                    for (int i = 0; i < NO_OF_RANGE_RECORDS; i++)
                    {
                        tempBytes[i] = reader.ReadByte();
                    }

                    decompressRRFBytes(tempBytes, ref chTrkStat, ref dopp, ref psr, ref adr, ref psrStd, ref adrStd, ref prnSlot, ref lockTime, ref cNo);
                }
                catch(Exception)
                {
                    return false;
                }

                return true;
            }

            public void decompressRRFBytes(byte[] local, ref uint chTrkStat, ref TypeHolder<float> dopp, ref TypeHolder<double> psr, ref TypeHolder<double> adr, ref TypeHolder<double> psrStd, ref TypeHolder<float> adrStd, ref byte prnSlot, ref TypeHolder<float> lockTime, ref byte cNo)
            {
                long temp;

                // Bytes 0 to 3 form a little-endian 32-bit tracking-status word.
                temp = ((local[3] << 24) | (local[2] << 16) | (local[1] << 8) | local[0]);
                chTrkStat = (uint)temp;

                // Bytes 4 to 7 are little-endian, but only the low 28 bits belong to Doppler, so
                // the top nibble of byte 7 is masked off.
                temp = local[(0x4+3)] << 24 | local[0x4+2]  << 16 | local[0x4+1]  << 8 | local[0x4];
                temp = temp & 0xFFFFFFF;
                // Sign-extends the 28-bit two's-complement value: 0xFFFFF00 becomes 0xFFFFF00 -
                // 0x10000000 = -256.
                if ((temp & 0x8000000) != 0)
                    temp -= 0x10000000;

                // Doppler is in 1/256 units, so -256 gives -1.0 and 512 gives 2.0.
                dopp.Value = Convert.ToSingle(temp) / 256.0f;

                temp = local[17];
                prnSlot = (byte)temp;

                // Lock time is 21 bits spread over bytes 18, 19 and the low 5 bits of byte 20; the
                // mask drops the upper 3 bits of byte 20, which start the C/No field.
                temp = (local[(20)] << 16 | local[(19) ] << 8 | local[(18) ]); 
                temp = temp & 0x001fffff;
                
                // Lock time is in 1/32 units, so a raw value of 64 gives 2.0.
                lockTime.Value = Convert.ToSingle(temp) / 32.0f;
                
                // C/No is bits 5 to 9 of the 16-bit value from bytes 20 and 21, i.e. the top 3
                // bits of byte 20 and the low 2 of byte 21. For example 0x01E0 gives 15, and the
                // +20 below makes it 35.
                temp = (local[21] << 8 | local[20]); 
                temp = (temp & 0x000003FF) >> 5;

                cNo = (byte)(temp + 20);
            }

            public void calculateADR(uint tmp, ref TypeHolder<double> adr, TypeHolder<double> psr)
            {
                adr = (double)(Convert.ToDouble(tmp) / 256.0);
                return;
            }
        }

        /// <summary>
        /// Wraps one decoded record; the Set overloads read its fields through local.
        /// </summary>
        public class SV
        {
            public sRangeRF local;

            public SV(){}
            /// <summary>
            /// Load a message.
            /// </summary>
            public virtual bool SetFrom(OrderedBinaryReader reader)
            {
                try
                {
                    // local is a struct field, so decoding fills this SV's own copy.
                    if (!local.SetFrom(reader))
                        return false;
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }

            public SignalType FindFreq(GPSFreqy freq)
            {
                // Bits 16 to 18 of chTrkStat select the satellite system, and only 0 is handled as
                // GPS. The freq argument does not affect the result.
                if ((local.chTrkStat & 0x70000) == 0x00000)
                {
                    // The signal type is bits 21 to 25: 0x00A00000 gives 5 (GPSL2P) and 0x02200000
                    // gives 17 (GPSL2C).
                    switch ((local.chTrkStat & 0x3E00000) >> 21)
                    {
                        case 0: 
                            return SignalType.GPSL1CA; // L1 C/A

                        case 5:
                            return SignalType.GPSL2P;// L2 P(Y) Codeless

                        case 9:
                            return SignalType.GPSL2P; // L2 P(Y)

                        case 14: 
                            return SignalType.GPSL5; // L5

                        case 17: 
                            return SignalType.GPSL2C; // L2C

                        default:
                            return SignalType.UNKNOWN;
                    }
                }
                else
                {
                    return SignalType.UNKNOWN;
                }

            }

            public SignalType FindFreq(GlonassFrequency freq)
            {
                // System value 1 is treated as GLONASS. The switch compares the masked bits
                // unshifted, so 0x200000 is signal type 1 and 0xA00000 is type 5.
                if ((local.chTrkStat & 0x70000) == 0x10000)
                {
                    switch (local.chTrkStat & 0x3E00000)
                    {
                        case 0x00000: 
                            return SignalType.GLOL1CA; // L1 C/A
                        
                        case 0x200000: 
                            return SignalType.GLOL2CA; // L2 C/A

                        case 0xA00000: 
                            return SignalType.GLOL2P; // L2 P(Y)

                        default:
                            return SignalType.UNKNOWN;
                    }
                }
                else
                {
                    return SignalType.UNKNOWN;
                }
            }
        }
        #endregion Nested Classes
    }
}
