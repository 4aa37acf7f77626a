using System;
using System.Collections.Generic;

namespace IXMETRA.IO.RTCM
{
    /// <summary>
    /// Partial Satellite Clock Correction.
    /// </summary>
    /// <remarks>The message is only valid <b>if</b> it contains the transmitted message for all the transmitted SV.</remarks>
    public class Type52
    {
        #region Private Data
        /// <summary>
        /// Filled in order of the 1-based index 1..35 by SetFromMessage, so an SV missing from the
        /// message is skipped, not stored as zero.
        /// </summary>
        List<PartialClock> clocks;
        int version;
        int source;
        bool healthy;
        IXMETRA.GNSS.GPSTime when;
        int gnssConstel;
        int baseMessageType;
        int timeSinceBaseMessage;
        bool isValid;
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor using a message.
        /// </summary>
        /// <param name="now">Reception time of the message, used for the MT</param>
        /// <param name="mess"></param>
        public Type52(IXMETRA.GNSS.GPSTime now, Message mess)
        {
            SetFromMessage(now, mess);
        }
        #endregion
        /// <summary>
        /// Set data from a RTCM message.
        /// </summary>
        /// <param name="now">Reception time of the message, used for the MT</param>
        /// <param name="message">Message from the AQInstream class.</param>
        /// <returns></returns>
        public bool SetFromMessage(IXMETRA.GNSS.GPSTime now, Message message)
        {
            // Reset first so that a rejected or failed message leaves no fields from an earlier
            // one.
            Reset();
            try
            {
                Header head = message.Header;
                // Any message other than 52 returns false with the object left in its reset state.
                if (head.ident != 52) return isValid;
                // According to documentation of AQInstream, byte index in the array are 1-based.
                uint length = (uint)head.length;
                int byteIndex = 1; // = index of the first byte of data in the message array (after header)...
                int bitIndex = 1; // = index of the bit within the byte (1-based also)
                // The header time is resolved against the reception time, so the same header can
                // give different epochs if now changes.
                when = head.GetGPSTime(now);
                gnssConstel = message.GetUIntAndIncrement(ref byteIndex, ref bitIndex, 3);
                healthy = head.health == 0;
                baseMessageType = message.GetUIntAndIncrement(ref byteIndex, ref bitIndex, 6);
                timeSinceBaseMessage = message.GetUIntAndIncrement(ref byteIndex, ref bitIndex, 6);

                // Declared outside the loop; i doubles as the satellite id given to each
                // PartialClock.
                int i, mbits = 9;
                // Satellite ids run 1..35 and each clock takes 9 signed bits; a clock is read only
                // while enough bits remain, so a short message just yields fewer entries.
                for (i = 1; i <= 35; i++)
                {
                    int endBitIndex = bitIndex + mbits;
                    bool iseq = byteIndex == length;
                    // Reads a clock while the cursor is before the last byte, or on the last byte
                    // when bitIndex + 9 is at most 25, meaning the 9 bits still fit inside the
                    // bytes being read.
                    if (byteIndex < length || (iseq && endBitIndex <= 25))
                    {
                        int clk = message.GetSIntAndIncrement(ref byteIndex, ref bitIndex, mbits);
                        clocks.Add(new PartialClock(i,clk));
                    }
                }
                isValid = true;
            }
            catch (Exception)
            {
                // Any read error discards the clocks already decoded; the object is then invalid
                // with an empty list.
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
            // Version and Source are only set here; the decoder never fills them, so after a parse
            // they stay -1.
            version = -1;
            source = -1;
            healthy = false;
            when = IXMETRA.GNSS.GPSTime.Zero;
            clocks = new List<PartialClock>();
        }
        /// <summary>
        /// Test validity of the component.
        /// </summary>
        public bool IsValid { get { return isValid; } }
        /// <summary>
        /// Get the i'th data in this message.
        /// </summary>
        /// <param name="i">0-based satellite index.</param>
        public PartialClock GetClock(int i) { return clocks[i]; }
        /// <summary>
        /// Gets the number of clock information data in this message.
        /// </summary>
        public int NmrSV { get { return clocks.Count; } }
        /// <summary>
        /// Gets the epoch attached to this set of data.
        /// </summary>
        public IXMETRA.GNSS.GPSTime When { get { return when; } }
        /// <summary>
        /// Gets the message version.
        /// </summary>
        public int Version { get { return version; } }
        /// <summary>
        /// Gets the safety of use, if field is 0
        /// </summary>
        public int Source { get { return source; } }
        /// <summary>
        /// Returns if a satellite is safe, computed from Source field.
        /// </summary>
        public bool IsHealthy { get { return healthy; } }
        /// <summary>
        /// Gives the message type of the base information transmitted.
        /// </summary>
        public int BaseMessageType { get { return baseMessageType; } }
        /// <summary>
        /// Gets the time in seconds since reception of Base Message.
        /// </summary>
        public int TimeSinceBaseMessage { get { return timeSinceBaseMessage; } }
        /// <summary>
        /// Gets the id of the GNSS Constel.
        /// </summary>
        public int GNSSConstel { get { return gnssConstel; } }
        /// <summary>
        /// Tell if this message is for GPS.
        /// </summary>
        public bool IsGPS { get { return gnssConstel == 0; } }
    }
}
