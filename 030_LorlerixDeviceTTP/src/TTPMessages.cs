using System;
using System.Windows.Forms;

namespace Lorlerix.Device.TTP
{
    /// <summary>
    /// Debug window listing what the router reported: each reply type, prompt and error, newest
    /// last. Only the latest 500 lines are kept.
    /// </summary>
    public class TTPMessages : Form
    {
        private const int MaxLines = 500;
        private ListBox lines = new ListBox();

        public TTPMessages()
        {
            Text = "TTP messages";
            Width = 640;
            Height = 480;
            lines.Dock = DockStyle.Fill;
            lines.IntegralHeight = false;
            Controls.Add(lines);
        }

        public void Add(string text)
        {
            if (lines.Items.Count >= MaxLines)
            {
                lines.Items.RemoveAt(0);
            }
            lines.Items.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
            lines.TopIndex = lines.Items.Count - 1;
        }
    }
}
