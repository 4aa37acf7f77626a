using System.Drawing;
using System.Windows.Forms;
using IXMETRA;
using IXMETRA.IO.RTCM;

namespace Lorlerix.API
{
    /// <summary>
    /// Day/night colours used by the application
    /// </summary>
    /// <remarks>
    /// <para>Colours used to build the application.</para>
    /// </remarks>
    public class LorlerixColours : IXMETRA.DayNightColourSet
    {
        #region Private Members
        #endregion

        #region Public Members
        /// <summary>
        /// The colour scheme
        /// </summary>
        public static LorlerixColours TheColours = new LorlerixColours();
        /// <summary>
        /// The background action
        /// </summary>
		
        public static PaintEventHandler DrawBackground = new PaintEventHandler(TheColours.PaintBackground);
        #endregion

        #region Constructors

        /// <summary>
        /// Registers the colour scheme as the application colour set
        /// </summary>
        static LorlerixColours()
        {
            // Static field initialisers run before this body, so TheColours is already set here;
            // the check covers only a null result.
            if (null == TheColours) TheColours = new LorlerixColours();
            // Registers this scheme as the application-wide colour set when the type is first
            // used.
            IXMETRA.DayNightColour.Application = TheColours;
        }

        /// <summary>
        /// Construct using the Default colours
        /// </summary>
        public LorlerixColours()
        {
            // Each InitColour call takes the next id, so reordering or inserting entries shifts
            // the ids of every later colour.
            int baseID = 101;

            IColour Grey = new Colour("Light Grey", Color.LightGray);
            IColour Green = new Colour("Light Green", Color.LimeGreen);
            IColour DarkGreen = new Colour("Dark Green", Color.FromArgb(15, 100, 15));
            IColour DarkRed = new Colour("Dark Red", Color.FromArgb(200, 10, 10));
            IColour DarkYellow = new Colour("Dark Yellow", Color.FromArgb(200, 200, 0));

            IColour SeaLight = new Colour("Sea", Color.FromArgb(182, 216, 250));          // Light blue sea
            IColour LandLight = new Colour("Land", Color.FromArgb(189, 189, 144));         // Light green
            IColour SeaDark = new Colour("Sea", Color.FromArgb(11, 16, 21));            // Dark blue sea
            IColour LandDark = new Colour("Land", Color.FromArgb(95, 100, 105));          // Dark green

            Foreground = base.InitColour(baseID++, "Foreground", Colour.Black, Colour.White);
            Background = base.InitColour(baseID++, "Background", Colour.White, Colour.Black);
            BackgroundGradientStart = base.InitColour(baseID++, "Background Gradient Start", Colour.White, Colour.Grey);
            BackgroundGradientEnd = base.InitColour(baseID++, "Background Gradient End", Colour.Grey, Colour.Black);
            DiagonalShade = base.InitColour(baseID++, "Diagonal Shade", Colour.Black, Colour.Grey);

            Good = base.InitColour(baseID++, "Good", Colour.Green, DarkGreen);
            Warning = base.InitColour(baseID++, "Warning", Colour.Yellow, DarkYellow);
            Error = base.InitColour(baseID++, "Error", Colour.Red, DarkRed);

            ButtonFore = base.InitColour(baseID++, "Button Fore", Colour.Black, Colour.White);
            ButtonBack = base.InitColour(baseID++, "Button Back", Grey, Colour.Grey);

            LandColour = base.InitColour(baseID++, "Land", LandLight, LandDark);
            SeaColour = base.InitColour(baseID++, "Sea", SeaLight, SeaDark);

            // Builds BackgroundBrush from the new gradient colours; without this call the brush
            // would stay null until colours change.
            OnColoursChanged();
        }

        #endregion

        #region DayNightColourSet implementation

        /// <summary>Wrapper for the basic text colour</summary>
        public DayNightColour Foreground { get; private set; }

        /// <summary>Wrapper for the basic background colour</summary>
        public DayNightColour Background { get; private set; }

        /// <summary>Wrapper for the background gradient colour</summary>
        public DayNightColour BackgroundGradientStart { get; private set; }

        /// <summary>Wrapper for the background gradient colour</summary>
        public DayNightColour BackgroundGradientEnd { get; private set; }

        /// <summary>Wrapper for the diagonal shade</summary>
        public DayNightColour DiagonalShade { get; private set; }

        /// <summary>Wrapper for the Good colour</summary>
        public DayNightColour Good { get; private set; }

        /// <summary>Wrapper for the Warning colour</summary>
        public DayNightColour Warning { get; private set; }

        /// <summary>Wrapper for the Error colour</summary>
        public DayNightColour Error { get; private set; }

        /// <summary>Foreground colour for buttons</summary>
        public DayNightColour ButtonFore { get; private set; }

