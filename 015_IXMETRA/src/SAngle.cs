using System;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA
{
   /// <summary>
   /// Value type angle, held internally as a <c>Radian</c> value, with
   /// conversions to degrees, headings and semi-circles.
   /// </summary>
   public struct SAngle : IFormattable,
                           IFlattenable
   {
      /// <summary>
      /// The angle is always held in radians, so every other unit is converted on each read and
      /// write.
      /// </summary>
      private Radian radian ;

      /// <summary>
      /// Defines an angle based upon a <c>Radian</c> value.
      /// </summary>
      /// <param name="_radian">
      /// Angle <c>Radian</c> value.
      /// </param>
      public SAngle(Radian _radian) {
         radian = _radian ;
      }

      /// <summary>
      /// Defines an angle based upon a <c>Degree</c> value.
      /// </summary>
      /// <param name="degree">
      /// Angle <c>Degree</c> value.
      /// </param>
      public SAngle(Degree degree) {
         radian = new Radian(degree) ;
      }

      /// <summary>
      /// Defines an angle based upon a <c>Heading</c> value.
      /// </summary>
      /// <param name="heading">
      /// Angle <c>Heading</c> value.
      /// </param>
      public SAngle(Heading heading) {
         radian = new Radian(heading) ;
      }

      /// <summary>
      /// Defines an angle by copying another angle's value.
      /// </summary>
      /// <param name="angle">
      /// <c>Angle</c> to be copied.
      /// </param>
      public SAngle(SAngle angle) {
         radian = angle.radian ;
      }
      
      /// <summary>
      /// Defines an angle based upon a semi-circle value.
      /// </summary>
      /// <param name="semi">
      /// The semi-circle value.
      /// </param>
      public SAngle(SemiCircle semi) {
         // A struct constructor must assign every field before it may call an instance member such
         // as the AsSemiCircle setter, so radian is zeroed first and then overwritten.
         radian = Radian.Zero ;
         // One semicircle is Pi radians, so 0.5 stores Pi/2 and -1 stores -Pi.
         AsSemiCircle = semi.Value ;
      }


      /// <summary>
      /// Implicit conversion of <c>Angle</c> value into an <c>SAngle</c>.
      /// </summary>
      /// <param name="angle">
      /// <c>Angle</c> to be converted.
      /// </param>
      /// <returns>
      /// Converted <c>SAngle</c> value.
      /// </returns>
      public static implicit operator SAngle(Angle angle) {
         // Only the radian value is carried across. Because the conversion is implicit, an Angle
         // can be passed wherever an SAngle is expected.
         return new SAngle(angle.AsRadian) ;
      }

      /// <summary>
      /// Implicit conversion of <c>Degree</c> value into an <c>SAngle</c>.
      /// </summary>
      /// <param name="degree">
      /// <c>Degree</c> to be converted.
      /// </param>
      /// <returns>
      /// Converted <c>SAngle</c> value.
      /// </returns>
      public static implicit operator SAngle(Degree degree) {
         return new SAngle(degree) ;
      }

      /// <summary>
      /// Implicit conversion of <c>Heading</c> value into an <c>SAngle</c>.
      /// </summary>
      /// <param name="heading">
      /// <c>Heading</c> to be converted.
      /// </param>
      /// <returns>
      /// Converted <c>SAngle</c> value.
      /// </returns>
      public static implicit operator SAngle(Heading heading) {
         return new SAngle(heading) ;
      }
      
      /// <summary>
      /// Implicit conversion of <c>Radian</c> value into an <c>SAngle</c>.
      /// </summary>
      /// <param name="_radian">
      /// <c>Radian</c> to be converted.
      /// </param>
      /// <returns>
      /// Converted <c>SAngle</c> value.
      /// </returns>
      public static implicit operator SAngle(Radian _radian) {
         return new SAngle(_radian) ;
      }
      
      /// <summary>
      /// Implicit conversion of <c>SemiCircle</c> value into an 
      /// <c>SAngle</c>.
      /// </summary>
      /// <param name="semi">
      /// <c>SemiCircle</c> to be converted.
      /// </param>
      /// <returns>
      /// Converted <c>SAngle</c> value.
      /// </returns>
      public static implicit operator SAngle(SemiCircle semi) {
         return new SAngle(semi) ;
      }
      
      /// <summary>
      /// Defines angle from a radian value.
      /// </summary>
      /// <param name="radians">
      /// Angle in radians.
      /// </param>
      /// <returns>
      /// Converted <c>SAngle</c> value.
      /// </returns>
      public static SAngle FromRadians(double radians) {
         return new SAngle(new Radian(radians)) ;
      }

      /// <summary>
      /// Defines angle from a degree value.
      /// </summary>
      /// <param name="degrees">
      /// Angle in degrees.
      /// </param>
      /// <returns>
      /// Converted <c>SAngle</c> value.
      /// </returns>
      public static SAngle FromDegrees(double degrees) {
         return new SAngle(new Degree(degrees)) ;
      }

      /// <summary>
      /// Defines angle from a heading value.
      /// </summary>
      /// <param name="degrees">
      /// Heading in degrees.
      /// </param>
      /// <returns>
      /// Converted <c>SAngle</c> value.
      /// </returns>
      public static SAngle FromHeading(double degrees) {
         return new SAngle(new Heading(degrees)) ;
      }
      
      /// <summary>
      /// Defines angle from semi-circle value.
      /// </summary>
      /// <param name="semiCircles">
      /// The semi-circle value.
      /// </param>
      /// <returns>
      /// Converted <c>SAngle</c> value.
      /// </returns>
      public static SAngle FromSemiCircles(double semiCircles) {
         return new SAngle(new SemiCircle(semiCircles)) ;
      }

      /// <summary>
      /// Hashes the same field Equals compares, so equal angles hash alike.
      /// </summary>
      public override int GetHashCode() {
         return radian.GetHashCode() ;
      }

      /// <summary>
      /// Override of <c>Equals</c> to detect whether two angles are
      /// precisely equal.  Use the <c>Compare</c> function to compare
      /// with a tolerance.
      /// </summary>
      /// <param name="obj">
      /// Comparison object
      /// </param>
      public override bool Equals(object obj)
      {
         // ValueType.Equals compares the fields of two SAngle values. An argument of any other
         // type, even a Radian of the same value, gives false.
         if (base.Equals(obj)) {
            return true ;
         }
         return false ;
      }
      
      /// <summary>
      /// Tests whether two angles are exactly equal.
      /// </summary>
      /// <remarks>
      /// To compare within a tolerance, use the Compare function which
      /// accepts a user defined discriminator.
      /// </remarks>
      /// <param name="one">
      /// First angle.
      /// </param>
      /// <param name="two">
      /// Second angle.
      /// </param>
      /// <returns>
      /// TRUE if <c>one - two</c> is zero.
      /// </returns>
      public static bool operator == (SAngle one, SAngle two) {
         // Uses the exact Compare on the radian values, with no tolerance.
         return Compare(one,two)==0 ;
      }

      /// <summary>
      /// Tests whether two angles differ.
      /// </summary>
      /// <remarks>
      /// To compare within a tolerance, use the Compare function which
      /// accepts a user defined discriminator.
      /// </remarks>
      /// <param name="one">
      /// First angle in comparison.
      /// </param>
      /// <param name="two">
      /// Second angle in comparison.
      /// </param>
      /// <returns>
      /// TRUE if <c>one - two</c> is not zero.
      /// </returns>
      public static bool operator != (SAngle one, SAngle two) {
         return Compare(one,two)!=0 ;
      }
      
      /// <summary>
      /// Tests if the first angle is less than or equal to the second angle.
      /// </summary>
      /// <remarks>
      /// To compare within a tolerance, use the Compare function which
      /// accepts a user defined discriminator.
      /// </remarks>
      /// <param name="one">
      /// First angle in comparison.
      /// </param>
      /// <param name="two">
      /// Second angle in comparison.
      /// </param>
      /// <returns>
      /// TRUE if <c>one &lt;= two</c>.
      /// </returns>
      public static bool operator <= (SAngle one, SAngle two) {
         return Compare(one,two)<=0 ;
      }

      /// <summary>
      /// Tests if the first angle is less than the second angle.
      /// </summary>
      /// <remarks>
      /// To compare within a tolerance, use the Compare function which
      /// accepts a user defined discriminator.
      /// </remarks>
      /// <param name="one">
      /// First angle in comparison.
      /// </param>
      /// <param name="two">
      /// Second angle in comparison.
      /// </param>
      /// <returns>
      /// TRUE if <c>one &lt; two</c>.
      /// </returns>
      public static bool operator < (SAngle one, SAngle two) {
         return Compare(one,two)<0 ;
      }
      
      /// <summary>
      /// Tests if the first angle is greater than or equal to the 
      /// second angle.
      /// </summary>
      /// <remarks>
      /// To compare within a tolerance, use the Compare function which
      /// accepts a user defined discriminator.
      /// </remarks>
      /// <param name="one">
      /// First angle in comparison.
      /// </param>
      /// <param name="two">
      /// Second angle in comparison.
      /// </param>
      /// <returns>
      /// TRUE if <c>one &gt;= two</c>.
      /// </returns>
      public static bool operator >= (SAngle one, SAngle two) {
         return Compare(one,two)>=0 ;
      }

      /// <summary>
      /// Tests if the first angle is greater than the second angle.
      /// </summary>
      /// <remarks>
      /// To compare within a tolerance, use the Compare function which
      /// accepts a user defined discriminator.
      /// </remarks>
      /// <param name="one">
      /// First angle in comparison.
      /// </param>
      /// <param name="two">
      /// Second angle in comparison.
      /// </param>
      /// <returns>
      /// TRUE if <c>one &gt; two</c>.
      /// </returns>
      public static bool operator > (SAngle one, SAngle two) {
         return Compare(one,two)>0 ;
      }

      /// <summary>
      /// Exact comparison between two angles.
      /// </summary>
      /// <param name="one">
      /// First angle in comparison.
      /// </param>
      /// <param name="two">
      /// Second angle in comparison.
      /// </param>
      /// <returns>
      /// 0 if the angles are equal, -1 if the first is less, 1 if the
      /// first is greater.
      /// </returns>
      public static int Compare(SAngle one, SAngle two)
      {
         // A tolerance of 0 selects the exact-equality branch of the overload below.
         return Compare(one, two, 0) ;
      }
      
      /// <summary>
      /// Comparison between two angles within a tolerance.
      /// </summary>
      /// <param name="one">
      /// First angle in comparison.
      /// </param>
      /// <param name="two">
      /// Second angle in comparison.
      /// </param>
      /// <param name="tol">
      /// Tolerance in radians; zero means exact comparison.
      /// </param>
      /// <returns>
      /// 0 if the angles differ by less than the tolerance, -1 if the first
      /// is less, 1 if the first is greater.
      /// </returns>
      public static int Compare(SAngle one, SAngle two, double tol)
      {
         // Only the raw radian values are compared. Nothing wraps angles, so 0 and 2*Pi are not
         // treated as equal.
         double diff = one.radian.Value - two.radian.Value ;
         // With tol 0 only an exact difference of 0 counts as equal. Otherwise the open interval
         // (-tol, tol) counts, so with tol 0.01 a difference of 0.005 gives 0 but exactly 0.01
         // gives 1.
         if (tol == 0)
         {
            if (diff == 0)
               return 0 ;
         }
         else if (diff > -tol && diff < tol)
         {
            return 0 ;
         }

         // A NaN difference fails every test above and this one, so any comparison with NaN
         // returns 1. Then == is false while > and >= are true.
         if (diff < 0)
         {
            return -1 ;
         }
         return 1 ;
      }

      /// <summary>
      /// <c>Radian</c> representation of this angle.
      /// </summary>
      public Radian AsRadian {
         get { return radian ; }
         set { radian = value ; }
      }

      /// <summary>
      /// <c>Degree</c> representation of this angle.
      /// </summary>
      public Degree AsDegree {
         get { return radian.AsDegree ; }
         set { radian = new Radian(value) ; }
      }

      /// <summary>
      /// <c>Heading</c> representation of this angle.
      /// </summary>
      public Heading AsHeading {
         get { return radian.AsHeading ; }
         set { radian = new Radian(value) ; }
      }
      
      /// <summary>
      /// Semi-circle representation of the angle (radians divided by Pi).
      /// </summary>
      public double AsSemiCircle {
         // Radians over Pi, so Pi/2 reads as 0.5 and 2*Pi reads as 2.
         get { return radian.Value / Math.PI ; }
         // Writes the Value of the stored radian field. For example, 0.5 stores Pi/2.
         set { radian.Value = value * Math.PI ; }
      }


      /// <summary>
      /// Returns an angle as the negative of its argument.
      /// </summary>
      /// <param name="one">
      /// Angle operand.
      /// </param>
      /// <returns>
      /// The result is -(one).
      /// </returns>
      public static SAngle operator - (SAngle one) {
         return new SAngle(-one.radian) ;
      }

      /// <summary>
      /// Returns the sum of two angles.
      /// </summary>
      /// <param name="one">
      /// First operand for addition.
      /// </param>
      /// <param name="two">
      /// Second operand for addition.
      /// </param>
      /// <returns>
      /// The result is one + two.
      /// </returns>
      public static SAngle operator + (SAngle one, SAngle two) {
         return new SAngle(one.radian+two.radian) ;
      }
      
      /// <summary>
      /// Returns the result of subtracting one angle from another.
      /// </summary>
      /// <param name="one">
      /// First operand for subtraction.
      /// </param>
      /// <param name="two">
      /// Second operand for subtraction.
      /// </param>
      /// <returns>
      /// The result is one - two.
      /// </returns>        
      public static SAngle operator - (SAngle one, SAngle two) {
         return new SAngle(one.radian - two.radian) ;
      }        
        
      /// <summary>
      /// Returns the sum of two angles.
      /// </summary>
      /// <param name="one">
      /// First operand for addition.
      /// </param>
      /// <param name="two">
      /// Second operand for addition.
      /// </param>
      /// <returns>
      /// The result is one + two.
      /// </returns>
      public static SAngle operator + (Angle one, SAngle two) {
         return new SAngle(one.AsRadian+two.radian) ;
      }
         
      /// <summary>
      /// Returns the sum of two angles.
      /// </summary>
      /// <param name="one">
      /// First operand for addition.
      /// </param>
      /// <param name="two">
      /// Second operand for addition.
      /// </param>
      /// <returns>
      /// The result is one + two.
      /// </returns>
      public static SAngle operator + (SAngle one, Angle two) {
         return new SAngle(one.radian+two.AsRadian) ;
      }

      /// <summary>
      /// Returns the result of subtracting one angle from another.
      /// </summary>
      /// <param name="one">
      /// First operand for subtraction.
      /// </param>
      /// <param name="two">
      /// Second operand for subtraction.
      /// </param>
      /// <returns>
      /// The result is one - two.
      /// </returns>        
      public static SAngle operator - (Angle one, SAngle two) {
         return new SAngle(one.AsRadian - two.radian) ;
      }        
        
      /// <summary>
      /// Returns the result of subtracting one angle from another.
      /// </summary>
      /// <param name="one">
      /// First operand for subtraction.
      /// </param>
      /// <param name="two">
      /// Second operand for subtraction.
      /// </param>
      /// <returns>
      /// The result is one - two.
      /// </returns>        
      public static SAngle operator - (SAngle one, Angle two) {
         return new SAngle(one.radian - two.AsRadian) ;
      }        

      /// <summary>
      /// Multiplies an angle by a factor.
      /// </summary>
      /// <param name="one">
      /// The angle.
      /// </param>
      /// <param name="factor">
      /// The multiplication factor.
      /// </param>
      /// <returns>
      /// The result is one * factor.
      /// </returns>
      public static SAngle operator * (SAngle one, double factor) {
         // Scales the radian value directly, so D90 * 2 gives Pi radians.
         return new SAngle(new Radian(one.radian.Value * factor)) ;
      }

      /// <summary>
      /// Divides an angle by a factor.
      /// </summary>
      /// <param name="one">
      /// The angle.</param>
      /// <param name="factor">
      /// The divisor.
      /// </param>
      /// <returns>
      /// The result is one / factor.
      /// </returns>
      public static SAngle operator / (SAngle one, double factor) {
         // Double division, so a zero factor gives an infinity or NaN instead of throwing.
         return new SAngle(new Radian(one.radian.Value / factor)) ;
      }

      /// <summary>
      /// Multiplies an angle by a factor.
      /// </summary>
      /// <param name="factor">
      /// The multiplication factor.
      /// </param>
      /// <param name="one">
      /// The angle.
      /// </param>
      /// <returns>
      /// The result is factor * one.
      /// </returns>
      public static SAngle operator * (double factor, SAngle one) {
         return new SAngle(new Radian(one.radian.Value * factor)) ;
      }
      
      /// <summary>
      /// Divides an angle by an angle.
      /// </summary>
      /// <param name="one">
      /// The dividend angle.
      /// </param>
      /// <param name="two">
      /// The divisor angle.
      /// </param>
      /// <returns>
      /// The ratio one / two.
      /// </returns>
      public static double operator / (SAngle one, SAngle two) {
         Radian r1 = one.AsRadian, r2 = two.AsRadian ;

         // For example, D90 / D45 gives 2. A zero divisor gives an infinity or NaN under IEEE
         // double rules rather than an exception.
         return r1.Value / r2.Value ;
      }
        
      /// <summary>
      /// Tests whether the angle is exactly 0.
      /// </summary>
      public bool IsZero {
         get {
            // An exact test with no tolerance. A result that should be zero but carries rounding
            // error reads as non-zero, so use Compare with a tolerance for computed angles.
            return radian.Value == 0 ;
         }
      }
      
      /// <summary>
      /// Copies the value of the specified angle.
      /// </summary>
      /// <param name="angle">
      /// <c>Angle</c> to be copied.
      /// </param>
      public void Set(SAngle angle) {
         radian = angle.radian ;
      }

      /// <summary>
      /// Calculates the 2D vector dot product of this angle and
      /// another specified angle.
      /// </summary>
      /// <param name="angle">
      /// The other angle.
      /// </param>
      /// <returns>
      /// The resulting dot product.
      /// </returns>
      public double Dot(SAngle angle) {
         // sin a sin b + cos a cos b equals cos(a - b). For example, 0 with 60 degrees gives 0.5,
         // 90 with 0 degrees gives 0, and any angle with itself gives 1.
         return Sin*angle.Sin + Cos*angle.Cos ;
      }
      
// The trigonometric functions operate on the internal Radian representation:
      public double Sine {
         get { return radian.Sine ; }
      }

      public double Cosine {
         get { return radian.Cosine ; }
      }

      public double Tangent {
         get { return radian.Tangent ; }
      }

      public double Sin {
         get { return radian.Sin ; }
      }

      public double Cos {
         get { return radian.Cos ; }
      }

      public double Tan {
         get { return radian.Tan ; }
      }
      
      public double SinXF(double factor) {
         return radian.SinXF(factor) ;
      }
      
      public double CosXF(double factor) {
         return radian.CosXF(factor) ;
      }
      
      public double TanXF(double factor) {
         return radian.TanXF(factor) ;
      }
      
      public double SinPowN(double power) {
         return radian.SinPowN(power) ;
      }
      
      public double CosPowN(double power) {
         return radian.CosPowN(power) ;
      }
      
      public double TanPowN(double power) {
         return radian.TanPowN(power) ;
      }

      public override string ToString() {
         // Text is always in degrees, not radians. Any format string applies to the Degree value.
         return AsDegree.ToString();
      }

      public string ToString(string format, IFormatProvider formatProvider)
      {
         return AsDegree.ToString(format, formatProvider);
      }

      /// <summary>
      /// Size of the encoded form: one double, matching what WriteTo writes and ReadFrom reads.
      /// </summary>
      public int BytesRequired
      {
         get {
            return 8 ; // radian is double precision
         }
      }
      
      public bool Decode(Bytes bytes) {
         // Uses the same byte order as Encode, so decoding an encoded angle restores the same
         // double.
         BinaryReader reader = 
            new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC) ;
         return ReadFrom(reader) ;
      }
      
      public Bytes Encode() {
         Bytes bytes = new Bytes();
         // Presizing to the bytes WriteTo will produce avoids regrowing the buffer.
         bytes.Capacity = BytesRequired ;
         BinaryWriter writer = 
            new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC) ;
         WriteTo(writer) ;
         return bytes ;
      }
      
      public bool ReadFrom(BinaryReader reader)
      {
         // The double is read before radian is touched. If the reader fails (for example, with
         // fewer than 8 bytes left), false is returned and the angle keeps its previous value.
         try {
            double value = reader.ReadDouble() ;
            radian = new Radian(value) ;
         }
         catch(System.Exception) {
            return false ;
         }
         return true ;
      }
      public void WriteTo(BinaryWriter writer)
      {
         // Only the radian value is stored. The degree, heading and semicircle forms are derived
         // again after decoding.
         writer.Write((double) radian.Value) ;
      }
      
      /// <summary>
      /// Calculates the arctangent of the ratio of the opposite side 
      /// divided by the adjacent side (i.e. <c>opposite/adjacent</c>).
      /// </summary>
      /// <param name="opposite">
      /// Side opposite from angle.
      /// </param>
      /// <param name="adjacent">
      /// Side adjacent to angle.
      /// </param>
      /// <returns>
      /// Angle with specified tangent based on side lengths.
      /// </returns>
      public static SAngle ArcTangent(double opposite, double adjacent) {
         return new SAngle(Radian.ArcTangent(opposite, adjacent)) ;
      }

      /// <summary>
      /// Calculates the arctangent of the ratio of the opposite side 
      /// divided by the adjacent side (i.e. <c>opposite/adjacent</c>).
      /// </summary>
      /// <param name="opposite">
      /// Side opposite from angle.
      /// </param>
      /// <param name="adjacent">
      /// Side adjacent to angle.
      /// </param>
      /// <returns>
      /// Angle with specified tangent based on side lengths.
      /// </returns>
      public static SAngle ArcTan(double opposite, double adjacent) {
         return new SAngle(Radian.ArcTan(opposite, adjacent)) ;
      }
      
      /// <summary>
      /// Calculates the arctangent of the specified tangent value of an 
      /// unknown angle.
      /// </summary>
      /// <param name="tangent">
      /// Angle tangent used to find actual corresponding angle.
      /// </param>
      /// <returns>
      /// <c>Angle</c> that most nearly matches specified tangent value.
      /// </returns>
      public static SAngle ArcTangent(double tangent) {
         return new SAngle(Radian.ArcTangent(tangent)) ;
      }
      
      /// <summary>
      /// Calculates the arctangent of the specified tangent value of an 
      /// unknown angle.
      /// </summary>
      /// <param name="tangent">
      /// Angle tangent used to find actual corresponding angle.
      /// </param>
      /// <returns>
      /// <c>Angle</c> that most nearly matches specified tangent value.
      /// </returns>
      public static SAngle ArcTan(double tangent) {
         return new SAngle(Radian.ArcTan(tangent)) ;
      }

      /// <summary>
      /// Calculates the angle that obtains the given value of Sin(Angle).
      /// </summary>
      /// <param name="value">
      /// <c> Sin </c> value corresponding to returned angle.
      /// </param>
      /// <returns>
      /// <c>Angle</c> that corresponds with specified trig value.
      /// </returns>
      public static SAngle ArcSin(double value) {
         return new SAngle(Radian.ArcSin(value)) ;
      }
      
      /// <summary>
      /// Calculates the angle that obtains the given value of Cos(Angle).
      /// </summary>
      /// <param name="value">
      /// <c> Cos </c> value corresponding to returned angle.
      /// </param>
      /// <returns>
      /// <c>Angle</c> that corresponds with specified trig value.
      /// </returns>
      public static SAngle ArcCos(double value) {
         return new SAngle(Radian.ArcCos(value)) ;
      }

      /// <summary>
      /// Returns <c>Angle</c> constant value zero.
      /// </summary>
      public static SAngle Zero {
         get { return zero ; }
      }
      
      /// <summary>
      /// Returns <c>Angle</c> constant value 30 <c>Degree</c> angle.
      /// </summary>
      public static SAngle D30 {
         get { return d30 ; }
      }
      
      /// <summary>
      /// Returns <c>Angle</c> constant value 45 <c>Degree</c> angle.
      /// </summary>
      public static SAngle D45 {
         get { return d45 ; }
      }
      
      /// <summary>
      /// Returns <c>Angle</c> constant value 60 <c>Degree</c> angle.
      /// </summary>
      public static SAngle D60 {
         get { return d60 ; }
      }

      /// <summary>
      /// Returns constant value 90 <c>Degree</c> <c>Angle</c>.
      /// </summary>
      public static SAngle D90 {
         get { return d90 ; }
      }
   
      /// <summary>
      /// Returns <c>Angle</c> constant value 180 <c>Degree</c> angle.
      /// </summary>
      public static SAngle D180 {
         get { return d180 ; }
      }
      
      /// <summary>
      /// Returns <c>Angle</c> constant value 270 <c>Degree</c> angle.
      /// </summary>
      public static SAngle D270 {
         get { return d270 ; }
      }
      
      /// <summary>
      /// Returns <c>Angle</c> constant value 360 <c>Degree</c> angle.
      /// </summary>
      public static SAngle D360 {
         get { return d360 ; }
      }
      
      /// <summary>
      /// Returns <c>North Heading</c> constant value 0 <c>Degree</c> angle.
      /// </summary>
      public static SAngle North {
         get { return north ; }
      }
      
      /// <summary>
      /// Returns <c>East Heading</c> constant value 90 <c>Degree</c> angle.
      /// </summary>
      public static SAngle East {
         get { return east ; }
      }
      
      /// <summary>
      /// Returns <c>South Heading</c> constant value 180 <c>Degree</c> angle.
      /// </summary>
      public static SAngle South {
         get { return south ; }
      }
      
      /// <summary>
      /// Returns <c>West Heading</c> constant value 270 <c>Degree</c> angle.
      /// </summary>
      public static SAngle West {
         get { return west ; }
      }
      
      /// <summary>
      /// Returns constant value Pi (3.14159) <c>Radian</c> <c>Angle</c>.
      /// </summary>
      public static SAngle Pi {
         get { return pi ; }
      }
      
      /// <summary>
      /// Returns constant value Pi/2 (1.5707963) <c>Radian</c> <c>Angle</c>.
      /// </summary>
      public static SAngle PiByTwo {
         get { return piByTwo ; }
      }
      
      /// <summary>
      /// Returns constant value 2*Pi (6.28) <c>Radian</c> <c>Angle</c>.
      /// </summary>
      public static SAngle TwoPi {
         get { return twoPi ; }
      }
      
      /// <summary>
      /// These shared constants are returned by value. Because SAngle is a struct, a caller
      /// changing the copy it got from North or Zero cannot alter the stored constant.
      /// </summary>
      private static SAngle north = new SAngle(Heading.North) ;
      private static SAngle east = new SAngle(Heading.East) ;
      private static SAngle south = new SAngle(Heading.South) ;
      private static SAngle west = new SAngle(Heading.West) ;
      private static SAngle pi = new SAngle(new Radian(Math.PI)) ;
      private static SAngle piByTwo = new SAngle(new Radian(Math.PI / 2)) ;
      private static SAngle twoPi=new SAngle(new Radian(Math.PI * 2)) ;
      private static SAngle zero = new SAngle() ;
      private static SAngle d30 = new SAngle(new Degree(30)) ;
      private static SAngle d45 = new SAngle(new Degree(45)) ;
      private static SAngle d60 = new SAngle(new Degree(60)) ;
      private static SAngle d90 = new SAngle(new Degree(90)) ;
      private static SAngle d180 = new SAngle(new Degree(180)) ;
      private static SAngle d270 = new SAngle(new Degree(270)) ;
      private static SAngle d360 = new SAngle(new Degree(360)) ;
      
   }
}
