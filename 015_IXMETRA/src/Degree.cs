#region Using
using System;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using IXMETRA.IO;

#endregion

namespace IXMETRA
{
    /// <summary>
    /// A generalised angle indicator for all manner of primary uses.
    /// 
    /// Typical usages:
    /// Angle:          Out-of-range checks suppressed. +-360.
    /// Arc:            + or -
    /// Latitude or Longitude
    /// Temperature     -0.5 minute is -degrees; increases going North and East.  
    /// </summary>
    public struct Degree : IFormattable, IXmlSerializable, IEditable, IComparable<Degree>, 
        IEquatable<Degree>, IRegularClass<Degree>, ICloneable, IFlattenable
    {

        #region Builtins

        public struct DMS
        {
            public bool IsPositive;
            public int Degree;
            public int Minute;
            public double Second;
            public DMS(bool isPositive, int deg, int min, double secs)
            {
                IsPositive = isPositive;
                this.Degree = deg;
                this.Minute = min;
                this.Second = secs;
            }

            public double CalcDegrees()
            {
                double mag = Degree + Minute / 60.0 + Second / 3600.0;
                if (IsPositive) {
                    return mag;
                }
                return -mag;
            }
        }

        public struct DM
        {
            public bool IsPositive;
            public int Degree;
            public double Minute;
            public DM(bool isPositive, int deg, double min)
            {
                IsPositive = isPositive;
                this.Degree = deg;
                this.Minute = min;
            }
            public double CalcDegrees()
            {
                double mag = Degree + Minute / 60.0;
                if (IsPositive) {
                    return mag;
                }
                return -mag;
            }
        }
        #endregion

        #region Members

        double degree;
        #endregion

        #region Converting
        
        /// <summary>
        /// Create a new instance of the Degree value.
        /// </summary>
        public static implicit operator Degree(double deg)
        {
            return new Degree(deg);
        }
        #endregion
        #region Construction

        /// <summary>
        /// Create a new Degree, using the specified value.
        /// 
        /// Special values: NaN leaves the angle undefined.
        /// </summary>
        public Degree(double degrees)
        {
            // A struct constructor must assign every field before it can call an instance method.
            degree = 0;
            SetDegree(degrees);
        }

        public Degree(bool isPositive, int deg, double mins)
        {
            degree = 0;
            double mag = deg + mins / 60.0;
            SetDegree(isPositive ? mag : -mag);
        }

        public Degree(bool isPositive, int deg, int mins, double secs)
        {
            degree = 0;
            double mag = deg + mins / 60.0 + secs / 3600.0;
            // The Value setter normalises the angle into the (-180, 180] band.
            Value = isPositive ? mag : -mag;
        }

        public enum Adjustment
        {
            AboutZero,
            AsPassed
        };
        public Degree(Adjustment adjust, double _degree)
        {
            degree = 0;
            if (adjust == Adjustment.AsPassed) {
                // AsPassed stores the number raw, so 360 stays 360. AboutZero normalises it, so
                // 360 becomes 0.
                degree = _degree;
            }
            else {
                Value = _degree;
            }
        }

        /// <summary>
        /// Create instance with certain value, Fixed to original Heading value.
        /// </summary>
        public Degree(Heading head)
        {
            degree = 0;
            AsHeading = head;
        }

        /// <summary>
        /// Create instance with certain value.
        /// </summary>
        public Degree(Radian rad)
        {
            degree = 0;
            AsRadian = rad;
        }

        /// <summary>
        /// Create instance as copy.
        /// </summary>
        public Degree(Degree deg)
        {
            degree = deg.degree;
        }

        /// <summary>
        /// Create a nil instance.
        /// </summary>
        public Degree CreateDefault()
        {
            return new Degree(); // Explicit clear to zero.
        }

        /// <summary>
        /// Create a copy of this instance.
        /// </summary>
        public Degree Clone()
        {
            return new Degree(this);
        }

        /// <summary>
        /// Reset this instance to nil.
        /// </summary>
        public void SetToDefault()
        {
            degree = 0.0;
        }

        /// <summary>
        /// Copy the contents of another instance to this.
        /// </summary>
        public void Copy(Degree _degree)
        {
            degree = _degree.degree;
        }

        // ICloneable form of Clone.
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        #region Standard Operators

        /// <summary>
        /// Build an angle which will supress out-of-range fixing.
        /// 
        /// IMPORTANT: Must not be stored in anything that will confuse Eq, GetHash, etc.
        /// </summary>
        public static Degree OutOfRange(double degree)
        {
            // These values bypass normalisation, so operators and Equals treat them as raw
            // numbers. For example, OutOfRange(360) is not equal to Zero.
            return new Degree(Adjustment.AsPassed, degree);
        }
    
        public override int GetHashCode()
        {
            return degree.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if(obj == null || obj.GetType() != typeof(Degree)) {
                return false;
            }
            Degree other = (Degree)obj;
            // Equality is an exact double comparison, so 0.1 + 0.2 does not equal 0.3. NaN never
            // equals anything, itself included.
            return degree == other.degree;
        }

        #endregion
        #region Operators

        /// <summary>
        /// Negation operator.
        /// </summary>
        public static Degree operator-(Degree degOne)
        {
            // Results of the operators are normalised. For example, 170 + 20 gives -170.
            return new Degree(-degOne.degree);
        }

        /// <summary>
        /// Addition operator.
        /// </summary>
        public static Degree operator+(Degree degOne, Degree degTwo)
        {
            return new Degree(degOne.degree + degTwo.degree);
        }

        /// <summary>
        /// Subtraction operator.
        /// </summary>
        public static Degree operator-(Degree degOne, Degree degTwo)
        {
            return new Degree(degOne.degree - degTwo.degree);
        }

        /// <summary>
        /// Multiplication operator. Factor left.
        /// </summary>
        public static Degree operator *(double factor, Degree deg)
        {
            return new Degree(deg.degree * factor);
        }

        /// <summary>
        /// Multiplication operator. Factor right.
        /// </summary>
        public static Degree operator *(Degree deg, double factor)
        {
            return new Degree(deg.degree * factor);
        }

        /// <summary>
        /// Division operator.
        /// </summary>
        public static double operator/(Degree degOne, Degree degTwo)
        {
            // A plain ratio with no normalisation. A zero divisor gives infinity or NaN under
            // double rules.
            return degOne.degree / degTwo.degree;
        }
                
        #endregion
        #region Comparing

        public static bool operator < (Degree degOne, Degree degTwo)
        {
            return degOne.Compare(degTwo) < 0;
        }
        public static bool operator <=(Degree degOne, Degree degTwo)
        {
            return degOne.Compare(degTwo) <= 0;
        }
        public static bool operator >(Degree degOne, Degree degTwo)
        {
            return degOne.Compare(degTwo) > 0;
        }
        public static bool operator >=(Degree degOne, Degree degTwo)
        {
            return degOne.Compare(degTwo) >= 0;
        }
        public static bool operator ==(Degree degOne, Degree degTwo)
        {
            return degOne.Compare(degTwo) == 0;
        }
        public static bool operator !=(Degree degOne, Degree degTwo)
        {
            return degOne.Compare(degTwo) != 0;
        }

        /// <summary>
        /// Compare with another degree value.
        /// </summary>
        public int Compare(Degree deg)
        {
            // If either side is NaN, both tests fail and the result is 1.
            if (degree == deg.degree) {
                return 0;
            }
            else {
                return degree < deg.degree ? -1 : 1;
            }
        }

        int IComparable<Degree>.CompareTo(Degree deg)
        {
            return Compare(deg);
        }

        bool IEquatable<Degree>.Equals(Degree deg)
        {
            return Compare(deg) == 0;
        }
        #endregion
        #region Degrees Service

        /// <summary>
        /// Get or Set the Degree value,
        /// </summary>
        public double Value
        {
            get {
                return degree;
            }
            set {
                SetDegree(value);
            }
        }

        /// <summary>
        /// Assert the degree value.
        /// </summary>
        /// <param name="value"></param>
        void SetDegree(double value)
        {
            // To minimise the number of iterations per fixes, cater for large 
            // and small values with direct divisions.
            if (value > 1800) {
                // Large values are reduced by whole turns first. For example, 3700 loses 10 × 360
                // to become 100, and -3700 becomes -100.
                double multi = Math.Floor(value / 360.0);
                value -= multi * 360.0;

            }
            else if (value < -1800) {
                double multi = Math.Floor(-value / 360.0);
                value += multi * 360.0;
            }
            degree = value;

            // Bring the value back into a -180 .. 180 band of values.
            while (degree > 180.0) {
                degree -= 360.0;
            }
            while (degree <= -180.0) {
                degree += 360.0;
            }
       }

        /// <summary>
        /// Gets the absolute value of the heading.
        /// </summary>
        public double Absolute
        {
            get {
                if (degree < 0.0) {
                    return -degree;
                }
                return degree;
            }
        }

        /// <summary>
        /// Gets the sign of the heading.
        /// </summary>
        public int Sign
        {
            get {
                // Zero counts as positive.
                if (degree < 0.0) {
                    return -1;
                }
                return +1;
            }
        }
        #endregion
        #region Heading & Radian Access

        /// <summary>
        /// Return value as a Heading.
        /// </summary>
        public Heading AsHeading
        {
            get {
                return new Heading(degree);
            }
            set {
                Value = value.Value;
            }
        }

        /// <summary>
        /// Access value as radians.
        /// </summary>
        public Radian AsRadian
        {
            get {
                return new Radian(this);
            }
            set {
                // The radian value's degree is copied directly, with no renormalisation here.
                degree = value.AsDegree.degree;
            }
        }
        #endregion

        #region Trigonometry

        /// <summary>
        /// SIN of the degree value.
        /// </summary>
        public double Sin
        {
            get {
                return AsRadian.Sin;
            }
        }
        /// <summary>
        /// COS of the degree value.
        /// </summary>
        public double Cos
        {
            get {
                return AsRadian.Cos;
            }
        }
        /// <summary>
        /// TAN of the degree value.
        /// </summary>
        public double Tan
        {
            get {
                return AsRadian.Tan;
            }
        }
        #endregion

        #region Other Representations

        public static Degree Zero
        {
            get {
                return zero;
            }
        }
        static Degree zero = new Degree(0.0);

        public static Degree P90
        {
            get {
                return p90;
            }
        }
        static Degree p90 = new Degree(90.0);

        public static Degree M90
        {
            get {
                return m90;
            }
        }
        static Degree m90 = new Degree(-90.0);

        public static Degree P180
        {
            get {
                return p180;
            }
        }
        /// <summary>
        /// OutOfRange keeps -180 and 360, which normalising would turn into 180 and 0.
        /// </summary>
        static Degree p180 = OutOfRange(180.0);

        public static Degree M180
        {
            get {
                return m180;
            }
        }
        static Degree m180 = OutOfRange(-180.0);

        public static Degree P360
        {
            get {
                return p360;
            }
        }

        static Degree p360 = OutOfRange(360.0);

        #endregion
        #region DMS & DM Representation

        /// <summary>
        /// Get access to DMS representation.
        /// </summary>
        public DMS GetDMS(int dp)
        {
            return CalcDMS(ref dp);
        }

        /// <summary>
        /// Get access to DM representation.
        /// </summary>
        public DM GetDM(int dp)
        {
            return CalcDM(ref dp);
        }

        // Build DMS - split into degrees, Minutes and Seconds.
        public DMS CalcDMS(ref int dp)
        {
            bool isNeg = degree >= 0.0;
            double secs = isNeg ? degree * 3600.0 : -degree * 3600.0;

            if (dp >= 0) {
                // Rounding is done on total seconds before the split, so 59.9999" carries into the
                // next minute. For example, 10.5° is 37800 s, which splits into 10° 30' 0".
                secs = Number.Round(secs, dp);
            }
            else {
                // A negative dp asks Neaten to choose the decimal places, up to 9. The chosen
                // count is passed back through dp.
                secs = Number.Neaten(secs, out dp, 9);
            }
            int mins = (int)(secs / 60);
            secs -= mins * 60;
            int degs = mins / 60;
            mins -= degs * 60;

            return new DMS(isNeg, degs, mins, secs);
        }

        /// <summary>
        /// Build DM - split into degrees, and decimal minutes.
        /// </summary>
        public DM CalcDM(ref int dp)
        {
            bool isNeg = degree >= 0.0;
            double mins = isNeg ? degree * 60.0 : -degree * 60.0;

            if (dp >= 0) {
                mins = Number.Round(mins, dp);
            }
            else {
                mins = Number.Neaten(mins, out dp, 9);
            }
            int degs = (int)(mins / 60);
            // For example, 10.25° is 615 minutes, which splits into 10° and 15'.
            mins -= degs * 60;

            return new DM(isNeg, degs, mins);
        }
        #endregion
        #region Conversion as text

        /// <summary>
        /// Gives text representation of value.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}°", Number.Print(degree));
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) {
                return ToString();
            }
            String myformat;
            // Handle ranking.
            if (format[0] == 'r') {
                // An 'r' prefix formats the number with the rest of the string and omits the
                // degree sign. For example, "r0.00" becomes "{0:0.00}".
                myformat = "{0:" + format.Substring(1) + "}";
            }
            else {
                myformat = "{0:" + format + "}°";
            }
            return string.Format(myformat, degree);
        }


        /// <summary>
        /// Attempts to parse text to make a value.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <returns>True if the text was parsed.</returns>
        public static bool TryParse(string text, out Degree result)
        {
            int sign = 1;
            int degInt = 0;
            double degDbl = 0.0;
            bool degDP = false;

            int minInt = 0;
            int secInt = 0;
            double secDbl = 0.0;

            bool isDecimal = false;

            StringParser parser = new StringParser(text);
            result = (Degree)0.0;
            // The sign applies to the whole angle. For example, "12°30'15\"" gives 12 + 30/60 +
            // 15/3600, and "12 30.5" gives 12.5083.
            if (!parser.GetSignInt(ref sign)) {
                return false;
            }
            parser.SkipWhiteSpace();
            if (!parser.GetValue(ref degInt, ref degDbl, ref degDP)) {
                return false;
            }
            if (degDP == true) {
                // A fractional degree value must end the text, since no minutes may follow it.
                isDecimal = true;
            }

            // Get ready for next number.
            parser.SkipCharacter("°");

            // If no number, considder degrees remainder as decimal.
            if (parser.IsEOF || !parser.IsPeekDigit) {
                isDecimal = true;
            }

            if (isDecimal) {
                // Didn't get sufficient, must be decimal degrees.
                parser.SkipWhiteSpace();
                if (!parser.IsEOF) {
                    return false;
                }
                double degs2 = degInt + degDbl;
                result = new Degree(sign * degs2);
                return true;
            }
            // Have minute remainder, so convert remaining degrees to minutes.
            minInt = degInt;

            // Now get minutes.
            parser.SkipWhiteSpace();
            if (!parser.GetValue(ref degInt, ref degDbl, ref degDP)) {
                return false;
            }
            if (degDP == true) {
                isDecimal = true;
            }

            // Get ready for next number.
            parser.SkipCharacter("'");

            // If no number, considder as decimal minutes.
            if (parser.IsEOF || !parser.IsPeekDigit) {
                isDecimal = true;
            }

            if (isDecimal) {
                // Didn't get sufficient, must be decimal minutes.
                parser.SkipWhiteSpace();
                if (!parser.IsEOF) {
                    // Leftover text after decimal minutes makes the parse fail.
                    return false;
                }
                double mins2 = degInt + degDbl;
                result = new Degree(sign * (minInt + mins2 / 60.0));
                return true;
            }
            // Have second remainder, so convert remaining minutes to seconds.
            secInt = degInt;

            // Now get seconds.
            parser.SkipWhiteSpace();
            if (!parser.GetValue(ref degInt, ref degDbl, ref degDP)) {
                return false;
            }

            // Get ready for next number.
            parser.SkipCharacter("\"");

            // Seconds must end the text.
            if (!parser.IsEOF) {
                // Only the closing quote may follow the seconds.
                return false;
            }
            secDbl = degInt + degDbl;
            result = new Degree(sign * (minInt + secInt / 60.0 + secDbl / 3600.0));
            return true;
        }
        #endregion

        #region IXML 

        public string Format(string format)
        {
            return ToString(format, null);
        }

        public object Parse(string format, string text)
        {
            Degree dbl = (Degree)0.0;
            if (!TryParse(text, out dbl)) {
                return null;
            }
            // This also changes the instance it was called on. The returned object is a boxed
            // copy.
            degree = dbl.degree;
            return this;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            string text = reader.ReadElementContentAsString();
            Degree dbl = (Degree)0.0;
            // Unparseable content throws, rather than leaving a default value.
            if (!TryParse(text, out dbl)) {
                throw new FormatException("Unable to decode Degree");
            }
            degree = dbl.degree;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteValue(ToString());
        }
        #endregion
        #region Bytes Representation

        /// <summary>
        /// The number of bytes required to represent this class.
        /// </summary>
        public int BytesRequired
        {
            // One double of 8 bytes.
            get { return 8; }
        }

        /// <summary>
        /// Builds the parameters from a byte buffer (PC order).
        /// </summary>
        public bool Decode(Bytes bytes)
        {
            Stream stream = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(reader);
        }

        /// <summary>
        /// Fills a byte buffer with suitable content (PC ORDER).
        /// </summary>
        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(writer);
            return bytes;
        }

        /// <summary>
        /// Read the class from a stream, with an ordered binary reader.
        /// </summary>
        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            try {
                // The raw stored value is read back with no normalisation. Any read failure
                // returns false and leaves the value unchanged.
                degree = reader.ReadDouble();
                return true;
            }
            catch (Exception ) {
                return false;
            }
        }

        /// <summary>
        /// Write the class to a stream, with an ordered binary writer.
        /// </summary>
        public void WriteTo(System.IO.BinaryWriter writer)
        {
            writer.Write(degree);
        }
        #endregion

    }
}
