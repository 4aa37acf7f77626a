/*
 * Tilts an upright offset by a pitch and a roll. PitchRoll holds the two angles, and PitchRollCalc
 * turns them into a lift heading, a lift angle and three direction offsets that are the images of
 * the right, forward and up axes. Every change of angles ends in Calculate, which rebuilds all the
 * cached values; ApplyTo then sums the three directions weighted by the upright offset's
 * components. PitchRoll.ApplyTo builds a new calculator, and so reruns Calculate, on each call.
 */
namespace IXMETRA.Coord
{
    public struct PitchRoll
    {
        SAngle pitch;
        SAngle roll;

        public PitchRoll(SAngle _pitch, SAngle _roll) { pitch = _pitch; roll = _roll; }

        public void Set(SAngle _pitch, SAngle _roll) { pitch = _pitch; roll = _roll; }

        public SAngle Pitch { get { return pitch; } set { pitch = value; } }
        public SAngle Roll { get { return roll; } set { roll = value; } }
        public override string ToString() { return string.Format("{0:F2}P {1:F2}R", pitch, roll); }
        private static PitchRoll zero = new PitchRoll();
        public static PitchRoll Zero { get { return zero; } }

        public Offset ApplyTo(IOffset upright)
        {
            PitchRollCalc prc = new PitchRollCalc(this);
            return prc.ApplyTo(upright);
        }
    }

    public class PitchRollCalc
    {
        private PitchRoll pr;
        private SAngle liftHeading;
        private SAngle liftAngle;
        private SAngle headingShift;
        private Offset rollDir;
        private Offset pitchDir;
        private Offset upDir;

        /////////

        public PitchRollCalc()
        {
            pr = PitchRoll.Zero;
            rollDir = new Offset();
            pitchDir = new Offset();
            upDir = new Offset();
            Calculate();
        }

        /// <summary>
        /// Set creates the three direction offsets before Calculate writes into them.
        /// </summary>
        public PitchRollCalc(PitchRoll _pr) { Set(_pr); }
        public PitchRollCalc(SAngle _pitch, SAngle _roll) { Set(new PitchRoll(_pitch, _roll)); }

        public SAngle Pitch
        {
            get { return pr.Pitch; }
            set { pr.Pitch = value; Calculate(); }
        }

        public SAngle Roll
        {
            get { return pr.Roll; }
            set { pr.Roll = value; Calculate(); }
        }

        public PitchRoll PitchRoll
        {
            get { return pr; }
            set { Set(value); }
        }

        public void Set(SAngle _pitch, SAngle _roll) { Set(new PitchRoll(_pitch, _roll)); }
        /// <summary>
        /// Set gives fresh direction offsets before recomputing, whereas the Pitch and Roll setters
        /// recompute into the existing ones.
        /// </summary>
        public void Set(PitchRoll _pr)
        {
            pr = _pr;
            rollDir = new Offset();
            pitchDir = new Offset();
            upDir = new Offset();
            Calculate();
        }

        public SAngle LiftHeading { get { return liftHeading; } }
        public SAngle LiftAngle { get { return liftAngle; } }
        public SAngle HeadingShift { get { return headingShift; } }

        public IOffset RollDirection { get { return rollDir; } }

        public IOffset PitchDirection { get { return pitchDir; } }

        public IOffset UpDirection { get { return upDir; } }

        /// <returns>a new Offset that is the input Offset rotated by the PitchRoll angles </returns>
        public Offset ApplyTo(IOffset upright)
        {
            // Each input component scales its axis image; an upright offset of 1 forward returns
            // the values of pitchDir.
            return 
                 rollDir * upright.Right
                + pitchDir * upright.Forward
                + upDir * upright.Up
                ;
        }

        public override string ToString()
        {
            return pr.ToString();
        }

        private void Calculate()
        {
            //eqn (15)
            double r = pr.Pitch.Sin;
            double z = pr.Roll.Sin;
            liftAngle = SAngle.ArcSin(Number.Pythag(r, z));

            // A zero pitch sine avoids ArcTan(z, r), and the sign of the roll picks 0, +90° or
            // -90°. Pure roll lifts at ±90°, and no tilt gives lift heading zero.
            if (r == 0.0)
            {
                // if the pitch polar radius r==0 then we have come straight up and all directions are 'forward'
                // depends on the sign of z whether it was pitched by +90 or -90
                // r==0 and z==0 
                if (pr.Roll == SAngle.Zero)
                {
                    liftHeading = SAngle.Zero;
                }
                else if (pr.Roll > SAngle.Zero)
                {
                    liftHeading = SAngle.D90;
                }
                else
                {
                    liftHeading = -SAngle.D90;
                }
            }
            else
            {
                // allows for +ve or -ve r
                liftHeading = (SAngle)Angle.ArcTan(z, r);
            }

            // Worked case, pure pitch with lift heading 0 (LX 1, LY 0): rollDir is (1, 0, 0),
            // pitchDir is (0, LN, LR) and upDir is (0, -LR, LN). This is a turn about the right
            // axis by the lift angle.
            double LX = liftHeading.Cos;
            double LY = liftHeading.Sin;
            double LN = liftAngle.Cos;
            double LR = liftAngle.Sin;
            double SX = LX * LX;
            double SY = LY * LY;

            rollDir.Set(
                SX + LN * SY,
                (LN - 1.0) * LX * LY,
                LR * LY
            );

            pitchDir.Set(
                (LN - 1.0) * LX * LY,
                SY + LN * SX,
                LR * LX
            );

            upDir.Set(
                -LY * LR,
                -LX * LR,
                LN
            );

            // The heading shift is the azimuth of the tilted forward axis, taken from its right
            // and forward parts. In the pure-pitch case its right part is zero, so the shift is
            // zero.
            headingShift = SAngle.ArcTan(pitchDir.right, pitchDir.forward);
        }

    }
}
