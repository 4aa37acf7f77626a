/*
 * A window whose only control is a read-only, multiline, monospaced text box. Each
 * UpdatePositionSet call rebuilds the whole text from the set it is given and replaces what was
 * shown before.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Lorlerix.API;

namespace PositionView
{
    /// <summary>
    /// A window listing each position of the last position set: UTC, latitude, longitude,
    /// height, fix mode, satellites and DOP.
    /// </summary>
    public class PositionViewer : Form
    {
        /// <summary>
        /// Oneway: the viewer only shows what it is given.
        /// </summary>
        public enum Mode { Oneway }

        private readonly TextBox text;

        public PositionViewer()
        {
            Text = "Position";
            ClientSize = new System.Drawing.Size(420, 180);
            // The font is monospaced so that the labels, padded with spaces to the same width,
            // line their values up in one column.
            text = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9f) };
            Controls.Add(text);
        }

        public Mode ViewerMode { get; set; }

        public void UpdatePositionSet(PositionSet set)
        {
            StringBuilder lines = new StringBuilder();
            // An empty set leaves the builder empty, which clears the box.
            foreach (IPosition position in set)
            {
                FixInfo fix = position.FixInfo;
                // UTCTime is read through the Position class, so each item in the set must be a
                // Position.
                lines.AppendLine("UTC       " + ((Position)position).UTCTime.ToString("yyyy-MM-dd HH:mm:ss"));
                lines.AppendLine("Latitude  " + position.Geog.Latitude);
                lines.AppendLine("Longitude " + position.Geog.Longitude);
                lines.AppendLine("Height    " + position.Geog.Height.ToString("F3"));
                lines.AppendLine("Mode      " + fix.Mode + "  SVs " + fix.NmrSV);
                // The DOP line is written only when the fix carries DOP values, so a block has
                // five or six lines.
                if (fix.HasDOP)
                    lines.AppendLine("HDOP      " + fix.HDOP.ToString("F2") + "  PDOP " + fix.PDOP.ToString("F2"));
            }
            text.Text = lines.ToString();
        }
    }
}
