using System;

namespace IXMETRA
{
   /// <summary>
   /// A two-dimensional error ellipse: semi-major and semi-minor axes at a confidence level, and
   /// the bearing of the semi-major axis clockwise from north (0 to 180 degrees).
   /// </summary>
   public class Ellipse
   {
      /// <summary>
      /// Confidence level of the axes. PE and CE_Percent are other names for the 50% level, P95
      /// for the 95% level.
      /// </summary>
      public enum Percent
      {
         OneSD = 0,
         Percent50 = 1,
         PE = Percent50,
         CE_Percent = Percent50,
         Percent95 = 2,
         P95 = Percent95,
      }

      private double semiMajor;
      private double semiMinor;
      private SAngle orientation;
      private Percent percent;

      public Ellipse()
      {
         Reset();
      }

      public Ellipse(double _semiMajor, double _semiMinor, SAngle _orientation, Percent _percent)
      {
         semiMajor = _semiMajor;
         semiMinor = _semiMinor;
         orientation = _orientation;
         percent = _percent;
      }

      public double SemiMajor { get { return semiMajor; } }
      public double SemiMinor { get { return semiMinor; } }
      public SAngle Orientation { get { return orientation; } }

      public void Reset()
      {
         semiMajor = 0;
         semiMinor = 0;
         orientation = SAngle.Zero;
         percent = Percent.OneSD;
      }

      public void Copy(Ellipse other)
      {
         semiMajor = other.semiMajor;
         semiMinor = other.semiMinor;
         orientation = other.orientation;
         percent = other.percent;
      }

      /// <summary>
      /// Scale of a one-sigma ellipse that encloses the given probability of a 2D normal
      /// distribution: sqrt(-2 ln(1 - p)).
      /// </summary>
      static double Scale(Percent level)
      {
         switch (level)
         {
            case Percent.Percent50: return 1.1774100225154747;
            case Percent.Percent95: return 2.4477468306808161;
            default: return 1.0;
         }
      }

      /// <summary>
      /// Forms the ellipse from the east and north variances and their covariance: the axes are
      /// the square roots of the covariance matrix's eigenvalues, scaled to the level.
      /// </summary>
      public void SetFrom(double varE, double varN, double covarEN, Percent level)
      {
         double mean = 0.5 * (varE + varN);
         double half = 0.5 * (varE - varN);
         double root = Math.Sqrt(half * half + covarEN * covarEN);
         double k = Scale(level);
         semiMajor = k * Number.Root(mean + root);
         semiMinor = k * Number.Root(mean - root);

         // Angle of the major axis from east, anticlockwise; turned into a bearing from north.
         double fromEast = 0.5 * Math.Atan2(2.0 * covarEN, varE - varN);
         double bearing = 0.5 * Math.PI - fromEast;
         bearing = Number.Modulo(bearing, Math.PI);
         orientation = SAngle.FromRadians(bearing);
         percent = level;
      }

      public override string ToString()
      {
         return string.Format("{0:f3} x {1:f3} at {2}", semiMajor, semiMinor, orientation.AsHeading);
      }

      /// <summary>Rescales the axes to another confidence level.</summary>
      public void SetPercent(Percent level)
      {
         double factor = Scale(level) / Scale(percent);
         semiMajor *= factor;
         semiMinor *= factor;
         percent = level;
      }
   }
}
