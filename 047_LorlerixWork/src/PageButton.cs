/*
 * Button that paints a thumbnail of its assigned Page inside a 5-pixel inset. It registers a
 * repeat of 2000 on the UI timer that invalidates it, so the thumbnail is redrawn from the page's
 * current state. The repeat stays registered until Dispose(true) removes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IXMETRA;
using Lorlerix.API;

namespace Lorlerix.Work
{
    public class PageButton : Button
    {
        private Page page;
        private EventHandler redraw;

        public PageButton()
        {
            // The repeat is kept so that Dispose can take it off the UI timer again.
            redraw = IXMETRA.Action.CreateHandler(new ActionDelegate(Redraw));
            IXMETRA.Timer.UI.AddRepeat(2000, redraw);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                IXMETRA.Timer.UI.Remove(redraw);
            base.Dispose(disposing);
        }

        public Page ThePage
        {
            get { return page; }
            set { page = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // When no page is assigned or the button is disabled, only the standard button is
            // painted.
            if (ThePage == null)
                return;
            if (!Enabled)
                return;

            const int d = 5;
            Graphics g = e.Graphics;
            Size s = ClientSize;
            // Example: a 100 by 60 client area gives a rectangle at (5, 5) that is 89 wide and 49
            // high.
            Rectangle r =
                new Rectangle(d, d,
                              s.Width - 1 - d*2,
                              s.Height - 1 - d*2
                    );

            LorlerixColours.TheColours.PaintBackground(this, g, r);
            ThePage.DrawThumbnail(g, r);
        }

        public void Redraw()
        {
            Invalidate(); // causes OnPaint()
        }
    }
}
