/*
 * Decodes a 104-byte packet body into an almanac record. AuxHeader reads the 16-byte header from
 * the start of the buffer, and AuxAlmanac then reads the same buffer again, skipping those 16
 * bytes before its own fields. AuxAlmanac.Create accepts only a DMPacket whose MID is 2, and it
 * returns null when the body has the wrong length or cannot be read. Both readers use
 * ByteOrder.PC, and all decoded values are exposed read-only.
 */
using System;

using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
    public class AuxHeader
    {
        private ushort weekNo;
        private ushort reserved1;
        private ushort reserved2;
        private ushort reserved3;
        private int msIntoWeek;
        /// <summary>
        /// Taken from the header inside the body. It is separate from DMPacket.RID, which
        /// DMPacketParser reads from the frame header.
        /// </summary>
        private ushort rid;

        public AuxHeader()
        {
        }

        /// <summary>
        /// Requires at least 16 bytes, but only 14 are read (four ushorts, one int, one ushort), so
        /// the last two header bytes are never examined. Any exception from the reader returns
        /// false, and fields read before it keep their new values.
        /// </summary>
        public bool SetFrom(Bytes bytes)
        {
            if (bytes.Length < 16)
                return false;

            try
            {
                BytesStream bs = new BytesReader(bytes);
                OrderedBinaryReader obr = new OrderedBinaryReader(bs, ByteOrder.PC);

                weekNo = obr.ReadUInt16();
                reserved1 = obr.ReadUInt16();
                reserved2 = obr.ReadUInt16();
                reserved3 = obr.ReadUInt16();
                msIntoWeek = obr.ReadInt32();
                rid = obr.ReadUInt16();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public ushort WeekNo
        {
            get
            {
                return this.weekNo;
            }
        }

        public ushort Reserved1
        {
            get
            {
                return this.reserved1;
            }
        }

        public ushort Reserved2
        {
            get
            {
                return this.reserved2;
            }
        }

        public ushort Reserved3
        {
            get
            {
                return this.reserved3;
            }
        }

        public int MSIntoWeek
        {
            get
            {
                return this.msIntoWeek;
            }
        }

        public ushort RID
        {
            get
            {
                return this.rid;
            }
        }
    }

    public class AuxAlmanac
    {
        /// <summary>
        /// Created in the constructor and refilled by each SetFrom. Header returns this same
        /// instance.
        /// </summary>
        private AuxHeader header;

        private ushort gnss;
        private ushort prn;
        private ushort svn;
        private ushort health;
        private uint toa;
        private ushort wna;
        private ushort reserved1;
        private double af0;
        private double af1;

        private double e;
        private double di;
        private double OMEGADOT;
        private double rootA;
        private double OMEGA0;
        private double w;
        private double m0;

        public AuxAlmanac()
        {
            this.header = new AuxHeader();
        }

        /// <summary>
        /// Returns null for any MID other than 2, or when SetFrom rejects the body, so a caller can
        /// pass every parsed packet and test for null.
        /// </summary>
        public static AuxAlmanac Create(DMPacket packet)
        {
            if (packet.MID != 2)
                return null;

            AuxAlmanac alm = new AuxAlmanac();

            if (!alm.SetFrom(packet.Body))
                return null;

            return alm;
        }

        /// <summary>
        /// Layout by size: 16 header bytes, then four ushorts, a uint and two ushorts (16 bytes),
        /// then nine doubles (72 bytes), giving 16 + 16 + 72 = 104. Any other length returns false
        /// before reading starts.
        /// </summary>
        public bool SetFrom(Bytes bytes)
        {
            // 104 bytes
            if (bytes.Length != 104)
                return false;

            // The header
            if (!header.SetFrom(bytes))
                return false;

            try
            {
                BytesStream bs = new BytesReader(bytes);
                OrderedBinaryReader obr = new OrderedBinaryReader(bs, ByteOrder.PC);

                // Skips the header that header.SetFrom has already read through its own reader
                // starting at offset 0.
                obr.ReadBytes(16);

                gnss = obr.ReadUInt16();
                prn = obr.ReadUInt16();
                svn = obr.ReadUInt16();
                health = obr.ReadUInt16();
                toa = obr.ReadUInt32();
                wna = obr.ReadUInt16();
                reserved1 = obr.ReadUInt16();
                af0 = obr.ReadDouble();
                af1 = obr.ReadDouble();
                e = obr.ReadDouble();
                di = obr.ReadDouble();
                OMEGADOT = obr.ReadDouble();
                rootA = obr.ReadDouble();
                OMEGA0 = obr.ReadDouble();
                w = obr.ReadDouble();
                m0 = obr.ReadDouble();
            }
            catch (Exception)
            {
                // Reading stops at the first exception. Fields assigned before it keep their new
                // values while the method reports false.
                return false;
            }

            return true;
        }

        public AuxHeader Header
        {
            get
            {
                return this.header;
            }
        }

        public ushort GNSS
        {
            get
            {
                return this.gnss;
            }
        }

        public ushort PRN
        {
            get
            {
                return this.prn;
            }
        }

        public ushort SVN
        {
            get
            {
                return this.svn;
            }
        }

        public ushort Health
        {
            get
            {
                return this.health;
            }
        }

        public uint TOA
        {
            get
            {
                return this.toa;
            }
        }

        public ushort WNA
        {
            get
            {
                return this.wna;
            }
        }

        public ushort Reserved1
        {
            get
            {
                return this.reserved1;
            }
        }

        public double AF0
        {
            get
            {
                return this.af0;
            }
        }

        public double AF1
        {
            get
            {
                return this.af1;
            }
        }

        public double E
        {
            get
            {
                return this.e;
            }
        }

        public double DI
        {
            get
            {
                return this.di;
            }
        }

        public double OmegaDot
        {
            get
            {
                return this.OMEGADOT;
            }
        }

        public double RootA
        {
            get
            {
                return this.rootA;
            }
        }

        public double Omega0
        {
            get
            {
                return this.OMEGA0;
            }
        }

        public double W
        {
            get
            {
                return this.w;
            }
        }

        public double M0
        {
            get
            {
                return this.m0;
            }
        }
    }
}
