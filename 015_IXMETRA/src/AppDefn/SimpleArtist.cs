/*
 * A base artist that tracks when its layout must be recomputed. Setting a different ViewSize or a
 * new BaseFont raises NeedsCalculation. Calculate stores what SimpleCalculate returns and clears
 * the flag. Subclasses override SimpleCalculate and Draw; by default the artist takes the whole
 * available size and draws nothing.
 */
using System.Drawing;

namespace IXMETRA.AppDefn
{
    public class SimpleArtist : IArtist
    {
        public Font TheFont = null;
        public SimpleArtist()
        {   needsCalc = true;
            baseFont = new Font("Trebuchet", 10f, FontStyle.Regular);
        }
        private bool needsCalc;
        public bool NeedsCalculation { get { return needsCalc; } set { needsCalc = value; } }

        private Size viewSize;
        public Size ViewSize
        {   get { return viewSize; }
            set
            {   if (viewSize == value) return;
                viewSize = value;
                NeedsCalculation = true;
            }
        }

        public virtual Size Calculate(Graphics g, Size available)
        {   viewSize = SimpleCalculate(g,available);
            needsCalc = false;
            return viewSize;
            }
        public virtual Size SimpleCalculate(Graphics g, Size available) { return available; }


        public virtual void Draw(Graphics g) { }
        /// <summary>
        /// By default the thumbnail ignores rect and draws the full view.
        /// </summary>
        public virtual void DrawThumbnail(Graphics g, Rectangle rect) { Draw(g); }

        private Font baseFont;
        public virtual Font BaseFont
        {   get { return baseFont; }
            // Clears TheFont along with flagging recalculation, even when the same font is
            // assigned again.
            set { baseFont = value; TheFont = null; NeedsCalculation = true; }
        }
    }
}
