/*
 * Decodes fixed-layout binary blocks of position, satellite and reference-station data from an
 * OrderedBinaryReader supplied by the caller. Each class's SetFrom reads its fields in a fixed
 * sequence, so the reader's position after one call is where the next block must start. Callers
 * therefore have to call them in the same order as the data. FixInfo reads its own fields and
 * then, from the same reader, the ellipse, DOP, geographic, topocentric velocity and two ECEF
 * blocks. Reading failures come back as false rather than exceptions, and the Create methods turn
 * false into null.
 */
using System;

using IXMETRA.IO;

namespace VDPAux
{
    public class Epoch
    {
        private short weekNo;
        private short seq;
        private short dtls;
        private short spare;
        /// <summary>
        /// The double that follows the four shorts; exposed as TimeOfWeek.
        /// </summary>
        private double tow;

        public Epoch()
        {
        }

        /// <summary>
        /// Reads 16 bytes: four shorts and a double. Every field, including spare, is read so the
        /// reader ends at the next block. If an exception occurs, fields read before it keep their
        /// new values and false is returned.
        /// </summary>
        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                this.weekNo = reader.ReadInt16();
                this.seq = reader.ReadInt16();
                this.dtls = reader.ReadInt16();
                this.spare = reader.ReadInt16();
                this.tow = reader.ReadDouble();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public short WeekNo
        {
            get
            {
                return this.weekNo;
            }
        }

        public double TimeOfWeek
        {
            get
            {
                return this.tow;
            }
        }

        public short DTLS
        {
            get
            {
                return this.dtls;
            }
        }
    }

    /// <summary>
    /// Four doubles (32 bytes). FixInfo holds one instance for position and another for velocity,
    /// both using this layout.
    /// </summary>
    public class ECEFT
    {
        private double x;
        private double y;
        private double z;
        private double t;

        public ECEFT()
        {
        }

        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                this.x = reader.ReadDouble();
                this.y = reader.ReadDouble();
                this.z = reader.ReadDouble();
                this.t = reader.ReadDouble();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public double X
        {
            get
            {
                return this.x;
            }
        }

        public double Y
        {
            get
            {
                return this.y;
            }
        }

        public double Z
        {
            get
            {
                return this.z;
            }
        }

        public double T
        {
            get
            {
                return this.t;
            }
        }
    }

    /// <summary>
    /// Four doubles (32 bytes), read in the sequence lon, lat, ell, msl. Longitude comes before
    /// latitude, which matters if the reads are ever rearranged.
    /// </summary>
    public class GeogInfo
    {
        private double lon;
        private double lat;
        private double ell;
        private double msl;

        public GeogInfo()
        {
        }

        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                this.lon = reader.ReadDouble();
                this.lat = reader.ReadDouble();
                this.ell = reader.ReadDouble();
                this.msl = reader.ReadDouble();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public double Long
        {
            get
            {
                return this.lon;
            }
        }

        public double Lat
        {
            get
            {
                return this.lat;
            }
        }

        public double Ellev
        {
            get
            {
                return this.ell;
            }
        }

        public double Msl
        {
            get
            {
                return this.msl;
            }
        }
    }

    /// <summary>
    /// Four floats (16 bytes). vs, ve and vz are exposed as VSouth, VEast and VUp, and md as MD.
    /// </summary>
    public class VelocityInfo
    {
        private float vs;
        private float ve;
        private float vz;
        private float md;

        public VelocityInfo()
        {
        }

        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                vs = reader.ReadSingle();
                ve = reader.ReadSingle();
                vz = reader.ReadSingle();
                md = reader.ReadSingle();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public float VSouth
        {
            get
            {
                return this.vs;
            }
        }

        public float VEast
        {
            get
            {
                return this.ve;
            }
        }

        public float VUp
        {
            get
            {
                return this.vz;
            }
        }

        public float MD
        {
            get
            {
                return this.md;
            }
        }
    }

