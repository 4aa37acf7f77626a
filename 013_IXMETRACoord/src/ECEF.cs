using System;
using System.Linq;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.Coord
{
    /// <summary>
    /// Earth-centred, earth-fixed Cartesian position in metres. Equality uses a 0.1 mm tolerance,
    /// not exact match.
    /// </summary>
    public class ECEF : IRegularClass<ECEF>, ICloneable, IFlattenable
    {
        #region members - data

        /// <summary>
        /// prefer the use of Get/Set with double
        /// </summary>
        public double X;

        /// <summary>
        /// prefer the use of Get/Set with double
        /// </summary>
        public double Y;

        /// <summary>
        /// prefer the use of Get/Set with double
        /// </summary>
        public double Z;

        #endregion

        //////

        #region Constructor

        public ECEF()
        {
            X = 0.0;
            Y = 0.0;
            Z = 0.0;
        }

        /// <summary>
        /// A null argument throws here, because its fields are read directly.
        /// </summary>
        public ECEF(ECEF e)
        {
            X = e.X;
            Y = e.Y;
            Z = e.Z;
        }

        public ECEF(double x, double y, double z)
        {
            Set(x, y, z);
        }

        #endregion

        #region IRegularClass

        /// <summary>
        /// Creates a new ECEF in its default state (all values zero)
        /// </summary>
        /// <returns>a new default ECEF</returns>
        public ECEF CreateDefault() { return new ECEF(); }

        /// <summary>
        /// Puts this ECEF into its default state (all values zero)
        /// </summary>
        public void SetToDefault() { Reset(); }

        /// <summary>
        /// Copies the values of the given ECEF into this one
        /// </summary>
        public void Copy(ECEF ecef) { Set(ecef.X, ecef.Y, ecef.Z); }

        /// <summary>
        /// Makes a physical copy of this ECEF
        /// </summary>
        /// <returns>a new clone of the ECEF</returns>
        public ECEF Clone() { return new ECEF(X, Y, Z); }
        object ICloneable.Clone() { return this.Clone(); }

        #endregion

        #region ICanEncodeDecode
        
        /// <summary>
        /// Get the number of bytes needed to encode this object wholly, in raw binary format, with no wasted overhead. 
        /// </summary>
        public int BytesRequired { get { return 24; } }

        /// <summary>
        /// Assigns values to the object from the supplied byte stream. Any excess data in the bytes will be ignored.
        /// </summary>
        /// <param name="bytes">raw byte stream that should be used to set the object</param>
        /// <returns>Returns true on success. Returns false if there were any insufficient bytes.</returns>
        public bool Decode(Bytes bytes)
        {
            // PC byte order must match Encode, or the values read back scrambled.
            Stream reader = new BytesReader(bytes);
            OrderedBinaryReader obr = new OrderedBinaryReader(reader, ByteOrder.PC);
            return ReadFrom(obr);
        }

        /// <summary>
        /// Encode exactly fits all the object's datamembers, with minimum waste, in PC byte order.
        /// </summary>
        /// <returns>An encoded byte array. It contains all the public members of the object.</returns>
        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            Stream writer = new BytesWriter(bytes);
            OrderedBinaryWriter obw = new OrderedBinaryWriter(writer, ByteOrder.PC);
            WriteTo(obw);
            return bytes;
        }

        #endregion

        #region IFlattenable

        /// <summary>
        /// Sets the values of the object to the values of the stream of bytes held by the reader.
        /// 1. the function will not necessarily end at the end of the stream, but at the end of the object
        /// (the byte reader may then be used in future reads)
        /// 2. Any exception raised while reading is caught and reported as failure.
        /// 3. The function does not decode any type information - the receiving program must always know
        /// exactly what object to expect.
        /// </summary>
        /// <param name="reader">A BinaryReader ready to read the next object's part from the Stream</param>
        /// <returns>On success, returns true. On failure returns false</returns>
        public bool ReadFrom(BinaryReader reader)
        {
            // The reader can fail partway through, leaving X or Y already overwritten when false
            // is returned.
            try
            {
                X = reader.ReadDouble();
                Y = reader.ReadDouble();
                Z = reader.ReadDouble();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes this object's datamembers to the BinaryWriter stream. If an IO error occurs a system exception will be thrown.
        /// 1. the function will not necessarily end at the end of the stream, but at the end of the object
        /// (the byte writer may then be used in future writes)
        /// 2. The function does not encode any type information - the receiving program must always know
        /// exactly what object to expect.
        /// </summary>
        /// <param name="writer">a BinaryWriter ready to write this object to the stream held by the BinaryWriter</param>
        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Z);
        }

        #endregion

        #region fundamentals

        // comparitors use a special function so that numbers within a certain range are automatically equal

        public static bool operator ==(ECEF e1, ECEF e2) { return IsTheSameAs(e1, e2); }
        /// <summary>
        /// Both == and != go through the tolerant comparison, so they stay consistent with each
        /// other.
        /// </summary>
        public static bool operator !=(ECEF e1, ECEF e2) { return !IsTheSameAs(e1, e2); }

        public static ECEF.Delta operator -(ECEF one, ECEF two) { return new ECEF.Delta(one.X - two.X, one.Y - two.Y, one.Z - two.Z); }
        public static ECEF operator +(ECEF e, ECEF.Delta d) { return new ECEF(e.X + d.dX, e.Y + d.dY, e.Z + d.dZ); }
        public static ECEF operator -(ECEF e, ECEF.Delta d) { return new ECEF(e.X - d.dX, e.Y - d.dY, e.Z - d.dZ); }
        
        /// <summary>
        /// Equals uses the tolerant comparison, while GetHashCode hashes exact values. Two ECEFs
        /// that are equal here can therefore hash differently, so take care before using them as
        /// dictionary keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj)) return true; // also catches obj null
            if (object.ReferenceEquals(this, null) || object.ReferenceEquals(obj, null)) return false; // type mismatch / this null
            if (typeof(ECEF) != obj.GetType()) return false; // type mismatch / obj wrong type
            ECEF e = obj as ECEF; // already known not to be null
            return IsTheSameAs(this, e); // both are comparable
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        public static bool IsTheSameAs(ECEF e1, ECEF e2)
        {
            // reference comparisons
            if (object.ReferenceEquals(e1, e2)) return true; // both same  object or both null
            // Each axis is compared within 0.0001 m. For example, X values of 1000.00004 and
            // 1000.00001 compare equal.
            if (object.ReferenceEquals(e1, null) || object.ReferenceEquals(e2, null)) return false;//only 1 is null

            // This has been modified to 0.1 mm. Different from Offset because the values are so huge.
            if (Number.Compare(e1.X, e2.X, 0.0001) != 0) return false;
            if (Number.Compare(e1.Y, e2.Y, 0.0001) != 0) return false;
            if (Number.Compare(e1.Z, e2.Z, 0.0001) != 0) return false;

            return true;
        }

        #endregion

        #region Utility

        public void Reset() { Set(0.0, 0.0, 0.0); }
        public void Set(double x, double y, double z) { X = x; Y = y; Z = z; }
        #endregion

        ////


        /// <summary>
        /// Should represent a vector - a change in position between positions. May be inregarded as a non-geo latitude longitude
        /// or height. i.e. may represent a traverse, a covariance, a position shift
        /// </summary>
        public class Delta
        {
            ////// members

            public double dX;
            public double dY;
            public double dZ;

            //////

            #region Constructor

            public Delta()
            {
                Set(0.0, 0.0, 0.0);
            }

            public Delta(double _dX, double _dY, double _dZ)
            {
                Set(_dX, _dY, _dZ);
            }

            public Delta(ECEF.Delta d)
            {
                Set(d.dX, d.dY, d.dZ);
            }

            #endregion

            public static ECEF.Delta operator -(ECEF.Delta d) { return new Delta(-d.dX, -d.dY, -d.dZ); }
            public static ECEF.Delta operator +(ECEF.Delta one, ECEF.Delta two) { return new Delta(one.dX + two.dX, one.dY + two.dY, one.dZ + two.dZ); }
            public static ECEF.Delta operator -(ECEF.Delta one, ECEF.Delta two) { return new Delta(one.dX - two.dX, one.dY - two.dY, one.dZ - two.dZ); }
            public static ECEF.Delta operator *(ECEF.Delta d, double factor) { return new Delta(factor * d.dX, factor * d.dY, factor * d.dZ); }
            public static ECEF.Delta operator /(ECEF.Delta d, double factor) { return new Delta(d.dX / factor, d.dY / factor, d.dZ / factor); }
            /// <summary>
            /// Delegates to the d*factor operator, so scaling is commutative.
            /// </summary>
            public static ECEF.Delta operator *(double factor, ECEF.Delta delta) { return new Delta(delta * factor); }

            /// <summary>
            /// Sets the values all in this delta to 0.0
            /// </summary>
            public void Reset() { Set(0.0, 0.0, 0.0); }

            public ECEF.Delta Clone() { return new Delta(dX, dY, dZ); }

            public void Set(double _dX, double _dY, double _dZ) { dX = _dX; dY = _dY; dZ = _dZ; }

            public double Dot(ECEF.Delta delta) { return dX * delta.dX + dY * delta.dY + dZ * delta.dZ; }

            public void Times(double factor) { dX *= factor; dY *= factor; dZ *= factor; }

            public void Add(ECEF.Delta delta) { dX += delta.dX; dY += delta.dY; dZ += delta.dZ; }

            public double Magnitude() { return Number.Root(dX * dX + dY * dY + dZ * dZ); }

            public bool Normalise() { double m; return Normalise(out m); }

            /// <summary>
            /// A zero vector is left unchanged and false is returned, which avoids a divide by
            /// zero. Otherwise the vector is scaled to length 1.
            /// </summary>
            public bool Normalise(out double magnitude)
            {
                magnitude = Magnitude();
                if (magnitude == 0.0) return false;

                dX /= magnitude;
                dY /= magnitude;
                dZ /= magnitude;
                return true;
            }
        }


    }
}
