using System.Linq;

namespace IXMETRA.Coord
{
    /// <summary>
    /// Geodesic direct and inverse problems on a spheroid, solved by iterating to a 1e-12 rad
    /// convergence.
    /// </summary>
    public class Vincenty
    {
        /// <summary>
        /// Sets 'result' to the coordinates of a point that is the supplied distance and heading from the supplied point, and computes the reverse
        /// heading of the result wrt the original point.
        /// </summary>
        /// <param name="spheroid">the spheroid to use for calculations</param>
        /// <param name="geog">the starting point</param>
        /// <param name="delta">heading, distance and height change to apply</param>
        /// <param name="result">receives the resulting point</param>
        /// <param name="reverse">the reverse heading</param>
        public static void Direct(Spheroid spheroid, Geog geog, Geog.Delta delta, Geog result, Angle reverse)
        {
            // simplified from http://www.linz.govt.nz/sites/default/files/docs/surveys/workshop-coordinate-conversions-bd.doc

            double a = spheroid.SemiMajor;
            double b = spheroid.SemiMinor;
            double f = spheroid.Flattening;
            double aa = a * a;
            double bb = b * b;

            // both these values retain their sign throughout the algorithm
            Angle phi = geog.Phi; // -pi/2 -> pi/2
            Angle H = delta.Heading; // -pi -> pi

            double d = delta.Distance;
            double cosH = H.Cos;
            double sinH = H.Sin;

            //Eqn (1)
            double tanU = (1.0 - f) * phi.Tan;

            //Eqn (2) - this form of the equation correctly signs U
            Angle U = Angle.ArcTan(tanU);

            double cosU = U.Cos;
            double sinU = U.Sin;

            //Eqn (3)
            Angle sig2 = Angle.ArcTan(tanU / cosH);

            //Eqn (4)
            double s = cosU * sinH;

            //Eqn (5)
            Angle x = Angle.ArcSin(s);

            double cosx = x.Cos;
            double cosx_x_cosx = cosx * cosx;

            //Eqn (6)
            double uu = cosx_x_cosx * (aa - bb) / bb;

            //Eqn (7)
            double A = 1.0 + uu / 16384.0 * (4096.0 + uu * (-768.0 + uu * (320.0 - 175.0 * uu)));

            //Eqn (8)
            double B = uu / 1024.0 * (256.0 + uu * (-128.0 + uu * (74.0 - 47.0 * uu)));

            // reset the loop control vars
            Angle sigPrev = Angle.Zero;
            // The initial sigma treats the geodesic as a sphere of radius b·A. The loop then
            // refines it.
            Angle sigma0 = new Angle(new Radian(d / (b * A)));//first guess at sig
            Angle sigma = sigma0.Clone();

            // Angle l is 1e-12 radians, a hundredth of a mm within spheroid
            Angle l = new Angle(new Radian(1e-12));

            int loopControl = 0;

            double cosLSigma, sinLSigma, sinLSigma_x_sinLSigma, cos2M, cos2M_x_cos2M;
            Angle sigDiff;

            // The loop has no iteration cap. It ends only once the change in sigma drops below
            // 1e-12 rad, because loopControl is counted but never tested.
            do
            {
                //Eqn (9)
                cosLSigma = sigma.Cos;
                sinLSigma = sigma.Sin;
                sinLSigma_x_sinLSigma = sinLSigma * sinLSigma;

                //Eqn (10)
                Angle M = sig2 + 0.5 * sigma;

                //Eqn (11)
                cos2M = (2.0 * M).Cos;
                cos2M_x_cos2M = cos2M * cos2M;

                //Eqn (12) 
                double dSigma = B * sinLSigma * (cos2M + 1.0 / 4.0 * B * (cosLSigma * (-1.0 + 2.0 * cos2M_x_cos2M) - 1.0 / 6.0 * B * cos2M * (-3.0 + 4.0 * sinLSigma_x_sinLSigma) * (-3.0 + 4.0 * cos2M_x_cos2M)));

                sigPrev = sigma; // store old sig

                //Eqn (13)
                Angle LSigma = sigma0 + new Angle(new Radian(dSigma)); // overloaded W/ Radian

                sigma = LSigma; // update new sig

                loopControl++;

                // calc change in sig
                sigDiff = sigma - sigPrev;
                if (sigDiff < Angle.Zero) sigDiff = -sigDiff;

                // loop control
            } while (sigDiff > l);

            double cosLSigma_x_sinU = sinU * sinLSigma - cosU * cosLSigma * cosH;
            double cosx_x_sinH = sinU * cosLSigma + cosU * sinLSigma * cosH;

            //Eqn (14)
            Angle phi3 = Angle.ArcTan(cosx_x_sinH, (1.0 - f) * Number.Root(s * s + cosLSigma_x_sinU * cosLSigma_x_sinU));

            //Eqn (15)
            Angle L = Angle.ArcTan(sinLSigma * sinH, cosU * cosLSigma - sinU * sinLSigma * cosH);

            //Eqn (16)
            double C = f / 16.0 * cosx_x_cosx * (4.0 + f * (4.0 - 3.0 * cosx_x_cosx));

            //Eqn (17)
            Angle sigCorr = new Angle(new Radian(C * sinLSigma * (cos2M + C * cosLSigma * (-1.0 + 2.0 * cos2M_x_cos2M))));

            //Eqn (18)
            Angle G = L - (1.0 - C) * f * s * (sigma + sigCorr);

            //Eqn (19)
            Angle phi2 = Angle.ArcTan(s, -sinU * sinLSigma + cosU * cosLSigma * cosH);

            // phi2 is the reverse heading. This is phi2 expressed positively from the target baseline.
            // to express this as an angle positive clockwise from the heading line, find the angle between phi2
            // and the heading and add 180.

            // Longitude
            Angle lambda2 = geog.Longitude.AsAngle + G; // overloaded +

            // set
            result.Phi = phi3;
            result.Lambda = lambda2;
            // Height is carried over additively and is not part of the geodesic.
            result.Height = geog.Height + delta.DHeight;

            // reverse
            reverse.AsRadian = (phi2 + Angle.D180).AsRadian;
        }
    

