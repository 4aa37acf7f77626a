// GPS_Ephemeris.cs


namespace IXMETRA.GNSS {
	public class Ephemeris_ut
	{
		/// <summary>
		/// Builds a fixed ephemeris for PRN 3, evaluates it at one time, and compares the satellite
		/// position and clock term with reference numbers, throwing on any mismatch.
		/// </summary>
		public static void CalculatePosnTest() {
			// The angle terms below are given as multiples of pi and multiplied by this constant
			// to get radians; the correction terms Cuc to Cis are passed as radians directly.
			double pi = 3.1415926535898;

			// Data
			GPSEphemeride ephem = new GPSEphemeride();
			ephem.PRN = new PRN(3);
			ephem.ToA.SetTo(1185, 250410.0);
			ephem.IODC = 202;
			ephem.ToC = new GPSTime(0, 252000.0);
			ephem.Tgd = -4.1909516E-09;
			ephem.Af2 = 0.0;
			ephem.Af1 = 3.1832315E-12;
			ephem.Af0 = 6.5968372E-05;
			ephem.IODE = 202;
			ephem.ToE = new GPSTime(0, 252000.0);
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

			// The evaluation time is 2 seconds after ToA (250412.0 minus 250410.0) in week 1185.
			GPSTime t = new GPSTime(1185, 250412.0);
			GPSEphemeride.Result result = new GPSEphemeride.Result();
			// CalculatePosn writes into the Result object passed in, so that object must exist
			// before the call.
			ephem.CalculatePosn(t, result);

			// The Assert helpers only return a bool, so their results are combined and a mismatch
			// is reported as an exception.
			bool ok = AssertInt(result.IODE, ephem.IODE);
			ok &= AssertDouble(result.Posn.X, 1.1939599375738107E+07, 0.001);
			ok &= AssertDouble(result.Posn.Y, -2.2634592521141157E+07, 0.001);
			ok &= AssertDouble(result.Posn.Z, 6.7574054329735525E+06, 0.001);
			// The clock term is scaled by the speed of light before the comparison, so the 0.001
			// tolerance applies to the scaled value.
			ok &= AssertDouble(result.Clock * GPSFreqy.SpeedOfLight, 19775.67175672464, 0.001);
			if (!ok) {
				throw new System.Exception("CalculatePosnTest: result differs from reference values");
			}

		}


		private static bool AssertInt(int value, int truth) {
			return truth == value;
		}

		/// <summary>
		/// The check passes when value lies within tol of truth, with both ends included: 1.0005
		/// against 1.0 with tol 0.001 gives a diff of 0.0005 and passes. A NaN value fails both
		/// comparisons and returns false.
		/// </summary>
		private static bool AssertDouble(double value, double truth, double tol) {
			double diff = value - truth;
			return (diff <= tol) && (diff >= -tol);
		}


	}
}
