using System;
using System.Collections.Generic;

namespace IXMETRA.IO.RTCM
{
    /// <summary>
    /// Data structure holding a code bias value.
    /// </summary>
    public class CodeBias
    {
        /// <summary>
        /// 1-based satellite index within the message, not a PRN.
        /// </summary>
        int gnssID;
        int bias;
        double sf;
        /// <summary>
        /// Constructor by value.
        /// </summary>
        /// <param name="_gnssID">Id of the satellite (not PRN).</param>
        /// <param name="_bias">Original Encoded Bias value.</param>
        public CodeBias(int _gnssID, int _bias)
        {
            Reset();
            gnssID = _gnssID;
            SetBias(_bias);
        }
        /// <summary>
        /// Reset to zero state.
        /// </summary>
        public void Reset()
        {
            bias = 0;
            gnssID = 0;
            // Scale factor for BiasValue; an encoded bias of -3 gives -75.0.
            sf = 25.0;
        }
        /// <summary>
        /// Gets the id of the satellite to which this bias belongs.
        /// </summary>
        public int GNSSID { get { return gnssID; } } 
        /// <summary>
        /// Gets the encoded value of code bias.
        /// </summary>
        public int Bias { get { return bias; } }
        /// <summary>
        /// Gets an un-encoded value for the bias.
        /// </summary>
        public double BiasValue { get { return bias * sf; } }
        /// <summary>
        /// Sets the bias value.
        /// </summary>
        /// <param name="_bias">Original Encoded Bias value.</param>
        private void SetBias(int _bias)
        {
            bias = _bias;
        }
    }
    /// <summary>
    /// Code Bias class.
    /// </summary>
    public class Type53
    {
        #region Private Data
        List<CodeBias> biases;
        int source;
        int gnssConstel;
        int trackingMode;
        int inputID;
        bool healthy;
        IXMETRA.GNSS.GPSTime when;
        bool isValid;

        /// <summary>
        /// 35-flag presence map built from the 32-bit mask plus the 3 extra bits; flag k marks
        /// satellite k+1.
        /// </summary>
        IDBitMap bitmap;
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor using a message.
        /// </summary>
        /// <param name="mess"></param>
        public Type53(Message mess)
        {
            SetFromMessage(mess);
        }
        #endregion
        /// <summary>
        /// Set data from a RTCM message.
        /// </summary>
        /// <param name="message">Message from the AQInstream class.</param>
        /// <returns></returns>
        public bool SetFromMessage(Message message)
        {
            Reset();
            try
            {
                Header head = message.Header;
                if (head.ident != 53) return isValid;
                int i;
                // According to documentation of AQInstream, byte index in the array are 1-based.
                int byteIndex = 1; // = index of the first byte of data in the message array (after header)...
                int bitIndex = 1; // ... = index of the bit within the byte (1-based also)
                // Unlike Type52, the header time is taken as is, with no reception time to resolve
                // it.
                when = head.GPSTime;
                // Field order is source (2 bits), constellation (3), tracking mode (3), mask (32),
                // extra bits (3); moving any read shifts every later field.
                source = message.GetUIntAndIncrement(ref byteIndex, ref bitIndex, 2);
                gnssConstel = message.GetUIntAndIncrement(ref byteIndex, ref bitIndex, 3);
                trackingMode = message.GetUIntAndIncrement(ref byteIndex, ref bitIndex, 3);
                // Health comes from the header, not from the Source field read above.
                healthy = head.health == 0;
                uint bitmask = (uint)message.GetUIntAndIncrement(ref byteIndex, ref bitIndex, 32);
                byte mod8 = (byte)message.GetUIntAndIncrement(ref byteIndex, ref bitIndex, 3);
                bitmap = new IDBitMap(bitmask, mod8);
                // Biases are read only for flagged satellites, in ascending id order, so biases[n]
                // is the n-th flagged SV and not satellite n+1.
                for (i = 1; i <= 35; ++i)
                {
                    if (bitmap.GetFlag(i - 1))
                    {
                        // Each present satellite takes 12 signed bits, so the payload length
                        // depends on how many flags are set.
                        int _bias =  message.GetSIntAndIncrement(ref byteIndex, ref bitIndex, 12);
                        biases.Add(new CodeBias(i, _bias));
                    }
                }
                isValid = true;
            }
            catch (Exception)
            {
                // A read error clears any biases already added, so the result is either complete
                // or empty.
                Reset();
            }
            return isValid;
        }
        /// <summary>
        /// Erase all data.
        /// </summary>
        public void Reset()
        {
            isValid = false;
            source = -1;
            trackingMode = -1;
            // Never filled by the decoder, so it stays -1.
            inputID = -1;
            gnssConstel = -1;
            healthy = false;
            when = IXMETRA.GNSS.GPSTime.Zero;
            // An all-clear map keeps the bitmap non-null before any message is parsed.
            bitmap = new IDBitMap(0,0);
            biases = new List<CodeBias>();
        }
        /// <summary>
        /// Test validity of the component.
        /// </summary>
        public bool IsValid { get { return isValid; } }
        /// <summary>
        /// Get the i'th bias in this message.
        /// </summary>
        /// <param name="index">0-based satellite index.</param>
        public CodeBias GetBias(int index) { return biases[index]; }
        /// <summary>
        /// Gets the number of bias information data in this message.
        /// </summary>
        public int NmrSV { get { return biases.Count; } }
        /// <summary>
        /// Gets the epoch attached to this set of bias.
        /// </summary>
        public IXMETRA.GNSS.GPSTime When { get { return when; } }
        /// <summary>
        /// Gets the safety of use, if field is 0.
        /// </summary>
        public int Source { get { return source; } }
        /// <summary>
        /// Returns if a satellite is safe, computed from Source field.
        /// </summary>
        public bool IsHealthy { get { return healthy; } }

        /// <summary>
        /// Gets the tracking Mode field.
        /// </summary>
        public int TrackingMode { get { return trackingMode; } }

        /// <summary>
        /// Gets the id of the GNSS Constel.
        /// </summary>
        public int GNSSConstel { get { return gnssConstel; } }
    }
}
