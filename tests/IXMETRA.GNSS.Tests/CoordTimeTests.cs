/*
 * Tests of IXMETRA coordinate and time code against fixed reference numbers. They cover the
 * Vincenty inverse and direct solutions on GRS80 between two survey points, the return of the
 * inverse for nearly antipodal points, a flat-earth grid round trip, latitude and longitude
 * parsing and printing, GPS week and second conversion, and a broadcast ephemeris position. The
 * first three tests share the static points and constants below.
 */
using System;
using IXMETRA;
using IXMETRA.Coord;
using Xunit;

namespace IXMETRA.GNSS.Tests
{
   public class CoordTimeTests
   {
      // Flinders Peak to Buninyong, GRS80 (Geoscience Australia worked example).
      static readonly Geog flinders = new Geog(Latitude.Parse("-37 57 03.72030"), Longitude.Parse("144 25 29.52440"), 0);
      static readonly Geog buninyong = new Geog(Latitude.Parse("-37 39 10.15610"), Longitude.Parse("143 55 35.38390"), 0);
      const double distance = 54972.271;
      /// <summary>
      /// 306°52'05.37" as decimal degrees: 306 + 0.866667 + 0.0014917 = 306.8681583.
      /// </summary>
      const double azimuth = 306 + 52 / 60.0 + 5.37 / 3600;
      /// <summary>
      /// 127°10'25.07" is 127.1736306 degrees, the azimuth from Buninyong back to Flinders.
      /// </summary>
      const double reverse = 127 + 10 / 60.0 + 25.07 / 3600;

      /// <summary>
      /// C# % keeps the sign of its left operand, so 360 is added and the modulus taken again. For
      /// example, -53.13 becomes 306.87.
      /// </summary>
      static double Wrap(double deg) { return (deg % 360 + 360) % 360; }

      [Fact]
      public void VincentyInverseGivesDistanceAndAzimuths()
      {
         var delta = new Geog.Delta();
         Vincenty.Inverse(Spheroid.GRS1980, flinders, buninyong, delta);
         Assert.Equal(distance, delta.Distance, 3);
         Assert.Equal(azimuth, Wrap(delta.Heading.AsDegree.Value), 4);
         Assert.Equal(reverse, Wrap(delta.Reverse.AsDegree.Value), 4);
      }

      [Fact]
      public void VincentyInverseReturnsForNearlyAntipodalPoints()
      {
         var delta = new Geog.Delta();
         // Vincenty's inverse iteration can fail to converge for nearly antipodal points. The test
         // checks only that the call returns within 5 s, not its values.
         var inverse = System.Threading.Tasks.Task.Run(() => Vincenty.Inverse(Spheroid.WGS84,
            new Geog(Latitude.Parse("0 00 00"), Longitude.Parse("0 00 00"), 0), new Geog(Latitude.Parse("0 30 00"), Longitude.Parse("179 42 00"), 0), delta));
         Assert.True(inverse.Wait(5000), "the inverse did not return");
      }

      [Fact]
      public void VincentyDirectGivesPointAndReverseAzimuth()
      {
         var result = new Geog();
         var back = new Angle();
         Vincenty.Direct(Spheroid.GRS1980, flinders, new Geog.Delta(Angle.FromDegrees(azimuth), distance), result, back);
         Assert.Equal(buninyong.Latitude.AsDegree.Value, result.Latitude.AsDegree.Value, 7);
         Assert.Equal(buninyong.Longitude.AsDegree.Value, result.Longitude.AsDegree.Value, 7);
         Assert.Equal(reverse, Wrap(back.AsDegree.Value), 4);
      }

      [Fact]
      public void FlatEarthGridAndGeogConvertBothWays()
      {
         var flat = new FlatEarth(flinders);
         var grid = new Grid();
         Assert.True(flat.GeogToGrid(buninyong, grid));
         // About 44 km west and 33 km north over a 55 km baseline.
         Assert.InRange(grid.East, -44100, -43900);
         Assert.InRange(grid.North, 32900, 33200);
         var back = new Geog();
         // The reverse runs on a clone that shares the same origin. The recovered point must match
         // Buninyong within 1e-9.
         Assert.True(flat.Clone().GridToGeog(grid, back));
         Assert.True(back.IsTheSameAs(buninyong, 1e-9));
      }

