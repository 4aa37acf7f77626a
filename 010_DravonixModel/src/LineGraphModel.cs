/*
 * Mirrors a LineGraph into the bindable graph base. Assigning LineGraph calls Update, which copies
 * the title and turns each source line into a StandardGraphLine between StartEdit and EndEdit. It
 * then shows or collapses the graph from the GGA arrival state. Line wrappers are kept in a buffer
 * indexed by position and are refreshed in place rather than rebuilt.
 */
using IXMETRA;
using Dravonix.Work;
using System.Windows;

namespace Dravonix.Model
{
    public class LineGraphModel : LineGraphBase
    {
        private LineGraph lineGraph;
        private ISystemStatus status;
        /// <summary>
        /// Holds one wrapper per line position, reused on every Update; it grows when a graph has
        /// more lines than before and is never trimmed.
        /// </summary>
        private ArrayList<StandardGraphLine> graphLineBuffer;

        public LineGraphModel(ISystemStatus status)
        {
            this.status = status;
            graphLineBuffer = new ArrayList<StandardGraphLine>();
        }

        public LineGraph LineGraph
        {
            get { return lineGraph; }
            set { SetLineGraph(value); }
        }

        void SetLineGraph(LineGraph value)
        {
            // Assigning the same instance again does nothing, so changes made inside the current
            // LineGraph need an explicit Update call.
            if (lineGraph == value)
            {
                return;
            }
            lineGraph = value;

            Update();

        }

        public void Update()
        {
            StartEdit();

            Title = lineGraph.Title;

            for (int i = 0, count = lineGraph.Lines.Count; i < count; i++)
            {
                LineGraphLine line = lineGraph.Lines[i];
                StandardGraphLine stdLine = ObtainGraphLine(i, line);
                AddLine(stdLine);
            }

            EndEdit();

            // The graph is visible only while GGA arrival is OK; any other state collapses it.
            if (status.GGA != ArrivalState.OK)
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the wrapper for a line position: it updates the buffered wrapper in place, or
        /// creates and appends one past the end. Update asks for indexes 0, 1, 2… in order, so an
        /// append always lands at the requested index. Example: with 2 buffered wrappers and 3
        /// lines, indexes 0 and 1 are reused and index 2 is created.
        /// </summary>
        private StandardGraphLine ObtainGraphLine(int index, LineGraphLine line)
        {
            StandardGraphLine bufferedLine = null;
            int count = graphLineBuffer.Count;

            if (count > 0 && index < count)
            {
                bufferedLine = graphLineBuffer[index];
                bufferedLine.Update(line.Ident, line.Points, lineGraph, line.MaxGap);
            }

            if (bufferedLine == null)
            {
                bufferedLine = new StandardGraphLine(line.Ident, line.Points, lineGraph, line.MaxGap);
                graphLineBuffer.Add(bufferedLine);
            }

            return bufferedLine;
        }
    }
}
