using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace IXMETRA.Coord
{
    //---------------------------------------------------------------------
    //  Class:  Latitude                                                   
    //	Desc:	Millitary MGRS latitude class								
    //---------------------------------------------------------------------
    public class Latitude: IRegularClass<Latitude>, IEquatable<Latitude>, IComparable<Latitude>,
        IFormattable, IXmlSerializable, IEditable, IFlattenable
    {
        //=====================================================================
        //Private Data
        //=====================================================================
        private Angle angle;
        //=====================================================================
        //Constructors & Destructor
        //=====================================================================
        #region Constructors & Destructor
        public Latitude()
        {
            // A new latitude is the zero angle, which prints as 00° 00' 00" N.
            angle = Angle.Zero;
        }

        public Latitude(int deg, double min, char ns)
        {	//filler, deg must be +, min 0-60
            // Only 'N' or 'n' gives a positive (north) angle. Any other character, 'S' or not,
            // gives south.
            bool pos = ((ns == 'N') || (ns == 'n'));
            angle = new Angle(new Degree(pos, deg, min));
        }
        public Latitude(int deg, int min, double sec, char ns)
        {	//filler, deg must be +, min 0-60
            bool pos = ((ns == 'N') || (ns == 'n'));
            angle = new Angle(new Degree(pos, deg, min, sec));
        }
        public Latitude(Angle a)
        {
            // Copied so that later changes to the caller's angle do not move this latitude.
            angle = new Angle(a);
        }
        //copy constructor
        public Latitude(Latitude lat)
        {
            // AsAngle already returns a copy, and wrapping it in a new Angle copies it again. The
            // new object never shares state with the source.
            this.angle = new Angle(lat.AsAngle);
        }
        #endregion
        //=====================================================================
        //Properties
        //=====================================================================

        #region ICloneable Members
        public Latitude CreateDefault()
        {
            return new Latitude();
        }
        public void SetToDefault()
        {
            // The default is the zero angle, the same value the parameterless constructor sets.
            this.angle = new Angle();
        }
        public void Copy(Latitude t)
        {
            this.angle = new Angle(t.angle);
        }
        public Latitude Clone()
        {
            return new Latitude(angle);
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion
        //=====================================================================
        //Operators
        //=====================================================================

        #region Compare Operators

        public static bool operator ==(Latitude one, Latitude two)
        {
            return Latitude.Compare(one, two) == 0;
        }
        public static bool operator !=(Latitude one, Latitude two)
        {
            return !(Latitude.Compare(one, two) == 0);
        }

        public static bool operator <=(Latitude one, Latitude two)
        {
            return Latitude.Compare(one, two) <= 0;
        }
        public static bool operator <(Latitude one, Latitude two)
        {
            return Latitude.Compare(one, two) < 0;
        }
        public static bool operator >=(Latitude one, Latitude two)
        {
            return Latitude.Compare(one, two) >= 0;
        }
        public static bool operator >(Latitude one, Latitude two)
        {
            return Latitude.Compare(one, two) > 0;
        }

        public static int Compare(Latitude one, Latitude two)
        {
            // The two-argument form passes a tolerance of 0. Every comparison operator, Equals and
            // CompareTo go through it.
            return Compare(one, two, 0);
        }

        public static int Compare(Latitude one, Latitude two, double tol)
        {
            return Angle.Compare(one.angle, two.angle, tol);
        }

        #endregion
        #region Arithmetic Operators

        public static Latitude operator -(Latitude one)
        {
            // Negation flips the hemisphere: 10° N becomes 10° S.
            return new Latitude(-one.angle);
        }
        public static Latitude operator +(Latitude one, Angle two)
        {
            return new Latitude(one.angle + two);
        }
        public static Latitude operator -(Latitude one, Angle two)
        {
            return new Latitude(one.angle - two);
        }
        /// <summary>
        /// The difference of two latitudes is an Angle, not a Latitude, because it is a span and
        /// not a position.
        /// </summary>
        public static Angle operator -(Latitude one, Latitude two)
        {
            return new Angle(one.angle - two.angle);
        }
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

        public Angle AsAngle
        {
            get
            {
                // The getter returns a copy, so changing the returned Angle never changes this
                // latitude. The setter also copies its value in.
                return new Angle(angle);
            }
            set
            {
                angle = new Angle(value);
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
                // Unlike AsAngle, this writes into the held angle in place.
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
            // The default output is degrees, minutes and seconds with dp -1, which is the same
            // text WriteXml stores.
            return Print(-1, PrintMode.DMS);
        }
        public enum PrintMode { DMS, DM, D, Normal = DMS, NOHEMISPHERE = DMS, V137_StyleNumbers = DMS };

        public string Print(int dp, PrintMode mode)
        {
            string t;
            switch (mode)
            {
                case PrintMode.DM:
                    Degree.DM dm = angle.AsDegree.GetDM(dp);
                    // The hemisphere letter carries the sign, so the degree and minute fields are
                    // printed as magnitudes.
                    string hemi = dm.IsPositive ? "N" : "S";
                    return String.Format("{0}° {1}' {2}", Number.IntPrint(dm.Degree, 2), Number.Print(dm.Minute, dp, 2), hemi);

                case PrintMode.D:
                    double degrees = angle.AsDegree.Value;
                    // Zero counts as north.
                    bool isPos = degrees >= 0;
                    if (!isPos)
                        degrees = -degrees;
                    string hem = isPos ? "N" : "S";
                    return string.Format("{0}° {1}", Number.Print(degrees, dp, 2), hem);
                case PrintMode.DMS:
                default:
                    Degree.DMS dms = angle.AsDegree.GetDMS(dp);
                    string h = dms.IsPositive ? "N" : "S";
                    // The layout is degrees (2 wide), minutes (2 wide), seconds with dp places,
                    // then N or S, for example 12° 30' 15" N.
                    t = String.Format("{0}° {1}' {2}\" {3}", Number.IntPrint(dms.Degree, 2),
                        Number.IntPrint(dms.Minute, 2), Number.Print(dms.Second, dp, 2), h);
                    return t;
            }

        }

        public override string ToString()
        {
            return this.Print();
        }

        //IFormattable interface functions
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            // A null or empty format gives the default DMS text.
            if (String.IsNullOrEmpty(format))
                return ToString();
            PrintMode mode = PrintMode.DMS;
            int dp = -1;
            int len = format.Length;
            // The format is an optional D, DM or DMS prefix in any case, followed by an optional
            // decimal-place count. "DM3" gives DM with 3 places, "d" gives D, and "4" gives DMS
            // with 4 places. Any other leading letter also falls through to int.Parse and yields
            // DMS.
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
                        try
                        { dp = int.Parse(format.Substring(1)); }
                        catch (Exception)
                        { }
                    }
                }
            }
            else
            {
                try
                { dp = int.Parse(format); }
                catch (Exception)
                { }
            }
            return Print(dp, mode);
        }
        //------------------------------------------------------	

        // Read Input functions 
        //		Parse Input text to return a Latitude

        public static bool TryParse(string text, out Latitude result)
        {
            // degree and Va receive the parts of each number read by GetValue. They are reused for
            // the degree, minute and second fields in turn.
            int degree = 0;
            double Va = 0;
            bool isSciNot = false;
            int sDegree = 0;
            int sMinute = 0;
            double seconds = 0;

            bool isPos = true;	// unspecified so default to + 
            bool gotSign = false;
            bool ewRequired = false;

            StringParser stext = new StringParser(text);
            result = new Latitude();

            // A leading + or - counts as the sign. Once a sign is read, a trailing N/S is not
            // looked for.
            if (!stext.GetSign(ref isPos, ref gotSign, '+', '-'))	// Skip optional sign 
                return false;
            stext.SkipWhiteSpace(); 					// Skip optional white space 

            // Look for first integer value 
            if (!stext.GetValue(ref degree, ref Va, ref isSciNot))
                return false;
            // A number in scientific notation cannot be followed by minutes, so it is taken as a
            // whole value in degrees.
            if (isSciNot)
                ewRequired = true;

            // Expect the Degree symbol.  If there's something else
            // besides whitespace between the first number and the
            // Degree symbol, then expect an NS character. 
            stext.SkipCharacter("°");
            // If no digit follows the degree field, the text is decimal degrees and only an N/S
            // letter and whitespace may remain.
            if (stext.IsEOF || !stext.IsPeekDigit)
            {
                ewRequired = true;
            }

            if (ewRequired)
            {
                // No further numbers to parse (or if there are more, they
                // should be treated as a decimal fraction of degrees). 
                // Hence, there must be an NS char.
                if (!gotSign)
                {
                    if (stext.IsGetValid())
                        stext.GetSign(ref isPos, ref gotSign, 'N', 'S');
                }

                stext.SkipWhiteSpace();	        		// Skip optional white space 

                // Anything left over after the N/S letter makes the parse fail.
                if (!stext.IsEOF)
                    return false;

                double tdeg = (double)degree + Va;
                // The sign is applied only when a sign was actually read. An unsigned value stays
                // north.
                if (gotSign && !isPos)
                    tdeg = -tdeg;

                // validate numbers are within correct ranges 
                if (degree < -90 || degree > 90)
                    return false;

                // Success!
                result.AsAngle = new Angle(new Degree(tdeg));
                return true;
            }


            // There are more numbers to parse.  They could be      dd mm.mmmm NS
            // or dd mm ss.ssss NS.  
            sDegree = degree;

            // Skip optional white space 
            stext.SkipWhiteSpace();

            // Look for second integer value 
            if (!stext.GetValue(ref degree, ref Va, ref isSciNot))
                return false;
            if (isSciNot)
                ewRequired = true;

            // Expect the Minute symbol.  If there's something else
            // besides whitespace between the first number and the
            // symbol, then expect the optional N/S indicator. 
            stext.SkipCharacter("'");
            if (stext.IsEOF || !stext.IsPeekDigit)
            {
                ewRequired = true;
            }

            if (ewRequired)
            {
                // No further numbers to parse (or if there are more, they
                // should be treated as a decimal fraction of minutes). 
                // Hence, there must be an NS char.
                if (!gotSign)
                {
                    if (stext.IsGetValid())
                        stext.GetSign(ref isPos, ref gotSign, 'N', 'S');
                }

                stext.SkipWhiteSpace();	        		// Skip optional white space 

                if (!stext.IsEOF)
                    return false;

                // validate numbers are within correct ranges 
                double tmin = (double)degree + Va;
                // Minutes must lie in 0..60 inclusive.
                if (tmin < 0 || tmin > 60)
                    return false;

                // Worked example: 12° 30' gives 12 + 30/60 = 12.5 degrees, which is checked
                // against ±90.
                double val = (double)sDegree + tmin * 1 / 60;
                if (!isPos)
                    val = -val;

                // validate numbers are within correct ranges 
                if ((val < -90) || (val > 90))
                    return false;

                // Success!
                result.AsAngle = new Angle(new Degree(isPos, sDegree, tmin));
                return true;
            }


            // There are more numbers to parse.  They could be 
            // dd mm ss.ssss NS.
            sMinute = degree;

            // Validate the Minutes value to verify it fits into
            // the range 0-60 
            if ((sMinute < 0) || (sMinute > 60))
                return false;

            // Skip optional white space, e.g. 12 22' 5.8" N 
            stext.SkipWhiteSpace();

            // Look for third integer value 
            if (!stext.GetValue(ref degree, ref Va, ref isSciNot))
                return false;

            // If we haven't read a sign indicator then expect to see
            // either a " symbol or an N/S as the next characters.
            // If the next character isn't either of those, then move
            // past it since it's an unexpected symbol.
            if (!gotSign)
            {
                // With no sign yet, an optional " and then N/S may follow the seconds.
                if (stext.IsGetValid())
                {
                    stext.SkipCharacter("\"");
                    stext.GetSign(ref isPos, ref gotSign, 'N', 'S');
                }
            }

            // Trailing whitespace is skipped only while the parser is still in a good state.
            if (stext.IsGood)
                stext.SkipWhiteSpace();	        		// Skip optional white space 

            seconds = (double)degree + Va;

            // Seconds must lie in 0..60 inclusive.
            if (seconds < 0 || seconds > 60)
                return false;

            // Worked example: 12° 30' 36" gives 12 + 0.5 + 0.01 = 12.51 degrees.
            double dtmp = (double)sDegree + (double)sMinute * 1 / 60 + seconds * 1 / 3600;
            if (!isPos)
                dtmp = -dtmp;

            // validate numbers are within correct ranges 
            if ((dtmp < -90) || (dtmp > 90))
                return false;

            // Minutes plus fractional seconds must not pass 60. For example, 59' 90" gives 60.5
            // and is rejected.
            double mtmp = sMinute + seconds * 1 / 60;
            if (mtmp < 0 || mtmp > 60)
                return false;

            // Success!
            result.AsAngle = new Angle(new Degree(isPos, sDegree, sMinute, seconds));
            return true;
        }

        public static Latitude Parse(string text)
        {
            Latitude result;
            // The result of TryParse is not checked. On failure the zero latitude created at its
            // start is returned.
            TryParse(text, out result);
            return result;
        }
        #region IEditable members
        /// <summary>
        /// A new instance is returned on each call, so callers may change it without affecting
        /// other users of Zero.
        /// </summary>
        public static Latitude Zero { get { return new Latitude(); } }

        public virtual string Format(string format)
        {
            return ToString(format, null);
        }
        public virtual object Parse(string format, string text)
        {
            Latitude lat;
            // On failure this returns null and this latitude is left unchanged.
            if (!TryParse(text, out lat))
                return null;
            // The latitude is updated in place and the same object is returned.
            angle.AsRadian = lat.angle.AsRadian;
            return this;
        }
        #endregion

        #region IXmlSerializable members
        public virtual System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        public virtual void ReadXml(XmlReader reader)
        {
            // The element text must be in a form TryParse accepts, such as the DMS text written by
            // WriteXml. Anything else throws FormatException.
            string s = reader.ReadElementContentAsString();
            Latitude lat;
            if (!TryParse(s, out lat))
                throw new FormatException("Unable to decode Latitude");
            angle.AsRadian = lat.angle.AsRadian;
        }
        public virtual void WriteXml(XmlWriter writer)
        {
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
        public bool Decode(IXMETRA.IO.Bytes bytes)
        {
            System.IO.Stream stream = new IXMETRA.IO.BytesReader(bytes);
            // Decode and Encode use the same ByteOrder.PC, so bytes from one are read correctly by
            // the other.
            IXMETRA.IO.OrderedBinaryReader binaryReader = new IXMETRA.IO.OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(binaryReader);
        }
        public IXMETRA.IO.Bytes Encode()
        {
            IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
            // The buffer is pre-sized to the exact length the angle writes.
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

        #region IEquatable<Latitude> Members

        public override bool Equals(object obj)
        {
            Latitude latitude = obj as Latitude;
            // Null or a non-Latitude object is never equal.
            if (ReferenceEquals(latitude, null))
                return false;

            return (Latitude.Compare(this, latitude) == 0);
        }

        public override int GetHashCode()
        {
            return angle.GetHashCode();
        }

        bool IEquatable<Latitude>.Equals(Latitude other)
        {
            return Latitude.Compare(this, other) == 0;
        }

        #endregion

        #region IComparable<Latitude> Members

        int IComparable<Latitude>.CompareTo(Latitude other)
        {
            return Latitude.Compare(this, other);
        }

        #endregion
    }
}
