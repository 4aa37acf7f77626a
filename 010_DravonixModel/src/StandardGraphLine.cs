/*
 * Turns time/value graph points into normalised coordinates and then into WPF geometry. X is the
 * point's position within the time range ending at the graph's Now, and Y is its value as a
 * fraction of MaxValue. A flag marks a point that follows a gap longer than maxGap. Update stores
 * the scaling parameters, then rebuilds the points from them. The geometry builders scale to the
 * drawing size, invert Y so larger values are drawn higher, and begin a new figure at each flagged
 * point.
 */
using System;
using System.Windows.Media;
using System.Windows;
using IXMETRA;
using Dravonix.Work;

namespace Dravonix.Model
{
    public struct StandardGraphPoint
    {
        private double x;
        private double y;
        /// <summary>
        /// True for a point that follows a gap; it begins a new figure instead of being joined to
        /// the previous point.
        /// </summary>
        private bool isStart;

        public StandardGraphPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
            this.isStart = false;
        }

        public StandardGraphPoint(double x, double y, bool isStart)
        {
            this.x = x;
            this.y = y;
            this.isStart = isStart;
        }

        public double X
        {
            get { return x; }
        }

        public double Y
        {
            get { return y; }
        }

        public bool IsStart
        {
            get { return isStart; }
        }
    }

    public class StandardGraphLine
    {
        private ArrayList<StandardGraphPoint> points;

        private TimeSpan timeScale;
        private double maxValue;
        private DateTime now;
        private TimeSpan maxGap;
        private int ident;

        private ArrayList<LineSegment> lineSegmentBuffer;

        public StandardGraphLine(int ident, IArray<LineGraphPoint> pts, LineGraph lineGraph, TimeSpan maxGap)
        {
            // The buffers must exist before Update runs, because Update fills the point list.
            lineSegmentBuffer = new ArrayList<LineSegment>();
            points = new ArrayList<StandardGraphPoint>();
            Update(ident, pts, lineGraph, maxGap);
        }

        public void Update(int ident, IArray<LineGraphPoint> pts, LineGraph lineGraph, TimeSpan maxGap)
        {
            // The scaling fields must be set before Update(pts), which reads them for every point.
            this.maxGap = maxGap;
            this.timeScale = lineGraph.TimeRange;
            this.maxValue = lineGraph.MaxValue;
            this.now = lineGraph.Now;
            this.ident = ident;
            Update(pts);
        }

        void Update(IArray<LineGraphPoint> lgPts)
        {
            // Points are rebuilt from scratch on each call.
            points.Clear();
            Nullable<LineGraphPoint> lastPoint = null;

            foreach (LineGraphPoint pt in lgPts)
            {
                double time = GetScaledTime(pt.Time);
                double value = GetScaledValue(pt.Value);
                if (lastPoint != null)
                {
                    // Example: maxGap 5 s and points at 0, 2 and 10 s; the 8 s gap before the
                    // third point flags it as a start.
                    if ((pt.Time - lastPoint.Value.Time) > maxGap)
                    {
                        points.Add(new StandardGraphPoint(time, value, true));
                    }
                    else
                    {
                        points.Add(new StandardGraphPoint(time, value, false));
                    }
                }
                else
                {
                    // The first point is never flagged; the geometry builders always begin a
                    // figure with it.
                    points.Add(new StandardGraphPoint(time, value));
                }
                lastPoint = pt;
            }
        }

        private double GetScaledValue(double value)
        {
            // Example: value 25 with maxValue 100 gives 0.25.
            return (value / maxValue);
        }

        private double GetScaledTime(DateTime value)
        {
            // Example: a 60 s range and a point 15 s before now gives 45 / 60 = 0.75. Points older
            // than the range come out negative, and points after now come out above 1.
            DateTime minValue = (now - timeScale);
            TimeSpan minValueDifferenceFromNow = (value - minValue);
            double totalTime = timeScale.TotalSeconds;
            double totalValue = minValueDifferenceFromNow.TotalSeconds;
            // A zero-length range would divide by zero, so every point is placed at 0.
            if (totalTime == 0)
            {
                return 0;
            }
            return totalValue / totalTime;
        }

        /// <summary>
        /// Builds the same shape as CreateStreamGeometry, but as a PathGeometry whose line segments
        /// come from the reuse buffer. It returns null for fewer than two points.
        /// </summary>
        private PathGeometry CreatePathGeometry(double width, double height)
        {
            int count = points.Count;
            if (count < 2)
            {
                return null;
            }

            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            bool nextIsStart = false;
            for (int i = 0; i < count; i++)
            {
                if (nextIsStart)
                {
                    StandardGraphPoint p = points[i];
                    double x = p.X * width;
                    double y = height - (p.Y * height);
                    if (p.IsStart)
                    {
                        // At a gap, the figure built so far is stored and a fresh figure starts at
                        // this point.
                        pathGeometry.Figures.Add(pathFigure);
                        pathFigure = new PathFigure();
                        pathFigure.StartPoint = new Point(x, y);
                    }
                    else
                    {
                        // Segments are looked up by point index and mutated in place rather than
                        // allocated per call.
                        LineSegment segment = ObtainLineSegment(i);
                        segment.Point = new Point(x, y);
                        segment.IsStroked = true;
                        pathFigure.Segments.Add(segment);
                    }
                }
                else
                {
                    StandardGraphPoint first = points[i];

                    // A leading point is skipped while the next point lies left of the drawing
                    // area. Example: x values -0.3, -0.1, 0.2 skip the first point and start the
                    // figure at -0.1, so the line still enters from the left edge.
                    if (points.Count > i + 1)
                    {
                        if ((points[i + 1].X * width) < 0)
                        {
                            continue;
                        }
                    }

                        double x = first.X * width;
                    double y = height - (first.Y * height);
                    pathFigure.StartPoint = new Point(x, y);
                    nextIsStart = true;
                }
            }
            // The last figure is never added inside the loop, so it is added here.
            pathGeometry.Figures.Add(pathFigure);
            return pathGeometry;
        }

        public StreamGeometry CreateStreamGeometry(double width, double height)
        {
            int count = points.Count;
            if (count < 2)
            {
                return null;
            }

            StreamGeometry geom = new StreamGeometry();
            bool nextIsStart = false;

            using (StreamGeometryContext ctx = geom.Open())
            {
                for (int i = 0; i < count; i++)
                {
                    if (nextIsStart)
                    {
                        StandardGraphPoint p = points[i];
                        double x = p.X * width;
                        double y = height - (p.Y * height);
                        if (p.IsStart)
                        {
                            // Figures are neither filled nor closed, so each run draws as an open
                            // polyline.
                            ctx.BeginFigure(new Point(x, y), false, false);
                        }
                        else
                        {
                            // Each joined point is stroked with a smooth join.
                            ctx.LineTo(new Point(x, y), true, true);
                        }
                    }
                    else
                    {
                        StandardGraphPoint first = points[i];

                        if (points.Count > i + 1)
                        {
                            if ((points[i+1].X * width) < 0)
                            {
                                continue;
                            }
                        }

                        double x = first.X * width;
                        double y = height - (first.Y * height);
                        ctx.BeginFigure(new Point(x, y), false, false);
                        nextIsStart = true;
                    }
                }
            }

            // Freezing makes the geometry read-only, which also lets WPF share it across threads.
            geom.Freeze();

            return geom;
        }

        /// <summary>
        /// Returns the buffered segment at the index, or appends and returns a new one when the
        /// index is past the buffer end.
        /// </summary>
        private LineSegment ObtainLineSegment(int index)
        {
            int count = lineSegmentBuffer.Count;

            if (count > 0 && index < count)
            {
                return lineSegmentBuffer[index];
            }

            LineSegment newSegment = new LineSegment();
            lineSegmentBuffer.Add(newSegment);
            return newSegment;
        }

        public int Ident
        {
            get { return ident; }
        }

        public IArray<StandardGraphPoint> Points
        {
            get { return points; }
        }
    }
}
