/*
 * Shows a ScrollBox in a double-buffered panel and feeds it traffic from a device or a parser.
 * Every Add method forwards its bytes or text to the box and then invalidates, so OnPaint draws
 * the box at the panel's origin, and resizing passes the new client size to the box. A repeating
 * window timer calls OnCycle, which counts ticks since the last paint; once five pass without one,
 * it lets the box update itself through a fresh Graphics. RemoveFrom detaches exactly the handlers
 * that the matching ConnectTo attached.
 */
namespace IXMETRA.IO
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;

    /// <summary>
    /// Implements a panel to show a ScrollBox
    /// </summary>
    public class ScrollPanel : Panel
    {
        /// <summary>
        /// Variable
        /// </summary>
        private ScrollBox box;
        /// <summary>
        /// Variable
        /// </summary>
        private int updateCount;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ScrollPanel()
        {
            // Every Add triggers a full repaint, so double buffering keeps those repaints from
            // flickering.
            DoubleBuffered = true;
            box = new ScrollBox();
            box.TheFont = Font;
            // The box is sized to the client area here, and OnResize keeps it in step afterwards.
            box.UpdateSize(ClientSize.Width, ClientSize.Height);
            updateCount = 0;
            // The timer is registered only when a UI exists; without it OnCycle never runs and the
            // box changes only through painting.
            if (IXMETRA.Timer.HasUI)
            {
                IXMETRA.Timer.UI.RepeatOnWindow(this, 2000, OnCycle);
            }
        }

        /// <summary>
        /// Constructor with a specific Font size
        /// </summary>
        /// <param name="fontSize">The font size to user</param>
        public ScrollPanel(int fontSize)
        {
            DoubleBuffered = true;
            box = new ScrollBox();
            // Uses its own font of the requested size in place of the control's Font; the rest of
            // the setup matches the default constructor.
            box.TheFont = new Font("Trebuchet", fontSize, FontStyle.Regular);
            box.UpdateSize(ClientSize.Width, ClientSize.Height);
            updateCount = 0;
            IXMETRA.Timer.UI.RepeatOnWindow(this, 2000, OnCycle);
        }

        public void ConnectTo(IDevice device)
        {
            // Received bytes are shown as input and sent bytes as output.
            device.OnBytes += new BytesHandler(AddInput);
            device.OnSendBytes += new BytesHandler(AddOutput);
        }

        public void RemoveFrom(IDevice device)
        {
            // Removing a newly built delegate still works because delegates compare equal by
            // target and method, so this detaches what ConnectTo added.
            device.OnBytes -= new BytesHandler(AddInput);
            device.OnSendBytes -= new BytesHandler(AddOutput);
        }

        public void ConnectTo(Parser parser)
        {
            parser.BlockOut += new ParserBlockHandler(OnBlock);
        }

        public void RemoveFrom(Parser parser)
        {
            parser.BlockOut -= new ParserBlockHandler(OnBlock);
        }

        public void OnBlock(ParserBlock block)
        {
            // Searching and Bad blocks both show as bad, and Message and Text blocks both show as
            // plain text; a mode not listed here adds nothing.
            switch (block.TheMode)
            {
                case Parser.Mode.Searching:
                case Parser.Mode.Bad:
                    AddBad(block.TheBytes);
                    break;
                case Parser.Mode.Good:
                    AddGood(block.TheBytes);
                    break;
                case Parser.Mode.Unknown:
                    AddUnknown(block.TheBytes);
                    break;
                case Parser.Mode.Output:
                    AddOutput(block.TheBytes);
                    break;
                case Parser.Mode.Message:
                case Parser.Mode.Text:
                    AddText(block.TheBytes);
                    break;
            }
        }

        public void AddText(Bytes bytes)
        {
            box.AddText(bytes);
            Invalidate();
        }

        public void AddText(string text)
        {
            box.AddText(text);
            Invalidate();
        }

        public void AddInput(Bytes bytes)
        {
            box.AddInput(bytes);
            Invalidate();
        }

        public void AddInput(string text)
        {
            box.AddInput(text);
            Invalidate();
        }

        public void AddInputDot(Bytes bytes)
        {
            box.AddInputDot(bytes);
            Invalidate();
        }

        public void AddInputDot(string text)
        {
            box.AddInputDot(text);
            Invalidate();
        }

        public void AddOutput(Bytes bytes)
        {
            box.AddOutput(bytes);
            Invalidate();
        }

        public void AddOutput(string text)
        {
            box.AddOutput(text);
            Invalidate();
        }

        public void AddGood(Bytes bytes)
        {
            // The box is switched to its good state before the bytes go in, just as AddBad calls
            // SwitchToBad first.
            box.SwitchToGood();
            box.AddGood(bytes);
            Invalidate();
        }

        public void AddGood(string text)
        {
            box.SwitchToGood();
            box.AddGood(text);
            Invalidate();
        }

        public void AddBad(Bytes bytes)
        {
            box.SwitchToBad();
            box.AddBad(bytes);
            Invalidate();
        }

        public void AddBad(string text)
        {
            box.SwitchToBad();
            box.AddBad(text);
            Invalidate();
        }

        public void AddUnknown(Bytes bytes)
        {
            box.AddUnknown(bytes);
            Invalidate();
        }

        public void AddUnknown(string text)
        {
            box.AddUnknown(text);
            Invalidate();
        }

        /// <summary>
        /// Called after resize
        /// </summary>
        /// <param name="eventargs">Arguments</param>
        protected override void OnResize(EventArgs eventargs)
        {
            // Re-lays out the box for the new client size and repaints it.
            box.UpdateSize(ClientSize.Width, ClientSize.Height);
            Invalidate();
        }

        /// <summary>
        /// Called for painting
        /// </summary>
        /// <param name="e">Arguments</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics gr = e.Graphics;
            box.Draw(gr, 0, 0);
            // A paint counts as an update, so the idle tick counter starts again.
            updateCount = 0;
        }

        /// <summary>
        /// Timer cycle
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Arguments</param>
        public void OnCycle(object sender, EventArgs args)
        {
            // With a 2000 timer interval, ticks one to four after a paint return early and the
            // fifth calls box.Update. A panel repainted more often than that never reaches it.
            if (++updateCount < 5)
            {
                return;
            }
            Graphics gr = CreateGraphics();
            box.Update(gr);
            updateCount = 0;
        }
    }
}
