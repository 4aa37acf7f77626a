using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace IXMETRA.Coord
{

	//---------------------------------------------------------------------
	//  Class:  SLatitude                                                   
	//	Desc:	Millitary MGRS SLatitude class								
	//---------------------------------------------------------------------
	public struct SLatitude: IRegularClass<SLatitude>, IEquatable<SLatitude>, IComparable<SLatitude>,
        IFormattable, IXmlSerializable, IEditable, IFlattenable
	{
        //=====================================================================
        //Private Data
        //=====================================================================
        private SAngle angle;
        /// <summary>
        /// This is the shared default value. Because the type is a struct, Zero hands out a copy
        /// each time.
        /// </summary>
        private static SLatitude zeroLat = new SLatitude();
        #region Constructors & Destructor
        /// <summary>
        /// Any character other than 'N' or 'n' gives south, as in Latitude.
        /// </summary>
        public SLatitude(int deg, double min, char ns)
        {	//filler, deg must be +, min 0-60
            bool pos = ((ns == 'N') || (ns == 'n'));
            // The Degree is converted to SAngle when it is assigned to the field.
            angle = new Degree(pos, deg, min);
        }
        public SLatitude(int deg, int min, double sec, char ns)
        {	//filler, deg must be +, min 0-60
            bool pos = ((ns == 'N') || (ns == 'n'));
            angle = new Degree(pos, deg, min, sec);
        }
        public SLatitude(SAngle a)
        {
            // This is a struct copy by value, so no state is shared with the argument.
            this.angle = a;
        }
        public SLatitude(SLatitude lat)
        {
            this.angle = lat.angle;
        }
        static public SLatitude FromDegrees(double degrees)
        {
            // Builds a latitude from signed decimal degrees. For example, -75.25 is 75.25° S.
            return new SLatitude(new SAngle(new Degree(degrees)));
        }
        #endregion

        #region ICloneable Members
        public SLatitude CreateDefault()
        { return SLatitude.Zero; }
        public void SetToDefault()
        {
            angle = SAngle.Zero;
        }
        public void Copy(SLatitude t)
        {
            angle = t.angle;
        }
        public SLatitude Clone()
        {
            return new SLatitude(this);
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion
        #region Operators

        #region Compare Operators

        public static bool operator ==(SLatitude one, SLatitude two)
        {
            return SLatitude.Compare(one, two) == 0;
        }
        public static bool operator !=(SLatitude one, SLatitude two)
        {
            return !(SLatitude.Compare(one, two) == 0);
        }

        public static bool operator <=(SLatitude one, SLatitude two)
        {
            return SLatitude.Compare(one, two) <= 0;
        }
        public static bool operator <(SLatitude one, SLatitude two)
        {
            return SLatitude.Compare(one, two) < 0;
        }
        public static bool operator >=(SLatitude one, SLatitude two)
        {
            return SLatitude.Compare(one, two) >= 0;
        }
        public static bool operator >(SLatitude one, SLatitude two)
        {
            return SLatitude.Compare(one, two) > 0;
        }

        public static int Compare(SLatitude one, SLatitude two)
        {
            return Compare(one, two, 0);
        }

        public static int Compare(SLatitude one, SLatitude two, double tol)
        {
            return SAngle.Compare(one.angle, two.angle, tol);
        }


        #endregion
        #region Arithmetic Operators

        public static SLatitude operator -(SLatitude one)
        {
            // Negation flips the hemisphere, as in Latitude.
            return new SLatitude(-one.angle);
        }
        public static SLatitude operator +(SLatitude one, SAngle two)
        {
            return new SLatitude(one.angle + two);
        }
        public static SLatitude operator -(SLatitude one, SAngle two)
        {
            return new SLatitude(one.angle - two);
        }
        public static SAngle operator -(SLatitude one, SLatitude two)
        {
            // The difference of two positions is an SAngle span.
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

        public Angle AsAngle
        {
            get
            {
                // The SAngle field is converted to an Angle on return. The struct field itself is
                // never exposed by reference.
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
                // This writes into this value's field. Called on a copy, such as one returned from
                // a property, it changes only that copy.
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
            // Gives the same default DMS text as Latitude.Print, and that is what WriteXml
            // stores.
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
                    string hemi = dm.IsPositive ? "N" : "S";
                    return String.Format("{0}° {1}' {2}", Number.IntPrint(dm.Degree, 2), Number.Print(dm.Minute, dp, 2), hemi);

                case PrintMode.D:
                    double degrees = angle.AsDegree.Value;
                    // Zero counts as north. The value is then negated so it prints as a magnitude
                    // with S.
                    bool isPos = degrees >= 0;
                    if (!isPos)
                        degrees = -degrees;
                    string hem = isPos ? "N" : "S";
                    return string.Format("{0}° {1}", Number.Print(degrees, dp, 2), hem);
                case PrintMode.DMS:
                default:
                    Degree.DMS dms = angle.AsDegree.GetDMS(dp);
                    string h = dms.IsPositive ? "N" : "S";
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
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Uses the same format grammar as Latitude: optional D/DM/DMS, then a decimal-place
            // count, with bad digits ignored.
            if (String.IsNullOrEmpty(format))
                return ToString();
            PrintMode mode = PrintMode.DMS;
            int dp = -1;
            int len = format.Length;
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
        //		Parse Input text to return an SLatitude
        public static bool TryParse(string text, out SLatitude result)
        {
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
            result = new SLatitude();

            // A leading + or - counts as the sign. A trailing N/S is then not read.
            if (!stext.GetSign(ref isPos, ref gotSign, '+', '-'))	// Skip optional sign 
                return false;
            stext.SkipWhiteSpace(); 					// Skip optional white space 

            // Look for first integer value 
            if (!stext.GetValue(ref degree, ref Va, ref isSciNot))
                return false;
            // A number in scientific notation is read as whole degrees.
            if (isSciNot)
                ewRequired = true;

            // Expect the Degree symbol.  If there's something else
            // besides whitespace between the first number and the
            // Degree symbol, then expect an NS character. 
            stext.SkipCharacter("°");
            // With no digit after the degree field, the text is decimal degrees.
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

                // Any text left after the optional N/S makes the parse fail.
                if (!stext.IsEOF)
                    return false;

                double tdeg = (double)degree + Va;
                // An unsigned value stays north.
                if (gotSign && !isPos)
                    tdeg = -tdeg;

                // Success!
                result.angle = SAngle.FromDegrees(tdeg);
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

                // The fractional minutes are passed on with no 0..60 check in this path.
                double dtmp = (double)degree + Va;

                // isPos defaults to true, so 12 30.5 with no letter is north.
                result.angle = new Degree(isPos, sDegree, dtmp);
                return true;
            }


            // There are more numbers to parse.  They could be 
            // dd mm ss.ssss NS.
            sMinute = degree;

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

            stext.SkipWhiteSpace();	        		// Skip optional white space 

            // Like the shorter forms, the seconds form must use up the whole text.
            if (!stext.IsEOF)
                return false;

            seconds = (double)degree + Va;

            // The sign and the three fields go to Degree unchanged. No range check is applied in
            // this path.
            result.angle = new Degree(isPos, sDegree, sMinute, seconds);
            return true;
        }

        public static SLatitude Parse(string text)
        {
            SLatitude result;
            // On failure the default value set at the start of TryParse is returned.
            TryParse(text, out result);
            return result;
        }

        #region IEditable members
        /// <summary>
        /// The caller receives a copy of the static value, so changing it never changes Zero.
        /// </summary>
        public static SLatitude Zero { get { return zeroLat; } }

        public string Format(string format)
        {
            return this.ToString(format, null);
        }
        public object Parse(string format, string text)
        {
            SLatitude lat;
            if (!TryParse(text, out lat))
                return null;
            // Only this value's field changes. The returned object is a boxed copy taken after the
            // update.
            angle = lat.angle;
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
            string s = reader.ReadElementContentAsString();
            SLatitude lat;
            if (!TryParse(s, out lat))
                throw new FormatException("Unable to decode Latitude");
            // The element text must parse, or FormatException is thrown and the value is left
            // unchanged.
            angle = lat.angle;
        }
        public void WriteXml(XmlWriter writer)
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
            // The same ByteOrder.PC is used as in Encode.
            IXMETRA.IO.OrderedBinaryReader binaryReader = new IXMETRA.IO.OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(binaryReader);
        }
        public IXMETRA.IO.Bytes Encode()
        {
            IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
            // Pre-sized to the length the angle writes.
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

        #region IEquatable<SLatitude> Members

        public override bool Equals(object obj)
        {
            // The type is checked before unboxing so that other types return false instead of
            // throwing.
            if (!(obj is SLatitude))
                return false;

            SLatitude longitude = (SLatitude)obj;
            if (ReferenceEquals(null, longitude))
                return false;

            return (SLatitude.Compare(this, longitude) == 0);
        }

        public override int GetHashCode()
        {
            return angle.GetHashCode();
        }

        bool IEquatable<SLatitude>.Equals(SLatitude other)
        {
            return SLatitude.Compare(this, other) == 0;
        }

        #endregion

        #region IComparable<SLatitude> Members

        int IComparable<SLatitude>.CompareTo(SLatitude other)
        {
            return SLatitude.Compare(this, other);
        }

        #endregion
    }
}
