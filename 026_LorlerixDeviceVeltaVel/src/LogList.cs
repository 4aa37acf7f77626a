using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Decodes the receiver's list of active logs, one LL entry per log.
    /// </summary>
    public class LogList : Lorlerix.API.GPSInfo, IWelterexInfo
    {
        public static string Type = "LogList";
        public static int Ident = 5;
        private uint numLogs;
        private List<LL> logs;

        public LogList()
            : base(LogList.Ident, LogList.Type, LogList.Type)
        {
            this.Zero();
        }

        public void Zero()
        {
            this.numLogs = 0U;
            this.logs = new List<LogList.LL>();
        }

        public virtual bool SetFrom(Message message)
        {
            this.Zero();
            if (message.IsQuery)
                return false;
            if (message.GetType() != LogList.Type)
                return false;
            bool flag = true;
            try
            {
                IXMETRA.IO.Bytes bytes = message.Data;
                BytesReader bytesReader = new BytesReader(bytes);
                OrderedBinaryReader orderedBinaryReader = new OrderedBinaryReader((System.IO.Stream)bytesReader, ByteOrder.PC);
                this.When = message.When;
                LogList.LL ll = new LogList.LL();
                ll.reset();
                // Each entry after the 4-byte count takes 32 bytes: 4 + 2 + 1 + 1 + 4 + 8 + 8 + 4.
                // For example, a count of 3 needs 100 bytes in all.
                this.numLogs = orderedBinaryReader.ReadUInt32();
                // Compared as long so a count above int.MaxValue can't wrap the int index.
                for (int index = 0; (long)index < (long)this.numLogs; ++index)
                {
                    ll.port = (LogList.ePort)orderedBinaryReader.ReadUInt32();
                    ll.id = (LogList.eMsgId)orderedBinaryReader.ReadUInt16();
                    LogList.sMsgType sMsgType = new LogList.sMsgType();
                    // One type byte holds two parts. Bits 5–6 are the format and bit 7 is the
                    // response flag. For example, 0xA0 gives ascii (0x20) plus responseMsg (0x80).
                    // The masks match eTypeMasks.
                    uint num = (uint)orderedBinaryReader.ReadByte();
                    sMsgType.format = (LogList.eFormatType)((uint)num & 96U);
                    sMsgType.rsp = (LogList.eRspType)((uint)num & 128U);
                    ll.type = sMsgType;
                    ll.rsrvd = orderedBinaryReader.ReadByte();
                    ll.trigger = (LogList.eTrigger)orderedBinaryReader.ReadULong();
                    ll.period = (TypeHolder<double>)orderedBinaryReader.ReadDouble();
                    ll.offset = (TypeHolder<double>)orderedBinaryReader.ReadDouble();
                    ll.hold = (LogList.eHold)orderedBinaryReader.ReadULong();
                    // LL is a struct, so Add stores a copy. Reusing ll on the next pass does not
                    // alter entries already added.
                    this.logs.Add(ll);
                }
            }
            catch (System.Exception)
            {
                // A short payload throws. The list and count are then cleared together, so NumLogs
                // always equals Logs.Count after a call.
                this.Zero();
                return false;
            }
            return flag;
        }

        public uint NumLogs
        {
            get
            {
                return this.numLogs;
            }
        }

        public List<LogList.LL> Logs
        {
            get
            {
                return this.logs;
            }
        }

        /// <summary>
        /// One log entry, with fields in payload order.
        /// </summary>
        public struct LL
        {
            public LogList.ePort port;
            public LogList.eMsgId id;
            public LogList.sMsgType type;
            public byte rsrvd;
            public LogList.eTrigger trigger;
            public TypeHolder<double> period;
            public TypeHolder<double> offset;
            public LogList.eHold hold;

            public void reset()
            {
                this.port = LogList.ePort.ALL_PORTS;
                this.id = (LogList.eMsgId)0;
                this.type = new LogList.sMsgType();
                this.trigger = LogList.eTrigger.ONCE;
                this.period = (TypeHolder<double>)0.0;
                this.offset = (TypeHolder<double>)0.0;
                this.hold = LogList.eHold.NOHOLD;
            }
        }

        /// <summary>
        /// Values are already shifted into bits 5–6 of the type byte, so they compare directly with
        /// the masked byte.
        /// </summary>
        [System.Flags]
        public enum eFormatType : byte
        {
            binary = 0x00,
            ascii = 0x20,
            NMEA = 0x40,
            rsrvd = 0x60,
        }

        public struct sMsgType
        {
            public LogList.eFormatType format;
            public LogList.eRspType rsp;
        }

        public enum eMsgId
        {
            GPALM = 217,
            GPGGA = 218,
            GPGGALONG = 521,
            GPGLL = 219,
            GPGRS = 220,
            GPGSA = 221,
            GPGST = 222,
            GPGSV = 223,
            GPRMC = 225,
            GPVTG = 226,
            GPZDA = 227,
            RXSTATUSEVENT = 94,
            BESTPOS = 42,
            BESTXYZ = 241,
            RANGE = 43,
            PSRDOP2 = 1163,
            TIME = 101,
        }

        public enum ePort
        {
            NO_PORTS = 0,
            COM1_ALL = 1,
            COM2_ALL = 2,
            COM3_ALL = 3,     //Available on HG14xx receivers as well as full- and sub-meter MBPs
            THISPORT_ALL = 6,
            FILE_ALL = 7,
            ALL_PORTS = 8,
            XCOM1_ALL = 9,
            XCOM2_ALL = 10,
            USB1_ALL = 13,    //Available on Smart6 platforms, both sub- and full-meter
            USB2_ALL = 14,    //Available on Smart6 platforms, both sub- and full-meter
            USB3_ALL = 15,    //Available on Smart6 platforms, both sub- and full-meter
            AUX_ALL = 16,     //Available on Smart6 platforms, both sub- and full-meter
            XCOM3_ALL = 17,   //Available on Smart6 platforms, both sub- and full-meter
            COM4_ALL = 19,    //Available only on HG14xx receivers
            ETH1_ALL = 20,
            IMU_ALL = 21,     //Available on Smart6 platforms, both sub- and full-meter
            ICOM1_ALL = 23,
            ICOM2_ALL = 24,
            ICOM3_ALL = 25,
            NCOM1_ALL = 26,
            NCOM2_ALL = 27,
            NCOM3_ALL = 28,
            WCOM1_ALL = 28,
            /// <summary>
            /// Sub-port values add an offset to the port base, e.g. USB2_30 = 1696 + 30 = 1726.
            /// </summary>
            COM1 = 32,      // Start at offset x1 to specify COM1
            COM2 = 64,      // Start at offset x2 to specify COM2
            COM3 = 96,      // Available on HG14xx and Smart6 receivers. Start at offset x3 to specify COM3
            USB1 = 1440,    // Available on Smart6 platforms, both sub- and full-meter
            USB2 = 1696,    // Available on Smart6 platforms, both sub- and full-meter
            USB3 = 1952,    // Available on Smart6 platforms, both sub- and full-meter
            ICOM1 = 4000,
            ICOM2 = 4256,
            ICOM3 = 4512,
            USB2_30 = 1726
        }

        [System.Flags]
        public enum eRspType : byte
        {
            originalMsg = 0x00,
            responseMsg = 0x80,
        }

        public enum eTrigger
        {
            ONNEW = 0,
            ONCHANGED = 1,
            ONTIME = 2,
            ONNEXT = 3,
            ONCE = 4,
            ONMARK = 5,
        }

        public enum eHold
        {
            NOHOLD,
            HOLD,
        }

        public enum eTypeMasks : byte
        {
            format = 0x60,      // mask for obtaining the format bits from the
            // message type field
            responseBit = 0x80, // mask for obtaining the response bit.
        };
    }
}
