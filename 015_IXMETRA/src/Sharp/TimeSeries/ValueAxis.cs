namespace IXMETRA.Sharp.TimeSeries
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Represents a value axis with nice labels
    /// </summary>
    public class ValueAxis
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
        private bool isVertical;
        /// <summary>
        /// Variable
        /// </summary>
        private double tickSep;
        /// <summary>
        /// Variable
        /// </summary>
        private double start;
        /// <summary>
        /// Variable
        /// </summary>
        private double end;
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
        private double minRange;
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
        private bool userCoords;
        /// <summary>
        /// Variable
        /// </summary>
        private string format;
        /// <summary>
        /// Variable
        /// </summary>
        private SizeF labelSize;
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
        private double dragValue;
        /// <summary>
        /// Variable
        /// </summary>
        private bool dragUpper;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ValueAxis()
        {
            start = 0;
            end = 1;
            minRange = 0.001;
            plotStart = 0;
            plotWidth = 500;
            tickSep = 200;
            format = "{0:0.0}";
            labelSize = new SizeF();
            userCoords = false;
            Calculate();
        }

        /// <summary>
        /// Sets the range
        /// </summary>
        /// <param name="_start">Start time</param>
        /// <param name="_end">End time</param>
        public void SetRange(double _start, double _end)
        {
            start = _start;
            end = _end;
            userCoords = false;
            Calculate();
        }

        /// <summary>
        /// Sets the plot time
        /// </summary>
        /// <param name="_plotStart">Start time</param>
        /// <param name="_plotWidth">Width</param>
        /// <param name="_tickSep">Tick separation</param>
        /// <param name="_isVertical">True, if it is a vertical axis</param>
        public void SetPlot(double _plotStart, double _plotWidth, double _tickSep, bool _isVertical)
        {
            plotStart = _plotStart;
            plotWidth = _plotWidth;
            isVertical = _isVertical;
            tickSep = _tickSep;
            Calculate();
        }

        /// <summary>
        /// Calculate the ticks and ratios
        /// </summary>
        private void Calculate()
        {
            double extra;
            // While the user has dragged the axis, calcStart and calcEnd are kept from the drag;
            // SetRange clears the flag.
            if (!userCoords)
            {
                calcStart = start;
                calcEnd = end;
                range = calcEnd - calcStart;
                // Widens a flat or nearly flat range to minRange around its start, e.g. values all
                // equal to 5 become 4.9995 to 5.0005.
                if (range < minRange)
                {
                    extra = minRange - range;
                    range = minRange;
                    calcStart -= 0.5 * extra;
                    calcEnd = calcStart + range;
                }
            }
            // For a vertical axis plotStart is the plot bottom and the ratio is negated, so larger
            // values map higher on screen.
            ratio = plotWidth / range;
            if (isVertical)
            {
                ratio = -ratio;
            }
            int iMax = Number.ClosestInt(plotWidth / tickSep);
            if (iMax < 2)
            {
                iMax = 2;
            }
            // Picks a standard step at least range/iMax, then shrinks it until at least two ticks
            // fit in the range.
            tick = Number.Bigger10Std(range / iMax);
            int iTick = (int)(range / tick);
            while (iTick < 2)
            {
                // Scaling by 0.99 first makes Smaller10Std step down even when the tick is already
                // a standard value, so the loop moves forward.
                tick = Number.Smaller10Std(0.99 * tick);
                iTick = (int)(range / tick);
            }
        }

        /// <summary>
        /// Must run before Draw, because Draw uses the format and label size set here.
        /// </summary>
        public SizeF CalculateLabelSize(Graphics g, Font font)
        {
            labelSize.Width = 0;
            labelSize.Height = 0;
            // Apply rounding to the digits to display
            int digits = 0;
            double factor = 0.0;
            // The decimal places follow the tick's power of ten, e.g. a tick of 0.05 shows two
            // decimals; a factor of nearly 10 counts as the next power up.
            Number.Get10(tick, out factor, out digits);
            if (factor >= 9.99990)
            {
                factor = 1;
                digits++;
            }
            if (digits < 0)
            {
                format = Utility.CreateFormatString(0, -1, -digits);
            }
            else
            {
                format = Utility.CreateFormatString(0, -1, 0);
            }
            double current = calcStart - Number.Modulo(calcStart, tick);
            while (current <= calcEnd)
            {
                double offset = Offset(current);
                // Only labels inside the range are measured, which fixes the width Draw reserves
                // for the labels.
                if (current >= calcStart)
                {
                    string label = String.Format(format, current);
                    SizeF size = g.MeasureString(label, font);
                    if (size.Width > labelSize.Width)
                    {
                        labelSize.Width = size.Width;
                    }
                    if (size.Height > labelSize.Height)
                    {
                        labelSize.Height = size.Height;
                    }
                }
                current += tick;
            }
            return labelSize;
        }

        /// <summary>
        /// Draw the axis
        /// </summary>
        /// <param name="g">The Graphics to draw on</param>
        /// <param name="colour">The colour to use</param>
        /// <param name="font">The Font to use</param>
        /// <param name="plot">The plot size</param>
        /// <param name="above">True, if label above tick, if horizontal</param>
        public void Draw(Graphics g, IColour colour, Font font, RectangleF plot, bool above)
        {
            double current = calcStart - Number.Modulo(calcStart, tick);
            // Draw the axis
            while (current <= calcEnd)
            {
                double offset = Offset(current);
                // On a vertical axis larger offsets lie lower, so this drops ticks below the plot
                // bottom.
                if (offset <= plot.Bottom)
                {
                    g.DrawLine(colour.DottedPen, (float)plot.Left, (float)offset, (float)plot.Right, (float)offset);
                    string label = String.Format(format, current);
                    SizeF size = g.MeasureString(label, font);
                    g.DrawString(
                        label,
                        font,
                        colour.Brush,
                        (float)(plot.Left - size.Width),
                        (float)(offset - 0.5 * size.Height));
                }
                current += tick;
            }

            axisRect = new RectangleF(
                plot.Left - labelSize.Width,
                plot.Top - 0.5f * labelSize.Height,
                labelSize.Width,
                plot.Height + labelSize.Height);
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
            dragValue = CalcValue(point.Y);
            // A click in the upper half drags the top of the axis, otherwise the bottom; the
            // opposite end stays fixed.
            dragUpper = (point.Y - axisRect.Top) < 0.5f * axisRect.Height;
            // Applies the drag at once, so the axis switches to user coordinates as soon as it is
            // clicked.
            MouseMove(point);
            return true;
        }

        public bool MouseMove(Point point)
        {
            if (!dragging)
            {
                return false;
            }

            userCoords = true;
            double axisMin = axisRect.Top + 0.5 * labelSize.Height;
            double axisMax = axisRect.Bottom - 0.5 * labelSize.Height;
            double at = point.Y;
            if (dragUpper)
            {
                // Stretches the range so the value grabbed at the click follows the pointer.
                // Dragging to half height doubles the range; the pointer at axisMax is ignored.
                if (at == axisMax)
                {
                    return true;
                }
                double ratio = (axisMax - axisMin) / (axisMax - at);
                double newEnd = (ratio * (dragValue - calcStart)) + calcStart;
                // Keeps the top at least minRange above the fixed bottom, so the range never
                // inverts or collapses.
                if (newEnd < (calcStart + minRange))
                {
                    newEnd = calcStart + minRange;
                }
                calcEnd = newEnd;
            }
            else
            {
                if (at == axisMin)
                {
                    return true;
                }
                double ratio = (axisMax - axisMin) / (at - axisMin);
                double newStart = (ratio * (dragValue - calcEnd)) + calcEnd;
                // Keeps the bottom at least minRange below the fixed top.
                if (newStart > (calcEnd - minRange))
                {
                    newStart = calcEnd - minRange;
                }
                calcStart = newStart;
            }
            range = calcEnd - calcStart;
            // userCoords is already set, so Calculate keeps the dragged bounds and only updates
            // the ratio and tick.
            Calculate();
            return true;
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
        /// Calculate the value given a point on the plot
        /// </summary>
        /// <param name="point">The point on the plot, in pixels</param>
        /// <returns>The value</returns>
        public double CalcValue(float point)
        {
            // Inverse of Offset; this also holds when the ratio is negative on a vertical axis.
            return ((point - plotStart) / ratio) + calcStart;
        }

        /// <summary>
        /// Calculate the pixels given a value
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns>The point on the plot, in pixels</returns>
        public double Offset(double value)
        {
            return plotStart + (value - calcStart) * ratio;
        }

        public float OffsetF(double value)
        {
            return (float)Offset(value);
        }
    }
}
