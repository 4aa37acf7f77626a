namespace IXMETRA.Sharp.TimeSeries
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Represents a time axis with nice labels
    /// </summary>
    public class TimeAxis
    {
        /// <summary>
        /// Variable
        /// </summary>
        private double plotStart;
        /// <summary>
        /// Variable
        /// </summary>
        private double plotWidth;
        /// <summary>
        /// Variable
        /// </summary>
        private double tickSep;
        /// <summary>
        /// Variable
        /// </summary>
        private double startTime;
        /// <summary>
        /// Variable
        /// </summary>
        private double endTime;
        /// <summary>
        /// Variable
        /// </summary>
        private double calcStart;
        /// <summary>
        /// Variable
        /// </summary>
        private double calcEnd;
        /// <summary>
        /// Variable
        /// </summary>
        private double range;
        /// <summary>
        /// Variable
        /// </summary>
        private double tick;
        /// <summary>
        /// Variable
        /// </summary>
        private double ratio;
        /// <summary>
        /// Variable
        /// </summary>
        private string format;
        /// <summary>
        /// Variable
        /// </summary>
        private RectangleF axisRect;
        /// <summary>
        /// Variable
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Variable
        /// </summary>
        private Point dragStart;
        /// <summary>
        /// Variable
        /// </summary>
        private double dragTime;

        /// <summary>
        /// Default constructor
        /// </summary>
        public TimeAxis()
        {
            startTime = 0;
            endTime = 300;
            plotStart = 0;
            plotWidth = 500;
            tickSep = 200;
            format = "{0:00}:{1:00}";
            dragging = false;
            Calculate();
        }

        /// <summary>
        /// Sets the range
        /// </summary>
        /// <param name="start">Start time</param>
        /// <param name="end">End time</param>
        public void SetRange(double start, double end)
        {
            startTime = start;
            endTime = end;
            Calculate();
        }

        /// <summary>
        /// Sets the plot time
        /// </summary>
        /// <param name="start">Start time</param>
        /// <param name="width">Width</param>
        /// <param name="_tickSep">Tick separation</param>
        public void SetPlot(double start, double width, double _tickSep)
        {
            plotStart = start;
            plotWidth = width;
            tickSep = _tickSep;
            Calculate();
        }

        /// <summary>
        /// Calculate the ticks and ratios
        /// </summary>
        private void Calculate()
        {
            // Snaps the start down to a five-minute (300 s) boundary, so a start of 430 s gives a
            // calcStart of 300 s.
            calcStart = startTime - Number.Modulo(startTime, 300);
            // Snaps the end up to the next five-minute boundary, so an end of 430 s gives a
            // calcEnd of 600 s; an end already on a boundary is left unchanged.
            calcEnd = endTime + Number.Modulo(300 - endTime, 300);
            range = calcEnd - calcStart;
            // Keeps the range at least one five-minute step, so an empty or single-instant series
            // never divides the width by zero.
            if (range < 300)
            {
                range = 300;
            }
            ratio = plotWidth / range;
            // Get the spacing using nice seconds
            int iTick = Number.ClosestInt(range / 300);
            // Estimates how many labels fit, e.g. 500 px with a 200 px separation gives about 2;
            // at least 2 are kept.
            int iMax = Number.ClosestInt(plotWidth / tickSep);
            if (iMax < 2)
            {
                iMax = 2;
            }
            // Integer division, so 12 steps over 3 labels gives a spacing of 4 steps (20 minutes).
            int iSpacing = iTick / iMax;
            // Above an hour the spacing snaps to whole hours, and from 25 to 60 minutes it snaps
            // to 30 minutes, so labels land on readable times.
            if (iSpacing > 12)
            {
                iSpacing = 12 * (iSpacing / 12);
            }
            else if (iSpacing >= 5)
            {
                iSpacing = 6 * (iSpacing / 6);
                if (iSpacing < 6)
                {
                    iSpacing = 6;
                }
            }
            else if (iSpacing < 1)
            {
                iSpacing = 1;
            }
            // Converts the step count back to seconds; the tick is always a positive multiple of
            // 300.
            tick = iSpacing * 300;
        }

        public void Draw(Graphics g, IColour colour, Font font, RectangleF plot, bool above)
        {
            // The widest time label is measured once so the axis hit area covers half a label past
            // each end of the plot.
            string s = String.Format(format, 23, 59);
            SizeF labelSize = g.MeasureString(s, font);
            // Starts on a tick boundary at or before calcStart, so labels fall on multiples of the
            // tick.
            double current = calcStart - Number.Modulo(calcStart, tick);
            while (current <= calcEnd)
            {
                double offset = Offset(current);
                // Ticks left of the plot are skipped so no label is drawn over the value axis.
                if (offset >= plot.Left)
                {
                    // Only hours and minutes are shown, so times of a day or more wrap back to
                    // 00:00.
                    TimeSpan ts = TimeSpan.FromSeconds(current);
                    string label = String.Format(format, ts.Hours, ts.Minutes);
                    SizeF size = g.MeasureString(label, font);
                    g.DrawLine(colour.DottedPen, (float)offset, plot.Top, (float)offset, plot.Bottom);
                    g.DrawString(label, font, colour.Brush, (float)(offset - 0.5 * size.Width), plot.Bottom);
                }

                current += tick;
            }

            axisRect = new RectangleF(
                plot.Left - 0.5f * labelSize.Width,
                plot.Bottom,
                plot.Width + labelSize.Width,
                labelSize.Height);
        }

        /// <summary>
        /// Handle a mouse down
        /// </summary>
        /// <param name="point">Where the mouse down happened</param>
        /// <returns>True, if it was on the axis</returns>
        public bool MouseDown(Point point)
        {
            if (!axisRect.Contains(point.X, point.Y))
            {
                return false;
            }

            dragging = true;
            dragStart = point;
            // The time under the pointer is kept for a drag, but MouseMove does not use it, so
            // this axis cannot be rescaled.
            dragTime = CalcTime(point.X);
            return true;
        }

        public bool MouseMove(Point point)
        {
            return false;
        }

        public bool MouseUp(Point point)
        {
            if (!dragging)
            {
                return false;
            }

            dragging = false;
            return true;
        }

        /// <summary>
        /// Calculate the time given a point on the plot
        /// </summary>
        /// <param name="point">The point on the plot, in pixels</param>
        /// <returns>The time</returns>
        public double CalcTime(float point)
        {
            // Inverse of Offset, so CalcTime(Offset(t)) returns t while the plot and range stay
            // unchanged.
            return ((point - plotStart) / ratio) + calcStart;
        }

        /// <summary>
        /// Calculate the pixels given a time
        /// </summary>
        /// <param name="time">The time</param>
        /// <returns>The point on the plot, in pixels</returns>
        public double Offset(double time)
        {
            return plotStart + (time - calcStart) * ratio;
        }

        public float OffsetF(double time)
        {
            return (float)Offset(time);
        }
    }
}
