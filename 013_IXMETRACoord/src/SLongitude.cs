/*
 * Defines SLongitude, a value-type longitude wrapping an SAngle, with the same comparison
 * operators, E/W text output, format-string handling, parsing, XML hooks and PC-byte-order binary
 * hooks as Longitude. It also defines Geog, a mutable point made of a Latitude, a Longitude and a
 * height. SLongitude is copied by assignment, so Clone and Copy just copy the struct. Geog keeps
 * its own Latitude and Longitude objects for its whole life: the property setters and Reset write
 * angles into them rather than replacing them, and equality compares all three parts within one
 * shared tolerance. The nested Delta holds a heading, a distance, a height change and an optional
 * reverse heading.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace IXMETRA.Coord
{

	//---------------------------------------------------------------------
	//  Class:  SLongitude                                                   
	//	Desc:	Millitary MGRS SLongitude class								
	//---------------------------------------------------------------------
	public struct SLongitude: IRegularClass<SLongitude>, IEquatable<SLongitude>, IComparable<SLongitude>,
        IFormattable, IXmlSerializable, IEditable, IFlattenable
	{
        //=====================================================================
        //Private Data
        //=====================================================================
        private SAngle angle;
        /// <summary>
        /// This is the shared default value. Being a struct, it is copied each time it is read, so
        /// Zero hands out copies.
        /// </summary>
        private static SLongitude zeroLong = new SLongitude();
        #region Constructors & Destructor
        /// <summary>
        /// Only 'E' or 'e' gives a positive value. The Degree is assigned to the SAngle field
        /// through a conversion.
        /// </summary>
        public SLongitude(int deg, double min, char ew)
        {	//filler, deg must be +, min 0-60
            bool pos = ((ew == 'E') || (ew == 'e'));
            angle = new Degree(pos, deg, min);
        }
        /// <summary>
        /// Same hemisphere rule, with whole degrees and minutes plus fractional seconds.
        /// </summary>
        public SLongitude(int deg, int min, double sec, char ew)
        {	//filler, deg must be +, min 0-60
            bool pos = ((ew == 'E') || (ew == 'e'));
            angle = new Degree(pos, deg, min, sec);
        }
        public SLongitude(SAngle a)
        {
            this.angle = a;
        }
        public SLongitude(SLongitude lon)
        {
            this.angle = lon.angle;
        }
        /// <summary>
        /// A factory taking signed decimal degrees.
        /// </summary>
        static public SLongitude FromDegrees(double degrees)
        {
            return new SLongitude(new SAngle(new Degree(degrees)));
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Returns a copy of the shared zero value.
        /// </summary>
        public SLongitude CreateDefault()
        { return SLongitude.Zero; }
        public void SetToDefault()
        {
            angle = SAngle.Zero;
        }
        public void Copy(SLongitude t)
        {
            angle = t.angle;
        }
        public SLongitude Clone()
        {
            // Returns a copy of this struct, made by new SLongitude(this) assigning the angle
            // field.
            return new SLongitude(this);
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion
        #region Operators

        #region Compare Operators

        public static bool operator ==(SLongitude one, SLongitude two)
        {
            // All six operators and the interface methods go through Compare with tolerance 0.
            return SLongitude.Compare(one, two) == 0;
        }
        public static bool operator !=(SLongitude one, SLongitude two)
        {
            return !(SLongitude.Compare(one, two) == 0);
        }

        public static bool operator <=(SLongitude one, SLongitude two)
        {
            return SLongitude.Compare(one, two) <= 0;
        }
        public static bool operator <(SLongitude one, SLongitude two)
        {
            return SLongitude.Compare(one, two) < 0;
        }
        public static bool operator >=(SLongitude one, SLongitude two)
        {
            return SLongitude.Compare(one, two) >= 0;
        }
        public static bool operator >(SLongitude one, SLongitude two)
        {
            return SLongitude.Compare(one, two) > 0;
        }

        public static int Compare(SLongitude one, SLongitude two)
        {
            return Compare(one, two, 0);
        }

        public static int Compare(SLongitude one, SLongitude two, double tol)
        {
            // The tolerance is handed to SAngle.Compare, and only the angles are compared.
            return SAngle.Compare(one.angle, two.angle, tol);
        }


        #endregion
        #region Arithmetic Operators

        public static SLongitude operator -(SLongitude one)
        {
            return new SLongitude(-one.angle);
        }
        public static SLongitude operator +(SLongitude one, SAngle two)
        {
            return new SLongitude(one.angle + two);
        }
        public static SLongitude operator -(SLongitude one, SAngle two)
        {
            return new SLongitude(one.angle - two);
        }
        public static SAngle operator -(SLongitude one, SLongitude two)
        {
            // Subtracting two longitudes gives an SAngle offset rather than another SLongitude.
            return new SAngle(one.angle - two.angle);
        }
        #endregion
        #endregion
        //=====================================================================
        //class functions
        //=====================================================================

        #region Public functions
        public double Sin
        {
            get
            {
                return angle.Sin;
            }
        }
        public double Cos
        {
            get
            {
                return angle.Cos;
            }
        }

        /// <summary>
        /// This property is exposed as Angle although the field is SAngle. The getter relies on a
        /// conversion from SAngle to Angle, and the setter builds a new SAngle from the given
        /// Angle.
        /// </summary>
        public Angle AsAngle
        {
            get
            {
                return angle;
            }
            set
            {
                angle = new SAngle(value);
            }
        }

        public Radian AsRadian
        {
            get
            {
                return angle.AsRadian;
            }
            set
            {
                // Writes through SAngle's own AsRadian setter on this struct's field.
                angle.AsRadian = value;
            }
        }

        public Degree AsDegree
        {
            get
            {
                return angle.AsDegree;
            }
            set
            {
                angle.AsDegree = value;
            }
        }
        #endregion

        //------------------------------------------------------	
        // Output Functions 
        public string Print()
        {
            // The default output is DMS with dp -1 and an E/W letter; ToString and WriteXml use
            // it.
            return Print(-1, PrintMode.DMS);
        }
        /// <summary>
        /// Normal, NOHEMISPHERE and V137_StyleNumbers equal DMS, so they all print the DMS form.
        /// </summary>
        public enum PrintMode { DMS, DM, D, Normal = DMS, NOHEMISPHERE = DMS, V137_StyleNumbers = DMS };

        public string Print(int dp, PrintMode mode)
        {
            string t;
            switch (mode)
            {
                case PrintMode.DM:
                    // The hemisphere letter comes from the sign that GetDM reports.
                    Degree.DM dm = angle.AsDegree.GetDM(dp);
                    string hemi = dm.IsPositive ? "E" : "W";
                    return String.Format("{0}° {1}' {2}", Number.IntPrint(dm.Degree, 3), Number.Print(dm.Minute, dp, 2), hemi);

                case PrintMode.D:
                    // Prints the magnitude of the decimal value and puts its sign in the letter,
                    // so -120.75 is printed from 120.75 followed by W.
                    double degrees = angle.AsDegree.Value;
                    bool isPos = degrees >= 0;
                    if (!isPos)
                        degrees = -degrees;
                    string hem = isPos ? "E" : "W";
                    return string.Format("{0}° {1}", Number.Print(degrees, dp, 3), hem);
                case PrintMode.DMS:
                default:
                    // DMS also serves any unknown mode, through default.
                    Degree.DMS dms = angle.AsDegree.GetDMS(dp);
                    string h = dms.IsPositive ? "E" : "W";
                    t = String.Format("{0}° {1}' {2}\" {3}", Number.IntPrint(dms.Degree, 3),
                        Number.IntPrint(dms.Minute, 2), Number.Print(dms.Second, dp, 2), h);
                    return t;
            }

        }
        public override string ToString()
        {
            return this.Print();
        }

        //IFormattable interface functions
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // formatProvider is ignored, and a null or empty format gives the default DMS form.
            if (String.IsNullOrEmpty(format))
                return ToString();
            PrintMode mode = PrintMode.DMS;
            // dp stays -1 whenever int.Parse fails below, because every catch is empty.
            int dp = -1;
            int len = format.Length;
            // A leading D, DM or DMS (any case) chooses the mode and the rest is read as decimal
            // places, so "dms1" gives DMS with dp 1 and "DM" gives DM with dp -1.
            if (Utility.ToUpper(format[0]) == 'D')
            {
                mode = PrintMode.D;
                if (len > 1)
                {
                    if (Utility.ToUpper(format[1]) == 'M')
                    {
                        mode = PrintMode.DM;
                        if (len > 2)
                        {
                            if (Utility.ToUpper(format[2]) == 'S')
                            {
                                mode = PrintMode.DMS;
                                if (len > 3)
                                {
                                    try
                                    { dp = int.Parse(format.Substring(3)); }
                                    catch (Exception)
                                    { }
                                }
                            }
                            else
                            {
                                try
                                { dp = int.Parse(format.Substring(2)); }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                    else
                    {
                        // A second character other than M keeps D mode and is fed to int.Parse, so
                        // "D2" gives dp 2 but "DX" keeps dp -1.
                        try
                        { dp = int.Parse(format.Substring(1)); }
                        catch (Exception)
                        { }
                    }
                }
            }
            else
            {
                // With no leading D the whole format must be an integer, so "4" prints DMS with dp
                // 4.
                try
                { dp = int.Parse(format); }
                catch (Exception)
                { }
            }
            return Print(dp, mode);
        }
        //------------------------------------------------------	

        // Read Input functions 
        //		Parse Input text to return an SLongitude
        public static bool TryParse(string text, out SLongitude result)
        {
            // degree and Va are overwritten by every GetValue call, so the first two numbers are
            // kept in sDegree and sMinute before the next read, and each value is rebuilt as
            // degree + Va.
            int degree = 0;
            double Va = 0;
            bool isSciNot = false;
            int sDegree = 0;
            int sMinute = 0;
            double seconds = 0;

            bool isPos = true;	// unspecified so default to + 
            bool gotSign = false;
            // ewRequired marks the point after which no further numeric field is read and only a
            // hemisphere letter may follow.
            bool ewRequired = false;

            StringParser stext = new StringParser(text);
            // result stays zero until a path succeeds, so every false return hands back the zero
            // longitude.
            result = new SLongitude();

            // Reads an optional leading + or -; gotSign then keeps a trailing E/W from being
            // consumed.
            if (!stext.GetSign(ref isPos, ref gotSign, '+', '-'))	// Skip optional sign 
                return false;
            stext.SkipWhiteSpace(); 					// Skip optional white space 

            // Look for first integer value 
            if (!stext.GetValue(ref degree, ref Va, ref isSciNot))
                return false;
            // Scientific notation is only accepted as a single decimal-degree value.
            if (isSciNot)
                ewRequired = true;

            // Expect the Degree symbol.  If there's something else
            // besides whitespace between the first number and the
            // Degree symbol, then expect an EW character. 
            stext.SkipCharacter("°");
            // End of text or a non-digit after the optional degree sign means decimal degrees,
            // while a digit means minutes follow.
            if (stext.IsEOF || !stext.IsPeekDigit)
            {
                ewRequired = true;
            }

            if (ewRequired)
            {
                // No further numbers to parse (or if there are more, they
                // should be treated as a decimal fraction of degrees). 
                // Hence, there must be an EW char.
                if (!gotSign)
                {
                    // E or W is looked for only if no +/- was read. With a sign already read, a
                    // trailing letter remains and the end-of-text test rejects the text.
                    if (stext.IsGetValid())
                        stext.GetSign(ref isPos, ref gotSign, 'E', 'W');
                }

                stext.SkipWhiteSpace();	        		// Skip optional white space 

                if (!stext.IsEOF)
                    return false;

                // Example: degree 120 and Va 0.75 followed by W give -120.75, which is stored
                // through SAngle.FromDegrees.
                double tdeg = (double)degree + Va;
                if (gotSign && !isPos)
                    tdeg = -tdeg;

                // Success!
                result.angle = SAngle.FromDegrees(tdeg);
                return true;
            }


            // There are more numbers to parse.  They could be      ddd mm.mmmm EW
            // or ddd mm ss.ssss EW.  
            sDegree = degree;

            // Skip optional white space 
            stext.SkipWhiteSpace();

            // Look for second integer value 
            if (!stext.GetValue(ref degree, ref Va, ref isSciNot))
                return false;
            // Scientific notation in the minutes field ends parsing at minutes.
            if (isSciNot)
                ewRequired = true;

            // Expect the Minute symbol.  If there's something else
            // besides whitespace between the first number and the
            // symbol, then expect the optional E/W indicator. 
            stext.SkipCharacter("'");
            // A digit after the optional minute mark means a seconds field follows.
            if (stext.IsEOF || !stext.IsPeekDigit)
            {
                ewRequired = true;
            }

            if (ewRequired)
            {
                // No further numbers to parse (or if there are more, they
                // should be treated as a decimal fraction of minutes). 
                // Hence, there must be an EW char.
                if (!gotSign)
                {
                    if (stext.IsGetValid())
                        stext.GetSign(ref isPos, ref gotSign, 'E', 'W');
                }

                stext.SkipWhiteSpace();	        		// Skip optional white space 

                // Trailing text after the letter and whitespace rejects the string.
                if (!stext.IsEOF)
                    return false;

                double dtmp = (double)degree + Va;

                // Minutes keep their fraction here, so 45 30.5' E gives Degree(true, 45, 30.5).
                result.angle = new Degree(isPos, sDegree, dtmp);
                return true;
            }


            // There are more numbers to parse.  They could be 
            // ddd mm ss.ssss EW.
            sMinute = degree;

            // Skip optional white space, e.g. 12 22' 5.8" E 
            stext.SkipWhiteSpace();

            // Look for third integer value 
            if (!stext.GetValue(ref degree, ref Va, ref isSciNot))
                return false;

            // If we haven't read a sign indicator then expect to see
            // either a " symbol or an E/W as the next characters.
            // If the next character isn't either of those, then move
            // past it since it's an unexpected symbol.
            if (!gotSign)
            {
                // With no sign yet, an optional second mark is skipped before a trailing E/W is
                // read, as in 12 22' 5.8" E.
                if (stext.IsGetValid())
                {
                    stext.SkipCharacter("\"");
                    stext.GetSign(ref isPos, ref gotSign, 'E', 'W');
                }
            }

            stext.SkipWhiteSpace();	        		// Skip optional white space 

            // Any text left after the hemisphere letter and whitespace makes the parse fail.
            if (!stext.IsEOF)
                return false;

            // Seconds keep their fraction, while sMinute kept only the integer part of the second
            // number, so 12 22 5.8 E gives Degree(true, 12, 22, 5.8).
            seconds = (double)degree + Va;

            result.angle = new Degree(isPos, sDegree, sMinute, seconds);
            return true;
        }

        public static SLongitude Parse(string text)
        {
            SLongitude result;
            // The TryParse result is ignored, so text that does not parse yields the zero value
            // instead of an exception.
            TryParse(text, out result);
            return result;
        }

        #region IEditable members
        /// <summary>
        /// Returns the static zero value by copy.
        /// </summary>
        public static SLongitude Zero { get { return zeroLong; } }

        public string Format(string format)
        {
            return this.ToString(format, null);
        }
        /// <summary>
        /// The format argument is ignored. On success the parsed angle is stored in this struct and
        /// this is returned boxed as an object. On failure null is returned and the value is
        /// unchanged.
        /// </summary>
        public object Parse(string format, string text)
        {
            SLongitude lon;
            if (!TryParse(text, out lon))
                return null;
            angle = lon.angle;
            return this;
        }
        #endregion

        #region IXmlSerializable members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
            // Throws FormatException when the element text does not parse, rather than keeping
            // zero.
            string s = reader.ReadElementContentAsString();
            SLongitude lon;
            if (!TryParse(s, out lon))
                throw new FormatException("Unable to decode Longitude");
            angle = lon.angle;
        }
        public void WriteXml(XmlWriter writer)
        {
            // Writes the default DMS text that ReadXml passes back to TryParse.
            writer.WriteValue(this.Print());
        }
        #endregion
        #region Flattenable members
        public int BytesRequired
        {
            get
            {
                return angle.BytesRequired;
            }
        }
        /// <summary>
        /// Decode and Encode both use PC byte order, and the bytes are just the angle's own
        /// encoding.
        /// </summary>
        public bool Decode(IXMETRA.IO.Bytes bytes)
        {
            System.IO.Stream stream = new IXMETRA.IO.BytesReader(bytes);
            IXMETRA.IO.OrderedBinaryReader binaryReader = new IXMETRA.IO.OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(binaryReader);
        }
        public IXMETRA.IO.Bytes Encode()
        {
            IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
            // Capacity is reserved from BytesRequired before writing.
            bytes.Capacity = this.BytesRequired;
            System.IO.Stream stream = new IXMETRA.IO.BytesWriter(bytes);
            IXMETRA.IO.OrderedBinaryWriter binaryWriter = new IXMETRA.IO.OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(binaryWriter);
            return bytes;
        }

        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            return angle.ReadFrom(reader);
        }
        public void WriteTo(System.IO.BinaryWriter writer)
        {
            angle.WriteTo(writer);
        }
        #endregion

        #region IEquatable<SLongitude> Members

        public override bool Equals(object obj)
        {
            // Any object that is not an SLongitude, including null, fails the type test and
            // compares unequal.
            if (!(obj is SLongitude))
                return false;

            SLongitude longitude = (SLongitude)obj;
            if (ReferenceEquals(null, longitude))
                return false;

            return (SLongitude.Compare(this, longitude) == 0);
        }

        public override int GetHashCode()
        {
            // The hash comes from the angle only, as Equals compares only the angle.
            return angle.GetHashCode();
        }

        bool IEquatable<SLongitude>.Equals(SLongitude other)
        {
            return SLongitude.Compare(this, other) == 0;
        }

        #endregion

        #region IComparable<SLongitude> Members

        /// <summary>
        /// This is an explicit implementation, so it is reachable only through
        /// IComparable&lt;SLongitude&gt;.
        /// </summary>
        int IComparable<SLongitude>.CompareTo(SLongitude other)
        {
            return SLongitude.Compare(this, other);
        }

        #endregion
    }

	//---------------------------------------------------------------------
	//  Class:  Coord.Geog
	//	Desc:	Geographic latitude and longitude class	
    //          An ellipsoid model is not used                          
	//---------------------------------------------------------------------
	public class Geog: IRegularClass<Geog>
    {
		//Private Data
		private Latitude latitude;
		private Longitude longitude;
		/// <summary>
		/// Height is a plain number, compared with the same tolerance as the angles in IsTheSameAs
		/// and written first in the binary form.
		/// </summary>
		private double height;

		#region Constructors & Destructor			

		/// <summary>
		/// Creates the point's own zero Latitude and Longitude objects, which the instance then
		/// keeps; setters and Reset only write angles into them.
		/// </summary>
		public Geog()
		{
            latitude = new Latitude();
            longitude = new Longitude();
            height = 0;
		}

		/// <summary>
		/// Stores the results of Clone rather than the caller's objects.
		/// </summary>
		public Geog(Latitude _latitude, Longitude _longitude, double _height)
		{
			latitude = _latitude.Clone();
			longitude = _longitude.Clone();
			height = _height;
		}
		#endregion
		//=====================================================================
		//Properties
		//=====================================================================
		#region Properties
		public Latitude Latitude
		{
			get{return latitude;}
			set{latitude.AsAngle = value.AsAngle;}
		}
		public Longitude Longitude
		{
			// The getter returns the internal Longitude object, so mutating the result changes
			// this Geog.
			get{return longitude;}
			// The setter copies the angle into the existing object instead of replacing it, so
			// references taken earlier from the getter stay attached to this Geog.
			set{longitude.AsAngle = value.AsAngle;}
		}
		public double Height
		{
			get{return height;}
			set{height = value;}
		}
		//Aliases, Lat/Long props not useful for serialization
		[XmlIgnore]
		public Angle Phi
		{
			// Phi and Lambda are angle aliases excluded from XML serialization. They go through
			// AsAngle, so the setters leave the same latitude and longitude objects in place.
			get { return latitude.AsAngle; }
			set { this.latitude.AsAngle = value; }
		}
		[XmlIgnore]
		public Angle Lambda
		{
			get { return longitude.AsAngle; }
			set { longitude.AsAngle = value; }
		}
		#endregion

		//=====================================================================
		//Delta class to support Geog addition 
		//=====================================================================
		public class Delta
		{	
			/// <summary>
			/// Delta describes a move from a point: a heading, a distance and a change of height,
			/// plus an optional reverse heading tracked by hasReverse.
			/// </summary>
			public Angle Heading;
			public double Distance;
			public double DHeight;	// delta height
			private bool hasReverse;
			private Angle reverse;
		
			public Delta()
			{
				// Resetting through Set leaves zero heading, distance and height change, and no
				// reverse heading.
				Reset();
			}
			public Delta(Angle heading, double distance)
			{
				Set(heading, distance, 0);
			}
			public Delta(Angle heading, double distance, double dHeight)
			{
				Set(heading, distance, dHeight);
			}

			public void Reset()
			{
				Set(Angle.Zero, 0, 0);
			}

			public void Set(Angle heading, double distance)
			{
				Set(heading, distance, 0);
			}

			public void Set (Angle _heading, double _distance, double _dHeight)
			{
				Heading = new Angle(_heading);
				Distance = _distance;
				DHeight = _dHeight;
                // Every Set clears the reverse heading, so a reverse set before a new Set does not
                // survive it.
                ClearReverse();
            }

            public void SetReverse(Angle _reverse)
			{
				hasReverse = true;
				reverse = new Angle(_reverse);
			}

			public void ClearReverse()
			{
				hasReverse = false;
				reverse = Angle.Zero;
			}

			public bool HasReverse
			{
				get
				{
					return hasReverse;
				}
			}

			public Angle Reverse
			{
				get
				{
					// Without a stored reverse, Angle.Zero is returned, so callers test HasReverse
					// to tell a zero reverse from an unset one.
					if (!hasReverse)
						return Angle.Zero;
					return reverse;
				}
				set
				{
					SetReverse(value);
				}
			}
		}

		//=====================================================================
		//Operators
		//=====================================================================
		public static bool operator == (Geog g1, Geog g2)
		{
			// Two nulls are equal and one null is not; otherwise the tolerant IsTheSameAs decides.
			if (ReferenceEquals(g1, null))
				return ReferenceEquals(g2, null);
			if (ReferenceEquals(g2, null))
				return false;
			return g1.IsTheSameAs(g2);
		}

		public static bool operator != (Geog g1, Geog g2)
		{
			return !(g1 == g2);
		}

		public override bool Equals(object obj)
		{
			Geog g = obj as Geog;
			if (ReferenceEquals(g, null))
				return false;
			return this.IsTheSameAs(g);
		}

		public override int GetHashCode()
		{
			// Combines the hashes of the three parts with XOR.
			return this.Latitude.GetHashCode() ^ this.Longitude.GetHashCode() ^ this.Height.GetHashCode();
		}

		public bool IsTheSameAs(Geog g)
		{
			// The default tolerance of 1e-8 is applied as it stands to latitude, longitude and
			// height alike.
			return IsTheSameAs(g, 0.00000001);
		}

		public bool IsTheSameAs(Geog g, double tol)
		{
			if (ReferenceEquals(this, g))
				return true;
			if (ReferenceEquals(this, null) || ReferenceEquals(g, null))
				return false;
			// Parts are compared within tol in the order latitude, longitude, height, stopping at
			// the first mismatch.
			if (Latitude.Compare(this.Latitude, g.Latitude, tol) != 0)
				return false;
			if (Longitude.Compare(this.Longitude, g.Longitude, tol) != 0)
				return false;
			if (Number.Compare(this.Height, g.Height, tol) != 0)
				return false;
			return true;
		}
		/// <summary>
		/// Reset to A.Meridian
		/// </summary>
		public void Reset()
		{
			// Writes zero into the existing latitude and longitude objects rather than replacing
			// them.
			this.latitude.AsAngle = Angle.Zero;
			this.longitude.AsAngle = Angle.Zero;
			this.Height = 0;
		}
        #region Extra functions
		/// <summary>
		/// Return Approx Dist between points in KM
		/// </summary>
		public double ApproxKM(Geog geog)
		{ 
			// could use SphLaw.Dist but I'm too lazy to make the polars
			// let's do the dot product ourselves
			Grid.Polar p1 = new Grid.Polar(Phi, Lambda, 1);
			// Both points are built with radius 1 and turned into Grid.Delta vectors whose dot
			// product is taken; height is not used.
			Grid.Polar p2 = new Grid.Polar(geog.Phi, geog.Lambda, 1);

			Grid.Delta v1 = new Grid.Delta(p1);
			Grid.Delta v2 = new Grid.Delta(p2);
			double dot = v1.Dot(v2);
			// Rounding can push the dot product slightly past ±1, outside the range ArcCos
			// accepts, so it is clamped.
			if (dot > 1) dot = 1;
			if (dot < -1) dot = -1;
			// The angle in radians is scaled by 6500 to give kilometres, so a dot product of 0
			// gives π/2 ≈ 1.5708 rad, about 10,210 km.
			return SAngle.ArcCos(dot).AsRadian.Value * 6500;
		}


        #endregion
		#region Flattenable Members

		public int BytesRequired
		{
			get
			{
				// Adds 8 bytes for the height double to the latitude and longitude sizes, matching
				// what WriteTo emits.
				return 8 + Latitude.BytesRequired + Longitude.BytesRequired;
			}
		}
		public bool Decode(IXMETRA.IO.Bytes bytes)
		{
            System.IO.Stream stream = new IXMETRA.IO.BytesReader(bytes);
            IXMETRA.IO.OrderedBinaryReader binaryReader = new IXMETRA.IO.OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(binaryReader);
		}
		public IXMETRA.IO.Bytes Encode()
		{
            IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
            bytes.Capacity = this.BytesRequired;
            System.IO.Stream stream = new IXMETRA.IO.BytesWriter(bytes);
            IXMETRA.IO.OrderedBinaryWriter binaryWriter = new IXMETRA.IO.OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(binaryWriter);
            return bytes;
		}

		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			// A short stream makes ReadDouble throw, which is turned into false. Fields are read
			// in the order WriteTo writes them (height, latitude, longitude), and earlier fields
			// keep their new values if a later read fails.
			try
			{
				Height = reader.ReadDouble();
			}
			catch(Exception)
			{
				return false;
			}
			if (!Latitude.ReadFrom(reader))
				return false;
			if (!Longitude.ReadFrom(reader))
				return false;
			
			return true;
		}
		public void WriteTo(System.IO.BinaryWriter writer)
		{
			// Height goes first, and ReadFrom must read in this same order.
			writer.Write(Height);
			Latitude.WriteTo(writer);
			Longitude.WriteTo(writer);
		}
		#endregion
		#region ICloneable Members

		public Geog CreateDefault()
		{ return new Geog(); }
		public void SetToDefault()
		{
			// Same as Reset: zero angles and height, with the existing objects kept.
			Reset();
		}

		public void Copy(Geog t)
		{
			// The setters copy only the angles from these clones into this Geog's own objects.
			Latitude = t.Latitude.Clone();
			Longitude = t.Longitude.Clone();
			Height = t.Height;
		}

		public Geog Clone()
		{
			// The constructor clones its arguments again.
			return new Geog(Latitude.Clone(), Longitude.Clone(), Height);
		}
		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion
	}
}
