/*
 * Unit tests for IXMETRA value types: angle parsing and conversion, Number rounding and snapping
 * helpers, the median filter window, the error ellipse from 2D statistics, and a covariance
 * rotation with matrix inverse.
 */
using System;
using IXMETRA.LinearAlgebra;
using Xunit;

namespace IXMETRA.Tests
{
    public class ValueTests
    {
        [Fact]
        public void AnglesParseAndConvertThroughDegreeAndHeading()
        {
            Degree deg;
            Assert.True(Degree.TryParse("-12°30'36\"", out deg));
            // The sign applies to the whole value: -(12 + 30/60 + 36/3600) = -12.51.
            Assert.Equal(-12.51, deg.Value, 9);
            Assert.True(Degree.TryParse("12 30.5", out deg));
            Assert.Equal(12 + 30.5 / 60, deg.Value, 9);
            Assert.False(Degree.TryParse("12x", out deg));

            Heading head;
            Assert.True(Heading.TryParse("10°30'", out head));
            Assert.Equal(10.5, head.Value, 9);

            Angle angle = new Angle(new Degree(90));
            Assert.Equal(Math.PI / 2, angle.AsRadian.Value, 12);
            Assert.Equal(1.0, angle.Sin, 12);
            SAngle s = angle;
            Angle back = s + Angle.D180;
            // 90 + 180 = 270 as a heading, which is -90 as a signed degree.
            Assert.Equal(270, back.AsHeading.Value, 9);
            Assert.Equal(-90, back.AsDegree.Value, 9);
            Assert.Equal(0, Angle.Compare(Angle.FromDegrees(10), Angle.FromDegrees(10.0000001), 1e-6));
            Assert.Equal(0.5, new SAngle(new SemiCircle(0.5)).AsRadian.Value / Math.PI, 12);
            // 5.25 rounds to 5.3, and the degrees are zero-padded to three digits.
            Assert.Equal("005.3°", new Heading(5.25).Print(1));
        }

        [Fact]
        public void NumberRoundsSnapsAndResolvesWeeks()
        {
            // A half rounds up, so 2.5 gives 3.
            Assert.Equal(3, Number.ClosestInt(2.5));
            Assert.Equal(12.35, Number.Round(12.345, 2), 12);
            Assert.Equal(290, Number.Modulo(-10, 300), 9);
            // 2300 mod 256 is 252, so 2300 comes back unchanged. In the next line, 2305 mod 256 is
            // 1, and the nearest value to 2300 with that remainder is 2305.
            Assert.Equal(2300, Number.ModuloSynchInt(2300, 252, 256));
            Assert.Equal(2305, Number.ModuloSynchInt(2300, 2305 % 256, 256));
            double[] levels = { 1, 2, 4, 5 };
            // The levels repeat at each power of ten. 0.0372 snaps up to 0.04, 0.396 snaps down to
            // 0.2 because 0.4 is above it, and 0.9 snaps up to 1.0.
            Assert.Equal(0.04, Number.Bigger10(0.0372, levels), 12);
            Assert.Equal(0.2, Number.Smaller10(0.396, levels), 12);
            Assert.Equal(1.0, Number.Bigger10(0.9, levels), 12);
            Assert.Equal(50, Number.Smaller10Std(52), 9);
            Assert.Equal("07.25", Number.Print(7.25, -1, 2));
            int dp;
            Assert.Equal(10.5, Number.Neaten(10.50000000001, out dp, 9));
            Assert.Equal(1, dp);
        }

        [Fact]
        public void MedianFilterKeepsTheNewestSamplesWhenNarrowed()
        {
            MedianFilter filter = new MedianFilter();
            for (int i = 1; i <= 5; i++) filter.Add(i);
            // Narrowing to width 3 keeps 3, 4 and 5. Adding 6 then gives the window 4, 5, 6, whose
            // median is 5.
            filter.Width = 3;
            Assert.Equal(3, filter.Count);
            Assert.Equal(5, filter.Add(6), 12);
        }

        [Fact]
        public void Stats2DFormsTheErrorEllipseOfItsSamples()
        {
            Stats2D stats = new Stats2D();
            double[] xs = { 1, 2, 3, 4 };
            double[] ys = { 1.1, 1.9, 3.1, 3.9 };
            for (int i = 0; i < xs.Length; i++) stats.Update(xs[i], ys[i]);

            double varX = stats.X.Variance, varY = stats.Y.Variance;
            // Both means are 2.5. The squared deviations sum to 5 for x and 4.64 for y, and the
            // cross products sum to 4.8. Dividing each by n - 1 = 3 gives the covariance 1.6 used
            // below.
            Assert.Equal(5.0 / 3.0, varX, 9);
            Assert.Equal(4.64 / 3.0, varY, 9);
            Assert.Equal(1.6 / Math.Sqrt(varX * varY), stats.Correlation, 9);

            // At 95% the axes are 2.4477 sigma; the squared sigmas keep the trace and determinant.
            Ellipse e = stats.Ellipse;
            double a = e.SemiMajor / 2.4477468306808161, b = e.SemiMinor / 2.4477468306808161;
            Assert.Equal(varX + varY, a * a + b * b, 9);
            Assert.Equal(varX * varY - 1.6 * 1.6, a * a * b * b, 9);
            // x and y grow almost equally together, so the major axis lies near 45 degrees.
            Assert.InRange(e.Orientation.AsHeading.Value, 44.0, 47.0);

            e.SetPercent(Ellipse.Percent.OneSD);
            Assert.Equal(a, e.SemiMajor, 9);
        }

        [Fact]
        public void CovarianceTransformRotatesIntoLocalAxes()
        {
            SymmetricData covar = new SymmetricData(2);
            covar.SetUpperValue(0, 0, 4.0);
            covar.SetUpperValue(1, 1, 1.0);
            Matrix m = new Matrix(covar);
            Matrix rotate = new Matrix(new SquareMatrix(2));
            rotate.SetValue(0, 1, 1.0);
            rotate.SetValue(1, 0, -1.0);
            // The rotation swaps the two axes, so the result has diagonal 1 and 4 and no cross
            // term.
            Matrix local = m.TransformBy(rotate);
            Assert.Equal(1.0, local.GetValue(0, 0), 12);
            Assert.Equal(4.0, local.GetValue(1, 1), 12);
            Assert.Equal(0.0, local.GetValue(0, 1), 12);

            // The inverse of diag(4, 1) is diag(0.25, 1).
            Matrix inv = m.Inverse();
            Assert.Equal(0.25, inv[0, 0], 12);
            Assert.Equal(1.0, inv[1, 1], 12);
        }
    }
}