    /// <summary>
    /// Four floats (16 bytes). Unlike the other blocks, its values have public setters.
    /// FixInfo.Ellipse returns the instance FixInfo holds, so a caller's changes show through
    /// FixInfo until the next decode overwrites them.
    /// </summary>
    public class ErrorEllipse
    {
        private float sdma;
        private float sdmi;
        private float ei;
        private float spare;

        public ErrorEllipse()
        {
        }

        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                this.sdma = reader.ReadSingle();
                this.sdmi = reader.ReadSingle();
                this.ei = reader.ReadSingle();
                this.spare = reader.ReadSingle();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public float SemiMajor
        {
            get
            {
                return this.sdma;
            }
            set
            {
                this.sdma = value;
            }
        }

        public float SemiMinor
        {
            get
            {
                return this.sdmi;
            }
            set
            {
                this.sdmi = value;
            }
        }

        public float Direction
        {
            get
            {
                return this.ei;
            }
            set
            {
                this.ei = value;
            }
        }
    }

    /// <summary>
    /// Five floats and two shorts, 24 bytes in all. mode is exposed as Mode; spare is read only to
    /// advance the reader.
    /// </summary>
    public class DopInfo
    {
        private float gdop;
        private float pdop;
        private float hdop;
        private float vdop;
        private float tdop;
        private short mode;
        private short spare;

        public DopInfo()
        {
        }

        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                this.gdop = reader.ReadSingle();
                this.pdop = reader.ReadSingle();
                this.hdop = reader.ReadSingle();
                this.vdop = reader.ReadSingle();
                this.tdop = reader.ReadSingle();
                this.mode = reader.ReadInt16();
                this.spare = reader.ReadInt16();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public float GDOP
        {
            get
            {
                return this.gdop;
            }
        }

        public float PDOP
        {
            get
            {
                return this.pdop;
            }
        }

        public float HDOP
        {
            get
            {
                return this.hdop;
            }
        }

        public float VDOP
        {
            get
            {
                return this.vdop;
            }
        }

        public float TDOP
        {
            get
            {
                return this.tdop;
            }
        }

        public short Mode
        {
            get
            {
                return this.mode;
            }
        }
    }

    /// <summary>
    /// Decoded block of 240 bytes. Its own fields take 88 (four shorts, eight floats, six doubles),
    /// followed by 152 bytes of nested blocks (16 + 24 + 32 + 16 + 32 + 32).
    /// </summary>
    public class FixInfo
    {
        /// <summary>
        /// Read first; nsvu is exposed widened to int as UsedSVCount, and gtest as GTest.
        /// </summary>
        private short nsvu;
        private short gtest;
        private short nobs;
        private short etide;
        private float gstat;
        private float s0;
        private float pem;
        private float drms;
        private float lpme;
        private float dgpsage;
        private float fcog;
        private float fsog;
        private double[] m;

        private ErrorEllipse ellipse;
        private DopInfo dop;
        private GeogInfo ptopo;
        private VelocityInfo vtopo;
        private ECEFT pecef;
        private ECEFT vecef;

        /// <summary>
        /// The nested blocks and the array are created once here and refilled by each SetFrom.
        /// References obtained from Geog, Position, DOP and the other properties therefore stay
        /// tied to this FixInfo and show later decodes' values.
        /// </summary>
        public FixInfo()
        {
            this.m = new double[6];
            this.ellipse = new ErrorEllipse();
            this.dop = new DopInfo();
            this.ptopo = new GeogInfo();
            this.vtopo = new VelocityInfo();
            this.pecef = new ECEFT();
            this.vecef = new ECEFT();
        }

        /// <summary>
        /// Expects the reader at the start of the 240-byte block, and reads through all of it when
        /// returning true.
        /// </summary>
        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                nsvu = reader.ReadInt16();
                gtest = reader.ReadInt16();
                nobs = reader.ReadInt16();
                etide = reader.ReadInt16();
                gstat = reader.ReadSingle();
                s0 = reader.ReadSingle();
                pem = reader.ReadSingle();
                drms = reader.ReadSingle();
                lpme = reader.ReadSingle();
                dgpsage = reader.ReadSingle();
                fcog = reader.ReadSingle();
                fsog = reader.ReadSingle();

