/*
 * Decodes a bit-packed range message in which each satellite block carries base pseudorange and
 * Doppler values, followed by signal blocks given as differences from those bases. SetFrom reads a
 * byte length, passes that many bytes to BitReader, which returns fields least-significant bit
 * first, and rebuilds pseudorange, carrier phase and Doppler for each signal. GetMeasSet and
 * GetGlonassMeasSet walk the stored satellites after stamping the set with the GPS time. The Set
 * overloads keep constellation 0 or 1 blocks respectively. SetFrom must run before either getter.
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
    /// OEM6 RANGECMP2 loader
    /// </summary>
    public class RangeCmp2 : RangeCmp2Info, IWelterexInfo
    {

        #region Constants

        /*****************************
        *           CLASS
        *****************************/
        public static string type = "RangeCmp2";

        /*****************************
        *           CLASS
        *****************************/
        public static int Ident = 1273;

        #endregion Constants

        #region Private Data

        /// <summary>
        /// Taken from the message header; tow is in milliseconds.
        /// </summary>
        private int wnc = 0;
        private TypeHolder<double> tow = 0.0;
        private uint obs = 0u;

        /// <summary>
        /// Written by both Set overloads from the primary flag of a type 1 signal, so it holds the
        /// value from the last such signal only.
        /// </summary>
        private bool isL1Primary = false;

        private bool isValid = false;

        private List<SV> sv;

        #endregion Private Data

        #region Constructor

        /// <summary>
        /// Class Constructor
        /// </summary>
        public RangeCmp2() : base(type)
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
            isValid = false;
            sv.Clear();
        }

        /// <summary>
        /// Load a message.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            // clear before firing off
            Zero();
            if (message.IsQuery)
                return false;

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

                List<sRangeRFSatellite> RangeRFArray = new List<sRangeRFSatellite>();

                // Here the count just read is a payload length in bytes, not a satellite count.
                // All the bytes are read at once, and a length past the end of the message throws,
                // which fails the load.
                BitReader bitReader = new BitReader(reader.ReadBytes((int)obs));

                // A satellite header is 80 bits and each signal is 96 bits, so every block ends on
                // a byte boundary and end() can test for an exact match; a zero-length payload
                // gives no satellites.
                while(!bitReader.end())
                {
                    sRangeRFSatellite RangeRF = new sRangeRFSatellite();

                    RangeRF.Reset();

                    RangeRF.svChannelNumber = (sbyte)bitReader.getBits(8); //8
                    RangeRF.SVID = (sbyte)bitReader.getBits(8);            //8
                    // The 4-bit field is stored with an offset of 7, so raw values 0 to 15 become
                    // -7 to 8.
                    RangeRF.frequencyNumber = (sbyte)(bitReader.getBits(4) - 7); //4
                    RangeRF.constellationID = (sbyte)bitReader.getBits(5);   //5
                    bitReader.skipBits(1);//1

                    // On an int, shifting left 3 and back right 3 copies bit 28 into the upper
                    // bits, making the 29-bit field signed. The same pattern sign-extends the
                    // 21-bit base Doppler (11) and the 20- and 17-bit differences (12 and 15).
                    RangeRF.basePseudoRange = (bitReader.getBits(29));                  //29
                    RangeRF.basePseudoRange = (RangeRF.basePseudoRange << 3);
                    RangeRF.basePseudoRange = (RangeRF.basePseudoRange >> 3);

                    RangeRF.baseDoppler = (bitReader.getBits(21));                      //21
                    RangeRF.baseDoppler = (RangeRF.baseDoppler << 11);              //11
                    RangeRF.baseDoppler = (RangeRF.baseDoppler >> 11);

                    // Up to 15 signals follow, and each is read in full before the next satellite
                    // header.
                    int numberOfSignals = (int)bitReader.getBits(4);                          //4

                    for (int i = 0; i < numberOfSignals; i++)
                    {
                        sRangeRFSignal sigRNG = new sRangeRFSignal();

                        sigRNG.Reset();

                        sigRNG.signalType = (sbyte)bitReader.getBits(5);              //5
                        sigRNG.phaseLock = bitReader.getBits(1) == 1 ? true : false;                    //1
                        sigRNG.parityKnown = bitReader.getBits(1) == 1 ? true : false;//1
                        sigRNG.codeLock = bitReader.getBits(1) == 1 ? true : false;//1
                        sigRNG.lockTime = bitReader.getBits(17);                          //17
                        sigRNG.correlatorType = (sbyte)bitReader.getBits(4);          //4
                        sigRNG.primarySignal = bitReader.getBits(1) == 1 ? true : false;//1
                        sigRNG.carrierPhaseHalfCycleAmbiguity = bitReader.getBits(1) == 1 ? true : false;//1
                        bitReader.skipBits(1);//1
                        // The 5-bit strength field is stored less 20, so values run from 20 to 51.
                        sigRNG.signalStrength =(sbyte) (bitReader.getBits(5) + 20);       //5
                        sigRNG.sdPseudoRange = (sbyte)bitReader.getBits(4);           //4
                        sigRNG.sdCarrierPhase = (sbyte)bitReader.getBits(4);          //4
                        // The 14-bit difference is cast to short without sign extension, so it
                        // stays within 0 to 16383.
                        sigRNG.diffPseudoRange = (short)bitReader.getBits(14);             //14
                        sigRNG.diffPhaseRange = (bitReader.getBits(20));                  //20
                        sigRNG.diffPhaseRange = (sigRNG.diffPhaseRange << 12);//12
                        sigRNG.diffPhaseRange = (sigRNG.diffPhaseRange >> 12);

                        sigRNG.diffScaledDoppler = (bitReader.getBits(17));               //17
                        sigRNG.diffScaledDoppler = (sigRNG.diffScaledDoppler << 15);//15
                        sigRNG.diffScaledDoppler = (sigRNG.diffScaledDoppler >> 15);

                        // Pseudorange is the base in metres plus the difference in 1/128 m steps;
                        // base 20000000 with difference 64 gives 20000000.5.
                        sigRNG.pseudoRange = ((int)RangeRF.basePseudoRange + ((short)sigRNG.diffPseudoRange * 0.0078125d));    //m

                        // Carrier phase uses the same base pseudorange plus the 20-bit difference
                        // in 1/2048 steps; a difference of -2048 gives the base minus 1.0.
                        sigRNG.carrierPhase = ((int)RangeRF.basePseudoRange + ((int)sigRNG.diffPhaseRange * 0.00048828125d));    //cycles

                        // The signal difference is in units of 1/256; the base plus difference is
                        // divided by the signal's frequency ratio before the result is negated.
                        sigRNG.doppler = (-(((int)RangeRF.baseDoppler + ((int)sigRNG.diffScaledDoppler * 0.00390625d)) / getL1ScaleFactor(RangeRF.constellationID, sigRNG.signalType)));    //Hz

                        // The signal is added once all values are derived. For the Doppler, base
                        // 1000 and difference 128 on constellation 0 type 4 give -(1000.5 /
                        // 1.2833…) ≈ -779.6.
                        RangeRF.signals.Add(sigRNG);
                    }

                    RangeRFArray.Add(RangeRF);
                }

                // Each decoded satellite is copied into an SV; SV.SetFrom only assigns the struct,
                // so this pass fails only if that assignment throws.
                foreach (sRangeRFSatellite satellites in RangeRFArray)
                {
                    var range = new SV();

                    if (range.SetFrom(satellites))
                    {
                        sv.Add(range);
                    }
                    else
                    {
                        Zero();
                        return false; // invalidates whole collection
                    }
                }
                

            }
            catch (Exception)
            {
                // Includes ArgumentOutOfRangeException from BitReader when a block runs past the
                // payload; the list is then cleared below.
                ok = false;
            }

            if (!ok)
                Zero();

            return ok;
        }


        public IGPSMeasSet GetMeasSet()
        {
            GPSMeasSet measSet = new GPSMeasSet();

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
                // Only the SVID is checked for a valid PRN here; constellation filtering happens
                // inside Set.
                var prn = new PRN(s.local.SVID);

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

                // Every satellite is passed on; Set skips any that are not constellation 1 or
                // whose SVID is not a valid slot.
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
                // tow is in milliseconds, so 345600000 gives 345600.0 seconds into week wnc.
                return new GPSTime(wnc, 0.001 * (double)tow);
            }
        }

        #endregion Public Properies

        #region Nested Classes

        /// <summary>
        /// Reads fields packed least-significant bit first: pos indexes the current byte, and
        /// bitsIn counts the bits of that byte already consumed.
        /// </summary>
        public class BitReader
        {
            private List<byte> list;
            private int pos = 0;
            private ushort bitsIn = 0;

            public BitReader(byte[] bytes)
            {
                list = new List<byte>(bytes);
                pos = 0;
            }

            /// <summary>
            /// Builds a field in up to three steps: the unread upper bits of a partly used byte,
            /// then whole bytes, then the low bits of one more byte. With byte 0xA5, a first
            /// getBits(4) returns 5 and leaves bitsIn at 4. A second getBits(4) returns 0xA and
            /// moves pos to the next byte.
            /// </summary>
            public TypeHolder<int> getBits(ushort bits)
            {
                TypeHolder<int> retVal = 0;

                int i = 0;
                if (bitsIn > 0)
                {
                    // Shifting right drops the bits already consumed; the mask below keeps only
                    // the bits this field needs from this byte.
                    retVal = retVal | (list[pos] >> bitsIn);

                    // If the field reaches the end of this byte, all 8 - bitsIn remaining bits are
                    // taken and reading continues at the next byte. Otherwise the field fits
                    // inside this byte and nothing more is read.
                    if ((bitsIn + bits) >= 8)
                    {
                        retVal = (retVal & getU1Mask((ushort)(8 - bitsIn)));

                        ++pos;
                        i = i + (8 - bitsIn);
                        bitsIn = 0;
                    }
                    else
                    {
                        retVal = (retVal & getU1Mask(bits));
                        i = bits;
                        bitsIn += bits;
                    }
                }

                // Each whole byte is placed i bits up, because earlier bits fill the low
                // positions.
                while((bits - i) >= 8)
                {
                    retVal = (retVal | (list[pos] << i));
                    ++pos;
                    i = i + 8;
                }

                // The last partial byte contributes its low (bits - i) bits, and that count
                // becomes the consumed count for the byte.
                if ((bits - i) != 0)
                {
                    // list[pos] throws ArgumentOutOfRangeException when a field needs bytes past
                    // the end; SetFrom catches it.
                    retVal = (retVal | (list[pos] << i));
                    retVal = (retVal & getI4Mask(bits));
                    bitsIn = (ushort)(bits - i);
                }


                return retVal;
            }

            /// <summary>
            /// Advances without reading and carries whole bytes into pos; bitsIn 7 plus 1 moves to
            /// the next byte with bitsIn 0.
            /// </summary>
            public void skipBits(ushort bits)
            {
                bitsIn += bits;

                while (bitsIn >= 8)
                {
                    ++pos;
                    bitsIn -= 8;
                }
            }

            /// <summary>
            /// True only at the byte boundary after the last byte; a partly consumed last byte
            /// still reports false.
            /// </summary>
            public Boolean end()
            {
                return pos == list.Count;
            }

            /// <summary>
            /// Returns a byte with the low size bits set, e.g. size 3 gives 0x07.
            /// </summary>
            private byte getU1Mask(ushort size)
            {
                byte retVal = 0;

                for(uint i = 0;i<size;++i)
                {
                    retVal = (byte)(retVal << 1);
                    retVal |= 1;
                }

                return retVal;
            }

            /// <summary>
            /// Works like getU1Mask but returns an int, so masks wider than 8 bits work; size 17
            /// gives 0x1FFFF.
            /// </summary>
            private TypeHolder<int> getI4Mask(ushort size)
            {
                TypeHolder<int> retVal = 0;

                for (ushort i = 0; i < size; ++i)
                {
                    retVal = (retVal << 1);
                    retVal |= 1;
                }

                return retVal;
            }
        }

        /// <summary>
        /// One signal block. The trailing numbers are field widths in bits, and pseudoRange,
        /// carrierPhase and doppler are derived in SetFrom from the satellite's base values.
        /// </summary>
        public struct sRangeRFSignal
        {
            public sbyte signalType; //5
            public bool phaseLock; //1
            public bool parityKnown; //1
            public bool codeLock; //1
            public TypeHolder<int>lockTime; //17
            public sbyte correlatorType; //4
            public bool primarySignal; //1
            public bool carrierPhaseHalfCycleAmbiguity; //1
            public sbyte signalStrength; //5
            public sbyte sdPseudoRange; //4
            public sbyte sdCarrierPhase; //4
            public TypeHolder<short> diffPseudoRange; //14
            public TypeHolder<int> diffPhaseRange; //20
            public TypeHolder<int> diffScaledDoppler; //17

            public double pseudoRange; //m
            public double carrierPhase; //cycles
            public double doppler; //Hz

            public void Reset()
            {
                signalType = 0;
                phaseLock = false;
                parityKnown = false;
                codeLock = false;
                lockTime = 0;
                correlatorType = 0;
                primarySignal = false;
                carrierPhaseHalfCycleAmbiguity = false;
                signalStrength = 0;
                sdPseudoRange = 0;
                sdCarrierPhase = 0;
                diffPseudoRange = 0;
                diffPhaseRange = 0;
                diffScaledDoppler = 0;
                pseudoRange = 0;
                carrierPhase = 0;
                doppler = 0;
            }

        }

        /// <summary>
        /// One satellite block; signals holds its signal blocks in the order they were read.
        /// </summary>
        public struct sRangeRFSatellite
        {
            public sbyte svChannelNumber; //8
            public sbyte SVID; //8
            public sbyte frequencyNumber; //4
            public sbyte constellationID; //5
            public TypeHolder<int> basePseudoRange; //29
            public TypeHolder<int> baseDoppler; //21
            public List<sRangeRFSignal> signals;

            public void Reset()
            {
                svChannelNumber = 0;
                SVID = 0;
                frequencyNumber = 0;
                constellationID = 0;
                basePseudoRange = 0;
                baseDoppler = 0;
                // Each Reset gives the satellite a new list. Copies of the struct share that list,
                // because only the reference is copied.
                signals = new List<sRangeRFSignal>();
            }
        }

        public class SV
        {
            public sRangeRFSatellite local;

            public SV() { }
            /// <summary>
            /// Load a message.
            /// </summary>
            public virtual bool SetFrom(sRangeRFSatellite sat)
            {
                try
                {
                    // The struct is copied, but its signals list is shared with the caller's copy,
                    // not duplicated.
                    local = sat;
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }
        #endregion Nested Classes




        #region Private Methods
        
        private bool Set(GPSMeasSet measSet, SV s)
        {

            // Only constellation 0 blocks are used for GPS.
            if (s.local.constellationID != 0)
                return false;

            PRN prn = new PRN(s.local.SVID);


            foreach (sRangeRFSignal sig in s.local.signals)
            {
                // Signal type 1 maps to L1 C/A, and types 4 and 5, the L2 signals, to L2; other
                // types, such as L5 (type 7), are not recorded.
                if (sig.signalType == 1)
                {
                    isL1Primary = sig.primarySignal;
                    GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.CA);


                    if (sig.signalStrength != 255)
                        meas.SetSNR(sig.signalStrength);


                    // lockTime is the raw 17-bit count as read and is passed on as is; 0 marks a
                    // carrier slip.
                    if (sig.lockTime != 255)
                    {
                        meas.SetLockTime(sig.lockTime);
                        meas.SetCycleSlip(sig.lockTime == 0 ? CycleSlip.CarrierSlip : CycleSlip.NoSlip);
                    }
                }
                else if (sig.signalType == 4 || sig.signalType == 5)
                {
                    // Types 4 and 5 both add an L2 measurement for this PRN.
                    GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.L2);

                    if (sig.signalStrength != 255)
                        meas.SetSNR(sig.signalStrength);


                    if (sig.lockTime != 255)
                    {
                        meas.SetLockTime(sig.lockTime);
                        meas.SetCycleSlip(sig.lockTime == 0 ? CycleSlip.CarrierSlip : CycleSlip.NoSlip);
                    }
                }
            }

            return true;
        }

        private bool Set(GlonassMeasSet measSet, SV s)
        {
            // Only constellation 1 blocks are used for GLONASS, and the SVID is used as the slot
            // without an offset.
            if (s.local.constellationID != 1)
                return false;

            var slot = new Slot(s.local.SVID);

            if (!slot.IsValid())
                return false;

            foreach (sRangeRFSignal sig in s.local.signals)
            {
                if (sig.signalType == 1)
                    isL1Primary = sig.primarySignal;

                // frequencyNumber is used as the GLONASS channel for L1 C/A; the P-code signals
                // pass zero.
                int ch = (int)s.local.frequencyNumber;
                GlonassFrequency freq = null;
                GlonassMeas gmeas = null;

                // Any type other than 1, 3 or 4 returns false at once, so signals listed after it
                // in the same block are not added.
                switch ((uint)sig.signalType)
                {

                    case 1:  //GLOASS_L1_CA
                        freq = GlonassFrequency.CA;
                        gmeas = measSet.AddFreq(slot, freq, ch);
                        break;

                    case 3:  //GLONASS_L1P
                        freq = GlonassFrequency.L1;
                        gmeas = measSet.AddFreq(slot, freq, 0);
                        break;

                    case 4:  //GLONASS_L2P
                        freq = GlonassFrequency.L2;
                        gmeas = measSet.AddFreq(slot, freq, 0);
                        break;

                    default:
                        return false;
                }

                if (gmeas != null && sig.signalStrength != 255)
                    gmeas.SetSNR(sig.signalStrength);

                if(gmeas != null)
                    measSet.AddMeas(gmeas);
            }

            return true;

        }

        /// <summary>
        /// Returns the divisor that puts a signal's Doppler on the L1 scale, chosen by
        /// constellation and signal type. Constellations 0 and 1 are the ones Set treats as GPS and
        /// GLONASS. Unlisted signal types break out of the inner switch and return 1, as does any
        /// unlisted constellation.
        /// </summary>
        private double getL1ScaleFactor(sbyte constellation, sbyte signal)
        {
            switch (constellation)
            {
                case 0:
                    switch (signal)
                    {
                        case 1:
                            // The float literal 1.0F converts to exactly 1.0.
                            return 1.0F;

                        case 4:
                        case 5:
                            return 1.2833333333333334;
                        case 7:
                            return 1.3391304347826087;
                    }
                    break;

                case 1:
                    switch (signal)
                    {
                        case 1:
                            return 1.0F;

                        case 3:
                        case 4:
                            return 1.2857142857142858;
                    }
                    break;

                case 2:
                    switch (signal)
                    {
                        case 1:
                            return 1.0F;
                        case 2:
                            return 1.3391304347826087;
                    }
                    break;

                case 5:
                    switch (signal)
                    {
                        case 1:
                            return 1.0F;
                        case 2:
                            return 1.3391304347826087;
                        case 3:
                            return 1.305084745762712;
                        case 4:
                            // E1 carrier over the AltBOC centre carrier.
                            return 1575.42 / 1191.795;
                    }
                    break;

                case 6:
                    switch (signal)
                    {
                        case 1:
                        case 2:
                            return 1.0;

                        case 3:
                        case 4:
                            return 1.2932203389830508;
                    }
                    break;
					
                case 7:
                    switch (signal)
                    {
                        case 1:
                            return 1.0;

                        case 3:
                            return 1.2833333333333334;
                        case 4:
                            return 1.3391304347826087;
                    }
                    break;

                default:
                    return 1;

            }
            // Reached when the constellation matched but the signal type did not.
            return 1;
        }

        #endregion Private Methods 
            
    }
}
