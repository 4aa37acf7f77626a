/*
 * Base view for screens: it follows the application's day and night colour changes and redraws
 * when they occur, can draw itself into a thumbnail rectangle, and offers centred text helpers.
 * Subclasses override the hooks for info, exit and colour changes.
 */
using System;
using IXMETRA;
using System.Drawing;
using IXMETRA.AppDefn;
using System.Windows.Forms;

namespace Lorlerix.API
{
    public class LorlerixView : ControlComponent
    {
        public LorlerixView(int threadID, string title)
            : base(threadID)
        {
            // The shared colour source holds a reference to this view until Dispose removes the
            // handler, so disposing is what lets the view be collected.
            DayNightColour.Application.ColoursChanged += HandleColourChange;
            this.Title = title;
            this.DoubleBuffered = true;
            this.UseBitmapThumbnail = false;
            this.fontRatio = 10.0;

            // The style must be enabled before BackColor is set to Transparent, since WinForms
            // rejects a transparent back colour otherwise.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DayNightColour.Application.ColoursChanged -= HandleColourChange;
            }
            base.Dispose(disposing);
        }

        public virtual void OnInfo(Object info)
        {
        }

        private bool UseBitmapThumbnail { get; set; }

        public virtual void Exiting()
        {
        }

        /// <summary>
        /// Returns true by default, so exit is allowed unless a subclass overrides this.
        /// </summary>
        public virtual bool AllowExit() { return true; }

        public override void DrawThumbnail(Graphics g, Rectangle rect)
        {
            if (this.UseBitmapThumbnail)
            {
                Rectangle clientRect = this.ClientRectangle;
                Bitmap bitmap = new Bitmap(clientRect.Width, clientRect.Height, g);
                this.DrawToBitmap(bitmap, clientRect);
                g.DrawImage(bitmap, rect);
            }
            else
            {
                // Lays the view out for the thumbnail size and shifts the origin so drawing at 0,0
                // lands in rect; the shift is undone afterwards so later drawing on g is not
                // offset.
                this.Calculate(g, rect.Size);
                g.TranslateTransform(rect.X, rect.Y);
                this.Draw(g);
                this.SetRedraw();
                g.TranslateTransform(-rect.X, -rect.Y);
            }
        }

        double fontRatio;
        public virtual double FontRatio
        {
            get { return fontRatio; }
            set { fontRatio = value; }
        }

        public void HandleColourChange(object sender, EventArgs args)
        {
            OnColourChange(sender, args);
        }

        public virtual void OnColourChange(object sender, EventArgs args)
        {
            this.SetRedraw();
        }

        public virtual bool Visible { get { return base.Visible; } set { base.Visible = value; } }

        public static void DrawCenteredText(Graphics g, string text, Font font, Brush brush, int width, int y)
        {
            SizeF size = Utility.MeasureString(g, text, font);
            // Centres horizontally only: width 200 and text 50 wide give x = 75.
            double x = 0.5 * (width - size.Width);
            Utility.DrawString(g, text, font, brush, x, y);
        }

        public static void DrawAlignedText(Graphics g, string text, Font font, Brush brush, int x, int y)
        {
            SizeF size = Utility.MeasureString(g, text, font);
            // x is the text's centre: text 40 wide at x = 100 starts at 80.
            double x0 = x - Number.ClosestInt(0.5 * size.Width);
            Utility.DrawString(g, text, font, brush, x0, y);
        }

        public virtual string Title { get; set; }
    }
}