                // m always has six entries from the constructor, so exactly 48 bytes are read
                // here.
                for (int n = 0; n < 6; n++)
                {
                    m[n] = reader.ReadDouble();
                }

                // Nested blocks are read in layout order from the same reader. The first one that
                // fails stops decoding with false, leaving later blocks holding their earlier
                // values.
                if (!ellipse.SetFrom(reader))
                    return false;

                if (!dop.SetFrom(reader))
                    return false;

                if (!ptopo.SetFrom(reader))
                    return false;

                if (!vtopo.SetFrom(reader))
                    return false;

                if (!pecef.SetFrom(reader))
                    return false;

                if (!vecef.SetFrom(reader))
                    return false;
            }
            catch (Exception)
            {
                // Covers exceptions from this method's own reads. Nested SetFrom calls catch their
                // own exceptions and report false, so both paths end in false.
                return false;
            }
            return true;
        }

        public int UsedSVCount
        {
            get
            {
                return this.nsvu;
            }
        }

        public GeogInfo Geog
        {
            get
            {
                return this.ptopo;
            }
        }

        public ECEFT Position
        {
            get
            {
                return this.pecef;
            }
        }

        public ECEFT VelyECEF
        {
            get
            {
                return this.vecef;
            }
        }

        public VelocityInfo Velocity
        {
            get
            {
                return this.vtopo;
            }
        }

        public ErrorEllipse Ellipse
        {
            get
            {
                return this.ellipse;
            }
        }

        public DopInfo DOP
        {
            get
            {
                return this.dop;
            }
        }

        /// <summary>
        /// PEM, DRMS, LPME and Latency widen their stored floats to double. Latency exposes the
        /// field read as dgpsage.
        /// </summary>
        public double PEM
        {
            get
            {
                return this.pem;
            }
        }

        public double DRMS
        {
            get
            {
                return this.drms;
            }
        }

        public double LPME
        {
            get
            {
                return this.lpme;
            }
        }

        public double Latency
        {
            get
            {
                return this.dgpsage;
            }
        }

        public short GTest
        {
            get
            {
                return this.gtest;
            }
        }

        public float GStat
        {
            get
            {
                return this.gstat;
            }
        }

        public float S0
        {
            get
            {
                return this.s0;
            }
        }

        /// <summary>
        /// Returns the internal six-element array itself, so writes by a caller change this
        /// FixInfo's values.
        /// </summary>
        public double[] M
        {
            get
            {
                return this.m;
            }
        }
    }

    public class SNRInfo
    {
        /// <summary>
        /// SVInfo's Size of 48 includes these 8 bytes.
        /// </summary>
        public const int Size = 8; // 4 fields * 2 bytes

        private short l1;
        private short l2;
        private short sp;
        private short spare;

        public SNRInfo()
        {
        }

        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                this.l1 = reader.ReadInt16();
                this.l2 = reader.ReadInt16();
                this.sp = reader.ReadInt16();
                this.spare = reader.ReadInt16();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public short L1
        {
            get
            {
                return this.l1;
            }
        }

        public short L2
        {
            get
            {
                return this.l2;
            }
        }
    }

    public class SVInfo
    {
        /// <summary>
        /// Four shorts (8), two ints (8), two doubles (16), two floats (8) and the nested SNRInfo
        /// (8) make 48.
        /// </summary>
        public const int Size = 48;

        private short prn;
        private short svn;
        private short ss;
        private short spare;
        /// <summary>
        /// Exposed as ArcCount and ArcLength. These are 32-bit, unlike the 16-bit identifiers
        /// before them.
        /// </summary>
        private int arctot;
        private int arclen;
        private double mp1;
        private double mp2;
        private float azimuth;
        private float elevation;

        /// <summary>
        /// Created once in the constructor and refilled by each SetFrom, so SNR returns the same
        /// instance across decodes.
        /// </summary>
        private SNRInfo snr;

        public SVInfo()
        {
            this.snr = new SNRInfo();
        }

        /// <summary>
        /// Builds a new SVInfo on every call, unlike the reused nested blocks in FixInfo, and
        /// returns null when SetFrom reports false.
        /// </summary>
        public static SVInfo Create(OrderedBinaryReader reader)
        {
            SVInfo svi = new SVInfo();

            if (!svi.SetFrom(reader))
                return null;

            return svi;
        }

        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                prn = reader.ReadInt16();
                svn = reader.ReadInt16();
                ss = reader.ReadInt16();
                spare = reader.ReadInt16();
                arctot = reader.ReadInt32();
                arclen = reader.ReadInt32();
                mp1 = reader.ReadDouble();
                mp2 = reader.ReadDouble();
                azimuth = reader.ReadSingle();
                elevation = reader.ReadSingle();

                // The SNR block follows elevation directly. Its failure returns false, just as an
                // exception would.
                if (!snr.SetFrom(reader))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public short PRN
        {
            get
            {
                return this.prn;
            }
        }

        public short SVN
        {
            get
            {
                return this.svn;
            }
        }

        public short SS
        {
            get
            {
                return this.ss;
            }
        }

        public int ArcCount
        {
            get
            {
                return this.arctot;
            }
        }

        public int ArcLength
        {
            get
            {
                return this.arclen;
            }
        }

        public double L1MultipathRMS
        {
            get
            {
                return this.mp1;
            }
        }

        public double L2MultipathRMS
        {
            get
            {
                return this.mp2;
            }
        }

        public float Azimth
        {
            get
            {
                return this.azimuth;
            }
        }

        public float Elevation
        {
            get
            {
                return this.elevation;
            }
        }

        public SNRInfo SNR
        {
            get
            {
                return this.snr;
            }
        }
    }

    public class RefStationInfo
    {
        /// <summary>
        /// A short, four single bytes, a short and two floats: 2 + 4 + 2 + 8 = 16, matching the
        /// reads in SetFrom.
        /// </summary>
        public const int Size = 16;

        private short stnid;
        private byte nsvt01;
        private byte stream;
        private byte nsvt15;
        private byte strndx;
        private short stnrng;
        private float t01age;
        private float t15age;

        public RefStationInfo()
        {
        }

        /// <summary>
        /// Same null-on-failure pattern as SVInfo.Create, with a new object on every call.
        /// </summary>
        public static RefStationInfo Create(OrderedBinaryReader reader)
        {
            RefStationInfo rsi = new RefStationInfo();

            if (!rsi.SetFrom(reader))
                return null;

            return rsi;
        }

        public bool SetFrom(OrderedBinaryReader reader)
        {
            try
            {
                stnid = reader.ReadInt16();
                // The four single-byte fields sit between the two shorts, so dropping or
                // reordering any of them shifts stnrng and both ages.
                nsvt01 = reader.ReadByte();
                stream = reader.ReadByte();
                nsvt15 = reader.ReadByte();
                strndx = reader.ReadByte();
                stnrng = reader.ReadInt16();
                t01age = reader.ReadSingle();
                t15age = reader.ReadSingle();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public short StnID
        {
            get
            {
                return this.stnid;
            }
        }

        public byte NmrSV_T01
        {
            get
            {
                return this.nsvt01;
            }
        }

        public byte StreamID
        {
            get
            {
                return this.stream;
            }
        }

        public byte NmrSV_T15
        {
            get
            {
                return this.nsvt15;
            }
        }

        public byte StreamIndex
        {
            get
            {
                return this.strndx;
            }
        }

        public short StnRange
        {
            get
            {
                return this.stnrng;
            }
        }

        public float T01Age
        {
            get
            {
                return this.t01age;
            }
        }

        public float T15Age
        {
            get
            {
                return this.t15age;
            }
        }
    }
}
