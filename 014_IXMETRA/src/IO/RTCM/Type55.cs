/*
 * Decodes an RTCM message whose header ident is 55 into eight orbit refinement entries, along with
 * the header time, health, station ID and z count. SetFromMessage resets first, copies the header
 * fields, then reads the body as eight fixed records. On a wrong ident or any exception, the
 * object keeps its Reset values and IsValid is false.
 */
using System;
using System.Collections.Generic;
using IXMETRA.GNSS;

namespace IXMETRA.IO.RTCM
{
    public class Type55  // Ephemeris refinement
    {
        /// <summary>
        /// Holds one entry per record in read order; after a successful decode it has exactly
        /// eight.
        /// </summary>
        List<OribitRefinementSV> orbitRefs;
        int rtcmID;
        int inputID;
        bool healthy;
        GPSTime when;
        double zCount;
        bool isValid = false;

        public Type55()
        {
            Reset();
        }

        public Type55(Message message)
        {
            SetFromMessage(message);
        }

        // Reset and then set from RTCM message
        public bool SetFromMessage(Message message)
        {
            Reset();
            try
            {
                Header h = message.Header;
                // Returning here keeps the Reset state, so header fields stay at -1 or zero
                // instead of reflecting the message.
                if (h.ident != 55)
                    return isValid;

                int n = 1, bitPos = 1;
                when = h.GPSTime;
                healthy = h.health == 0;
                rtcmID = h.stationID;
                zCount = h.zCount;
                
                // The record count is fixed at eight, not taken from the message. Each record is
                // six signed 3-bit fields read in this order, so a width change shifts every later
                // record.
                for (int i = 1; i <= 8; i++)
                {
                    int prn = message.GetSIntAndIncrement(ref n, ref bitPos, 3);
                    int dadot = message.GetSIntAndIncrement(ref n, ref bitPos, 3);
                    int adot = message.GetSIntAndIncrement(ref n, ref bitPos, 3);
                    int da = message.GetSIntAndIncrement(ref n, ref bitPos, 3);
                    int ddinc = message.GetSIntAndIncrement(ref n, ref bitPos, 3);
                    int dinc = message.GetSIntAndIncrement(ref n, ref bitPos, 3);
                    // The loop index i, from 1 to 8, is stored as the record's position; prn is
                    // the value read from the message.
                    orbitRefs.Add(new OribitRefinementSV(i, prn, dadot, adot, da, ddinc, dinc));
                }
                isValid = true;
            }
            catch (Exception)
            {
                // Clears any entries already added, so a failed decode reports NmrSV 0.
                Reset();
            }
            return isValid;
        }

        public void Reset()
        {
            isValid = false;
            inputID = -1;
            rtcmID = -1;
            // -1 marks that no z count has been decoded.
            zCount = -1;
            healthy = false;
            when = GPSTime.Zero;
            
            orbitRefs = new List<OribitRefinementSV>();
        }

        public bool IsValid
        {
            get { return isValid; }
        }

        public int NmrSV
        {
            get { return orbitRefs.Count; }
        }

        public int RTCMID
        {
            get { return rtcmID; }
        }
        /// <summary>
        /// The index runs from 0 to NmrSV - 1, unlike the 1-based position stored when each entry
        /// was built.
        /// </summary>
        public OribitRefinementSV GetSV(int i)
        {
            return orbitRefs[i];
        }

        public GPSTime When
        {
            get { return when; }
        }

        public int InputID
        {
            get { return inputID; }
        }

        public bool IsHealthy
        {
            get { return healthy; }
        }

        public double ZCount
        {
            get { return zCount; }
        }

    }
}
