/*
 * Holds an angle in radians and converts it to and from Degree and Heading by multiplying by
 * Pi/180 or 180/Pi, with no wrapping. Trigonometric members read the stored value through
 * System.Math, and the Arc functions build a Radian from a Math inverse. SemiCircle only stores
 * its value.
 */
using System;

namespace IXMETRA
{
   /// <summary>
   /// An angle held in radians. The value is kept as given: it is not wrapped into any band.
   /// </summary>
   public struct Radian
   {
      private double radian;

      public Radian(double radians)
      {
         radian = radians;
      }

      public Radian(Degree degree)
      {
         // 180 degrees gives Pi. The degree value is not wrapped first, so 540 degrees gives 3 Pi.
         radian = degree.Value * Math.PI / 180.0;
      }

      public Radian(Heading heading)
      {
         radian = heading.Value * Math.PI / 180.0;
      }

      public Radian(Radian other)
      {
         radian = other.radian;
      }

      public double Value
      {
         get { return radian; }
         set { radian = value; }
      }

      public static Radian Zero
      {
         get { return new Radian(0.0); }
      }

      public Degree AsDegree
      {
         // Pi gives 180 degrees, and 3 Pi gives 540 degrees.
         get { return new Degree(radian * 180.0 / Math.PI); }
      }

      public Heading AsHeading
      {
         get { return new Heading(radian * 180.0 / Math.PI); }
      }

      public double Sin { get { return Math.Sin(radian); } }
      public double Cos { get { return Math.Cos(radian); } }
      public double Tan { get { return Math.Tan(radian); } }
      /// <summary>
      /// Sine, Cosine and Tangent give the same results as Sin, Cos and Tan.
      /// </summary>
      public double Sine { get { return Math.Sin(radian); } }
      public double Cosine { get { return Math.Cos(radian); } }
      public double Tangent { get { return Math.Tan(radian); } }

      /// <summary>Sine of the angle multiplied by a factor, sin(factor * angle).</summary>
      public double SinXF(double factor) { return Math.Sin(radian * factor); }
      /// <summary>
      /// Factor 2 on 30 degrees gives cos 60 degrees = 0.5.
      /// </summary>
      public double CosXF(double factor) { return Math.Cos(radian * factor); }
      public double TanXF(double factor) { return Math.Tan(radian * factor); }

      /// <summary>Sine of the angle raised to a power, sin(angle)^power.</summary>
      public double SinPowN(double power) { return Math.Pow(Math.Sin(radian), power); }
      /// <summary>
      /// Math.Pow returns NaN for a negative cosine raised to a non-integer power.
      /// </summary>
      public double CosPowN(double power) { return Math.Pow(Math.Cos(radian), power); }
      public double TanPowN(double power) { return Math.Pow(Math.Tan(radian), power); }

      public static Radian ArcSin(double value) { return new Radian(Math.Asin(value)); }
      /// <summary>
      /// Math.Acos returns 0 to Pi, and NaN for an argument outside [-1, 1]. Math.Asin in ArcSin
      /// behaves the same way.
      /// </summary>
      public static Radian ArcCos(double value) { return new Radian(Math.Acos(value)); }
      public static Radian ArcTan(double tangent) { return new Radian(Math.Atan(tangent)); }
      /// <summary>
      /// Atan2 uses the signs of both arguments to find the quadrant and returns -Pi to Pi.
      /// ArcTan(-1, -1) gives -3/4 Pi, where the one-argument form would give 1/4 Pi.
      /// </summary>
      public static Radian ArcTan(double opposite, double adjacent) { return new Radian(Math.Atan2(opposite, adjacent)); }
      public static Radian ArcTangent(double tangent) { return ArcTan(tangent); }
      public static Radian ArcTangent(double opposite, double adjacent) { return ArcTan(opposite, adjacent); }

      public static Radian operator -(Radian one) { return new Radian(-one.radian); }
      public static Radian operator +(Radian one, Radian two) { return new Radian(one.radian + two.radian); }
      public static Radian operator -(Radian one, Radian two) { return new Radian(one.radian - two.radian); }

      public override string ToString()
      {
         // Prints the raw radians in the current culture's default format.
         return radian.ToString();
      }
   }

   /// <summary>
   /// An angle in semi-circles: 1 semi-circle is Pi radians, as GNSS navigation messages use.
   /// </summary>
   public struct SemiCircle
   {
      private double value;

      public SemiCircle(double semiCircles)
      {
         value = semiCircles;
      }

      public double Value
      {
         get { return value; }
         set { this.value = value; }
      }
   }
}
