using System;
using Lorlerix.APISupport;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// This class represents the VeltaVel receiver binary output message "TIMEB" and provides
    /// automatic generation for a time tag.
    /// </summary>
    public class RxTime : GPSInfo, IWelterexInfo
    {
        public static string Type = "ReceiverTime";	// Textual name of message, based on Novatel convention.
        public static int Ident = 101;	// Binary message number, based on Novatel convention.
        /// <summary>
        /// This is a single shared instance, so every caller sees the same object.
        /// </summary>
        public static Message Query = new Message(Type, true);	// Pre-defined (singleton) query message.

        public UInt32 tow;	        // GPS time of week.
        public UInt16 wnc;	        // GPS week number.

        private eClockStatus clockStatus;	// Status of receiver clock.
        private SByte year;		// GPS receiver time year.
        private SByte month;		// GPS receiver time month. Valid 1..12.
        private SByte day;		// GPS receiver time day. Valid 1..31.
        private SByte hour;		// GPS receiver time hour. Valid 0..23.
        private SByte min;		// GPS receiver time minute. Valid 0..59
        private SByte sec;		// GPS receiver time second. Valid 0..59
        private SByte delta;	// Time corrected with solution.
        private Byte sync;      // Output at rate or sync with PPS.

        public RxTime() : base (Ident, Type, Type)
        {
            Zero();
        }

        /// <summary>
        /// Resets time information to default values.
        /// </summary>
        public void Zero()
        {
            tow = 0;
            wnc = 0;
            clockStatus = eClockStatus.invalid;
            year = 0;
            month = 0;
            day = 0;
            hour = 0;
            min = 0;
            sec = 0;
            delta = 0;
            sync = 0;
        }

        /// <summary>
        /// Transfers information from Novatel TIMEB message. If an error is encountered, the function
        /// calls Zero to re-initialise class members.
        /// </summary>
        /// <param name="message">Raw Novatel message</param>
        /// <returns></returns>
        public virtual bool SetFrom(Message message)
        {
            // Clearing first means a rejected message leaves default values.
            Zero();
            if (message.IsQuery) return false;
            if (message.GetType() != Type) return false;
            bool rv = true;

            try
            {

                Bytes data = message.Data;
                BytesReader br = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);
                When = message.When;

                // Time of week is in milliseconds; the GPS property converts it to seconds.
                tow = reader.ReadULong();
                wnc = reader.ReadUShort();

                // SByte.MinValue marks an unavailable field. It only sets the result to false:
                // reading continues and the values read are kept.
                year = reader.ReadSByte();	if (year == SByte.MinValue) rv = false;
                month = reader.ReadSByte();	if (month == SByte.MinValue) rv = false;
                day = reader.ReadSByte();	if (day == SByte.MinValue) rv = false;
                hour = reader.ReadSByte();	if (hour == SByte.MinValue) rv = false;
                min = reader.ReadSByte();	if (min == SByte.MinValue) rv = false;
                sec = reader.ReadSByte();	if (sec == SByte.MinValue) rv = false;
                delta = reader.ReadSByte();	if (delta == SByte.MinValue) rv = false;
                // The sync byte is taken as read, without a validity check.
                sync = reader.ReadByte();
            }
            catch (Exception)
            {
                Zero();
                return false;
            }
            return rv;
        }

        /// <summary>
        /// Provides current receiver time.
        /// </summary>
        public GPSTime GPS
        {
            // The cast to double before scaling keeps millisecond precision, e.g. 345600500 ms
            // gives 345600.5 s.
            get { return new GPSTime((int)wnc, (double)tow * 0.001); }
        }
    }
}
