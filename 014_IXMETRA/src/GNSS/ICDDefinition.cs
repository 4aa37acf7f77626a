/*
 * Lists the navigation-message parameters that viewers show, each pairing a display name with a
 * composite format string. A value is printed by passing a parameter's Format and the value to
 * string.Format. Clock terms and several corrections use exponent notation with nine decimals,
 * angles nine fixed decimals, and eccentricity twelve.
 */
using System;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// Display formats of the navigation message parameters of IS-GPS-200 (ephemeris, clock and
   /// almanac fields), used by the viewers.
   /// </summary>
   public static class ICDDefinition
   {
      /// <summary>
      /// Immutable pair: both properties are set once in the constructor.
      /// </summary>
      public class Parameter
      {
         public Parameter(string name, string format)
         {
            Name = name;
            Format = format;
         }

         public string Name { get; private set; }

         /// <summary>
         /// A composite format string for string.Format, taking the value as {0}.
         /// </summary>
         public string Format { get; private set; }
      }

      public static readonly Parameter Af0 = new Parameter("af0", "{0:e9} s");
      public static readonly Parameter Af1 = new Parameter("af1", "{0:e9} s/s");
      public static readonly Parameter Af2 = new Parameter("af2", "{0:e9} s/s²");
      public static readonly Parameter Cic = new Parameter("Cic", "{0:e9}");
      public static readonly Parameter Cis = new Parameter("Cis", "{0:e9}");
      /// <summary>
      /// Five fixed decimals with a metre unit: 12.5 prints as 12.50000 m where the culture uses a
      /// point as decimal separator.
      /// </summary>
      public static readonly Parameter Crc = new Parameter("Crc", "{0:f5} m");
      public static readonly Parameter Crs = new Parameter("Crs", "{0:f5} m");
      public static readonly Parameter Cuc = new Parameter("Cuc", "{0:e9}");
      public static readonly Parameter Cus = new Parameter("Cus", "{0:e9}");
      public static readonly Parameter DeltaN = new Parameter("Δn", "{0:e9}");
      public static readonly Parameter E = new Parameter("e", "{0:f12}");
      public static readonly Parameter I0 = new Parameter("i0", "{0:f9}");
      public static readonly Parameter IDot = new Parameter("IDOT", "{0:e9}");
      /// <summary>
      /// Pads to at least three digits: IODC 7 prints as 007.
      /// </summary>
      public static readonly Parameter IODC = new Parameter("IODC", "{0:000}");
      public static readonly Parameter M0 = new Parameter("M0", "{0:f9}");
      public static readonly Parameter Omega = new Parameter("ω", "{0:f9}");
      public static readonly Parameter Omega0 = new Parameter("Ω0", "{0:f9}");
      public static readonly Parameter OmegaDot = new Parameter("Ω dot", "{0:e9}");
      public static readonly Parameter RootA = new Parameter("√A", "{0:f6} √m");
      public static readonly Parameter Tgd = new Parameter("TGD", "{0:e9} s");
      /// <summary>
      /// No decimals: 345600 prints as 345600 s.
      /// </summary>
      public static readonly Parameter ToE = new Parameter("toe", "{0:f0} s");
   }
}
