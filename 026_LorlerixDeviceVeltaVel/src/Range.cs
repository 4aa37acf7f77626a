using System;
using System.Collections.Generic;
using Lorlerix.APISupport;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// This class represents the VeltaVel receiver binary output message "RANGEB" and provides
    /// automatic generation for this message's query.
    /// </summary>
    public class Range : RangeInfo, IWelterexInfo
    {
        /// <summary>
        /// One observation record is 44 bytes: 2+2+8+4+8+4+4+4+4+4, read in the order below.
        /// </summary>
        public struct sTrackedSV
        {
            public TypeHolder<short> prnSlot;       // PRN number of tracked channel + 37 = slot number
            public TypeHolder<short> gloFreq;       // GLONASS frequency + 7 (reserved for future use).
            public TypeHolder<double> psr;          // Pseudorange measurement  (m)
            public TypeHolder<float> psrStd;        // Pseudorange measurement standard deviation  (m)
            public TypeHolder<double> adr;          // Carrier phase, in cycles (accumulated doppler range)  (cycles)
            public TypeHolder<float> adrStd;        // Estimated carrier phase standard deviation  (cycles)
            public TypeHolder<float> dopp;          // Instantaneous carrier Doppler frequency (Hz)
            public TypeHolder<float> cNo;           // Carrier to noise density ratio (dB-Hz)
            public TypeHolder<float> lockTime;      // Duration of continuous carrier phase tracking
            public UInt32 chTrkStat;                // Tracking Status of tracked channel

            public void Reset()
            {
                prnSlot = 0;
                gloFreq = 0;
                psr = 0;
                psrStd = 0;
                adr = 0;
                adrStd = 0;
                dopp = 0;
                cNo = 0;
                lockTime = 0;
                chTrkStat = 0;
            }

            public bool SetFrom(OrderedBinaryReader reader)
            {
                // Fields are reset first so a failed read leaves zeros, although the reader may
                // already have advanced.
                Reset();
                try
                {
                    prnSlot = reader.ReadShort();
                    gloFreq = reader.ReadShort();
                    psr = reader.ReadDouble();
                    psrStd = reader.ReadSingle();
                    adr = reader.ReadDouble();
                    adrStd = reader.ReadSingle();
                    dopp = reader.ReadSingle();
                    cNo = reader.ReadSingle();
                    lockTime = reader.ReadSingle();
                    chTrkStat = reader.ReadULong();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }

        public class SV
        {

            /// <summary>
            /// This is a struct field, so calling SetFrom on it updates this instance in place.
            /// </summary>
            public sTrackedSV local;

            public SV()
            { }

            public virtual bool SetFrom(OrderedBinaryReader reader)
            {
                try
                {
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
                // The GPS path requires all bits in 0x00070000 of the tracking status to be zero.
                if ((local.chTrkStat & 0x00070000) == 0)
                {
                    // The signal code is masked and then shifted by 21, e.g. 0x01200000 gives 9.
                    UInt32 chnl = (local.chTrkStat & 0x03E00000) >> 21;
                    switch ((local.chTrkStat & 0x03E00000) >> 21)
                    {
                        case 0: return SignalType.GPSL1CA;
                        case 5: return SignalType.GPSL2P;
                        case 9: return SignalType.GPSL2P;
                        case 14: return SignalType.GPSL5;
                        case 17: return SignalType.GPSL2C;
                        default:
                            return SignalType.UNKNOWN;
                    }
                }
                return SignalType.UNKNOWN;
            }

            public SignalType FindFreq(GlonassFrequency freq)
            {
                if ((local.chTrkStat & 0x00070000) == 0x00010000)
                {
                    switch ((local.chTrkStat & 0x03E00000) >> 21)
                    {
                        case 0: return SignalType.GLOL1CA;
                        case 1: return SignalType.GLOL2CA;
                        case 5: return SignalType.GLOL2P;
                        default:
                            return SignalType.UNKNOWN;
                    }
                }
                return SignalType.UNKNOWN;
            }
        }

        public static string type = "Range";    // Textual name of message, based on Novatel convention.
        public static int Ident = 43;			// Binary message number, based on Novatel convention.

        private Int32 wnc;
        private TypeHolder<double> tow;
        private UInt32 obs;
        private bool isL1Primary;

        private List<SV> sv;

        public Range() : base(type)
        {
            sv = new List<SV>();
            Zero();
        }

        /// <summary>
        /// Resets the class to default values.
        /// </summary>
        public void Zero()
        {
            sv.Clear();
        }

        /// <summary>
        /// Transfers information from Novatel RANGEB message. If an error is encountered, the function
        /// calls Zero to re-initialise class members.
        /// </summary>
        /// <param name="message">Raw Novatel message</param>
        /// <returns></returns>
        public virtual bool SetFrom(Message message)
        {
            // Fields are cleared first, so a rejected message leaves an empty list.
            Zero();
            if (message.IsQuery) return false;
            if (message.GetType() != "Range") return false;
            bool rv = true;

            try
            {
                // The reader comes from the message itself, while week and time of week are taken
                // from the message header.
                OrderedBinaryReader reader = message.Reader;

                When = message.When;
                wnc = message.wnc;
                tow = (double)message.tow;

                // obs is the record count; each count is followed by one 44-byte record.
                obs = reader.ReadULong();

                for (int i = 0; i < (long)obs; i++)
                {
                    SV s = new SV();
                    // A single failed record discards every record decoded so far.
                    if (s.SetFrom(reader)) sv.Add(s);
                    else
                    {
                        Zero();
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                rv = false;
            }

            if (!rv) Zero();
            return rv;
        }

        /// <summary>
        /// Extract GPS measurements, returns null on failure.
        /// </summary>
        /// <returns>GPS Measurement set or null</returns>
        public IGPSMeasSet GetMeasSet()
        {
            GPSMeasSet measSet = new GPSMeasSet();
            if (!GetMeasSet(measSet)) return null;
            return measSet;
        }

        /// <summary>
        /// Extract GPS measurements
        /// </summary>
        /// <param name="measSet">Ref to the set of GPS measurements at the rover</param>
        /// <returns>True in all cases</returns>
        public bool GetMeasSet(GPSMeasSet measSet)
        {
            // The time is set before the satellites are reset, and the set is then refilled from
            // the list.
            measSet.SetTime(GPS);
            measSet.ResetSVs();

            int n = sv.Count;
            for (int i = 0; i < n; i++)
            {
                SV s = sv[i];
                // Records whose number is not a valid PRN are skipped, so GLONASS slot numbers do
                // not enter the GPS set.
                PRN prn = new PRN((int)(Int16)s.local.prnSlot);
                if (prn.IsValid) Set(measSet,s);
            }
            return true;
        }

        /// <summary>
        /// Extract GLONASS measurements, returns null on failure.
        /// </summary>
        /// <returns>GLONASS Measurement set or null</returns>
        public IGlonassMeasSet GetGlonassMeasSet()
        {
            GlonassMeasSet measSet = new GlonassMeasSet();
            if (!GetGlonassMeasSet(measSet)) return null;
            return measSet;
        }

        /// <summary>
        /// Extract GLONASS measurements
        /// </summary>
        /// <param name="measSet">Ref to the set of GLONASS measurements at the rover</param>
        /// <returns>True in all cases</returns>
        public bool GetGlonassMeasSet(GlonassMeasSet measSet)
        {
            measSet.SetTime(GPS);
            measSet.ResetSVs();

            int n = sv.Count;
            for (int i = 0; i < n; i++)
            {
                SV s = sv[i];
                Set(measSet, s);
            }
            return true;
        }

        public GPSTime GPS
        {
            get { return new GPSTime(wnc, (double)tow * 0.001); }
        }

        private bool Set(GPSMeasSet measSet, SV s)
        {
            PRN prn = new PRN((int)(Int16)s.local.prnSlot);

            // Bit 27 set (0x08000000) marks the primary L1 channel.
            if ((s.local.chTrkStat & 0x08000000) == 0x08000000)
            {
                // is primary L1 channel
                isL1Primary = true;
            }
            else
            {
                // is an L1 tracking channel for an alternate L2 signal (ie. L2P, L2C)
                isL1Primary = false;
            }

            if (isL1Primary == true)
            {
                SignalType ref_type = s.FindFreq(GPSFreqy.CA);
                if (ref_type != SignalType.UNKNOWN)
                {
                    GPSMeas m = measSet.AddMeas(prn, GPSFreqy.CA);

                    // A value of 255 is treated as no C/No or lock time, and the measurement is
                    // left without it.
                    if ((float)s.local.cNo != 255)
                    {
                        m.SetSNR((double)(float)s.local.cNo);
                    }

                    if ((float)s.local.lockTime != 255)
                    {
                        m.SetLockTime((double)(float)s.local.lockTime);
                        // A lock time of exactly 0 marks a new cycle slip; any other value means
                        // no slip.
                        m.SetCycleSlip((float)s.local.lockTime == 0.0f ? CycleSlip.newCycleSlip : CycleSlip.noCycleSlip);
                    }
                }
            }
            else
            {
                SignalType ref_type = s.FindFreq(GPSFreqy.L2);
                if (ref_type == SignalType.GPSL2P || ref_type == SignalType.GPSL2C)
                {
                    if ((s.local.chTrkStat & 0x08000000) == 0)
                    {
                        GPSMeas m = measSet.AddMeas(prn, GPSFreqy.L2);

                        if ((float)s.local.cNo != 255)
                        {
                            m.SetSNR((double)(float)s.local.cNo);
                        }

                        if ((float)s.local.lockTime != 255)
                        {
                            m.SetLockTime((double)(float)s.local.lockTime);
                            m.SetCycleSlip((float)s.local.lockTime == 0.0f ? CycleSlip.newCycleSlip : CycleSlip.noCycleSlip);
                        }
                    }
                }
            }

            return true;
        }
        private bool Set(GlonassMeasSet measSet, SV s)
        {
            // The GLONASS slot is prnSlot minus 37, e.g. 38 gives slot 1.
            Slot slot = new Slot((Int16) s.local.prnSlot - 37);
            if (!slot.IsValid()) return false;

            if ((s.local.chTrkStat & 0x08000000) == 0x08000000)
            {
                // is primary L1 channel
                isL1Primary = true;
            }
            else
            {
                // is an L1 tracking channel for an alternate L2 signal (ie. L2P, L2C)
                isL1Primary = false;
            }

            UInt32 channel = (s.local.chTrkStat & 0x03E00000) >> 21;
            // The frequency index comes from bits 5 to 9 of the tracking status, e.g. 0x00A0 gives
            // 5.
            int reportedFrequencyIndex = ((int)s.local.chTrkStat & 0x03F0) >> 5;

            GlonassFrequency frequency 	= null;
            GlonassMeas      m 			= null;
            switch (channel)
            {
                case 0:
                    frequency = GlonassFrequency.CA;
                    // Only C/A passes the reported frequency index; the L2 signals pass 0.
                    m = measSet.AddFreq(slot, frequency, reportedFrequencyIndex);
                    break;
                case 1:
                    frequency 	= GlonassFrequency.L2;
                    m 			= measSet.AddFreq(slot, frequency, 0);
                    break;
                case 5:
                    frequency 	= GlonassFrequency.L2;
                    m 			= measSet.AddFreq(slot, frequency, 0);
                    break;
                default:
                    // Any other signal code is dropped and the method returns false.
                    return false;
            }
            if (m != null && (float)s.local.cNo != 255)
                m.SetSNR((double)(float)s.local.cNo);

            // The measurement is added only after its SNR has been set.
            if (m != null)
                measSet.AddMeas(m);
            return true;
        }
    }
}