      [Fact]
      public void LatitudeAndLongitudePrintAndParse()
      {
         var lat = Latitude.Parse("51° 30' 15\" N");
         Assert.Equal(51 + 30 / 60.0 + 15 / 3600.0, lat.AsDegree.Value, 9);
         Assert.Equal("51° 30' 15.0\" N", lat.Print(1, Latitude.PrintMode.DMS));
         Assert.Equal("12° 30.500' S", new Latitude(12, 30.5, 'S').Print(3, Latitude.PrintMode.DM));
         // 2.125 degrees is 2°07'30", and the longitude degrees are printed zero-padded to three
         // digits.
         Assert.Equal("002° 07' 30.00\" W", Longitude.Parse("2.125 W").Print(2, Longitude.PrintMode.DMS));
         Latitude bad;
         Assert.False(Latitude.TryParse("91 N", out bad));
         // SLatitude is signed, so the S hemisphere turns 33.5 into -33.5.
         Assert.Equal(-33.5, SLatitude.Parse("33 30 S").AsDegree.Value, 9);
      }

      [Fact]
      public void GPSTimeConvertsToAndFromUTC()
      {
         var utc = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
         // Week 2295 began on the Sunday before this date, so one day is 86400 s. Adding 18 leap
         // seconds gives 86418.
         var gps = GPSTime.FromUTC(utc);
         Assert.Equal(2295, gps.Week);
         Assert.Equal(86418.0, gps.Seconds, 6);
         Assert.Equal(utc, new GPSTime(2295, 86418.0).UTC);
         // Before the leap second of 1 Jan 2017 GPS ran 17 s ahead.
         Assert.Equal(new DateTime(2016, 12, 31, 23, 59, 59), new GPSTime(1930, 16.0).UTC);
         // The difference is one week plus 10 s: 604800 s between the weeks and 86428 - 86418
         // within them.
         Assert.Equal(TimeSpan.FromSeconds(604800 + 10), new GPSTime(2296, 86428) - gps);
      }

      [Fact]
      public void EphemerisPositionMatchesReference()
      {
         // A truncated pi. The orbit angles below are given in semicircles, so each is multiplied
         // by it to get radians. The harmonic terms Cuc to Cis are already in radians.
         double pi = 3.1415926535898;
         var ephem = new GPSEphemeride();
         ephem.PRN = new PRN(3);
         ephem.IODE = 202;
         ephem.ToC = new GPSTime(0, 252000.0);
         ephem.ToE = new GPSTime(0, 252000.0);
         ephem.Af1 = 3.1832315E-12;
         ephem.Af0 = 6.5968372E-05;
         ephem.RootA = 5153.710401535034;
         ephem.E = 0.0035506283165887;
         ephem.M0 = SAngle.FromRadians(pi * 0.025805986486375332);
         ephem.Omega0 = SAngle.FromRadians(pi * -0.5958844888955355);
         ephem.I0 = SAngle.FromRadians(pi * 0.2966626728884876);
         ephem.Omega = SAngle.FromRadians(pi * 0.1512760785408318);
         ephem.DeltaN = SAngle.FromRadians(pi * 1.7181492E-09);
         ephem.OmegaDot = SAngle.FromRadians(pi * -2.7447413E-09);
         ephem.IDot = SAngle.FromRadians(pi * 5.5251803E-11);
         ephem.Crc = 245.0625;
         ephem.Crs = 79.78125;
         ephem.Cuc = SAngle.FromRadians(4.1536987E-06);
         ephem.Cus = SAngle.FromRadians(5.9679151E-06);
         ephem.Cic = SAngle.FromRadians(-1.4901161E-08);
         ephem.Cis = SAngle.FromRadians(7.4505806E-09);

         var result = new GPSEphemeride.Result();
         Assert.True(ephem.CalculatePosn(new GPSTime(1185, 250412.0), result));
         Assert.Equal(202, result.IODE);
         Assert.Equal(1.1939599375738107E+07, result.Posn.X, 2);
         Assert.Equal(-2.2634592521141157E+07, result.Posn.Y, 2);
         Assert.Equal(6.7574054329735525E+06, result.Posn.Z, 2);
         // Multiplying the clock term in seconds by the speed of light, 299792458 m/s, compares it
         // in metres.
         Assert.Equal(19775.67175672464, result.Clock * 299792458, 2);
      }
   }
}
