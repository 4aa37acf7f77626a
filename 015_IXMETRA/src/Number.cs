using System;
using System.Globalization;

namespace IXMETRA
{
   /// <summary>
   /// Numeric functions: rounding, printing, powers of ten and simple statistics.
   /// </summary>
   public static class Number
   {
      /// <summary>
      /// Confidence levels of a one-dimensional normal distribution.
      /// </summary>
      public enum NormPercent : byte
      {
         NoPercent = 0,
         NormPercent_1SD = 1,
         PE = 2,
      }

      /// <summary>
      /// Number of standard deviations giving the level: 1 for one sigma (and no level), 0.6745
      /// for the probable error (50%).
      /// </summary>
      public static double NormalSDs(NormPercent percent)
      {
         switch (percent)
         {
            case NormPercent.PE: return 0.674489750196082;
            default: return 1.0;
         }
      }

      /// <summary>Square root; a negative argument (rounding noise on a variance) gives 0.</summary>
      public static double Root(double value)
      {
         if (value <= 0.0) return 0.0;
         return Math.Sqrt(value);
      }

      public static double Pythag(double a, double b)
      {
         return Math.Sqrt(a * a + b * b);
      }

      public static double Pythag(double a, double b, double c)
      {
         return Math.Sqrt(a * a + b * b + c * c);
      }

      /// <summary>
      /// 0 when the values differ by less than tol (exactly equal when tol is 0), -1 when one is
      /// the smaller, 1 otherwise.
      /// </summary>
      public static int Compare(double one, double two, double tol)
      {
         double diff = one - two;
         if (tol == 0)
         {
            if (diff == 0) return 0;
         }
         else if (diff > -tol && diff < tol)
         {
            return 0;
         }
         return diff < 0 ? -1 : 1;
      }

      /// <summary>Remainder in [0, modulus), also for negative values: Modulo(-10, 300) is 290.</summary>
      public static double Modulo(double value, double modulus)
      {
         double r = value - modulus * Math.Floor(value / modulus);
         if (r >= modulus) r -= modulus;
         return r;
      }

      /// <summary>
      /// Expands a value known only modulo <paramref name="modulus"/> to the full value nearest
      /// the reference, e.g. reference week 2300 with week 252 modulo 256 gives 2300.
      /// </summary>
      public static int ModuloSynchInt(int reference, int value, int modulus)
      {
         int diff = (reference - value) % modulus;
         if (diff < 0) diff += modulus;
         int full = reference - diff;
         if (diff > modulus / 2) full += modulus;
         return full;
      }

      /// <summary>Rounds half away from zero to dp decimal places.</summary>
      public static double Round(double value, int dp)
      {
         if (dp < 0) dp = 0;
         if (dp > 15) return value;
         return Math.Round(value, dp, MidpointRounding.AwayFromZero);
      }

      /// <summary>Cuts (towards zero) to dp decimal places.</summary>
      public static double Truncate(double value, int dp)
      {
         if (dp < 0) dp = 0;
         if (dp > 15) return value;
         double scale = Math.Pow(10, dp);
         return Math.Truncate(value * scale) / scale;
      }

      /// <summary>Nearest whole number, halves away from zero: 2.5 gives 3.</summary>
      public static int ClosestInt(this double value)
      {
         return (int)Math.Round(value, MidpointRounding.AwayFromZero);
      }

      public static int ClosestInt(this float value)
      {
         return (int)Math.Round(value, MidpointRounding.AwayFromZero);
      }

      /// <summary>
      /// Rounds to the fewest decimal places (at most maxDP) that keep the value as it is at
      /// maxDP places; the places used come back in dp. 10.50000 gives 10.5 with dp 1.
      /// </summary>
      public static double Neaten(double value, out int dp, int maxDP)
      {
         double target = Round(value, maxDP);
         double tol = Math.Abs(target) * 1e-14;
         for (int d = 0; d < maxDP; d++)
         {
            double r = Round(value, d);
            if (Math.Abs(r - target) <= tol)
            {
               dp = d;
               return r;
            }
         }
         dp = maxDP;
         return target;
      }

      public static string Print(double value)
      {
         return Print(value, -1, 1);
      }

      public static string Print(double value, int dp)
      {
         return Print(value, dp, 1);
      }

