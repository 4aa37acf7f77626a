/*
 * Decodes an RTCM message whose header ident is 54 into per-satellite phase bias entries, together
 * with the header time and health. SetFromMessage first calls Reset, then reads fixed-width fields
 * in order and builds two ID bitmaps from them. It then reads one bias record for each satellite
 * flagged in the first bitmap. The getters expose the result, and IsValid stays false if the ident
 * differs or decoding throws.
 */
using System;
using System.Collections.Generic;
using IXMETRA.GNSS;

namespace IXMETRA.IO.RTCM
{
    public class Type54  // Phase align info
    {
        /// <summary>
        /// Filled in ascending prn order, so a GetBias index follows that order rather than the prn
        /// value.
        /// </summary>
        List<PhaseBias> biases;
        int source;
        int gnssConstel;
        int trackingMode;
        int inputID;
        bool healthy;
        GPSTime when;
        bool isValid;
        IDBitMap svBitmap;
        IDBitMap intBitmap;

        public Type54()
        {
            Reset();
        }

        /// <summary>
        /// SetFromMessage resets first, so no separate Reset is needed here. This constructor does
        /// not report failure, so callers should check IsValid afterwards.
        /// </summary>
        public Type54(Message mess)
        {
            SetFromMessage(mess);
        }

        // Reset and then set from RTCM message
        public bool SetFromMessage(Message message)
        {
            Reset();
            try
            {
                Header h = message.Header;
                // A wrong ident keeps the Reset state, so the call returns false and NmrSV is 0.
                if (h.ident != 54)
                    return isValid;
                // Every read advances both cursors, so fields must be read in exactly this order
                // and width. Changing one width shifts every later field.
                int n = 1, bitPos = 1;
                when = h.GPSTime;
                source = message.GetUIntAndIncrement(ref n, ref bitPos, 2);
                gnssConstel = message.GetUIntAndIncrement(ref n, ref bitPos, 3);
                trackingMode = message.GetUIntAndIncrement(ref n, ref bitPos, 3);
                healthy = h.health == 0;
                uint svs = (uint)message.GetUIntAndIncrement(ref n, ref bitPos, 32);
                byte b7_1 = (byte)message.GetUIntAndIncrement(ref n, ref bitPos, 3);
                svBitmap = new IDBitMap(svs, b7_1);
                uint ints = (uint)message.GetUIntAndIncrement(ref n, ref bitPos, 16);
                uint ints2 = (uint)message.GetUIntAndIncrement(ref n, ref bitPos, 16);
                byte b15_1 = (byte)message.GetUIntAndIncrement(ref n, ref bitPos, 3);
                intBitmap = new IDBitMap(ints, ints2, b15_1);
                // Flag index prn - 1 maps prn 1 to flag 0, up to prn 35 at flag 34, and only
                // flagged satellites have a record in the body. For example, with flags 2 and 6
                // set, two records are read, for prn 3 and prn 7, and GetBias(0) returns prn 3.
                for (int prn = 1; prn <= 35; prn++)
                {
                    if (svBitmap.GetFlag(prn - 1))
                    {
                        int bias = message.GetSIntAndIncrement(ref n, ref bitPos, 11);
                        int conWhole = message.GetUIntAndIncrement(ref n, ref bitPos, 4);
                        // The half value comes from the second bitmap rather than the message
                        // body, so it consumes no bits.
                        int conHalf = intBitmap.GetFlag(prn - 1) ? 1 : 0;
                        biases.Add(new PhaseBias(prn, bias, conWhole, conHalf));
                    }
                }
                isValid = true;
            }
            catch (Exception)
            {
                // Resetting discards any biases added before the failure, so a partial list is
                // never exposed.
                Reset();
            }
            return isValid;
        }

        public void Reset()
        {
            isValid = false;
            source = -1;
            trackingMode = -1;
            inputID = -1;
            gnssConstel = -1;
            healthy = false;
            when = GPSTime.Zero;
            svBitmap = new IDBitMap(0, 0);
            intBitmap = new IDBitMap(0, 0);
            biases = new List<PhaseBias>();
        }

        public bool IsValid
        { 
            get { return isValid; }
        }

        public int NmrSV
        {
            get { return biases.Count; }
        }

        /// <summary>
        /// The index runs from 0 to NmrSV - 1; the list throws outside that range.
        /// </summary>
        public PhaseBias GetBias(int i)
        {
            return biases[i];
        }

        public GPSTime When
        {
            get { return when; }
        }

        public IDBitMap SVMap
        {
            get { return svBitmap; }
        }

        public IDBitMap IntMap
        {
            get { return intBitmap; }
        }

        public int GNSSConstel
        {
            get { return gnssConstel; }
        }

        public int InputID
        {
            get { return inputID; }
        }

        public bool IsHealthy
        {
            get { return healthy; }
        }

        public int Source
        {
            get { return source; }
        }

        public int TrackingMode
        {
            get { return trackingMode; }
        }

    }
}