        /// <summary>
        /// Sets delta to the azimuth, and distance from spheroid from one Geog to another. Also, as a bonus, sets the reverse heading of delta
        /// </summary>
        /// <param name="spheroid">the spheroid to use for calculations</param>
        /// <param name="one">the Geog from which the distance and azimuth are measured</param>
        /// <param name="two">the Geog to which the distance and azimuth are measured</param>
        /// <param name="delta">the reference to the Geog/Delta in which the result will be stored</param>
        public static void Inverse(Spheroid spheroid, Geog one, Geog two, Geog.Delta delta)
        {
            // simplified from http://www.linz.govt.nz/sites/default/files/docs/surveys/workshop-coordinate-conversions-bd.doc

            double a = spheroid.SemiMajor;
            double b = spheroid.SemiMinor;
            double f = spheroid.Flattening;
            double aa = a * a;
            double bb = b * b;

            Angle phi1 = one.Phi;
            Angle phi2 = two.Phi;

            double tanU1 = (1.0 - f) * phi1.Tan;
            Angle U1 = Angle.ArcTan(tanU1);

            double cosU1 = U1.Cos;
            double sinU1 = U1.Sin;

            double tanU2 = (1.0 - f) * phi2.Tan;
            Angle U2 = Angle.ArcTan(tanU2);

            double cosU2 = U2.Cos;
            double sinU2 = U2.Sin;

            // The longitude difference is used as the first guess for lambda. Points that are
            // nearly antipodal may converge slowly or not at all, so the loop stops after 100 passes.
            Angle l = two.Lambda - one.Lambda;

            // reset the loop control vars
            Angle lPrev;
            Angle lambda = l.Clone();

            Angle u = Angle.Zero;

            // Angle v is 1e-12 radians, which is a hundedth of a mm within spheroid
            Angle v = new Angle(new Radian(1e-12));

            int loopControl = 0;

            double cosLambda, sinLambda, sinSigma, cosSigma, sinAlpha, cosAlpha_x_cosAlpha, C;
            Angle sigma, omega2;
            double cos2Omega, cos2Omega_x_cos2Omega;

            do
            {
                sinLambda = lambda.Sin;
                cosLambda = lambda.Cos;

                double x = cosU2 * sinLambda;
                double y = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;

                // can be safely sqr rooted because both inputs are positive
                sinSigma = Number.Root(x * x + y * y);

                if (sinSigma == 0.0)
                {
                    // coincident points
                    delta.Set(Angle.Zero, 0.0, two.Height - one.Height);
                    delta.SetReverse(Angle.D180);
                    return;
                }

                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;

                //Eqn (14) - NOTE: this form automatically gives the right quadrant for sigma
                sigma = Angle.ArcTan(sinSigma, cosSigma);

                //Eqn (15)
                sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;

                cosAlpha_x_cosAlpha = 1.0 - sinAlpha * sinAlpha;

                // cosAlpha_x_cosAlpha is zero along the equator, where alpha is
                // ±90°, so cos2Omega is taken as zero there.
                cos2Omega = cosAlpha_x_cosAlpha == 0.0 ? 0.0 : cosSigma - 2.0 * sinU1 * sinU2 / cosAlpha_x_cosAlpha;
                cos2Omega_x_cos2Omega = cos2Omega * cos2Omega;

                //Eqn (20)
                C = f / 16.0 * cosAlpha_x_cosAlpha * (4.0 + f * (4.0 - 3.0 * cosAlpha_x_cosAlpha));

                //Eqn (22)
                omega2 = new Angle(new Radian(C * sinSigma * (cos2Omega + C * cosSigma * (-1.0 + 2.0 * cos2Omega_x_cos2Omega))));

                lPrev = lambda;

                //Eqn (23)
                lambda = l + (1.0 - C) * f * sinAlpha * (sigma + omega2);

                u = lambda - lPrev;

                loopControl++;

                if (u < Angle.Zero) u = -u;
            } while (u > v && loopControl < 100);

            //Eqn (16)
            double uu = cosAlpha_x_cosAlpha * (aa - bb) / bb;

            //Eqn (17)
            double A = 1.0 + uu / 16384.0 * (4096.0 + uu * (-768.0 + uu * (320.0 - 175.0 * uu)));

            //Eqn (18)
            double B = uu / 1024.0 * (256.0 + uu * (-128.0 + uu * (74.0 - 47.0 * uu)));

            double sinSigma_x_sinSigma = sinSigma * sinSigma;

            //Eqn (19)
            Angle dSigma = new Angle(new Radian(B * sinSigma * (cos2Omega + 1.0 / 4.0 * B * (cosSigma * (-1.0 + 2.0 * cos2Omega_x_cos2Omega) - 1.0 / 6.0 * B * cos2Omega * (-3.0 + 4.0 * sinSigma_x_sinSigma) * (-3.0 + 4.0 * cos2Omega_x_cos2Omega)))));

            Angle u2 = sigma - dSigma;

            // This is the distance on the spheroid in the same unit as a and b. With WGS84 that
            // unit is metres.
            double s = b * A * u2.AsRadian.Value;

            Angle alpha1 = Angle.ArcTan(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda);
            Angle alpha2 = Angle.ArcTan(cosU1 * sinLambda, -sinU1 * cosU2 + cosU1 * sinU2 * cosLambda);

            // The height change is simply two minus one, independent of the geodesic.
            delta.Set(alpha1, s, two.Height - one.Height);

            //Eqn (25)
            Angle revHeading = alpha2 + Angle.D180;

            delta.SetReverse(revHeading);
        }

        public Vincenty()
        {
        }
    }
}
