/*
 * Forwards every IArtist call to a replaceable inner Artist. With no inner artist set, it reports
 * no calculation needed and a 0×0 view, Calculate hands back the available size unchanged, and
 * nothing is drawn.
 */
using System.Drawing;

namespace IXMETRA.AppDefn
{
    public class TransferArtist : IArtist
    {
        /// <summary>
        /// Read-only here: the flag is always the inner artist's own, or false when there is none.
        /// </summary>
        public bool NeedsCalculation { get { return artist != null && artist.NeedsCalculation; } }

        public Size ViewSize
        {   get
            {   if (artist != null) return artist.ViewSize;
                return new Size(0, 0);
            }
        }

        public Size Calculate(Graphics g, Size available)
        {   if (artist != null)
                return artist.Calculate(g,available);
            return available;
        }

        public void Draw(Graphics g)
        {   if (artist != null)
                artist.Draw(g);
        }

        public void DrawThumbnail(Graphics g, Rectangle rect)
        {   if (artist != null)
                artist.DrawThumbnail(g, rect);
        }

        /// <summary>
        /// Swapping the inner artist does not flag anything itself; NeedsCalculation then reports
        /// the new artist's state.
        /// </summary>
        public IArtist Artist { get { return artist; } set { artist = value; } }

        private IArtist artist = null;
        public TransferArtist() { }
        }
}
