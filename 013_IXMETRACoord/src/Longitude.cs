/*
 * Represents an east/west longitude as a mutable reference type that wraps one Angle field, and
 * every other member is expressed through that angle. All relational operators, Equals and
 * CompareTo go through Compare, which hands the two angles to Angle.Compare with zero tolerance,
 * while the arithmetic operators return new objects. Print builds text in one of three modes with
 * an E/W letter instead of a minus sign, and ToString(format) picks the mode and decimal places
 * from a short format string. TryParse reads signed or E/W-marked degree, degree-minute or
 * degree-minute-second text. XML writes Print output and reads it back through TryParse, and
 * binary flattening delegates to the angle using PC byte order.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace IXMETRA.Coord
{
    //---------------------------------------------------------------------
    //  Class:  Longitude                                                   
    //	Desc:	Millitary MGRS longitude class								
    //---------------------------------------------------------------------
    public class Longitude: IRegularClass<Longitude>, IEquatable<Longitude>, IComparable<Longitude>,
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
        public Longitude()
        {
            angle = Angle.Zero;
        }

        /// <summary>
        /// Only 'E' or 'e' makes the value positive; 'W' and any other character give a west
        /// longitude, so (73, 30.0, 'W') builds a Degree with pos false, 73 degrees and 30 minutes.
        /// </summary>
        public Longitude(int deg, double min, char ew)
        {	//filler, deg must be +, min 0-60
            bool pos = ((ew == 'E') || (ew == 'e'));
            angle = new Angle(new Degree(pos, deg, min));
        }
        /// <summary>
        /// Same hemisphere rule as the degree-minute constructor, with whole minutes and fractional
        /// seconds passed to the Degree constructor.
        /// </summary>
        public Longitude(int deg, int min, double sec, char ew)
        {	//filler, deg must be +, min 0-60
            bool pos = ((ew == 'E') || (ew == 'e'));
            angle = new Angle(new Degree(pos, deg, min, sec));
        }
        /// <summary>
        /// Stores a new Angle constructed from a instead of holding the reference a itself.
        /// </summary>
        public Longitude(Angle a)
        {
            angle = new Angle(a);
        }
        //copy constructor
        public Longitude(Longitude lon)
        {
            // Reads the source through AsAngle, whose getter already builds a new Angle, and wraps
            // the result again.
            this.angle = new Angle(lon.AsAngle);
        }
        #endregion
        //=====================================================================
        //Properties
        //=====================================================================

        #region ICloneable Members
        public Longitude CreateDefault()
        {
            // Returns a fresh zero longitude and leaves this instance untouched.
            return new Longitude();
        }
        public void SetToDefault()
        {
            // Resets this instance in place by replacing its angle with a default-constructed
            // Angle.
            this.angle = new Angle();
        }
        public void Copy(Longitude t)
        {
            this.angle = new Angle(t.angle);
        }
        public Longitude Clone()
        {
            // The Longitude(Angle) constructor wraps a new Angle, so the clone does not hold this
            // instance's angle field reference.
            return new Longitude(angle);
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

        public static bool operator ==(Longitude one, Longitude two)
        {
            // Equality uses Compare with zero tolerance; use the three-argument Compare for a
            // tolerant test.
            return Longitude.Compare(one, two) == 0;
        }
        public static bool operator !=(Longitude one, Longitude two)
        {
            return !(Longitude.Compare(one, two) == 0);
        }

        public static bool operator <=(Longitude one, Longitude two)
        {
            return Longitude.Compare(one, two) <= 0;
        }
        public static bool operator <(Longitude one, Longitude two)
        {
            return Longitude.Compare(one, two) < 0;
        }
        public static bool operator >=(Longitude one, Longitude two)
        {
            return Longitude.Compare(one, two) >= 0;
        }
        public static bool operator >(Longitude one, Longitude two)
        {
            return Longitude.Compare(one, two) > 0;
        }

        /// <summary>
        /// This two-argument form is used by every relational operator, Equals and CompareTo, and
        /// is the three-argument form with tol 0.
        /// </summary>
        public static int Compare(Longitude one, Longitude two)
        {
            return Compare(one, two, 0);
        }

        /// <summary>
        /// Only the wrapped angles are compared, with tol handed straight to Angle.Compare;
        /// Geog.IsTheSameAs calls this form with its own tolerance.
        /// </summary>
        public static int Compare(Longitude one, Longitude two, double tol)
        {
            return Angle.Compare(one.angle, two.angle, tol);
        }

        #endregion
        #region Arithmetic Operators

        /// <summary>
        /// Negates the wrapped angle, which swaps the E/W letter that Print shows.
        /// </summary>
        public static Longitude operator -(Longitude one)
        {
            return new Longitude(-one.angle);
        }
        public static Longitude operator +(Longitude one, Angle two)
        {
            return new Longitude(one.angle + two);
        }
        public static Longitude operator -(Longitude one, Angle two)
        {
            return new Longitude(one.angle - two);
        }
        /// <summary>
        /// Subtracting two longitudes yields a plain Angle offset, not another Longitude.
        /// </summary>
        public static Angle operator -(Longitude one, Longitude two)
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

        /// <summary>
        /// Both accessors go through new Angle(...), so callers neither receive nor install the
        /// field's own reference.
        /// </summary>
        public Angle AsAngle
        {
            get
            {
                return new Angle(angle);
            }
            set
            {
                angle = new Angle(value);
            }
        }

        /// <summary>
        /// Unlike AsAngle, this setter writes into the existing angle object instead of replacing
        /// it.
        /// </summary>
        public Radian AsRadian
        {
            get
            {
                return angle.AsRadian;
            }
            set
            {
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
            // This is the default text form: degrees, minutes and seconds with dp -1 and an E/W
            // letter. ToString and WriteXml both emit it.
            return Print(-1, PrintMode.DMS);
        }
        /// <summary>
        /// Normal, NOHEMISPHERE and V137_StyleNumbers all carry the value of DMS, so selecting any
        /// of them prints the DMS form with an E/W letter.
        /// </summary>
        public enum PrintMode { DMS, DM, D, Normal = DMS, NOHEMISPHERE = DMS, V137_StyleNumbers = DMS };

        public string Print(int dp, PrintMode mode)
        {
            string t;
            switch (mode)
            {
                case PrintMode.DM:
                    // GetDM supplies the degree, minute and sign. The sign is shown as an E or W
                    // letter.
                    Degree.DM dm = angle.AsDegree.GetDM(dp);
                    string hemi = dm.IsPositive ? "E" : "W";
                    return String.Format("{0}° {1}' {2}", Number.IntPrint(dm.Degree, 3), Number.Print(dm.Minute, dp, 2), hemi);

                case PrintMode.D:
                    // D mode takes the signed decimal value, prints its magnitude and moves the
                    // sign into the letter, so -73.25 is printed from 73.25 followed by W.
                    double degrees = angle.AsDegree.Value;
                    bool isPos = degrees >= 0;
                    if (!isPos)
                        degrees = -degrees;
                    string hem = isPos ? "E" : "W";
                    return string.Format("{0}° {1}", Number.Print(degrees, dp, 3), hem);
                case PrintMode.DMS:
                default:
                    // DMS is also the fallback for any unrecognised enum value, through default.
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
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            // A null or empty format gives the default DMS text, and formatProvider is never
            // consulted.
            if (String.IsNullOrEmpty(format))
                return ToString();
            PrintMode mode = PrintMode.DMS;
            // dp stays -1 whenever no digits follow the mode letters or int.Parse fails, since
            // every catch below is empty.
            int dp = -1;
            int len = format.Length;
            // An optional leading D, DM or DMS (any case) picks the mode, and any remaining text
            // is read as decimal places. For example, "DM2" gives DM with dp 2, "D4" gives D with
            // dp 4, and "dms1" gives DMS with dp 1.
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
                        // Any text after D that does not start with M is parsed as dp; "DS2" fails
                        // int.Parse, so it prints in D mode with dp -1.
                        try
                        { dp = int.Parse(format.Substring(1)); }
                        catch (Exception)
                        { }
                    }
                }
            }
            else
            {
                // With no leading D the mode stays DMS and the whole string must be an integer, so
                // "3" gives dp 3 and "X" gives dp -1.
                try
                { dp = int.Parse(format); }
                catch (Exception)
                { }
            }
            return Print(dp, mode);
        }
        //------------------------------------------------------	

        // Read Input functions 
        //		Parse Input text to return a Longitude

        public static bool TryParse(string text, out Longitude result)
        {
            // GetValue hands back each number as an integer part (degree) and a double part (Va)
            // that the code adds together. The same variables are reused at every stage, so the
            // degree and minute numbers are saved in sDegree and sMinute before the next read.
            int degree = 0;
            double Va = 0;
            bool isSciNot = false;
            int sDegree = 0;
            int sMinute = 0;
            double seconds = 0;

            bool isPos = true;	// unspecified so default to + 
            // isPos is set either by a leading +/- or by a trailing E/W; gotSign records that one
            // was read, which stops a trailing letter from being consumed.
            bool gotSign = false;
            bool ewRequired = false;

            StringParser stext = new StringParser(text);
            // result starts as zero, so every false return leaves the caller with a zero longitude
            // rather than null.
            result = new Longitude();

            if (!stext.GetSign(ref isPos, ref gotSign, '+', '-'))	// Skip optional sign 
                return false;
            stext.SkipWhiteSpace(); 					// Skip optional white space 

            // Look for first integer value 
            if (!stext.GetValue(ref degree, ref Va, ref isSciNot))
                return false;
            // A value in scientific notation can only be a whole decimal-degree value, so it
            // forces the single-number path.
            if (isSciNot)
                ewRequired = true;

            // Expect the Degree symbol.  If there's something else
            // besides whitespace between the first number and the
            // Degree symbol, then expect an EW character. 
            stext.SkipCharacter("°");
            // After the optional degree sign, end of text or any non-digit (such as an E/W letter)
            // means the text is plain decimal degrees, while a digit means a minutes field
            // follows.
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
                    // E or W is looked for only when no +/- was read. With a sign already read, a
                    // trailing letter stays unread and the end-of-text test below rejects text
                    // such as "-45 W".
                    if (stext.IsGetValid())
                        stext.GetSign(ref isPos, ref gotSign, 'E', 'W');
                }

                stext.SkipWhiteSpace();	        		// Skip optional white space 

                // Anything left after the optional hemisphere letter and whitespace rejects the
                // whole string.
                if (!stext.IsEOF)
                    return false;

                // Example: degree 45 and Va 0.5 followed by W give tdeg = -45.5.
                double tdeg = (double)degree + Va;
                if (gotSign && !isPos)
                    tdeg = -tdeg;

                // validate numbers are within correct ranges 
                if (degree < -180 || degree > 180)
                    return false;

                // Success!
                result.AsAngle = new Angle(new Degree(tdeg));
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
            // Scientific notation in the minutes field also ends parsing at minutes.
            if (isSciNot)
                ewRequired = true;

            // Expect the Minute symbol.  If there's something else
            // besides whitespace between the first number and the
            // symbol, then expect the optional E/W indicator. 
            stext.SkipCharacter("'");
            // As with degrees, only a digit after the optional minute mark leads on to a seconds
            // field.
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

                if (!stext.IsEOF)
                    return false;

                // validate numbers are within correct ranges 
                double tmin = (double)degree + Va;
                // Minutes must lie within 0..60 inclusive before they are folded into degrees.
                if (tmin < 0 || tmin > 60)
                    return false;

                // Example: sDegree 12 and tmin 30.5 with W give val = 12 + 30.5/60 = 12.508333,
                // negated to -12.508333, which must lie within -180..180. val is used only for
                // that check; the stored Degree is built from isPos, sDegree and tmin.
                double val = (double)sDegree + tmin * 1 / 60;
                if (!isPos)
                    val = -val;

                // validate numbers are within correct ranges 
                if ((val < -180) || (val > 180))
                    return false;

                // Success!
                result.AsAngle = new Angle(new Degree(isPos, sDegree, tmin));
                return true;
            }


            // There are more numbers to parse.  They could be 
            // ddd mm ss.ssss EW.
            sMinute = degree;

            // Validate the Minutes value to verify it fits into
            // the range 0-60 
            if ((sMinute < 0) || (sMinute > 60))
                return false;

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
                // With no sign yet, an optional second mark is skipped and then a trailing E/W is
                // read, as in 12 22' 5.8" E.
                if (stext.IsGetValid())
                {
                    stext.SkipCharacter("\"");
                    stext.GetSign(ref isPos, ref gotSign, 'E', 'W');
                }
            }

            // Whitespace is skipped only while the parser is still in a good state.
            if (stext.IsGood)
                stext.SkipWhiteSpace();	        		// Skip optional white space 

            // Seconds keep both the integer and fractional parts. sMinute held only the integer
            // part of the second number, whose Va was overwritten by the third GetValue.
            seconds = (double)degree + Va;

            if (seconds < 0 || seconds > 60)
                return false;

            // Example: 12° 30' 36" E gives 12 + 30/60 + 36/3600 = 12.51 for the range check, while
            // the stored Degree is built from the separate fields.
            double dtmp = (double)sDegree + (double)sMinute * 1 / 60 + seconds * 1 / 3600;
            if (!isPos)
                dtmp = -dtmp;

            // validate numbers are within correct ranges 
            if ((dtmp < -180) || (dtmp > 180))
                return false;

            // Also rejects a minute and second pair that adds up past 60 minutes, such as 60' 30",
            // which gives 60.5.
            double mtmp = sMinute + seconds * 1 / 60;
            if (mtmp < 0 || mtmp > 60)
                return false;

            // Success!
            result.AsAngle = new Angle(new Degree(isPos, sDegree, sMinute, seconds));
            return true;
        }

        public static Longitude Parse(string text)
        {
            Longitude result;
            // The TryParse result is ignored, so text that does not parse returns the zero
            // longitude that TryParse set up, without throwing.
            TryParse(text, out result);
            return result;
        }
        #region IEditable members
        /// <summary>
        /// Each access builds a new instance, so a caller that mutates the returned object cannot
        /// change later Zero values.
        /// </summary>
        public static Longitude Zero { get { return new Longitude(); } }

        public virtual string Format(string format)
        {
            // Uses the same format grammar as ToString(format, provider), with no provider.
            return ToString(format, null);
        }
        /// <summary>
        /// The format argument is ignored. On failure this instance is left unchanged and null is
        /// returned. On success the parsed radian value is written into this angle and this same
        /// object is returned.
        /// </summary>
        public virtual object Parse(string format, string text)
        {
            Longitude lon;
            if (!TryParse(text, out lon))
                return null;
            angle.AsRadian = lon.angle.AsRadian;
            return this;
        }
        #endregion

        #region IXmlSerializable members
        public virtual System.Xml.Schema.XmlSchema GetSchema()
        {
            // No schema is supplied; the element content is plain Print text.
            return null;
        }
        public virtual void ReadXml(XmlReader reader)
        {
            // Reads the element body as text, and throws FormatException when TryParse rejects it
            // instead of keeping a zero value.
            string s = reader.ReadElementContentAsString();
            Longitude lon;
            if (!TryParse(s, out lon))
                throw new FormatException("Unable to decode Longitude");
            angle.AsRadian = lon.angle.AsRadian;
        }
        public virtual void WriteXml(XmlWriter writer)
        {
            // Writes the default DMS text with its E/W letter, the form that TryParse's
            // degree-minute-second path reads back.
            writer.WriteValue(this.Print());
        }
        #endregion
        #region Flattenable members
        public int BytesRequired
        {
            get
            {
                // The size is exactly the wrapped angle's, since the angle is all that WriteTo
                // writes.
                return angle.BytesRequired;
            }
        }
        public bool Decode(IXMETRA.IO.Bytes bytes)
        {
            // Decode and Encode both use PC byte order, so Decode reads bytes in the same order
            // that Encode wrote them.
            System.IO.Stream stream = new IXMETRA.IO.BytesReader(bytes);
            IXMETRA.IO.OrderedBinaryReader binaryReader = new IXMETRA.IO.OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(binaryReader);
        }
        public IXMETRA.IO.Bytes Encode()
        {
            IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
            // Capacity is preset from BytesRequired before WriteTo fills the buffer.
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

        #region IEquatable<Longitude> Members

        public override bool Equals(object obj)
        {
            // A null argument or an object of another type makes `as` yield null, giving false;
            // otherwise equality uses the zero-tolerance Compare.
            Longitude longitude = obj as Longitude;
            if (ReferenceEquals(longitude, null))
                return false;

            return (Longitude.Compare(this, longitude) == 0);
        }

        public override int GetHashCode()
        {
            // The hash comes from the angle alone, matching Equals, which compares only the angle.
            return angle.GetHashCode();
        }

        bool IEquatable<Longitude>.Equals(Longitude other)
        {
            return Longitude.Compare(this, other) == 0;
        }

        #endregion

        #region IComparable<Longitude> Members

        /// <summary>
        /// This is an explicit implementation, so CompareTo is reachable only through
        /// IComparable&lt;Longitude&gt;; direct callers use Compare or the operators.
        /// </summary>
        int IComparable<Longitude>.CompareTo(Longitude other)
        {
            return Longitude.Compare(this, other);
        }

        #endregion
    }
}
