/*
 * Each viewer class keeps one window for the process and reuses it until it is disposed.
 * OnActivate creates the window only when none is live, then shows it, brings it to the front and
 * passes the set to ReDraw. ReDraw does nothing while no window is live, so updates sent before
 * the first OnActivate or after the window is closed are dropped. The GLONASS window draws its
 * table at the current scroll offset, then sets the scroll range to the table's size.
 */
using System;
using System.Windows.Forms;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// The one GPS measurement window: OnActivate opens (or brings up) it, ReDraw shows a new set.
    /// </summary>
    public static class GPSMeasViewer
    {
        private static GPSMeasListViewer viewer;

        public static void OnActivate(IXMETRA.GNSS.IGPSMeasSet meas)
        {
            if (viewer == null || viewer.IsDisposed)
                viewer = new GPSMeasListViewer();
            viewer.Show();
            viewer.Activate();
            ReDraw(meas);
        }

        public static void ReDraw(IXMETRA.GNSS.IGPSMeasSet meas)
        {
            if (viewer == null || viewer.IsDisposed)
                return;
            // A null set gives the list null instead of throwing on meas.All.
            viewer.SetList(meas == null ? null : meas.All);
            viewer.Invalidate();
        }
    }
}

namespace IXMETRA.GNSS
{
    /// <summary>
    /// The one GLONASS measurement window, drawing a GlonassMeasTable: OnActivate opens (or brings
    /// up) it, ReDraw shows a new set.
    /// </summary>
    public static class GlonassMeasViewer
    {
        private static Window viewer;

        public static void OnActivate(IGlonassMeasSet meas)
        {
            if (viewer == null || viewer.IsDisposed)
                viewer = new Window();
            viewer.Show();
            viewer.Activate();
            ReDraw(meas);
        }

        public static void ReDraw(IGlonassMeasSet meas)
        {
            if (viewer == null || viewer.IsDisposed)
                return;
            // The table keeps the set, and the Invalidate below makes OnPaint draw it.
            viewer.Table.MeasSet = meas;
            viewer.Invalidate();
        }

        private class Window : Form
        {
            public readonly GlonassMeasTable Table = new GlonassMeasTable();

            public Window()
            {
                Text = "GlonassMeasViewer";
                ClientSize = new System.Drawing.Size(815, 579);
                AutoScroll = true;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                // AutoScrollPosition is zero or negative once the window is scrolled, so the table
                // is drawn shifted up and left by the scrolled amount.
                Table.Draw(e.Graphics, AutoScrollPosition.X, AutoScrollPosition.Y);
                // Set after drawing, so the scroll range follows the size of the table just drawn.
                AutoScrollMinSize = Table.Size;
            }
        }
    }
}
