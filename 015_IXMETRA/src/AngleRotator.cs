using System.Drawing;

namespace IXMETRA 
{
   /// <summary>
   /// Rotates coordinates around an angle.
   /// </summary>
   public class AngleRotator
   {
      /// <summary>
      /// Sets coordinate rotator to angle zero position.
      /// </summary>
      public AngleRotator() {
         // Angle zero gives cos 1 and sin 0, so every rotation leaves points unchanged.
         Set(SAngle.Zero) ;
      }
      
      /// <summary>
      /// Defines coordinate rotation around an angle.
      /// </summary>
      public AngleRotator(Angle angle) {
         Set(angle) ;
      }

      /// <summary>
      /// Defines coordinate rotation around an angle.
      /// </summary>
      public AngleRotator(SAngle sAngle) {
         Set(sAngle) ;
      }
      
      /// <summary>
      /// Defines rotation around a specified angle.
      /// </summary>
      /// <param name="angle">
      /// The angle around which coordinates will be rotated.
      /// </param>
      public void Set(Angle angle) {
         cosA = angle.Cos ;
         sinA = angle.Sin ;
      }
      /// <summary>
      /// Defines rotation around a specified angle.
      /// </summary>
      /// <param name="sAngle">
      /// The angle around which coordinates will be rotated.
      /// </param>
      public void Set(SAngle sAngle) {
         cosA = sAngle.Cos ;
         sinA = sAngle.Sin ;
      }
      
      /// <summary>
      /// Rotates a point around the preset, fixed angle.
      /// </summary>
      /// <param name="x">
      /// X coordinate to be rotated.
      /// </param>
      /// <param name="y">
      /// Y coordinate to be rotated.
      /// </param>
      public void Rotate(ref double x, ref double y) {
         // x and y go in by value, so RotateY still sees the original x after resX, which aliases
         // x, has been overwritten.
         Rotate(x, y, ref x, ref y) ;
      }

      /// <summary>
      /// Rotates a point around the preset, fixed angle.
      /// </summary>
      /// <param name="x">
      /// Value of x to be rotated.
      /// </param>
      /// <param name="y">
      /// Value of y to be rotated.
      /// </param>
      /// <param name="resX">
      /// Reference that receives rotated result x.
      /// </param>
      /// <param name="resY">
      /// Reference that receives rotated result y.
      /// </param>
      public void Rotate(double x,double y,ref double resX,
         ref double resY) {
         resX = RotateX(x,y) ;
         resY = RotateY(x,y) ;
      }

      /// <summary>
      /// Rotates a point to be referenced to the frame of the preset,
      /// fixed angle.
      /// </summary>
      /// <param name="x">
      /// Value of x to be un-rotated.
      /// </param>
      /// <param name="y">
      /// Value of y to be un-rotated.
      /// </param>
      public void RotateBack(ref double x, ref double y) {
         // As with Rotate, the inputs are copied first, so writing the result through the same
         // variables is safe for the Y term.
         RotateBack(x, y, ref x, ref y) ;
      }
      
      /// <summary>
      /// Rotates a point to be referenced to the frame of the preset,
      /// fixed angle.
      /// </summary>
      /// <param name="x">
      /// Value of x to be un-rotated.
      /// </param>
      /// <param name="y">
      /// Value of y to be un-rotated.
      /// </param>
      /// <param name="resX">
      /// Reference that receives un-rotated result x.
      /// </param>
      /// <param name="resY">
      /// Reference that receives un-rotated result y.
      /// </param>
      public void RotateBack(double x,double y,ref double resX,
         ref double resY) {
         resX = RotateBackX(x,y) ;
         resY = RotateBackY(x,y) ;
      }

      /// <summary>
      /// Rotates a point around the preset, fixed angle.
      /// </summary>
      /// <param name="x">
      /// Value of X to be rotated.
      /// </param>
      /// <param name="y">
      /// Value of Y to be rotated.
      /// </param>
      /// <returns>
      /// Rotated result X.
      /// </returns>
      public double RotateX(double x,double y) {
         // With RotateY, this turns a point by the negative of the angle, which is the same as
         // turning the axes by the angle. At 90 degrees, (1, 0) becomes (0, -1).
         return cosA*x + sinA*y ;
      }

      /// <summary>
      /// Rotates a point around the preset, fixed angle.
      /// </summary>
      /// <param name="x">
      /// Value of X to be rotated.
      /// </param>
      /// <param name="y">
      /// Value of Y to be rotated.
      /// </param>
      /// <returns>
      /// Rotated result Y.
      /// </returns>
      public double RotateY(double x,double y) {
         return -sinA*x + cosA*y ;
      }
      
      /// <summary>
      /// Rotates a point to be referenced to the frame of the preset,
      /// fixed angle.
      /// </summary>
      /// <param name="x">
      /// Value of X to be un-rotated.
      /// </param>
      /// <param name="y">
      /// Value of Y to be un-rotated.
      /// </param>
      /// <returns>
      /// Un-rotated result X.
      /// </returns>
      public double RotateBackX(double x,double y) {
         // Inverse of RotateX and RotateY. At 90 degrees, (0, -1) returns to (1, 0).
         return cosA*x - sinA*y ;
      }

      /// <summary>
      /// Rotates a point to be referenced to the frame of the preset,
      /// fixed angle.
      /// </summary>
      /// <param name="x">
      /// Value of X to be un-rotated.
      /// </param>
      /// <param name="y">
      /// Value of Y to be un-rotated.
      /// </param>
      /// <returns>
      /// Un-rotated result Y.
      /// </returns>
      public double RotateBackY(double x,double y) {
         return sinA*x + cosA*y ;
      }
      
      /// <summary>
      /// Rotates a point around the preset, fixed angle, returning
      /// result as a <c>PointF</c>.
      /// </summary>
      /// <param name="x">
      /// Value of X to be rotated.
      /// </param>
      /// <param name="y">
      /// Value of Y to be rotated.
      /// </param>
      /// <returns>
      /// Rotated result, <c>PointF</c>.
      /// </returns>
      public PointF RotateToPoint(double x, double y) {
         double resX = 0.0, resY = 0.0 ;
         Rotate(x, y, ref resX, ref resY) ;
         // The cast to float keeps only about seven significant digits, so large coordinates lose
         // precision here.
         return new PointF((float) resX, (float) resY) ;
      }

      /// <summary>
      /// Cosine and sine are cached by Set. Later changes to the source angle have no effect until
      /// Set is called again.
      /// </summary>
      private double cosA, sinA ;
   }
}
