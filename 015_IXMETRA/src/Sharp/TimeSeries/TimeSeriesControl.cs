/*
 * Plots a set of time series as coloured lines against a value axis and a time axis, with a legend
 * on the right. Three references hold the data: the set as given, the level set that slot
 * differences are taken from, and the set actually drawn. SetTimeSeriesSet, Revert, Difference and
 * right-clicks on the legend move between them, and each of those changes goes through
 * OnTimeSeriesChanged to reset both axis ranges. OnPaint lays out the title, plot, labels and
 * legend from measured text, sets each axis's pixel mapping, then draws. Mouse events go to both
 * axes for dragging and, on release, to the legend.
 */
namespace IXMETRA.Sharp.TimeSeries
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;

    /// <summary>
    /// Implements a control to display a time series
    /// </summary>
    public class TimeSeriesControl : Control
    {
        /// <summary>
        /// Variable
        /// </summary>
        private TimeSeriesSet inputTimeSeries;
        /// <summary>
        /// Variable
        /// </summary>
        private TimeSeriesSet levelTimeSeries;
        /// <summary>
        /// Variable
        /// </summary>
        private TimeSeriesSet timeSeries;
        /// <summary>
        /// Variable
        /// </summary>
        private double minTime;
        /// <summary>
        /// Variable
        /// </summary>
        private ValueAxis valueAxis;
        /// <summary>
        /// Variable
        /// </summary>
        private TimeAxis timeAxis;
        /// <summary>
        /// Variable
        /// </summary>
        private int margin;
        /// <summary>
        /// Variable
        /// </summary>
        private string title;
        /// <summary>
        /// Variable
        /// </summary>
        private Font titleFont;
        /// <summary>
        /// Variable
        /// </summary>
        private RectangleF legendItem;
        /// <summary>
        /// Variable
        /// </summary>
        private int selectedSlot;
        /// <summary>
        /// Variable
        /// </summary>
        private int differenceSlot;
        /// <summary>
        /// Variable
        /// </summary>
        private List<IColour> colours;

        /// <summary>
        /// Default constructor
        /// </summary>
        public TimeSeriesControl()
        {
            // Two consecutive records further apart than this many seconds are not joined by a
            // line, which leaves a gap in the plot.
            minTime = 50;
            valueAxis = new ValueAxis();
            timeAxis = new TimeAxis();
            margin = 20;
            DoubleBuffered = true;
            // -1 means no slot is selected, so every slot is drawn, and that no difference is
            // applied.
            selectedSlot = -1;
            differenceSlot = -1;
            colours = new List<IColour>();
            // The nine colours are cycled by slot index, so slot 9 reuses the first one.
            AddColour(Color.CornflowerBlue);
            AddColour(Color.Tomato);
            AddColour(Color.LimeGreen);
            AddColour(Color.Gold);
            AddColour(Color.RosyBrown);
            AddColour(Color.Plum);
            AddColour(Color.RoyalBlue);
            AddColour(Color.Orange);
            AddColour(Color.SlateGray);
        }

        private void AddColour(Color toAdd)
        {
            // A colour already in the standard palette is reused from it; otherwise a new entry
            // with an empty name is made.
            int index = Colour.Standard.Find(toAdd);
            if (index < 0)
            {
                colours.Add(new Colour(string.Empty, toAdd));
            }
            else
            {
                colours.Add(Colour.Standard[index]);
            }
        }

        /// <summary>
        /// Called on a Resize
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            Invalidate();
        }

        /// <summary>
        /// Called on a Mouse Down
        /// </summary>
        /// <param name="e">MouseDown event arguments</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            bool dirty = false;
            // Both axes see every event, and any axis that reports handling it causes a repaint.
            if (timeAxis.MouseDown(e.Location))
            {
                dirty = true;
            }
            if (valueAxis.MouseDown(e.Location))
            {
                dirty = true;
            }
            if (dirty) Invalidate();
        }

        /// <summary>
        /// Called on a Mouse Move
        /// </summary>
        /// <param name="e">MouseMove event arguments</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            bool dirty = false;
            if (timeAxis.MouseMove(e.Location))
            {
                dirty = true;
            }
            if (valueAxis.MouseMove(e.Location))
            {
                dirty = true;
            }
            if (dirty) Invalidate();
        }

        /// <summary>
        /// Called on a Mouse Up
        /// </summary>
        /// <param name="e">MouseUp event arguments</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            bool dirty = false;
            // Separate checks mean both axes are always asked, so each one can end its own drag.
            if (timeAxis.MouseUp(e.Location))
            {
                dirty = true;
            }
            if (valueAxis.MouseUp(e.Location))
            {
                dirty = true;
            }
            if (LegendMouseUp(e.Location, e.Button))
            {
                dirty = true;
            }
            if (dirty) Invalidate();
        }

        private bool LegendMouseUp(Point where, MouseButtons button)
        {
            if (timeSeries == null) return false;
            // legendItem is the box of the first legend entry; a point to its left, to its right
            // or above it is outside the legend.
            if ((where.X < legendItem.Left) || (where.X > legendItem.Right) ||
                (where.Y < legendItem.Top))
            {
                return false;
            }

            // Entries are stacked at the tallest title height. For example, Top 40, Height 15 and
            // Y 72 give (72-40)/15 = 2, which is the third entry.
            int itemIndex = (int)((where.Y - legendItem.Top) / legendItem.Height);
            if (itemIndex >= timeSeries.NmrSlot) return false;
            int slot = timeSeries.GetSlot(itemIndex).Slot;

            bool leftButton = (button == MouseButtons.Left);
            bool rightButton = (button == MouseButtons.Right);

            // A left click toggles showing only this entry. Selection compares list positions,
            // while differencing below compares the series' Slot numbers.
            if (leftButton)
            {
                if (itemIndex == selectedSlot)
                {
                    selectedSlot = -1;
                }
                else
                {
                    selectedSlot = itemIndex;
                }
            }
            else if (rightButton)
            {
                // A right click on the slot that is already differenced returns to the level set.
                // On any other slot it shows the level set differenced against that slot, which
                // replaces any earlier difference.
                if (slot == differenceSlot)
                {
                    differenceSlot = -1;
                    timeSeries = levelTimeSeries;
                }
                else
                {
                    differenceSlot = slot;
                    timeSeries = levelTimeSeries.DifferenceAgainst(slot, true);
                }
                // The axes are rescaled to the new data; a left click needs only the repaint
                // requested by the caller.
                OnTimeSeriesChanged();
            }

            return true;
        }

        private SizeF CalculateLegendTextSize(Graphics g, Font font)
        {
            SizeF textSize = new SizeF(0, 0);
            // Finds the widest and the tallest title, so all legend entries share one box.
            for (int slot = timeSeries.NmrSlot, i = 0; i < slot; i++)
            {
                TimeSeries ts = timeSeries.GetSlot(i);
                SizeF temp = g.MeasureString(ts.Title, font);
                if (temp.Width > textSize.Width)
                {
                    textSize.Width = temp.Width;
                }
                if (temp.Height > textSize.Height)
                {
                    textSize.Height = temp.Height;
                }
            }
            return textSize;
        }

        /// <summary>
        /// Draws the control
        /// </summary>
        /// <param name="e">PaintWventArgs</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Nothing is drawn without data, and legendItem is then left as it was.
            if (timeSeries == null) return;
            if (!timeSeries.HasData) return;

            Graphics g = e.Graphics;

            // These label widths use the axis ticks from the previous layout, because SetPlot runs
            // only after the plot has been sized from them.
            SizeF valueLabelSize = valueAxis.CalculateLabelSize(g, Font);
            SizeF legendLabelSize = CalculateLegendTextSize(g, Font);
            SizeF timeLabelSize = g.MeasureString("00:00", Font);
            SizeF titleSize = new SizeF(0, 0);
            string temp = title;
            // Falls back from the Title property to the set's own title. With neither, titleSize
            // stays zero and no row is reserved above the plot.
            if (string.IsNullOrEmpty(temp))
            {
                temp = timeSeries.Title;
            }
            if (string.IsNullOrEmpty(temp))
            {
                temp = string.Empty;
            }
            else
            {
                Font useFont = (titleFont == null) ? Font : titleFont;
                titleSize = g.MeasureString(temp, useFont);
            }
            float titleDelta = (titleSize.Height > 0) ? (titleSize.Height + margin) : 0;

            // The plot leaves margins around it plus room for value labels on the left, the legend
            // on the right, the title above and time labels below. For example, a 600 by 400
            // client with margin 20, value labels 40 wide, a legend 80 wide, a title 16 high and
            // time labels 14 high gives x 60, y 56, width 420 and height 310.
            RectangleF plot = new RectangleF(
                margin + valueLabelSize.Width,
                margin + titleDelta,
                ClientSize.Width - 3 * margin - legendLabelSize.Width - valueLabelSize.Width,
                ClientSize.Height - 2 * margin - titleDelta - timeLabelSize.Height);

            // The value axis runs upward from the plot bottom with ticks about 75 pixels apart;
            // the time axis runs right from the plot's left edge with ticks about 200 apart.
            valueAxis.SetPlot(plot.Bottom, plot.Height, 75, true);
            timeAxis.SetPlot(plot.Left, plot.Width, 200);

            float textX = plot.Right + margin;
            float textY = plot.Top;
            // Kept so that LegendMouseUp can turn click positions into legend entries.
            legendItem = new RectangleF(new PointF(textX, textY), legendLabelSize);

            IColour black = Colour.Black;

            if (!string.IsNullOrEmpty(temp))
            {
                double ctrX = 0.5 * (plot.Left + plot.Right);
                double strX = ctrX - 0.5 * titleSize.Width;
                double strY = plot.Top - margin - titleSize.Height;
                Font useFont = (titleFont == null) ? Font : titleFont;
                g.DrawString(
                    temp,
                    useFont,
                    black.Brush,
                    (float)strX,
                    (float)strY);
            }

            IColour axisColour = Colour.Black;
            valueAxis.Draw(g, axisColour, Font, plot, true);
            timeAxis.Draw(g, axisColour, Font, plot, false);

            for (int slot = timeSeries.NmrSlot, index = 0; index < slot; index++)
            {
                TimeSeries tsSlot = timeSeries.GetSlot(index);
                IColour ic = colours[index % colours.Count];
                g.DrawString(tsSlot.Title, Font, ic.Brush, textX, textY);
                textY += legendLabelSize.Height;

                // With no selection all slots are drawn; with one, only that slot's line appears,
                // though every legend entry is still listed.
                if ((selectedSlot < 0) || (selectedSlot == index))
                {
                    // Clipping keeps the lines inside the plot. It is reset before the next legend
                    // title, which lies outside the plot.
                    g.SetClip(plot);

                    IRecord lastRecord = null;
                    PointF lastPoint = new PointF();
                    foreach (IRecord record in tsSlot)
                    {
                        float recordSec = timeAxis.OffsetF(record.Seconds);
                        float recordValue = valueAxis.OffsetF(record.Value);
                        PointF newPoint = new PointF(recordSec, recordValue);
                        if (lastRecord != null)
                        {
                            double timeDif = record.Seconds - lastRecord.Seconds;
                            // Only consecutive records closer together than minTime are joined;
                            // the first record only sets the starting point.
                            if (timeDif < minTime)
                            {
                                g.DrawLine(ic.Pen, lastPoint, newPoint);
                            }
                        }
                        lastPoint = newPoint;
                        lastRecord = record;
                    }

                    g.ResetClip();
                }
            }

            // The frame is drawn last so that it sits over the data lines.
            g.DrawRectangle(axisColour.Pen, plot.X, plot.Y, plot.Width, plot.Height);
        }

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
                Invalidate();
            }
        }

        public Font TitleFont
        {
            get
            {
                return titleFont;
            }

            set
            {
                titleFont = value;
                Invalidate();
            }
        }

        public TimeSeriesSet History
        {
            get
            {
                // Returns the set as it was given, not a differenced one that may be on display.
                return inputTimeSeries;
            }

            set
            {
                SetTimeSeriesSet(value);
            }
        }

        public void SetTimeSeriesSet(TimeSeriesSet _history)
        {
            inputTimeSeries = _history;
            levelTimeSeries = _history;
            timeSeries = _history;
            // Clears any single-slot selection, since it refers to positions in the old set.
            selectedSlot = -1;
            OnTimeSeriesChanged();
        }

        public void Revert()
        {
            levelTimeSeries = inputTimeSeries;
            timeSeries = inputTimeSeries;
            OnTimeSeriesChanged();
        }

        public void Difference()
        {
            // The first difference of what is shown becomes the new level set, so right-click
            // differencing then works on it; Revert undoes both steps.
            levelTimeSeries = timeSeries.FirstDifference(minTime, true);
            timeSeries = levelTimeSeries;
            OnTimeSeriesChanged();
        }

        /// <summary>
        /// Lets the control subscribe to EventHandler-style change notifications.
        /// </summary>
        public void OnTimeSeriesChanged(object sender, EventArgs args)
        {
            OnTimeSeriesChanged();
        }

        public void OnTimeSeriesChanged()
        {
            // With no data the axes keep their old ranges and no repaint is requested.
            if (timeSeries == null)
            {
                return;
            }
            if (!timeSeries.HasData)
            {
                return;
            }
            // Setting the value range discards any range the user dragged on the value axis.
            valueAxis.SetRange(timeSeries.MinValue, timeSeries.MaxValue);
            timeAxis.SetRange(timeSeries.StartTime, timeSeries.EndTime);
            Invalidate();
        }
    }
}
