/*
 * Stores one graph line's points in the order they were added, under an ident and a title. It also
 * carries a MaxGap setting that defaults to three seconds.
 */
using System;
using IXMETRA;

namespace Dravonix.Work
{
    public class LineGraphLine
    {
        private int ident;
        private string title;
        private ArrayList<LineGraphPoint> points;
        private TimeSpan maxGap;

        public LineGraphLine(int ident, string title)
            : this(ident, title, TimeSpan.FromSeconds(3)) { }

        public LineGraphLine(int ident, string title, TimeSpan maxGap)
        {
            this.maxGap = maxGap;
            this.ident = ident;
            this.title = title;
            points = new ArrayList<LineGraphPoint>();
        }

        public void AddPoint(DateTime time, double value)
        {
            // Appended as given, with no sorting and no duplicate check.
            points.Add(new LineGraphPoint(time, value));
        }

        public void Clear()
        {
            points.Clear();
        }

        public int Ident { get { return ident; } }
        public string Title { get { return title; } }
        public IArray<LineGraphPoint> Points { get { return points; } }

        public TimeSpan MaxGap { get { return maxGap; } set { maxGap = value; } }

        public void RemoveOldPoints(DateTime oldest)
        {
            var nmr = points.Count;

            // Walking backwards means RemoveAt never shifts an index that is still to be visited.
            // Only points strictly older than oldest are removed, so a point exactly at oldest is
            // kept.
            for (var i = nmr - 1; i > -1; i--)
            {
                var p = points[i];
                if (p.Time < oldest) points.List.RemoveAt(i);
            }
        }
    }
}
