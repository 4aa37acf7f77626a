using System;
using System.Windows.Forms;

namespace IXMETRA.Forms
{
    /// An object which can transfer to and from textual data.
    public class HeadingIO : ITextIO
    {
        // Access to the type.
        public Type BaseType
        {
            get
            {
                return typeof(Heading);
            }
        }

        // Convert to and from doubles.
        public bool HasDoubleRepesentation
        {
            get
            {
                return true;
            }
        }
        public double ToDouble(object obj)
        {
            Heading cog = (Heading)obj;
            return cog.Value;
        }
        public object FromDouble(double d)
        {
            return new Heading(d);
        }

        // Convert to and from decimals - we pretend those are ok as well currently.
        public bool HasDecimalRepesentation
        {
            get
            {
                return true;
            }
        }
        public decimal ToDecimal(object obj)
        {
            Heading cog = (Heading)obj;
            // The cast to decimal throws OverflowException for NaN, infinity or values outside
            // decimal's range.
            return (decimal)cog.Value;
        }
        public object FromDecimal(decimal dec)
        {
            return new Heading((double)dec);
        }

        // The formal object to text IO.
        public string FormatObject(object obj)
        {
            Heading t = (Heading)obj;
            return t.Print();
        }
        public object ParseObject(string text)
        {
            // Strip away a now optional trailing degree sign.
            int i = text.IndexOf('°');
            // Only a degree sign after the first character is cut off; at position 0 it stays and
            // parsing fails. Anything after the sign is dropped too.
            if (i > 0)
            {
                text = text.Substring(0, i);
            }

            // Parse the gubbins.
            double d;
            // Unparseable text gives null rather than an exception. TryParse uses the current
            // culture.
            if (double.TryParse(text, out d) == false)
            {
                return null;
            }
            return new Heading(d);
        }
    }

	/// An object which transfers degrees to and from textual values.
    public class DegreeIO : ITextIO
    {
        // Access to the type.
        public Type BaseType
        {
            get
            {
                return typeof(Degree);
            }
        }

        // Convert to and from doubles.
        public bool HasDoubleRepesentation
        {
            get
            {
                return true;
            }
        }
        public double ToDouble(object obj)
        {
            Degree cog = (Degree)obj;
            return cog.Value;
        }
        public object FromDouble(double d)
        {
            return new Degree(d);
        }

        // Convert to and from decimals - we pretend those are ok as well currently.
        public bool HasDecimalRepesentation
        {
            get
            {
                return true;
            }
        }
        public decimal ToDecimal(object obj)
        {
            Degree cog = (Degree)obj;
            // The cast to decimal throws for NaN, infinity or values outside decimal's range.
            return (decimal)cog.Value;
        }
        public object FromDecimal(decimal dec)
        {
            return new Degree((double)dec);
        }

        // The formal object to text IO.
        public string FormatObject(object obj)
        {
            Degree t = (Degree)obj;
            // Uses ToString, unlike HeadingIO which uses Print, so the two format text
            // differently.
            return t.ToString();
        }
        public object ParseObject(string text)
        {
            // Strip away a now optional trailing degree sign.
            int i = text.IndexOf('°');
            // Same rule as HeadingIO: text from the first degree sign on is dropped, unless the
            // sign comes first.
            if (i > 0)
            {
                text = text.Substring(0, i);
            }

            // Parse the gubbins.
            double d;
            if (double.TryParse(text, out d) == false)
            {
                return null;
            }
            return new Degree(d);
        }
    }
}
