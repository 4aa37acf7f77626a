/*
 * Holds the receiver time block: the GPS week and time of week, a broken-down calendar date and
 * time, a delta and a sync byte. SetFrom reads the body in field order in PC byte order, and the
 * GPS property turns week and milliseconds into a GPSTime.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class RxTime : Lorlerix.API.GPSInfo, ISeptentrioInfo
    {
        /// <summary>
        /// Also the name MessageTypeList gives this block's ID, which DecodeMessage matches to
        /// create this class.
        /// </summary>
        public static string Type = "ReceiverTime";

        public static int Ident = 5914;
        
        public static Message Query = new Message(Type, true);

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

        public RxTime()
            : base(Ident, Type, Type)
        {
            Zero();
        }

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

        public virtual bool SetFrom(Message message)
        {
            Zero();

            // Query messages carry no received data, so they are refused before any read.
            if (message.IsQuery)
                return false;

            if (message.GetType() != Type)
                return false;

            bool valid = true;

            try
            {
                IXMETRA.IO.Bytes msg = message.Data;
                BytesReader source = new BytesReader(msg);
                OrderedBinaryReader stream = new OrderedBinaryReader(source, ByteOrder.PC);
                base.When = message.When; // should contain the original *receive* time also known as the 'local epoch', which needs correcting with actual time to convert to the same timebase as the PVT epoch

                tow = stream.ReadULong();

                wnc = stream.ReadUShort();

                year = stream.ReadSByte();
                // -128 in any calendar field marks it as unavailable; SetFrom then returns false,
                // but the values already read stay in the fields.
                if (year == (sbyte)-128)
                    valid = false;

                month = stream.ReadSByte();
                if (month == (sbyte)-128)
                    valid = false;

                day = stream.ReadSByte();
                if (day == (sbyte)-128)
                    valid = false;

                hour = stream.ReadSByte();
                if (hour == (sbyte)-128)
                    valid = false;

                min = stream.ReadSByte();
                if (min == (sbyte)-128)
                    valid = false;

                sec = stream.ReadSByte();
                if (sec == (sbyte)-128)
                    valid = false;

                delta = stream.ReadSByte();
                if (delta == (sbyte)-128)
                    valid = false;

                sync = stream.ReadByte();

            }
            catch (Exception)
            {
                // A read failure clears every field, unlike a sentinel.
                Zero();
                return false;
            }
            return valid;
        }

        public IXMETRA.GNSS.GPSTime GPS
        {
            get
            {
                // tow is in milliseconds: 86400500 becomes 86400.5 seconds into week wnc.
                return new IXMETRA.GNSS.GPSTime((int)wnc, (double)tow * 0.001);
            }
        }
    }
}
