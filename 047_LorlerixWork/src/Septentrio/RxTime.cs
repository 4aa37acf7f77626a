/*
 * Decodes a receiver time message into a GPS week and time of week plus a broken-down UTC date and
 * time, exposed as GPSTime and DateTime. SetFrom zeroes the fields first, rejects queries and
 * other types, and reads the fields in wire order.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;

namespace Lorlerix.Work.Septentrio
{
	public class RxTime : GPSInfo, ISeptentrioInfo
	{
        #region Public Constants

        public static readonly string Type = "ReceiverTime";
        public static readonly int    Ident = 5914;
        public RxTime() : base(Type) { }

        public static readonly Message Query = new Message(Type,true);

        #endregion

        #region Private Member Variables

        private uint tow;
        private ushort wnc;
        private sbyte year;
        private sbyte month;
        private sbyte day;
        private sbyte hour;
        private sbyte min;
        private sbyte sec;
        private sbyte delta;
        private byte sync;

        #endregion

        #region ISeptentrioInfo Implementation

        public void Zero()
        {
            tow = 0;
            wnc = 0;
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
        /// A date or time value equal to sbyte.MinValue (-128) marks that field as unavailable and
        /// makes the result false. The value is still stored and reading continues. An exception
        /// clears all fields and returns false.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            OrderedBinaryReader reader = null;

            Zero();

            if (message.IsQuery)
                return false;

            if (message.GetType() != Type)
                return false;

            bool ok = true;

            try
            {
                Bytes data = message.Data;
                BytesReader brdr = new BytesReader(data);

                using (reader = new OrderedBinaryReader(brdr, ByteOrder.PC))
                {
                    // Obtain the actual time the message was received at
                    When = message.When;

                    tow = reader.ReadULong();

                    wnc = reader.ReadUShort();

                    year = (sbyte)reader.ReadChar();
                    if (year == sbyte.MinValue)
                        ok = false;

                    month = (sbyte)reader.ReadChar();
                    if (month == sbyte.MinValue)
                        ok = false;

                    day = (sbyte)reader.ReadChar();
                    if (day == sbyte.MinValue)
                        ok = false;

                    hour = (sbyte)reader.ReadChar();
                    if (hour == sbyte.MinValue)
                        ok = false;

                    min = (sbyte)reader.ReadChar();
                    if (min == sbyte.MinValue)
                        ok = false;

                    sec = (sbyte)reader.ReadChar();
                    if (sec == sbyte.MinValue)
                        ok = false;

                    delta = (sbyte)reader.ReadChar();
                    if (delta == sbyte.MinValue)
                        ok = false;

                    // Read last, with no unavailable check.
                    sync = reader.ReadByte();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Zero();
                return false;
            }

            return ok;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Use this only after SetFrom returned true. After Zero, month and day are 0, and the
        /// DateTime constructor throws ArgumentOutOfRangeException for them.
        /// </summary>
        public DateTime UTC
        {
            get
            {
                // The year field holds the year modulo 100, e.g. 20 for 2020.
                return new DateTime(2000 + year, month, day, hour, min, sec);
            }
        }

        /// <summary>
        /// For example, tow 345600000 in week 2100 gives a GPSTime of 345600.0 s into week 2100.
        /// </summary>
        public GPSTime GPS
        {
            get
            {
                // Milliseconds to Seconds...
                return new GPSTime(wnc, 0.001 * tow);
            }
        }

        #endregion
    }
}
