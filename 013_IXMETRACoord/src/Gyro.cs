/*
 * Gyro turns offsets given along a heading's axes (right, forward, up) into grid east, north and
 * height deltas, optionally carrying their covariance along. The constructor, Set and both
 * property setters end in Calculate, which caches the heading's cosine and sine and the squared
 * standard deviation in radians; the Rotate methods only read those cached values.
 */
namespace IXMETRA.Coord
{
    public class Gyro
    {
        Heading heading;
        double cos;
        double sin;
        Degree sd;
        /// <summary>
        /// Heading variance in radians squared; it is zero when the standard deviation is zero, and
        /// then the covariance Rotate adds no heading term.
        /// </summary>
        double var;
        /////////////

        public Gyro()
        {
            heading = Heading.North;
            sd = Degree.Zero;
            Calculate();
        }

        public Heading Heading { get { return heading; } set { Set(value, sd); } }
        public Degree SD { get { return sd; } set { Set(heading, value); } }

        public void Set(Heading _heading, Degree _sd)
        {
            heading = _heading;
            sd = _sd;
            // Clamping keeps the SD property from reading back negative.
            if (sd < Degree.Zero) sd = Degree.Zero;
            Calculate();
        }

        private void Calculate()
        {
            cos = heading.Cos;
            sin = heading.Sin;
            Radian r = sd.AsRadian;
            var = r.Value * r.Value;
        }

        /// <summary>
        /// ignores any possible covariance and sd of gyro itself
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="grid"></param>
        public void Rotate(Offset offset, Grid.Delta grid)
        {
            // Example: with heading 90° (cos 0, sin 1), 10 forward and 2 right give east 10 and
            // north -2.
            grid.DEast = offset.Right * cos + offset.Forward * sin;
            grid.DNorth = -offset.Right * sin + offset.Forward * cos;
            grid.DHeight = offset.Up;
        }

        /// <summary>
        /// Applies Gyro's covariance - effectively ignores Gyro's own sd
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="offVar"></param>
        /// <param name="grid"></param>
        /// <param name="gridCovar"></param>
        public void Rotate(Offset offset, Offset.Covar offVar, Grid.Delta grid, Grid.Covar gridCovar)
        {
            // RotateVarZero assigns every grid covariance term, so it must run before the heading
            // variance is added; run afterwards, it would wipe those additions out.
            Rotate(offset, grid);
            RotateVarZero(offVar, gridCovar);
            if (var > 0.0)
            {
                double X1 = offset.Forward * cos - offset.Right * sin;
                double Y1 = offset.Forward * sin + offset.Right * cos;
                gridCovar.eastVar += var * X1 * X1;
                gridCovar.northVar += var * Y1 * Y1;
                gridCovar.eastNorthCovar -= var * X1 * Y1;
            }
        }

        /// <summary>
        /// Rotates the offset covariance with the same cos and sin as Rotate, treating the heading
        /// as exact; height covariances turn with one factor each and the height variance is
        /// copied.
        /// </summary>
        private void RotateVarZero(Offset.Covar offVar, Grid.Covar gridCovar)
        {
            double r2 = cos * cos;
            double s2 = sin * sin;
            double rs = cos * sin;

            //eqn (20a,b,c,d,e)
            gridCovar.eastVar = offVar.rightVar * r2 + 2.0 * offVar.rightForwardCovar * rs + offVar.forwardVar * s2;
            gridCovar.northVar = offVar.rightVar * s2 - 2.0 * offVar.rightForwardCovar * rs + offVar.forwardVar * r2;
            gridCovar.eastNorthCovar = -offVar.rightVar * rs + offVar.rightForwardCovar * (r2 - s2) + offVar.forwardVar * rs;
            gridCovar.eastHeightCovar = offVar.rightUpCovar * cos + offVar.forwardUpCovar * sin;
            gridCovar.northHeightCovar = -offVar.rightUpCovar * sin + offVar.forwardUpCovar * cos;
            gridCovar.heightVar = offVar.upVar;
        }
    }
}
