/*
 * Decodes a position covariance message into time fields, mode and error bytes, and ten float
 * terms: the four diagonal and six off-diagonal terms over x, y, z and clock bias b. After each
 * read, SetFrom checks the value against a fixed sentinel. It always reads every field, and if any
 * check fails or a read throws, it zeroes everything and returns false. The properties expose the
 * results, scaling tow and extracting one bit of mode.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    public class PosCovCartesian : Lorlerix.API.GPSPositionInfo, INovatelInfo
    {
        public static string Type = "PosCovCartesian";
        public static int Ident = 5905;
        /// <summary>
        /// ToW multiplies the raw tow by this factor, so 345600500 gives 345600.5.
        /// </summary>
        public const double TowScaleFactor = 0.001;

        uint tow;
        ushort wnc;
        byte mode;
        byte error;

        /// <summary>
        /// Only these ten floats are kept, since the matrix is symmetric; for example, XY also
        /// serves as YX.
        /// </summary>
        TypeHolder<float> cov_xx;
        TypeHolder<float> cov_yy;
        TypeHolder<float> cov_zz;

        TypeHolder<float> cov_bb;

        TypeHolder<float> cov_xy;
        TypeHolder<float> cov_xz;
        TypeHolder<float> cov_xb;

        TypeHolder<float> cov_yz;
        TypeHolder<float> cov_yb;

        TypeHolder<float> cov_zb;

        public PosCovCartesian()
            : base(PosCovCartesian.Type)
        {
            this.Zero();
        }

        public void Zero()
        {
            this.tow = 0;
            this.wnc = 0;
            this.mode = 0;
            this.error = 0;
            cov_xx = (TypeHolder<float>)0.0f;
            cov_yy = (TypeHolder<float>)0.0f;
            cov_zz = (TypeHolder<float>)0.0f;
            cov_bb = (TypeHolder<float>)0.0f;
            cov_xy = (TypeHolder<float>)0.0f;
            cov_xz = (TypeHolder<float>)0.0f;
            cov_xb = (TypeHolder<float>)0.0f;
            cov_yz = (TypeHolder<float>)0.0f;
            cov_yb = (TypeHolder<float>)0.0f;
            cov_zb = (TypeHolder<float>)0.0f;
        }

        public virtual bool SetFrom(Message message)
        {
            this.Zero();
            if (message.IsQuery)
                return false;
            if (message.GetType() != PosCovCartesian.Type)
                return false;
            bool flag = true;
            // Taken outside the try block. If Data is null, Reader is null, so the first read
            // throws NullReferenceException inside the try and the call returns false.
            OrderedBinaryReader orderedBinaryReader = message.Reader;
            this.When = message.When;
            try
            {
                this.tow = orderedBinaryReader.ReadULong();
                // Casting to int makes this match only uint.MaxValue, 4294967295.
                if ((int)this.tow == -1)
                    flag = false;
                this.wnc = orderedBinaryReader.ReadUShort();
                // 65535 in wnc marks the message invalid; mode and error have no such check.
                if ((int)this.wnc == (int)ushort.MaxValue)
                    flag = false;
                this.mode = orderedBinaryReader.ReadByte();
                this.error = orderedBinaryReader.ReadByte();
                this.cov_xx = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                // An exact equality test, so only -20000000000 matches; a value such as
                // -19999000000 passes.
                if ((float)this.cov_xx == -20000000000.0)
                    flag = false;
                this.cov_yy = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                if ((float)this.cov_yy == -20000000000.0)
                    flag = false;
                this.cov_zz = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                if ((float)this.cov_zz == -20000000000.0)
                    flag = false;
                this.cov_bb = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                if ((float)this.cov_bb == -20000000000.0)
                    flag = false;
                this.cov_xy = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                if ((float)this.cov_xy == -20000000000.0)
                    flag = false;
                this.cov_xz = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                if ((float)this.cov_xz == -20000000000.0)
                    flag = false;
                this.cov_xb = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                if ((float)this.cov_xb == -20000000000.0)
                    flag = false;
                this.cov_yz = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                if ((float)this.cov_yz == -20000000000.0)
                    flag = false;
                this.cov_yb = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                if ((float)this.cov_yb == -20000000000.0)
                    flag = false;
                this.cov_zb = (TypeHolder<float>)orderedBinaryReader.ReadSingle();
                if ((float)this.cov_zb == -20000000000.0)
                    flag = false;
            }
            catch (Exception)
            {
                flag = false;
            }
            // A single sentinel anywhere zeroes every field, though When keeps message.When,
            // because it was set before the try block.
            if (!flag)
                this.Zero();
            return flag;
        }

        /// <summary>
        /// The Time of Week as transmitted
        /// </summary>
        public double ToW { get { return (TowScaleFactor * tow); } }
        /// <summary>
        /// The Week Number as transmitted
        /// </summary>
        public ushort WNc { get { return wnc; } }

        /// <summary>
        /// The Solution Type
        /// </summary>
        public PVTSolutionType SolutionType { get { return (PVTSolutionType)((mode & 0x80) >> 7); } }

        /// <summary>
        /// The Error indicator
        /// </summary>
        public PVTError Error { get { return (PVTError)error; } }
        /// <summary>
        /// The XX component of the position covariance
        /// </summary>
        public TypeHolder<float> XX { get { return cov_xx; } }
        /// <summary>
        /// The YY component of the position covariance
        /// </summary>
        public TypeHolder<float> YY { get { return cov_yy; } }
        /// <summary>
        /// The ZZ component of the position covariance
        /// </summary>
        public TypeHolder<float> ZZ { get { return cov_zz; } }
        /// <summary>
        /// The receiver clock bias component of the covariance
        /// </summary>
        public TypeHolder<float> BB { get { return cov_bb; } }
        /// <summary>
        /// The XY component of the position covariance
        /// </summary>
        public TypeHolder<float> XY { get { return cov_xy; } }
        /// <summary>
        /// The XZ component of the position covariance
        /// </summary>
        public TypeHolder<float> XZ { get { return cov_xz; } }
        /// <summary>
        /// The XB component of the position covariance
        /// </summary>
        public TypeHolder<float> XB { get { return cov_xb; } }
        /// <summary>
        /// The YZ component of the position covariance
        /// </summary>
        public TypeHolder<float> YZ { get { return cov_yz; } }
        /// <summary>
        /// The YB component of the position covariance
        /// </summary>
        public TypeHolder<float> YB { get { return cov_yb; } }
        /// <summary>
        /// The ZB component of the position covariance
        /// </summary>
        public TypeHolder<float> ZB { get { return cov_zb; } }
    }
}
