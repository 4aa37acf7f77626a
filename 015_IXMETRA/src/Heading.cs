/*
 * Represents a compass heading as one double in degrees, which the Value setter keeps in the
 * interval above 0 up to and including 360, so 0 and -360 both become 360. The constructors, the
 * implicit conversion from double and the Degree arithmetic operators all pass through that
 * setter, while the binary reader and the Radian setter write the field directly. Ordering and the
 * ==/!= operators compare the stored number exactly. Text comes in through TryParse, as decimal
 * degrees or as degrees, minutes and seconds, and goes out through Print, the format overload, XML
 * and a fixed eight-byte binary form.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using IXMETRA.IO;

namespace IXMETRA
{
	public struct Heading : IFormattable, IXmlSerializable, IEditable, 
		IComparable<Heading>, IEquatable<Heading>, IRegularClass<Heading>, ICloneable, IFlattenable 
	{

		// private data:

		private static char[] stoppers;

		/// <summary>
		/// This is the only instance state; every comparison, formatted string and serialised form
		/// is derived from it.
		/// </summary>
		double  degree;		// angle in degrees

		public Heading(double  degrees) 
		{
			// The field is assigned first so that the struct is fully assigned before the property
			// setter uses this.
			degree = 0;
			Value = degrees;
		}

		public Heading(Degree deg)
		{
			degree = 0;
			AsDegree = deg;
		}

		public Heading(Radian rad)
		{
			degree = 0;
			// Copies the degree field of the Radian's AsHeading directly, without passing it
			// through the Value setter here.
			AsRadian = rad;
		}

		// copy constructor, assignment constructor, copy and assignment operators

		public Heading Clone() // as IClonable
		{
	        return new Heading(this);
		}

		public void SetToDefault()
		{
			// Leaves degree at 0, the same as new Heading(); the Value setter would have stored
			// 360 instead, so a default Heading does not compare equal to North.
			degree = 0;
		}

		public void Copy(Heading _head)
		{
            degree = _head.degree;
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}

        public Heading(Heading head)
		{
			degree = head.degree;
		}

		public Heading CreateDefault()
		{
			return new Heading();	
		}

		public static implicit operator Heading(double deg) 
		{
			return new Heading(deg);
		}

		// overrides of standard methods

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if(base.Equals(obj)) return true;
			return false;
		}

		public static Heading operator+(Heading head, Degree deg) 
		{
			// The sum goes through the constructor and is normalised: 350 plus 20 degrees gives
			// 370, which is stored as 10.
			return new Heading(head.degree + deg.Value);
		}

		public static Heading operator-(Heading head, Degree deg) 
		{
			// For example, 10 minus 20 degrees gives -10, which is stored as 350.
			return new Heading(head.degree - deg.Value);
		}

		public static Degree operator-(Heading headOne, Heading headTwo) 
		{
			// The difference of the stored values is passed to Degree as it is: 10 minus 350 gives
			// -340.
			return new Degree(headOne.degree - headTwo.degree);
		}

		public static bool operator <(Heading headOne, Heading headTwo)
		{
            return (headOne.Compare(headTwo) < 0);
		}

		public static bool operator <=(Heading headOne, Heading headTwo)
		{
            return (headOne.Compare(headTwo) <= 0);
		}

		public static bool operator >(Heading headOne, Heading headTwo)
		{
            return (headOne.Compare(headTwo) > 0);
		}

		public static bool operator >=(Heading headOne, Heading headTwo)
		{
            return (headOne.Compare(headTwo) >= 0);
		}
        
		public static bool operator ==(Heading headOne, Heading headTwo)
		{
            return (headOne.Compare(headTwo) == 0);
		}
        
		public static bool operator !=(Heading headOne, Heading headTwo)
		{
            return (headOne.Compare(headTwo) != 0);
		}

		// implementation of IComparable and IEquatable (.NET)
		// interfaces, required for satisfying IRegularClass (IXMETRA).
		// these methods compare two Heading objects by
		// their heading in degrees.

		public int Compare(Heading head)
		{
			// This is an exact double comparison with no tolerance, so 0 and 360 differ here; if
			// either value is NaN, both tests fail and the result is 1.
			if (degree == head.degree) return 0;
			else if (degree < head.degree) return -1;
			else return 1;
		}

		int IComparable<Heading>.CompareTo(Heading head) 
		{
			return this.Compare(head);
		}

		bool IEquatable<Heading>.Equals(Heading head) 
		{
			return (Compare(head) == 0);
		}

		public double Value
		{
			get { return degree; }
			set 
			{
				// reduce angles beyond +1800 degrees
				// (in excess of 5 * 360)
				if (value > 1800) {
					// The pre-reduction keeps the loops below short: 2000 gives floor(5.55) = 5
					// revolutions and becomes 200.
					double revs = Math.Floor(value / 360);
					value -= revs * 360;
				}
				// angles below -1800 degrees (in excess of -5 * 360)
				else if (value < -1800) {
					// -1900 gives 5 revolutions and becomes -100, which the loop below lifts to
					// 260.
					double revs = Math.Floor(-value / 360);
					value += revs * 360;
				}
				// always save Value in degrees
				degree = value;
				// resolve the +/- equivalence and
				// put Value in standard interval 
				// (above 0 up to and including 360)
				while (degree > 360) degree -= 360;
				while (degree <= 0)  degree += 360;
			}
		}

		public Degree AsDegree
		{
			get { return new Degree(degree); }
			set { Value = value.Value; }
		}

		public Radian AsRadian
		{
			// Built from this Heading by the Radian constructor; Sin, Cos and Tan below all go
			// through it.
			get { return new Radian(this); }
			set { degree = value.AsHeading.degree; }
		}

		public double Sin
		{
			get { return this.AsRadian.Sin; }
		}

		public double Cos
		{
			get { return this.AsRadian.Cos; }
		}

		public double Tan
		{
			get { return this.AsRadian.Tan; }
		}

		// override standard method
		public override string ToString()
		{
			return this.Print();
		}

		/// <summary>
		/// The static initialisers use the constructor, so North is stored as 360, not 0.
		/// </summary>
		private static Heading north = new Heading(360);
		private static Heading east = new Heading(90);
		private static Heading south = new Heading(180);
		private static Heading west = new Heading(270);

		#region IFormattable Members

		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (string.IsNullOrEmpty(format)) 
			{
				return ToString();
			}

			string actFormat;

			// A leading 'r' drops the degree sign and uses the rest of the string as the numeric
			// format.
			if (format[0] == 'r')
			{
				actFormat = "{0:" + format.Substring(1) + "}";
			}
			else
			{
				actFormat = "{0:" + format + "}°";
			}

			// formatProvider is not passed on, so string.Format uses the current culture.
			string result = string.Format(actFormat, degree);

			// i counts the characters before the first '.' or degree sign, or is the whole length
			// when neither appears.
			int i = result.IndexOfAny(Stoppers);
			if (i < 0) i = result.Length;

			// fewer than three digits before the point?
			if (i < 3)
			{
				// yes, so pad with leading zeros
				string prefix = new string('0', 3-i);
				// For example, format F1 on 5.5 gives "5.5°", i is 1, and the result is "005.5°";
				// r0 on 45 gives "45" and then "045".
				return prefix + result;
			}
			else
			{
				return result;
			}
		}

		public string Print()
		{
			return string.Format("{0}°", Number.Print(degree, -1, 3));
		}

		public string Print(int nDP)
		{
			return string.Format("{0}°", Number.Print(degree, nDP, 3));
		}

		private static char[] Stoppers
		{
			get
			{
				// Built on first use and then cached in the static field.
				if (stoppers == null)
				{
					string s = ".°";

					stoppers = s.ToCharArray();
				}
				return stoppers;
			}
		}
		#endregion

		#region IParsable Members

		#region Parsable Heading As Text

		public static bool TryParse(string text, out Heading result)
		{
			int    whole = 0;
			double frac  = 0;
			bool   dec   = false;
			int    degW  = 0;
			int    minW  = 0;
			double secD  = 0;
			bool fail = false;
			StringParser parser = new StringParser(text);
			// The implicit conversion from 0 yields a stored 360, which is what result holds when
			// this method returns false.
			result = 0.0d;
			parser.SkipWhiteSpace();
			if (!parser.GetValue(ref whole, ref frac, ref dec)) return false;
			// A number with a decimal part is treated as the last component, so only whitespace
			// may follow it.
			if (dec) fail = true;
			parser.SkipCharacter("°");
			// With nothing after the degree sign, or no digit next, the text is taken as plain
			// decimal degrees.
			if (parser.IsEOF || !parser.IsPeekDigit) fail = true;
			if (fail)
			{
				parser.SkipWhiteSpace();
				if (!parser.IsEOF) return false;
				double d = whole + frac;
				result = new Heading(d);
				return true;
			}
			// Once minutes follow, only the integer part is kept as degrees.
			degW = whole;
			parser.SkipWhiteSpace();
			if (!parser.GetValue(ref whole, ref frac, ref dec)) return false;
			if (dec) fail = true;
			parser.SkipCharacter("'");
			if (parser.IsEOF || !parser.IsPeekDigit) fail=true;
			if (fail)
			{
				parser.SkipWhiteSpace();
                if (!parser.IsEOF) return false;
				double d = whole + frac;
				// For example, "12°30'" gives 12 + 30/60 = 12.5.
				result = new Heading(degW + d/60);
				return true;
			}
			minW = whole;
			parser.SkipWhiteSpace();
			if (!parser.GetValue(ref whole, ref frac, ref dec)) return false;
			parser.SkipCharacter("\"");
			// Unlike the earlier stages, no trailing whitespace is skipped here before the end
			// check.
			if (!parser.IsEOF) return false;
			secD = whole + frac;
			// For example, "12°30'36\"" gives 12 + 0.5 + 0.01 = 12.51.
			result = new Heading(degW + minW/60d + secD/3600);
			return true;
		}
		#endregion
		#endregion

		public static Heading North
		{
			get { return north; }
		}

		public static Heading East
		{
			get { return east; }
		}

		public static Heading South
		{
			get { return south; }
		}

		public static Heading West
		{
			get { return west; }
		}

        #region IFormattable Members

        public string Format(string format)
		{
			return ToString(format, null);
		}
        #endregion

        #region IParsable Members

        /// <summary>
        /// The format argument is ignored. On failure null is returned and this is left unchanged;
        /// on success this is updated and a boxed copy is returned.
        /// </summary>
        public object Parse(string format, string text)
		{
			Heading result;
            
			if (!TryParse(text, out result)) return null;
			this.degree = result.degree;
			return this;
		}

        #endregion

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// The text written by WriteXml is read back through TryParse, so Print's output must
			// stay in a form TryParse accepts; any other text throws.
			string s = reader.ReadElementContentAsString();
			Heading head;
			if (!TryParse(s, out head)) 
			{
				throw new FormatException("Unable to decode Heading");
			}
			this.degree = head.degree;
		}

		public void WriteXml(XmlWriter writer)
		{
			// Do not serialise the raw value, because of perceived difficulties
			// in maintaining portability based on IEEE float bindings. 
			writer.WriteValue(this.Print());
		}

		#endregion

		#region IBinaryStreamable Members

		public int BytesRequired 
		{
			// Eight bytes, the raw double, matching what WriteTo writes.
			get { return sizeof(double); } // all future 
						  // versions of this struct
						  // should abide this rule!
		}

		public bool Decode(Bytes bytes)
		{
			Stream        stream = new BytesReader(bytes);
			// Bytes are read in the order named by ByteOrder.PC, the same order Encode writes.
			OrderedBinaryReader reader = new OrderedBinaryReader(stream,
				                                               ByteOrder.PC);
			return ReadFrom(reader);
		}

		public Bytes Encode()
		{
			Bytes  bytes  = new Bytes();
			// Capacity is set up front to the eight bytes that WriteTo will produce.
			bytes.Capacity = this.BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream,
				                                               ByteOrder.PC);
			this.WriteTo(writer);
			return bytes;
		}

		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// The raw value is stored without the Value setter's normalisation; any exception
				// from the reader, such as running out of data, yields false.
				this.degree = reader.ReadDouble();
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		public void WriteTo(BinaryWriter writer)
		{
			// Writes the stored double unchanged, as eight bytes.
			writer.Write(this.degree);
		}

		#endregion
	}
}