        /// <summary>Background colour for buttons</summary>
        public DayNightColour ButtonBack { get; private set; }

        /// <summary>Wrapper for land colour</summary>
        public DayNightColour LandColour { get; private set; }

        /// <summary>Wrapper for sea colour</summary>
        public DayNightColour SeaColour { get; private set; }

        /// <summary>
        /// Brush for painting all backgrounds
        /// </summary>
        public Brush BackgroundBrush { get; private set; }
        #endregion

        #region Public Functions
        /// <summary>
        /// Draw a window wide background
        /// </summary>
        /// <param name="sender">The control being painted.</param>
        /// <param name="args">Windows event arguments, includes the Graphics object</param>
        public void PaintBackground(object sender, PaintEventArgs args)
        {
            Control ctrl = sender as Control;
            if (null == ctrl) return;
            PaintBackground(ctrl, args);
        }
        /// <summary>
        /// Paint the background for specified control using the supplied graphics.
        /// </summary>
        /// <param name="ctrl">The control</param>
        /// <param name="args">Windows painting arguments</param>
        public void PaintBackground(Control ctrl, PaintEventArgs args)
        {
            // All three overloads wrap the screen offset in the same way, so background painting
            // lines up across controls.
            Size screenSize = SystemInformation.PrimaryMonitorSize; // Size of primary screen
            Graphics g = args.Graphics;

            Point p = ctrl.PointToScreen(new Point(0, 0));          // Where this control is placed on the screen
            // The C# % operator keeps the sign of the left operand, so a control on a monitor left
            // of or above the primary gives a negative result, corrected below. For example, with
            // a 1920-wide screen, -100 % 1920 = -100, then + 1920 = 1820.
            p.X = p.X % screenSize.Width;                           // Wrap into primary screen coords
            p.Y = p.Y % screenSize.Height;
            if (p.X < 0) p.X += screenSize.Width;
            if (p.Y < 0) p.Y += screenSize.Height;
            // The transform is undone after the fill, so the caller's Graphics is left as it was
            // found.
            g.TranslateTransform(-p.X, -p.Y);
            // One extra pixel in each direction covers the right and bottom edges of the client
            // area.
            g.FillRectangle(TheColours.BackgroundBrush, p.X, p.Y, ctrl.ClientSize.Width + 1, ctrl.ClientSize.Height + 1);
            g.TranslateTransform(p.X, p.Y);
        }
        /// <summary>
        /// Paint the background for specified control using the supplied graphics. Overloaded version.
        /// </summary>
        /// <param name="ctrl">The control</param>
        /// <param name="g">The graphics to paint on</param>
        /// <param name="toFill">Rectangle on the control to fill</param>
        public void PaintBackground(Control ctrl, Graphics g, Rectangle toFill)
        {
            Size screenSize = SystemInformation.PrimaryMonitorSize; // Size of primary screen

            Point p = ctrl.PointToScreen(new Point(0, 0));          // Where this control is placed on the screen
            p.X = p.X % screenSize.Width;                           // Wrap into primary screen coords
            p.Y = p.Y % screenSize.Height;
            if (p.X < 0) p.X += screenSize.Width;
            if (p.Y < 0) p.Y += screenSize.Height;
            g.TranslateTransform(-p.X, -p.Y);
            g.FillRectangle(TheColours.BackgroundBrush, p.X + toFill.X, p.Y + toFill.Y, toFill.Width, toFill.Height);
            g.TranslateTransform(p.X, p.Y);
        }
        #endregion

        #region IColourSet Overrides
        /// <see cref="IXMETRA.DayNightColourSet.OnColoursChanged"/>
        public override void OnColoursChanged()
        {
            // Brushes are rebuilt before the base raises its notification, so listeners see the
            // new brush.
            this.UpdateBrushes();
            base.OnColoursChanged();
        }
        #endregion

        #region Private Methods
        private void UpdateBrushes()
        {
            Size screenSize = SystemInformation.PrimaryMonitorMaximizedWindowSize;  // Helper class from .net
            Point start = new Point(0, 0);
            Point end = new Point(screenSize.Width, screenSize.Height);

            Color startCol = BackgroundGradientStart.TheColour;
            Color endCol = BackgroundGradientEnd.TheColour;
            // The brush is a solid fill at the channel-wise midpoint; integer division truncates,
            // so, for example, (255 + 128) / 2 = 191. Alpha is not taken from either colour and
            // stays opaque.
            Color halfway = Color.FromArgb((startCol.R + endCol.R) / 2, (startCol.G + endCol.G) / 2, (startCol.B + endCol.B) / 2);
            BackgroundBrush = new SolidBrush(halfway);
        }

        #endregion
    }
}
