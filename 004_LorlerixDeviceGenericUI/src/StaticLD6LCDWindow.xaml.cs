/*
 * Base window for pages on a fixed screen, by default LD6Screens.LD6. The window is borderless,
 * placed at the screen's top-left corner, and starts with the mouse cursor hidden. It maximizes
 * once its window handle exists, unless a marker file is present on drive C, in which case it
 * stays at 640 by 480. F12 calls the overridable loadTheme and logs any exception it throws. Mouse
 * movement shows the cursor again until a two-second timer hides it.
 */
using System;
using System.Windows;

using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using System.IO;
using System.Windows.Forms;

namespace Lorlerix.Device.Generic.UI
{
    public partial class StaticLD6LCDWindow : System.Windows.Window
    {
        protected bool canShrinkWindow;

        public StaticLD6LCDWindow() : this(LD6Screens.LD6)
        {
        }

        public StaticLD6LCDWindow(Screen screen)
        {
            // Only the file's existence is checked; its contents are never read.
            canShrinkWindow = System.IO.File.Exists("c:\\Lorlerix.UnlikelyToBeGuessed");
            this.Cursor = System.Windows.Input.Cursors.None;
            // The window is placed on the target screen before it maximizes, so WPF maximizes it
            // on that monitor.
            this.Left = screen.Bounds.Left;
            this.Top = screen.Bounds.Top;
            this.WindowStyle = WindowStyle.None;
            this.WindowStartupLocation = WindowStartupLocation.Manual;

            if (canShrinkWindow)
            {
                Width = 640;
                Height = 480;
            }
            else
            {
                this.Margin = new Thickness(0);
                this.Padding = new Thickness(0);
                // Maximizing is deferred to SourceInitialized, when the window has its handle at
                // the chosen position.
                this.SourceInitialized += (s, e) => this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        public string PageIndex
        {
            get;
            set;
        }

        public virtual void loadTheme()
        {
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            try
            {
                if (e.Key == System.Windows.Input.Key.F12)
                {
                    loadTheme();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The key event has already passed through
                // the base handler.
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            // Each move schedules HideCursor two seconds out, so the arrow disappears once the
            // mouse rests.
            IXMETRA.Timer.UI.SetToFireAfter(HideCursor, new TimeSpan(0, 0, 2));
            base.OnMouseMove(e);
        }
        private void HideCursor(object sender, EventArgs args)
        {
            this.Cursor = System.Windows.Input.Cursors.None;
        }
    }
}
