/*
 * Holds an angle as a single mutable Radian value. Constructors and From* factories turn degrees,
 * headings or semicircles into that value, and the As* properties convert it back out. Comparisons
 * and the ordering operators wrap both values in SAngle and reuse SAngle.Compare. Equality and
 * hashing use the exact radian double. Arithmetic operators always return new Angle objects and
 * leave their operands untouched. Text shows degrees, while Encode/Decode and WriteTo/ReadFrom
 * carry the radian value as one 8-byte double in ByteOrder.PC order.
 */
using System;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA
{
   /// <summary>
   /// Reference type angle, held internally as a <c>Radian</c> value. <c>SAngle</c> is its value
   /// type twin with the same conversions; each converts implicitly into the other.
   /// </summary>
   public class Angle : IFormattable, IFlattenable, ICloneable
   {
      /// <summary>
      /// The only state; every unit view reads and writes through this one value, so setting
      /// AsDegree replaces whatever AsRadian held.
      /// </summary>
      private Radian radian;

      public Angle() { radian = Radian.Zero; }
      public Angle(Angle angle) { radian = angle.radian; }
      public Angle(SAngle angle) { radian = angle.AsRadian; }
      public Angle(Radian _radian) { radian = _radian; }
      public Angle(Degree degree) { radian = new Radian(degree); }
      public Angle(Heading heading) { radian = new Radian(heading); }
      /// <summary>
      /// Semicircles become radians by multiplying by Pi, e.g. 0.5 semicircles gives Pi/2.
      /// </summary>
      public Angle(SemiCircle semi) { radian = new Radian(semi.Value * Math.PI); }

      public static implicit operator Angle(SAngle angle)
      {
         return new Angle(angle);
      }

      public static Angle FromRadians(double radians) { return new Angle(new Radian(radians)); }
      public static Angle FromDegrees(double degrees) { return new Angle(new Degree(degrees)); }
      public static Angle FromHeading(double degrees) { return new Angle(new Heading(degrees)); }
      public static Angle FromSemiCircles(double semiCircles) { return new Angle(new SemiCircle(semiCircles)); }

      public Angle Clone() { return new Angle(this); }
      object ICloneable.Clone() { return Clone(); }

      /// <summary>
      /// Set changes this object in place, so every holder of this reference sees the new value,
      /// unlike the operators, which build new angles.
      /// </summary>
      public void Set(Angle angle) { radian = angle.radian; }

      public Radian AsRadian
      {
         get { return radian; }
         set { radian = value; }
      }

      public Degree AsDegree
      {
         get { return radian.AsDegree; }
         set { radian = new Radian(value); }
      }

      public Heading AsHeading
      {
         get { return radian.AsHeading; }
         set { radian = new Radian(value); }
      }

      public double AsSemiCircle
      {
         // The inverse of the semicircle constructor: radians divided by Pi, e.g. Pi/2 reads back
         // as 0.5.
         get { return radian.Value / Math.PI; }
         set { radian = new Radian(value * Math.PI); }
      }

      /// <summary>
      /// The test is exact, so a rounding residue such as 1e-16 radians does not count as zero.
      /// </summary>
      public bool IsZero { get { return radian.Value == 0; } }

      #region Comparing

      /// <summary>Exact comparison: 0 if equal, -1 if the first is less, 1 otherwise.</summary>
      public static int Compare(Angle one, Angle two)
      {
         // A tolerance of 0 makes this an exact comparison of the radian doubles.
         return Compare(one, two, 0);
      }

      /// <summary>
      /// Comparison within a tolerance in radians; zero means exact. Raw radian values are
      /// compared, so 0 and 2*Pi differ.
      /// </summary>
      public static int Compare(Angle one, Angle two, double tol)
      {
         // Both arguments must be non-null because their fields are read directly; the operators
         // reach this only after Cmp has handled nulls.
         return SAngle.Compare(new SAngle(one.radian), new SAngle(two.radian), tol);
      }

      /// <summary>
      /// The hash comes from the same double that Equals compares, so equal angles hash alike.
      /// </summary>
      public override int GetHashCode() { return radian.Value.GetHashCode(); }

      public override bool Equals(object obj)
      {
         Angle other = obj as Angle;
         if (other == null) return false;
         // This is exact and agrees with ==, which goes through Compare with a tolerance of 0.
         return radian.Value == other.radian.Value;
      }

      /// <summary>
      /// Orders null below every angle and treats two nulls as equal, so == and the ordering
      /// operators never throw on null operands.
      /// </summary>
      static int Cmp(Angle one, Angle two)
      {
         if (ReferenceEquals(one, two)) return 0;
         if (ReferenceEquals(one, null)) return -1;
         if (ReferenceEquals(two, null)) return 1;
         return Compare(one, two);
      }

      public static bool operator ==(Angle one, Angle two) { return Cmp(one, two) == 0; }
      public static bool operator !=(Angle one, Angle two) { return Cmp(one, two) != 0; }
      public static bool operator <(Angle one, Angle two) { return Cmp(one, two) < 0; }
      public static bool operator >(Angle one, Angle two) { return Cmp(one, two) > 0; }
      public static bool operator <=(Angle one, Angle two) { return Cmp(one, two) <= 0; }
      public static bool operator >=(Angle one, Angle two) { return Cmp(one, two) >= 0; }

      /// <summary>
      /// The SAngle operand converts implicitly into a new Angle. There is no null check, so the
      /// Angle operand must be non-null.
      /// </summary>
      public static bool operator <(Angle one, SAngle two) { return Compare(one, two) < 0; }
      public static bool operator >(Angle one, SAngle two) { return Compare(one, two) > 0; }
      public static bool operator <(SAngle one, Angle two) { return Compare(one, two) < 0; }
      public static bool operator >(SAngle one, Angle two) { return Compare(one, two) > 0; }
      public static bool operator <=(Angle one, SAngle two) { return Compare(one, two) <= 0; }
      public static bool operator >=(Angle one, SAngle two) { return Compare(one, two) >= 0; }
      public static bool operator <=(SAngle one, Angle two) { return Compare(one, two) <= 0; }
      public static bool operator >=(SAngle one, Angle two) { return Compare(one, two) >= 0; }

      #endregion

      #region Arithmetic

      public static Angle operator -(Angle one) { return new Angle(-one.radian); }
      public static Angle operator +(Angle one, Angle two) { return new Angle(one.radian + two.radian); }
      public static Angle operator -(Angle one, Angle two) { return new Angle(one.radian - two.radian); }
      /// <summary>
      /// Scales the raw radian value. For example, 30 degrees times 3 holds 3 * Pi/6 = Pi/2
      /// radians.
      /// </summary>
      public static Angle operator *(Angle one, double factor) { return new Angle(new Radian(one.radian.Value * factor)); }
      public static Angle operator *(double factor, Angle one) { return new Angle(new Radian(one.radian.Value * factor)); }
      public static Angle operator /(Angle one, double factor) { return new Angle(new Radian(one.radian.Value / factor)); }
      /// <summary>
      /// The ratio of two angles is a plain number. Dividing by a zero angle follows IEEE double
      /// rules and gives infinity or NaN.
      /// </summary>
      public static double operator /(Angle one, Angle two) { return one.radian.Value / two.radian.Value; }

      #endregion

      #region Trigonometry

      public double Sin { get { return radian.Sin; } }
      public double Cos { get { return radian.Cos; } }
      public double Tan { get { return radian.Tan; } }
      public double Sine { get { return radian.Sine; } }
      public double Cosine { get { return radian.Cosine; } }
      public double Tangent { get { return radian.Tangent; } }

      public double SinXF(double factor) { return radian.SinXF(factor); }
      public double CosXF(double factor) { return radian.CosXF(factor); }
      public double TanXF(double factor) { return radian.TanXF(factor); }
      public double SinPowN(double power) { return radian.SinPowN(power); }
      public double CosPowN(double power) { return radian.CosPowN(power); }
      public double TanPowN(double power) { return radian.TanPowN(power); }

      /// <summary>2D dot product of the two angles' unit vectors, i.e. cos(this - angle).</summary>
      public double Dot(Angle angle) { return Sin * angle.Sin + Cos * angle.Cos; }

      public static Angle ArcSin(double value) { return new Angle(Radian.ArcSin(value)); }
      public static Angle ArcCos(double value) { return new Angle(Radian.ArcCos(value)); }
      public static Angle ArcTan(double tangent) { return new Angle(Radian.ArcTan(tangent)); }
      public static Angle ArcTan(double opposite, double adjacent) { return new Angle(Radian.ArcTan(opposite, adjacent)); }
      /// <summary>
      /// ArcTangent is only another name for ArcTan and adds no behaviour.
      /// </summary>
      public static Angle ArcTangent(double tangent) { return ArcTan(tangent); }
      public static Angle ArcTangent(double opposite, double adjacent) { return ArcTan(opposite, adjacent); }

      #endregion

      #region Constants

      // A new object each time, so a caller that changes the returned angle changes only its copy.
      public static Angle Zero { get { return new Angle(); } }
      public static Angle D30 { get { return FromDegrees(30); } }
      public static Angle D45 { get { return FromDegrees(45); } }
      public static Angle D60 { get { return FromDegrees(60); } }
      public static Angle D90 { get { return FromDegrees(90); } }
      /// <summary>
      /// The larger constants are built from Math.PI in radians, not from degree values.
      /// </summary>
      public static Angle D180 { get { return FromRadians(Math.PI); } }
      public static Angle D270 { get { return FromRadians(Math.PI * 1.5); } }
      public static Angle D360 { get { return FromRadians(Math.PI * 2); } }
      public static Angle Pi { get { return FromRadians(Math.PI); } }
      public static Angle PiByTwo { get { return FromRadians(Math.PI / 2); } }
      public static Angle TwoPi { get { return FromRadians(Math.PI * 2); } }

      #endregion

      #region Text and bytes

      /// <summary>
      /// Text is always in degrees through Degree's own formatting, even though the value is held
      /// in radians.
      /// </summary>
      public override string ToString() { return AsDegree.ToString(); }

      public string ToString(string format, IFormatProvider formatProvider)
      {
         return AsDegree.ToString(format, formatProvider);
      }

      /// <summary>
      /// Eight is the size of the one double that WriteTo writes.
      /// </summary>
      public int BytesRequired { get { return 8; } }

      public bool Decode(Bytes bytes)
      {
         // Decode must use the same ByteOrder.PC as Encode, or the double would be read with its
         // bytes reversed.
         return ReadFrom(new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC));
      }

      public Bytes Encode()
      {
         Bytes bytes = new Bytes();
         // Presetting the capacity to the known 8 bytes lets the writer fill the buffer without
         // growing it.
         bytes.Capacity = BytesRequired;
         WriteTo(new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC));
         return bytes;
      }

      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            // The field is assigned only after ReadDouble succeeds. Any failure, such as too few
            // bytes, returns false and leaves the old angle in place.
            radian = new Radian(reader.ReadDouble());
         }
         catch (Exception)
         {
            return false;
         }
         return true;
      }

      public void WriteTo(BinaryWriter writer)
      {
         // The double cast writes exactly the 8 bytes that BytesRequired and ReadFrom expect.
         writer.Write((double)radian.Value);
      }

      #endregion
   }
}
