/*
 * Holds a titled set of time-series lines, each keyed by an integer ident, together with the time
 * window and maximum value of the graph. Points reach a line through its ident. Moving Now trims
 * every line to points no older than Now minus TimeRange. Changing TimeRange alone trims nothing
 * until Now next changes.
 */
using System;
using System.Linq;
using IXMETRA;

namespace Dravonix.Work
{
    public class LineGraph
    {
        private string title;
        private TimeSpan timeRange;
        private double maxValue;
        private DateTime now;
        private ArrayList<LineGraphLine> lines;

        public LineGraph(string title)
        {
            this.title = title;
            lines = new ArrayList<LineGraphLine>();
        }

        public void ClearAllLines()
        {
            // Empties each line's points but keeps the lines and their idents.
            foreach (var l in lines) l.Clear();
        }

        public void ClearLine(int ident)
        {
            var line = GetLine(ident);
            if (line != null) line.Clear();
        }

        public void AddLine(int ident, string title)
        {
            // Idents are not checked for duplicates. GetLine returns the first match, so a later
            // line with the same ident cannot be reached by ident.
            lines.Add(new LineGraphLine(ident, title));
        }

        public void AddLine(int ident, string title, TimeSpan maxGap)
        {
            lines.Add(new LineGraphLine(ident, title, maxGap));
        }

        public void AddLinePoint(int ident, DateTime time, double value)
        {
            var line = GetLine(ident);
            // A point for an unknown ident is silently dropped.
            if (line == null) return;

            line.AddPoint(time, value);
        }

        public void RemoveLine(int ident)
        {
            var line = GetLine(ident);
            if (line != null) lines.List.Remove(line);
        }

        public void RemoveAllLines()
        {
            lines.Clear();
        }

        private LineGraphLine GetLine(int ident)
        {
            return lines.FirstOrDefault(l => l.Ident == ident);
        }

        public string Title { get { return title; } set { SetTitle(value); } }
        private void SetTitle(string value)
        {
            // String.Compare treats two nulls as equal, so a null title stays null without
            // reassignment.
            if (String.Compare(title, value) == 0) return;
            title = value;
        }

        public DateTime Now { get { return now; } set { SetNow(value); } }
        private void SetNow(DateTime value)
        {
            // Setting the same time again skips the trim.
            if (now == value) return;
            now = value;

            // Example: with TimeRange at 60 s and Now at 12:01:00, points before 12:00:00 are
            // removed. With TimeRange still at zero, every point before Now goes.
            foreach (var l in lines) l.RemoveOldPoints(now - timeRange);
        }

        public TimeSpan TimeRange { get { return timeRange; } set { SetTimeRange(value); } }
        private void SetTimeRange(TimeSpan value)
        {
            if (timeRange == value) return;
            timeRange = value;
        }

        public double MaxValue { get { return maxValue; } set { SetMaxValue(value); } }
        private void SetMaxValue(double value)
        {
            if (maxValue == value) return;
            maxValue = value;
        }
    
        public IArray<LineGraphLine> Lines { get { return lines; } }

    }
}