      /// <summary>
      /// Prints with dp decimal places (a negative dp chooses the fewest, up to 9) and at least
      /// width integer digits, padded with zeros: Print(5.25, 1, 3) gives "005.3".
      /// </summary>
      public static string Print(double value, int dp, int width)
      {
         if (double.IsNaN(value) || double.IsInfinity(value))
         {
            return value.ToString(CultureInfo.InvariantCulture);
         }
         double v = dp < 0 ? Neaten(value, out dp, 9) : Round(value, dp);
         if (width < 1) width = 1;
         string format = new string('0', width);
         if (dp > 0) format += "." + new string('0', dp);
         return v.ToString(format, CultureInfo.InvariantCulture);
      }

      /// <summary>Whole number padded with zeros to at least width digits.</summary>
      public static string IntPrint(int value, int width)
      {
         if (width < 1) width = 1;
         return value.ToString("D" + width, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Splits a positive value into factor * 10^digits with factor in [1, 10): 0.05 gives
      /// factor 5 and digits -2. Zero or less gives factor 0 and digits 0.
      /// </summary>
      public static void Get10(double value, out double factor, out int digits)
      {
         if (!(value > 0) || double.IsInfinity(value))
         {
            factor = 0;
            digits = 0;
            return;
         }
         digits = (int)Math.Floor(Math.Log10(value));
         factor = value / Math.Pow(10, digits);
         if (factor >= 10)
         {
            factor /= 10;
            digits++;
         }
         else if (factor < 1)
         {
            factor *= 10;
            digits--;
         }
      }

      static readonly double[] StdLevels = new double[] { 1, 2, 5 };
      const double LevelTol = 1e-9;

      /// <summary>
      /// Smallest level * 10^n at or above the value, with levels ascending in [1, 10): with
      /// levels 1, 2, 4, 5 the value 0.0372 gives 0.04 and 0.9 gives 1.
      /// </summary>
      public static double Bigger10(double value, double[] levels)
      {
         double factor;
         int digits;
         Get10(value, out factor, out digits);
         if (factor == 0) return value;
         foreach (double level in levels)
         {
            if (level >= factor * (1 - LevelTol))
            {
               return level * Math.Pow(10, digits);
            }
         }
         return levels[0] * Math.Pow(10, digits + 1);
      }

      /// <summary>
      /// Largest level * 10^n at or below the value: with levels 1, 2, 4, 5 the value 0.396 gives
      /// 0.2 and 65 gives 50.
      /// </summary>
      public static double Smaller10(double value, double[] levels)
      {
         double factor;
         int digits;
         Get10(value, out factor, out digits);
         if (factor == 0) return value;
         for (int i = levels.Length - 1; i >= 0; i--)
         {
            if (levels[i] <= factor * (1 + LevelTol))
            {
               return levels[i] * Math.Pow(10, digits);
            }
         }
         return levels[levels.Length - 1] * Math.Pow(10, digits - 1);
      }

      /// <summary>Bigger10 over the standard steps 1, 2 and 5.</summary>
      public static double Bigger10Std(double value)
      {
         return Bigger10(value, StdLevels);
      }

      /// <summary>Smaller10 over the standard steps 1, 2 and 5.</summary>
      public static double Smaller10Std(double value)
      {
         return Smaller10(value, StdLevels);
      }

      public static void UpdateMax(ref double max, double value)
      {
         if (value > max) max = value;
      }

      /// <summary>
      /// Sample standard deviation from the count, the sum and the sum of squares (of values
      /// taken from a common reference). Fewer than two samples give 0.
      /// </summary>
      public static double CalcSampleSD(int count, double sigma, double sigma2)
      {
         if (count < 2) return 0.0;
         return Root((sigma2 - sigma * sigma / count) / (count - 1));
      }

      /// <summary>Sample covariance from the count, both sums and the sum of products.</summary>
      public static double CalcSampleCovar(int count, double sigmaX, double sigmaY, double sigmaXY)
      {
         if (count < 2) return 0.0;
         return (sigmaXY - sigmaX * sigmaY / count) / (count - 1);
      }

      /// <summary>Correlation coefficient; 0 when either standard deviation is 0.</summary>
      public static double CalcCorrelation(double covar, double sdX, double sdY)
      {
         double d = sdX * sdY;
         if (d == 0.0) return 0.0;
         return covar / d;
      }
   }
}
