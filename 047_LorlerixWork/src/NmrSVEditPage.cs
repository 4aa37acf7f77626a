/*
 * Edits six satellite-count thresholds on a page of sliders, value labels and Apply/Revert/Default
 * buttons, and draws coloured bars with a marker for the current satellite count. The thresholds
 * are warning, error and maximum, once for GPS alone and once for GPS+Glonass. The six double
 * fields are the working copy. Revert loads them from the position data's thresholds, the slider
 * Scroll handlers copy slider positions into them, and UpdateControls clamps the group that moved
 * before pushing all six back into the sliders and labels. Apply and Default write the working
 * copy into the position data's Thresholds objects and into the position settings, and log a
 * configuration event. Calculate places the controls in rows, and Draw reads those control
 * positions to size its bars, so the layout must be computed before the bars are meaningful.
 */
namespace Lorlerix.Work
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using IXMETRA.Forms;
    using Lorlerix.API;
    using Lorlerix.API.Logging;
    using IXMETRA;

    /// <summary>
    /// A Page holding two groups of three thresholds, each group with its own sliders, value labels
    /// and bar. The fields below are the editable state between loading (Revert or Default) and
    /// committing (Apply or Default).
    /// </summary>
    public class NmrSVEditPage : Page
    {
        /// <summary>
        /// Working copy of the GPS-only thresholds. The property setters store these without any
        /// checks; the ordering rules are enforced only in UpdateControls.
        /// </summary>
        private double gpsWarning;
        private double gpsError;
        private double gpsMax;
        /// <summary>
        /// Working copy of the GPS+Glonass thresholds, kept separately from the GPS-only set and
        /// clamped only by the isGlonass branch of UpdateControls.
        /// </summary>
        private double gpsGloWarning;
        private double gpsGloError;
        private double gpsGloMax;
        /// <summary>
        /// Set by Calculate from the available width and used there to pick the smaller row height,
        /// track height, track width and button shift.
        /// </summary>
        private bool smallScreen;
        /// <summary>
        /// Passed in by the creator; Apply saves settings only when this is true, while Default
        /// saves regardless.
        /// </summary>
        private bool showConfig;
        /// <summary>
        /// The three GPS-only sliders. Each carries its Parameter in Tag so the shared Scroll
        /// handler can tell which threshold the user moved.
        /// </summary>
        private IXMETRA.Forms.Slider warningTrackGPS;
        private IXMETRA.Forms.Slider errorTrackGPS;
        private IXMETRA.Forms.Slider maxTrackGPS;
        private System.Windows.Forms.Label gpsOnlyLabel;
        private System.Windows.Forms.Label gpsGloLabel;
        private System.Windows.Forms.Label warningLabelGPS;
        private System.Windows.Forms.Label errorLabelGPS;
        private System.Windows.Forms.Label maxLabelGPS;
        private System.Windows.Forms.Label warningValueGPS;
        private System.Windows.Forms.Label errorValueGPS;
        private System.Windows.Forms.Label maxValueGPS;
        private IXMETRA.Forms.Slider warningTrackGPSGlo;
        private IXMETRA.Forms.Slider errorTrackGPSGlo;
        private IXMETRA.Forms.Slider maxTrackGPSGlo;
        private System.Windows.Forms.Label warningLabelGPSGlo;
        private System.Windows.Forms.Label errorLabelGPSGlo;
        private System.Windows.Forms.Label maxLabelGPSGlo;
        private System.Windows.Forms.Label warningValueGPSGlo;
        private System.Windows.Forms.Label errorValueGPSGlo;
        private System.Windows.Forms.Label maxValueGPSGlo;
        private System.Windows.Forms.Button apply;
        private System.Windows.Forms.Button revert;
        private System.Windows.Forms.Button dfault;
        /// <summary>
        /// Stored from the constructor argument; none of the methods here read it.
        /// </summary>
        private IGPSController gpsControl;
        private IPositionController posnControl;
        /// <summary>
        /// Taken once from the position controller at construction. Revert, Apply, Default and Draw
        /// all read and update thresholds through this same object.
        /// </summary>
        private IPositionInputData posnData;

        /// <summary>
        /// Builds every control, subscribes to position and timer events, and loads the current
        /// thresholds. If any step throws, the finally block disposes the half-built page and the
        /// exception still propagates.
        /// </summary>
        public NmrSVEditPage(int threadID, IGPSController controller, IPositionController posnController, IPageChanger changer, NavBar navBar, [MarshalAs(UnmanagedType.U1)] bool _showConfig) : base(threadID, changer, navBar)
        {
            // Set to true only as the last statement of the try block, so the finally block can
            // tell a completed construction from one that failed part way.
            bool constructed = false;
            try
            {
                this.smallScreen = false;
                // Layout is suspended while controls are created and added, and resumed once after
                // all the Controls.Add calls.
                base.SuspendLayout();
                this.showConfig = _showConfig;
                this.gpsControl = controller;
                this.posnControl = posnController;
                // PositionData is read here before anything subscribes, so Revert at the end of
                // the constructor has thresholds to copy from.
                this.posnData = this.posnControl.PositionData;
                // The handler registered here has an empty body, so position updates reach the
                // screen only through the repeating timer and Draw.
                this.posnControl.PositionDataChanged += new IPositionInputDataHandler(this.OnPositionInputData);
                // Reset to zero here; Calculate later sets it just below the button row.
                base.SplitterLimit = 0;
                this.gpsOnlyLabel = new System.Windows.Forms.Label();
                this.gpsOnlyLabel.Text = "GPS Only:";
                this.gpsOnlyLabel.AutoSize = true;
                this.gpsGloLabel = new System.Windows.Forms.Label();
                this.gpsGloLabel.Text = "GPS+Glonass:";
                this.gpsGloLabel.AutoSize = true;
                // The slider range is fixed at construction as 0 up to the saved GPS maximum
                // limit. A later Apply that raises NmrGPSSVMaxLimit does not widen sliders that
                // already exist.
                this.warningTrackGPS = new IXMETRA.Forms.Slider(0, (int) posnControl.PositionSettings.NmrGPSSVMaxLimit);
                this.warningTrackGPS.Orientation = System.Windows.Forms.Orientation.Horizontal;
                // The Tag is cast back to Parameter in UpdateGPSControls, so it must stay a
                // Parameter value. The three GPS sliders share one handler and are told apart only
                // by this tag.
                this.warningTrackGPS.Tag = Parameter.Warning;
                this.warningTrackGPS.SmallChange = 1;
                this.warningTrackGPS.UseSmallChangeOnClick = true;
                this.warningTrackGPS.AdjustForLargeSize = true;
                this.warningTrackGPS.Scroll += new System.EventHandler(this.UpdateGPSControls);
                this.warningTrackGPS.DrawBackground += new PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
                this.errorTrackGPS = new IXMETRA.Forms.Slider(0, (int) posnControl.PositionSettings.NmrGPSSVMaxLimit);
                this.errorTrackGPS.Orientation = System.Windows.Forms.Orientation.Horizontal;
                this.errorTrackGPS.Tag = Parameter.Error;
                this.errorTrackGPS.SmallChange = 1;
                this.errorTrackGPS.UseSmallChangeOnClick = true;
                this.errorTrackGPS.AdjustForLargeSize = true;
                this.errorTrackGPS.Scroll += new System.EventHandler(this.UpdateGPSControls);
                this.errorTrackGPS.DrawBackground += new PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
                this.maxTrackGPS = new IXMETRA.Forms.Slider(0, (int) posnControl.PositionSettings.NmrGPSSVMaxLimit);
                this.maxTrackGPS.Orientation = System.Windows.Forms.Orientation.Horizontal;
                this.maxTrackGPS.Tag = Parameter.Max;
                this.maxTrackGPS.SmallChange = 1;
                this.maxTrackGPS.UseSmallChangeOnClick = true;
                this.maxTrackGPS.AdjustForLargeSize = true;
                this.maxTrackGPS.Scroll += new System.EventHandler(this.UpdateGPSControls);
                this.maxTrackGPS.DrawBackground += new PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
                // The GPS+Glonass sliders take their range from the separate GPS+Glonass maximum
                // limit and report to UpdateGPSGloControls instead.
                this.warningTrackGPSGlo = new IXMETRA.Forms.Slider(0, (int) posnControl.PositionSettings.NmrGPSGloSVMaxLimit);
                this.warningTrackGPSGlo.Orientation = System.Windows.Forms.Orientation.Horizontal;
                this.warningTrackGPSGlo.Tag = Parameter.Warning;
                this.warningTrackGPSGlo.SmallChange = 1;
                this.warningTrackGPSGlo.UseSmallChangeOnClick = true;
                this.warningTrackGPSGlo.AdjustForLargeSize = true;
                this.warningTrackGPSGlo.Scroll += new System.EventHandler(this.UpdateGPSGloControls);
                this.warningTrackGPSGlo.DrawBackground += new PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
                this.errorTrackGPSGlo = new IXMETRA.Forms.Slider(0, (int) posnControl.PositionSettings.NmrGPSGloSVMaxLimit);
                this.errorTrackGPSGlo.Orientation = System.Windows.Forms.Orientation.Horizontal;
                this.errorTrackGPSGlo.Tag = Parameter.Error;
                this.errorTrackGPSGlo.SmallChange = 1;
                this.errorTrackGPSGlo.UseSmallChangeOnClick = true;
                this.errorTrackGPSGlo.AdjustForLargeSize = true;
                this.errorTrackGPSGlo.Scroll += new System.EventHandler(this.UpdateGPSGloControls);
                this.errorTrackGPSGlo.DrawBackground += new PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
                this.maxTrackGPSGlo = new IXMETRA.Forms.Slider(0, (int) posnControl.PositionSettings.NmrGPSGloSVMaxLimit);
                this.maxTrackGPSGlo.Orientation = System.Windows.Forms.Orientation.Horizontal;
                this.maxTrackGPSGlo.Tag = Parameter.Max;
                this.maxTrackGPSGlo.SmallChange = 1;
                this.maxTrackGPSGlo.UseSmallChangeOnClick = true;
                this.maxTrackGPSGlo.AdjustForLargeSize = true;
                this.maxTrackGPSGlo.Scroll += new System.EventHandler(this.UpdateGPSGloControls);
                this.maxTrackGPSGlo.DrawBackground += new PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
                this.warningLabelGPS = new System.Windows.Forms.Label();
                // Each value label sits beside its caption label and shows the number as formatted
                // text. Their text is written only in UpdateControls.
                this.warningValueGPS = new System.Windows.Forms.Label();
                this.warningLabelGPS.Text = "Amber Alert:";
                this.warningLabelGPS.AutoSize = true;
                this.warningValueGPS.AutoSize = true;
                this.errorLabelGPS = new System.Windows.Forms.Label();
                this.errorValueGPS = new System.Windows.Forms.Label();
                this.errorLabelGPS.Text = "Red Alert:";
                this.errorLabelGPS.AutoSize = true;
                this.errorValueGPS.AutoSize = true;
                this.maxLabelGPS = new System.Windows.Forms.Label();
                this.maxValueGPS = new System.Windows.Forms.Label();
                this.maxLabelGPS.Text = "Maximum:";
                this.maxLabelGPS.AutoSize = true;
                this.maxValueGPS.AutoSize = true;
                this.warningLabelGPSGlo = new System.Windows.Forms.Label();
                this.warningValueGPSGlo = new System.Windows.Forms.Label();
                this.warningLabelGPSGlo.Text = "Amber Alert:";
                this.warningLabelGPSGlo.AutoSize = true;
                this.warningValueGPSGlo.AutoSize = true;
                this.errorLabelGPSGlo = new System.Windows.Forms.Label();
                this.errorValueGPSGlo = new System.Windows.Forms.Label();
                this.errorLabelGPSGlo.Text = "Red Alert:";
                this.errorLabelGPSGlo.AutoSize = true;
                this.errorValueGPSGlo.AutoSize = true;
                this.maxLabelGPSGlo = new System.Windows.Forms.Label();
                this.maxValueGPSGlo = new System.Windows.Forms.Label();
                this.maxLabelGPSGlo.Text = "Maximum:";
                this.maxLabelGPSGlo.AutoSize = true;
                this.maxValueGPSGlo.AutoSize = true;
                // All three buttons route through thin handlers to Apply, Revert and Default, so
                // those methods can also be called directly without a button event.
                this.apply = new System.Windows.Forms.Button();
                this.apply.Text = "Apply";
                this.apply.AutoSize = true;
                this.apply.Click += new System.EventHandler(this.OnApply);
                this.revert = new System.Windows.Forms.Button();
                this.revert.Text = "Revert";
                this.revert.AutoSize = true;
                this.revert.Click += new System.EventHandler(this.OnRevert);
                this.dfault = new System.Windows.Forms.Button();
                this.dfault.Text = "Default";
                this.dfault.AutoSize = true;
                this.dfault.Click += new System.EventHandler(this.OnDefault);
                // The Add calls here cover the captions, the warning and error sliders with their
                // labels, and the three buttons. The max sliders and max labels are configured and
                // laid out but are not added to the page.
                this.Controls.Add(this.gpsOnlyLabel);
                this.Controls.Add(this.gpsGloLabel);
                this.Controls.Add(this.warningTrackGPS);
                this.Controls.Add(this.errorTrackGPS);
                this.Controls.Add(this.warningLabelGPS);
                this.Controls.Add(this.warningValueGPS);
                this.Controls.Add(this.errorLabelGPS);
                this.Controls.Add(this.errorValueGPS);
                this.Controls.Add(this.warningTrackGPSGlo);
                this.Controls.Add(this.errorTrackGPSGlo);
                this.Controls.Add(this.warningLabelGPSGlo);
                this.Controls.Add(this.warningValueGPSGlo);
                this.Controls.Add(this.errorLabelGPSGlo);
                this.Controls.Add(this.errorValueGPSGlo);
                this.Controls.Add(this.apply);
                this.Controls.Add(this.revert);
                this.Controls.Add(this.dfault);
                this.ResumeLayout();
                // Registers OnRefreshDisplay with the shared timer as a repeating callback, using
                // the period 0x7d0.
                IXMETRA.Timer.Current.AddRepeat(0x7d0, new EventHandler(this.OnRefreshDisplay));
                // Fills the six working fields from posnData's thresholds and pushes them into the
                // sliders and labels. It has to run after every control exists, because
                // UpdateControls writes to all of them.
                this.Revert();
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    // Disposes the base page only when construction did not finish. A successful
                    // construction leaves disposal to the page's owner.
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Forwards to the base resize handling, then calls the base SetRedraw so the page is drawn
        /// again at its new size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            base.SetRedraw();
        }

        /// <summary>
        /// Lays out all controls for the given area and returns that size unchanged. There are
        /// three columns: right-aligned caption labels ending at left+labelWidth, value labels
        /// starting there, and sliders two units further right. Rows run: GPS header, warning,
        /// error, GPS+Glonass header, warning, error, then the buttons.
        /// </summary>
        public override Size Calculate(Graphics g, Size available)
        {
            // Widths below 860 use the compact metrics. For example, with unit 20 a wide screen
            // gets rowHeight 40, trackHeight 22 and trackWidth 170, while a narrow one gets
            // rowHeight ClosestInt(30)=30, trackHeight (int)16.0=16 and trackWidth 120.
            if (available.Width < 860)
            {
                this.smallScreen = true;
            }
            else
            {
                this.smallScreen = false;
            }
            base.SuspendLayout();

            Font buttonFont = Scaler.Standard.ButtonFont;
            int unit = Scaler.Standard.TheValue;

            int trackHeight;
            int buttonShift;
            if (this.smallScreen)
            {
                trackHeight = (int) (0.8 * Scaler.Standard.TheValue);
                buttonShift = unit * 3;
            }
            else
            {
                trackHeight = (int) (1.1 * Scaler.Standard.TheValue);
                buttonShift = unit * 4;
            }

            // The left margin is one button-font height, and the first row starts one unit below
            // the base page's TopLine.
            int left = buttonFont.Height;
            int top = base.TopLine + unit;

            // The caption column width is taken from the current size of the auto-sized "Amber
            // Alert:" label. Each caption is then right-aligned by subtracting its own width from
            // left+labelWidth.
            int labelWidth = this.warningLabelGPS.Size.Width;

            int rowHeight;
            if (this.smallScreen)
            {
                rowHeight = IXMETRA.Number.ClosestInt((double) (1.5 * unit));
            }
            else
            {
                rowHeight = unit * 2;
            }
            // The group headers start at left+labelWidth+2*unit, which is the slider column, so
            // each header sits above its group's sliders.
            this.gpsOnlyLabel.Location = new Point(left + labelWidth + unit * 2, top);
            top += rowHeight;
            this.warningLabelGPS.Location = new Point((left + labelWidth) - this.warningLabelGPS.Size.Width, top);
            top += rowHeight;
            this.errorLabelGPS.Location = new Point((left + labelWidth) - this.errorLabelGPS.Size.Width, top);
            top += rowHeight;
            this.gpsGloLabel.Location = new Point(left + labelWidth + unit * 2, top);
            top += rowHeight;

            this.warningLabelGPSGlo.Location = new Point((left + labelWidth) - this.warningLabelGPSGlo.Size.Width, top);
            top += rowHeight;
            this.errorLabelGPSGlo.Location = new Point((left + labelWidth) - this.errorLabelGPSGlo.Size.Width, top);
            top += rowHeight;
            // Colours and fonts are applied again on every layout pass, so theme or scale changes
            // take effect the next time Calculate runs.
            this.maxLabelGPS.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.warningLabelGPS.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.errorLabelGPS.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.maxLabelGPSGlo.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.warningLabelGPSGlo.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.errorLabelGPSGlo.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.gpsOnlyLabel.Font = buttonFont;
            this.gpsGloLabel.Font = buttonFont;
            this.maxLabelGPS.Font = buttonFont;
            this.warningLabelGPS.Font = buttonFont;
            this.errorLabelGPS.Font = buttonFont;
            this.maxLabelGPSGlo.Font = buttonFont;
            this.warningLabelGPSGlo.Font = buttonFont;
            this.errorLabelGPSGlo.Font = buttonFont;
            // The second pass restarts at the first row and skips the header rows with bare
            // increments, so each value label lands on the same row as its caption.
            top = base.TopLine + unit;
            top += rowHeight;
            this.warningValueGPS.Location = new Point(left + labelWidth, top);
            top += rowHeight;
            this.errorValueGPS.Location = new Point(left + labelWidth, top);
            top += rowHeight;
            
            top += rowHeight;
            this.warningValueGPSGlo.Location = new Point((left + labelWidth), top);
            top += rowHeight;
            this.errorValueGPSGlo.Location = new Point((left + labelWidth), top);
            top += rowHeight;
            this.maxValueGPS.Font = buttonFont;
            this.warningValueGPS.Font = buttonFont;
            this.errorValueGPS.Font = buttonFont;
            this.maxValueGPSGlo.Font = buttonFont;
            this.warningValueGPSGlo.Font = buttonFont;
            this.errorValueGPSGlo.Font = buttonFont;
            this.maxValueGPS.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.warningValueGPS.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.errorValueGPS.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.maxValueGPSGlo.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.warningValueGPSGlo.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;
            this.errorValueGPSGlo.ForeColor = ((ColourPointer)LorlerixColours.TheColours.Foreground).TheColour;

            // Moves into the slider column, two units to the right of the caption edge, and
            // restarts at the first row.
            left += labelWidth + unit + unit;
            top = base.TopLine + unit;
            int trackWidth;
            if (this.smallScreen)
            {
                trackWidth = (int) (6.0 * unit);
            }
            else
            {
                trackWidth = (int) (8.5 * unit);
            }
            // The max value labels get the slider size here but are never given a location.
            this.maxValueGPS.Size = new Size(trackWidth, trackHeight);
            this.maxValueGPSGlo.Size = new Size(trackWidth, trackHeight);
            // Each slider's location is set before top advances and its size after. The sliders
            // end up on the same rows as their captions, and the header row between the groups is
            // skipped by the extra increment.
            top += rowHeight;
            this.warningTrackGPS.Location = new Point(left, top);
            top += rowHeight;
            this.warningTrackGPS.Size = new Size(trackWidth, trackHeight);
            this.errorTrackGPS.Location = new Point(left, top);
            top += rowHeight;
            this.errorTrackGPS.Size = new Size(trackWidth, trackHeight);
            top += rowHeight;
            this.warningTrackGPSGlo.Location = new Point(left, top);
            top += rowHeight;
            this.warningTrackGPSGlo.Size = new Size(trackWidth, trackHeight);
            this.errorTrackGPSGlo.Location = new Point(left, top);
            top += rowHeight;
            this.errorTrackGPSGlo.Size = new Size(trackWidth, trackHeight);
            // The buttons share the row after the last slider. The start moves back by
            // 2*buttonShift from the slider column and then forward by one Apply width, and each
            // following button is spaced one button-font height after the previous one.
            left -= buttonShift * 2;
            left += this.apply.Size.Width;
            this.apply.Location = new Point(left, top);
            left += this.apply.Size.Width + buttonFont.Height;
            this.revert.Location = new Point(left, top);
            left += this.revert.Size.Width + buttonFont.Height;
            this.dfault.Location = new Point(left, top);
            this.apply.Font = buttonFont;
            this.revert.Font = buttonFont;
            this.dfault.Font = buttonFont;
            this.apply.ForeColor = ((ColourPointer)LorlerixColours.TheColours.ButtonFore).TheColour;
            this.apply.BackColor = ((ColourPointer)LorlerixColours.TheColours.ButtonBack).TheColour;
            this.revert.ForeColor = ((ColourPointer)LorlerixColours.TheColours.ButtonFore).TheColour;
            this.revert.BackColor = ((ColourPointer)LorlerixColours.TheColours.ButtonBack).TheColour;
            this.dfault.ForeColor = ((ColourPointer)LorlerixColours.TheColours.ButtonFore).TheColour;
            this.dfault.BackColor = ((ColourPointer)LorlerixColours.TheColours.ButtonBack).TheColour;

            // Sets the splitter limit to half a track height below the top of the button row, so
            // the split cannot cover the controls. For example, top 300 with trackHeight 22 gives
            // (int)333.0=333.
            base.SplitterLimit = (int) (top + 1.5 * trackHeight);
            base.ResumeLayout();
            return available;
        }

        /// <summary>
        /// Draws a vertical bar beside each slider group: green at the top, yellow below it, red at
        /// the bottom. Whenever the fix info carries a satellite count, it then draws a blue
        /// diamond and the count on the bar for the constellation in use.
        /// </summary>
        public override void Draw(Graphics g)
        {
            // The GPS+Glonass bar is chosen when the fix service is Glonass or the constellation
            // is GPSGlonass. Any other case, including a missing position or fix info, falls back
            // to the GPS-only bar.
            bool isGlonass = false;
            IPosition position = this.posnData.Position;
            if ((position != null) && (position.FixInfo != null))
            {
                if ((position.FixInfo.Service == PositionService.Glonass) || (position.FixInfo.Constellation == PositionConstellation.GPSGlonass))
                {
                    isGlonass = true;
                }
            }

            // The bars sit half a unit to the right of the warning slider's right edge and are
            // three half-units wide. The x positions come from the GPS slider, so both bars line
            // up in one column.
            int indent = (int) (0.5 * Scaler.Standard.TheValue);
            Point point = this.warningTrackGPS.Location;

            Size s1 = this.warningTrackGPS.Size;
            int barLeft = point.X + s1.Width + indent;

            int barWidth = indent * 3;

            Point point4 = this.gpsGloLabel.Location;
            int gloTop = point4.Y;
            
            Point point5 = this.errorTrackGPSGlo.Location;
            Size size2 = this.gpsGloLabel.Size;
            // Each bar spans from its header label's top down to its error slider's top plus one
            // header-label height, covering the header, warning and error rows.
            int gloHeight = (point5.Y + size2.Height) - gloTop;
            
            // The band boundaries are measured downward from the top: yellow starts at
            // h*(max-error)/max and green covers h*(max-warning)/max, both truncated to int. For
            // example, h 200, max 12, error 4 and warning 6 give green 0-100, yellow 100-133 and
            // red 133-200.
            int gloError = (int) ((gloHeight * (GPSGloMax - GPSGloError)) / GPSGloMax);
            int gloWarning = (int) ((gloHeight * (GPSGloMax - GPSGloWarning)) / GPSGloMax);
            
            Point point6 = this.gpsOnlyLabel.Location;
            int gpsTop = point6.Y;

            Point point7 = this.errorTrackGPS.Location;
            Size size3 = this.gpsOnlyLabel.Size;
            int gpsHeight = (point7.Y + size3.Height) - gpsTop;
            
            int gpsErrorHeight = (int) ((gpsHeight * (GPSMax - GPSError)) / GPSMax);
            int gpsWarningHeight = (int) ((gpsHeight * (GPSMax - GPSWarning)) / GPSMax);
            
            // The fill order matters. Red fills the whole bar first, yellow overwrites the upper
            // part down to the error line, and green overwrites the top down to the warning line,
            // leaving red only below the error line.
            base.FillRectangle(g, IXMETRA.Colour.Red, (double) barLeft, (double) gpsTop, (double) barWidth, (double) gpsHeight);
            base.FillRectangle(g, IXMETRA.Colour.Yellow, (double) barLeft, (double) gpsTop, (double) barWidth, (double) gpsErrorHeight);
            base.FillRectangle(g, IXMETRA.Colour.Green, (double) barLeft, (double) gpsTop, (double) barWidth, (double) gpsWarningHeight);
            base.FillRectangle(g, IXMETRA.Colour.Red, (double) barLeft, (double) gloTop, (double) barWidth, (double) gloHeight);
            base.FillRectangle(g, IXMETRA.Colour.Yellow, (double) barLeft, (double) gloTop, (double) barWidth, (double) gloError);
            base.FillRectangle(g, IXMETRA.Colour.Green, (double) barLeft, (double) gloTop, (double) barWidth, (double) gloWarning);
            if (this.posnData == null)
            {
                return;
            }
            
            // Looks up the fix info in the current position using the feature key 0x68. The marker
            // is drawn only when that lookup returns info and HasNmrSV is set.
            IFixInfo info = Lorlerix.API.Position.FindValue<FixInfoFeature, FixInfo>(0x68, this.posnData.Position);
            if ((info != null) && info.HasNmrSV)
            {
                double maxValue;
                double markTop;
                double markHeight;
                if (isGlonass)
                {
                    maxValue = GPSGloMax;
                    markTop = gloTop;
                    markHeight = gloHeight;
                }
                else
                {
                    maxValue = GPSMax;
                    markTop = gpsTop;
                    markHeight = gpsHeight;
                }
                double nmrSV = info.NmrSV;
                double value = nmrSV;
                // The count is clamped to the chosen maximum only for positioning the marker, so
                // it never rises above the bar's top. The text drawn beside it still shows the
                // unclamped count.
                if (value > maxValue)
                {
                    value = maxValue;
                }
                Font buttonFont = Scaler.Standard.ButtonFont;
                // Maps the count linearly onto the bar, with max at the top and 0 at the bottom,
                // and then raises the point by one pixel. For example, top 50, h 200, max 12 and
                // count 9 give 50+200*3/12-1 = 99.
                double markY = markTop + (markHeight * (maxValue - value)) / maxValue;
                markY -= 1.0;
                double markX = barLeft + (0.5 * barWidth);
                double radius = 0.5 * buttonFont.Height;
                // The diamond's four points lie left, top, right and bottom of the mark at a
                // radius of half the button-font height.
                PointF[] pointfArray = new PointF[] { 
                    new PointF((float) (markX - radius), (float) markY), new PointF((float) markX, (float) (markY - radius)), new PointF((float) (markX + radius), (float) markY), new PointF((float) markX, (float) (markY + radius))
                 };
                g.FillPolygon(Brushes.Blue, pointfArray);
                string s = string.Format("{0:}", nmrSV);
                SizeF textSize = IXMETRA.Utility.MeasureString(g, s, buttonFont);

                // The count text starts one pixel right of the bar and is centred vertically on
                // the marker.
                IXMETRA.Utility.DrawString(g, s, buttonFont, ((ColourPointer)LorlerixColours.TheColours.Foreground).Brush, (double)(barLeft + barWidth + 1), markY - (0.5 * textSize.Height));
            }
        }

        /// <summary>
        /// Adds this page to the navigation bar as "SV Thresholds" and reloads the thresholds. Any
        /// unapplied slider edits are discarded each time this runs.
        /// </summary>
        public override void UpdateNavBar()
        {
            base.TheNavBar.AddItem(new NavBar.Item("SV Thresholds", this));
            this.Revert();
        }

        public void OnPositionInputData(IPositionInputData positionData)
        {
        }

        /// <summary>
        /// Plain accessors over the working fields. Assigning through them does not clamp the
        /// values or refresh the controls; call UpdateControls afterwards for that.
        /// </summary>
        public double GPSWarning
        {
            get
            {
                return this.gpsWarning;
            }
            set
            {
                this.gpsWarning = value;
            }
        }

        public double GPSError
        {
            get
            {
                return this.gpsError;
            }
            set
            {
                this.gpsError = value;
            }
        }

        public double GPSMax
        {
            get
            {
                return this.gpsMax;
            }
            set
            {
                this.gpsMax = value;
            }
        }

        public double GPSGloWarning
        {
            get
            {
                return this.gpsGloWarning;
            }
            set
            {
                this.gpsGloWarning = value;
            }
        }

        public double GPSGloError
        {
            get
            {
                return this.gpsGloError;
            }
            set
            {
                this.gpsGloError = value;
            }
        }

        public double GPSGloMax
        {
            get
            {
                return this.gpsGloMax;
            }
            set
            {
                this.gpsGloMax = value;
            }
        }

        /// <summary>
        /// Refreshes every slider and value label from the working fields without clamping either
        /// group, because Parameter.None matches no case.
        /// </summary>
        public void UpdateControls()
        {
            this.UpdateControls(Parameter.None, false);
        }

        /// <summary>
        /// Restores the ordering 1 &lt;= error &lt;= warning &lt;= max for the group named by
        /// isGlonass, giving priority to the value the user just moved. It then writes all six
        /// values into the sliders (truncated to int) and labels, and invalidates the page so the
        /// bars are redrawn.
        /// </summary>
        public void UpdateControls(Parameter param, [MarshalAs(UnmanagedType.U1)] bool isGlonass)
        {
            if (!isGlonass)
            {
                switch (param)
                {
                    // The moved warning wins. With warning 3, error 5 and max 10, the error is
                    // pulled down to 3. A warning of 0 is first raised to 1, and a warning above
                    // max raises max.
                    case Parameter.Warning:
                        if (this.GPSWarning < 1.0)
                        {
                            this.GPSWarning = 1.0;
                        }
                        if (this.GPSWarning < this.GPSError)
                        {
                            this.GPSError = this.GPSWarning;
                        }
                        if (this.GPSWarning > this.GPSMax)
                        {
                            this.GPSMax = this.GPSWarning;
                        }
                        break;

                    // The moved error wins. With error 7, warning 5 and max 6, the max and the
                    // warning are both raised to 7.
                    case Parameter.Error:
                        if (this.GPSError < 1.0)
                        {
                            this.GPSError = 1.0;
                        }
                        if (this.GPSError > this.GPSMax)
                        {
                            this.GPSMax = this.GPSError;
                        }
                        if (this.GPSError > this.GPSWarning)
                        {
                            this.GPSWarning = this.GPSError;
                        }
                        break;

                    // The moved max wins. With max 2, error 4 and warning 6, the error and the
                    // warning are both lowered to 2, and a max below 1 is raised to 1 first.
                    case Parameter.Max:
                        if (this.GPSMax < 1.0)
                        {
                            this.GPSMax = 1.0;
                        }
                        if (this.GPSError > this.GPSMax)
                        {
                            this.GPSError = this.GPSMax;
                        }
                        if (this.GPSWarning > this.GPSMax)
                        {
                            this.GPSWarning = this.GPSMax;
                        }
                        break;
                    default:

                        break;
                }
            }
            else
            {
                // Same three rules as the GPS-only branch, applied to the GPS+Glonass fields.
                switch (param)
                {
                    case Parameter.Warning:
                        if (this.GPSGloWarning < 1.0)
                        {
                            this.GPSGloWarning = 1.0;
                        }
                        if (this.GPSGloWarning < this.GPSGloError)
                        {
                            this.GPSGloError = this.GPSGloWarning;
                        }
                        if (this.GPSGloWarning > this.GPSGloMax)
                        {
                            this.GPSGloMax = this.GPSGloWarning;
                        }
                        break;

                    case Parameter.Error:
                        if (this.GPSGloError < 1.0)
                        {
                            this.GPSGloError = 1.0;
                        }
                        if (this.GPSGloError > this.GPSGloMax)
                        {
                            this.GPSGloMax = this.GPSGloError;
                        }
                        if (this.GPSGloError > this.GPSGloWarning)
                        {
                            this.GPSGloWarning = this.GPSGloError;
                        }
                        break;

                    case Parameter.Max:
                        if (this.GPSGloMax < 1.0)
                        {
                            this.GPSGloMax = 1.0;
                        }
                        if (this.GPSGloError > this.GPSGloMax)
                        {
                            this.GPSGloError = this.GPSGloMax;
                        }
                        if (this.GPSGloWarning > this.GPSGloMax)
                        {
                            this.GPSGloWarning = this.GPSGloMax;
                        }
                        break;
                }
            }
            // Both groups are written back even though only one may have changed, so each slider
            // and label always matches its field after this call.
            base.SuspendLayout();
            this.warningTrackGPSGlo.Value = (int) this.GPSGloWarning;
            this.errorTrackGPSGlo.Value = (int) this.GPSGloError;
            this.maxTrackGPSGlo.Value = (int) this.GPSGloMax;
            this.warningValueGPSGlo.Text = string.Format("{0:}", this.GPSGloWarning);
            this.errorValueGPSGlo.Text = string.Format("{0:}", this.GPSGloError);
            this.maxValueGPSGlo.Text = string.Format("{0:}", this.GPSGloMax);
            this.warningTrackGPS.Value = (int) this.GPSWarning;
            this.errorTrackGPS.Value = (int) this.GPSError;
            this.maxTrackGPS.Value = (int) this.GPSMax;
            this.warningValueGPS.Text = string.Format("{0:}", this.GPSWarning);
            this.errorValueGPS.Text = string.Format("{0:}", this.GPSError);
            this.maxValueGPS.Text = string.Format("{0:}", this.GPSMax);
            base.ResumeLayout();
            base.Invalidate();
        }

        /// <summary>
        /// Handles Scroll for all three GPS-only sliders. All three positions are copied into the
        /// working fields, and the sender's Tag decides which one UpdateControls treats as
        /// authoritative. The sender must be a Slider whose Tag is a Parameter, or the casts throw.
        /// </summary>
        public void UpdateGPSControls(object sender, EventArgs args)
        {
            Parameter tag = (Parameter) ((Slider) sender).Tag;
            this.GPSWarning = this.warningTrackGPS.Value;
            this.GPSError = this.errorTrackGPS.Value;
            this.GPSMax = this.maxTrackGPS.Value;
            this.UpdateControls(tag, false);
        }

        /// <summary>
        /// Same as UpdateGPSControls, applied to the GPS+Glonass sliders and fields.
        /// </summary>
        public void UpdateGPSGloControls(object sender, EventArgs args)
        {
            Parameter tag = (Parameter) ((Slider) sender).Tag;
            this.GPSGloWarning = this.warningTrackGPSGlo.Value;
            this.GPSGloError = this.errorTrackGPSGlo.Value;
            this.GPSGloMax = this.maxTrackGPSGlo.Value;
            this.UpdateControls(tag, true);
        }

        public void OnApply(object sender, EventArgs args)
        {
            this.Apply();
        }

        public void OnRevert(object sender, EventArgs args)
        {
            this.Revert();
        }

        public void OnDefault(object sender, EventArgs args)
        {
            this.Default();
        }

        /// <summary>
        /// Pushes both working groups into posnData's Thresholds objects. Only a group whose Update
        /// call returns true is logged and copied into PositionSettings. Settings are saved only
        /// when showConfig is set, and nothing is refreshed when neither Update returns true.
        /// </summary>
        public void Apply()
        {
            Thresholds nmrGPSSVThreshold = this.posnData.NmrGPSSVThreshold;
            Thresholds nmrGPSGloSVThreshold = this.posnData.NmrGPSGloSVThreshold;
            bool flag = false;
            bool flag2 = false;
            if (nmrGPSSVThreshold.Update(this.GPSWarning, this.GPSError, this.GPSMax))
            {
                flag = true;
            }
            
            if (nmrGPSGloSVThreshold.Update(this.GPSGloWarning, this.GPSGloError, this.GPSGloMax))
            {
                flag2 = true;
            }

            // The controls are refreshed from the working fields afterwards; they are not re-read
            // from the Thresholds objects.
            if (flag || flag2)
            {
                if (flag)
                {
                    string message = "Number of GPS SVs Thresholds: " + nmrGPSSVThreshold.ToString();
                    EventLogger.TheEventLog.ReportEvent(message, EventType.Configuration);
                    this.posnControl.PositionSettings.NmrGPSSVWarningLimit = nmrGPSSVThreshold.Warning;
                    this.posnControl.PositionSettings.NmrGPSSVErrorLimit = nmrGPSSVThreshold.Error;
                    this.posnControl.PositionSettings.NmrGPSSVMaxLimit = nmrGPSSVThreshold.Max;
                }
                if (flag2)
                {
                    string str2 = "Number of GPS+Glonass SVs Thresholds: " + nmrGPSGloSVThreshold.ToString();
                    EventLogger.TheEventLog.ReportEvent(str2, EventType.Configuration);
                    this.posnControl.PositionSettings.NmrGPSGloSVWarningLimit = nmrGPSGloSVThreshold.Warning;
                    this.posnControl.PositionSettings.NmrGPSGloSVErrorLimit = nmrGPSGloSVThreshold.Error;
                    this.posnControl.PositionSettings.NmrGPSGloSVMaxLimit = nmrGPSGloSVThreshold.Max;
                }
                if (this.showConfig)
                {
                    this.posnControl.SaveSettings();
                }
                this.UpdateControls();
            }
        }

        /// <summary>
        /// Discards unapplied edits by copying the six values from posnData's current thresholds,
        /// not from the saved settings, and then refreshes every control without clamping.
        /// </summary>
        public void Revert()
        {
            this.GPSWarning = this.posnData.NmrGPSSVThreshold.Warning;
            this.GPSError = this.posnData.NmrGPSSVThreshold.Error;
            this.GPSMax = this.posnData.NmrGPSSVThreshold.Max;
            this.GPSGloWarning = this.posnData.NmrGPSGloSVThreshold.Warning;
            this.GPSGloError = this.posnData.NmrGPSGloSVThreshold.Error;
            this.GPSGloMax = this.posnData.NmrGPSGloSVThreshold.Max;
            this.UpdateControls();
        }

        /// <summary>
        /// Loads the default limits from PositionSettings and pushes them into both Thresholds
        /// objects without checking what Update returns. It then logs, copies the thresholds back
        /// into the settings and saves, regardless of showConfig.
        /// </summary>
        public void Default()
        {
            this.GPSMax = this.posnControl.PositionSettings.DefaultNmrGPSSVMaxLimit;
            this.GPSError = this.posnControl.PositionSettings.DefaultNmrGPSSVErrorLimit;
            this.GPSWarning = this.posnControl.PositionSettings.DefaultNmrGPSSVWarningLimit;
            this.GPSGloMax = this.posnControl.PositionSettings.DefaultNmrGPSGloSVMaxLimit;
            this.GPSGloError = this.posnControl.PositionSettings.DefaultNmrGPSGloSVErrorLimit;
            this.GPSGloWarning = this.posnControl.PositionSettings.DefaultNmrGPSGloSVWarningLimit;
            Thresholds nmrGPSSVThreshold = this.posnData.NmrGPSSVThreshold;
            Thresholds nmrGPSGloSVThreshold = this.posnData.NmrGPSGloSVThreshold;
            nmrGPSSVThreshold.Update(this.GPSWarning, this.GPSError, this.GPSMax);
            nmrGPSGloSVThreshold.Update(this.GPSGloWarning, this.GPSGloError, this.GPSGloMax);
            string message = "Number of SVs Threshold Restored to Defaults";
            EventLogger.TheEventLog.ReportEvent(message, EventType.Configuration);
            this.posnControl.PositionSettings.NmrGPSSVWarningLimit = nmrGPSSVThreshold.Warning;
            this.posnControl.PositionSettings.NmrGPSSVErrorLimit = nmrGPSSVThreshold.Error;
            this.posnControl.PositionSettings.NmrGPSSVMaxLimit = nmrGPSSVThreshold.Max;
            this.posnControl.PositionSettings.NmrGPSGloSVWarningLimit = nmrGPSGloSVThreshold.Warning;
            this.posnControl.PositionSettings.NmrGPSGloSVErrorLimit = nmrGPSGloSVThreshold.Error;
            this.posnControl.PositionSettings.NmrGPSGloSVMaxLimit = nmrGPSGloSVThreshold.Max;
            this.posnControl.SaveSettings();
            this.UpdateControls();
        }

        /// <summary>
        /// Identifies which threshold a slider controls through its Tag. None is passed only by the
        /// parameterless UpdateControls, to refresh without clamping.
        /// </summary>
        public enum Parameter
        {
            Error = 2,
            Warning = 1,
            Max = 3,
            None = 0
        }
    }


}
