/*
 * Edits the latency (RTCM age) thresholds for two fix modes, non-PPP and PPP, each as a warning,
 * error and maximum value in seconds. Sliders feed six working fields through the Update*Controls
 * handlers, which keep warning ≤ error ≤ max and write the values back to the sliders and text
 * labels. Nothing leaves the page until Apply or Default pushes the values into the position data
 * thresholds, the position settings and the GPS controller, and saves the settings. Revert reloads
 * the working fields from the position data; it runs when the page is built and each time the nav
 * bar is updated. Calculate lays the controls out in rows, and Draw paints colour bars scaled to
 * each max beside the sliders, plus a marker for the current position's latency.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IXMETRA;
using IXMETRA.Forms;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Logging;

namespace Lorlerix.Work
{
	public class RTCMAgeEditPage : Page
	{
		/// <summary>
		/// Each slider's Tag holds one of these values, and it tells the Update*Controls methods
		/// which value was just moved, so that value wins when ordering is enforced; None skips all
		/// clamping and only pushes the working values to the controls.
		/// </summary>
		public enum Parameter { None = 0, Warning = 1, Error = 2, Max = 3 };

		/// <summary>
		/// Working thresholds under edit, in whole seconds, since Draw compares them with latency
		/// TotalSeconds. They can differ from the stored thresholds until Apply or Default writes
		/// them, and Revert overwrites them.
		/// </summary>
		private int					stdWarning;
		private int					stdError;
		private int					stdMax;
		private int					pppWarning;
		private int					pppError;
		private int					pppMax;
		/// <summary>
		/// Set by Calculate from the available width; it selects the compact spacing.
		/// </summary>
		private bool				smallScreen;

		/// <summary>
		/// When false, the hardware-limit slider and its labels are neither wired up nor added to
		/// the page. stdMaxTrack still exists, and UpdateStdControls still reads and writes its
		/// Value, so it mirrors StdMax out of sight.
		/// </summary>
		private bool				showConfig;

		private IXMETRA.Forms.Slider	stdWarningTrack;
		private IXMETRA.Forms.Slider	stdErrorTrack;
		private IXMETRA.Forms.Slider	stdMaxTrack;
		private System.Windows.Forms.Label			stdWarningLabel;
		private System.Windows.Forms.Label			stdErrorLabel;
		private System.Windows.Forms.Label			stdMaxLabel;
		private System.Windows.Forms.Label			stdWarningValue;
		private System.Windows.Forms.Label			stdErrorValue;
		private System.Windows.Forms.Label			stdMaxValue;

		private IXMETRA.Forms.Slider	pppWarningTrack;
		private IXMETRA.Forms.Slider	pppErrorTrack;
		private System.Windows.Forms.Label			pppWarningLabel;
		private System.Windows.Forms.Label			pppErrorLabel;
		private System.Windows.Forms.Label			pppWarningValue;
		private System.Windows.Forms.Label			pppErrorValue;
		private System.Windows.Forms.Label			stdLabel;
		private System.Windows.Forms.Label			pppLabel;
		private System.Windows.Forms.Button			apply;
		private System.Windows.Forms.Button			revert;
		private System.Windows.Forms.Button			dfault;
		private	IGPSController		gpsControl;
		private	IPositionController	posnControl;
		/// <summary>
		/// Taken from posnControl once, at construction; Revert, Apply, Default and Draw all reach
		/// the thresholds and the live position through this same reference.
		/// </summary>
		private	IPositionInputData	posnData;

		/// <summary>
		/// Builds every control, loads the stored thresholds through Revert and registers a
		/// repeating timer callback. posnController must not be null, because its PositionData and
		/// PositionSettings are read straight away.
		/// </summary>
		public RTCMAgeEditPage(int threadID, IGPSController controller, IPositionController posnController, IPageChanger changer, NavBar navBar, bool _showConfig) : base(threadID, changer, navBar)
		{
			bool ok = false;

			// If any step throws, ok stays false and the finally block disposes the partly built
			// page; the exception still propagates to the caller.
			try
			{
				smallScreen = false;

				SuspendLayout();

				showConfig	= _showConfig;
				gpsControl = controller;
				posnControl = posnController;
				posnData = posnControl.PositionData;

				// Stays zero until Calculate sets it from the bottom of the button row.
				SplitterLimit = 0;
				
				//
				// Controls for the Threshold values
				//
				// standard indicator
				stdWarningTrack = new IXMETRA.Forms.Slider(0, (int)posnControl.PositionSettings.RTCMAgeMaxLimit);
				// The slider's range of 0 to RTCMAgeMaxLimit is fixed when the page is built; a
				// later Apply that writes a new RTCMAgeMaxLimit does not resize these existing
				// sliders.
				stdWarningTrack.Orientation = System.Windows.Forms.Orientation.Horizontal;
				stdWarningTrack.Tag = Parameter.Warning;
				stdWarningTrack.SmallChange = 1;
				stdWarningTrack.UseSmallChangeOnClick = true;
				stdWarningTrack.AdjustForLargeSize = true;
				// All three standard sliders share UpdateStdControls; the Tag set above is the
				// only way the handler learns which slider moved.
				stdWarningTrack.Scroll += new System.EventHandler(UpdateStdControls);
				stdWarningTrack.DrawBackground += new System.Windows.Forms.PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
				// standard error thrreshold indicator
				stdErrorTrack = new IXMETRA.Forms.Slider(0, (int)posnControl.PositionSettings.RTCMAgeMaxLimit);
				stdErrorTrack.Orientation = System.Windows.Forms.Orientation.Horizontal;
				stdErrorTrack.Tag = Parameter.Error;
				stdErrorTrack.SmallChange = 1;
				stdErrorTrack.UseSmallChangeOnClick = true;
				stdErrorTrack.AdjustForLargeSize = true;
				stdErrorTrack.Scroll += new System.EventHandler(UpdateStdControls);
				stdErrorTrack.DrawBackground += new System.Windows.Forms.PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
				// standard maximum slider
				stdMaxTrack = new IXMETRA.Forms.Slider(0, (int)posnControl.PositionSettings.RTCMAgeMaxLimit);
				// Without showConfig, the Max slider is left untagged and unwired, so it never
				// raises a scroll.
				if (showConfig)
				{
					stdMaxTrack.Orientation = System.Windows.Forms.Orientation.Horizontal;
					stdMaxTrack.Tag = Parameter.Max;
					stdMaxTrack.SmallChange = 1;
					stdMaxTrack.UseSmallChangeOnClick = true;
					stdMaxTrack.AdjustForLargeSize = true;
					stdMaxTrack.Scroll += new System.EventHandler(UpdateStdControls);
					stdMaxTrack.DrawBackground += new System.Windows.Forms.PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
				}
				else
				{
					stdMaxTrack.Visible = false;
				}

				// Caption labels get fixed text here, while the matching value labels are filled
				// in by UpdateStdControls and UpdatePPPControls.
				stdWarningLabel = new System.Windows.Forms.Label();
				stdWarningValue = new System.Windows.Forms.Label();
				stdWarningLabel.Text = "Amber Alert:";
				stdWarningLabel.AutoSize = true;
				stdWarningValue.AutoSize = true;

				stdErrorLabel = new System.Windows.Forms.Label();
				stdErrorValue = new System.Windows.Forms.Label();
				stdErrorLabel.Text = "Red Alert:";
				stdErrorLabel.AutoSize = true;
				stdErrorValue.AutoSize = true;

				stdMaxLabel = new System.Windows.Forms.Label();
				stdMaxValue = new System.Windows.Forms.Label();
				stdMaxLabel.Text = "Hardware Limit:";
				stdMaxLabel.AutoSize = true;
				stdMaxValue.AutoSize = true;

				// ppp indicator
				pppWarningTrack = new IXMETRA.Forms.Slider(0, (int)posnControl.PositionSettings.RTCMPPPAgeMaxLimit);
				// No PPP max slider exists; UpdatePPPControls takes PPPMax from RTCMPPPAgeMaxLimit
				// instead.
				pppWarningTrack.Orientation = System.Windows.Forms.Orientation.Horizontal;
				pppWarningTrack.Tag = Parameter.Warning;
				pppWarningTrack.SmallChange = 1;
				pppWarningTrack.UseSmallChangeOnClick = true;
				pppWarningTrack.AdjustForLargeSize = true;
				pppWarningTrack.Scroll += new System.EventHandler(UpdatePPPControls);
				pppWarningTrack.DrawBackground += new System.Windows.Forms.PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
				// ppp error thrreshold indicator
				pppErrorTrack = new IXMETRA.Forms.Slider(0, (int)posnControl.PositionSettings.RTCMPPPAgeMaxLimit);
				pppErrorTrack.Orientation = System.Windows.Forms.Orientation.Horizontal;
				pppErrorTrack.Tag = Parameter.Error;
				pppErrorTrack.SmallChange = 1;
				pppErrorTrack.UseSmallChangeOnClick = true;
				pppErrorTrack.AdjustForLargeSize = true;
				pppErrorTrack.Scroll += new System.EventHandler(UpdatePPPControls);
				pppErrorTrack.DrawBackground += new System.Windows.Forms.PaintEventHandler(LorlerixColours.TheColours.PaintBackground);

				pppWarningLabel = new System.Windows.Forms.Label();
				pppWarningValue = new System.Windows.Forms.Label();
				pppWarningLabel.Text = "Amber Alert:";
				pppWarningLabel.AutoSize = true;
				pppWarningValue.AutoSize = true;

				pppErrorLabel = new System.Windows.Forms.Label();
				pppErrorValue = new System.Windows.Forms.Label();
				pppErrorLabel.Text = "Red Alert:";
				pppErrorLabel.AutoSize = true;
				pppErrorValue.AutoSize = true;

				stdLabel = new System.Windows.Forms.Label();
				stdLabel.Text = "Non-PPP";
				stdLabel.AutoSize = true;
				pppLabel = new System.Windows.Forms.Label();
				pppLabel.Text = "PPP";
				pppLabel.AutoSize = true;

				apply = new System.Windows.Forms.Button();
				apply.Text = "Apply";
				apply.AutoSize = true;
				apply.Click += new System.EventHandler(OnApply);
				revert = new System.Windows.Forms.Button();
				revert.Text = "Revert";
				revert.AutoSize = true;
				revert.Click += new System.EventHandler(OnRevert);
				dfault = new System.Windows.Forms.Button();
				dfault.Text = "Default";
				dfault.AutoSize = true;
				dfault.Click += new System.EventHandler(OnDefault);

				// standard stuff
				Controls.Add(stdLabel);
				Controls.Add(pppLabel);
				Controls.Add(stdWarningTrack);
				Controls.Add(stdErrorTrack);
				Controls.Add(stdWarningLabel);
				Controls.Add(stdWarningValue);
				Controls.Add(stdErrorLabel);
				Controls.Add(stdErrorValue);
				Controls.Add(pppWarningTrack);
				Controls.Add(pppErrorTrack);
				Controls.Add(pppWarningLabel);
				Controls.Add(pppWarningValue);
				Controls.Add(pppErrorLabel);
				Controls.Add(pppErrorValue);
				Controls.Add(apply);
				Controls.Add(revert);
				Controls.Add(dfault);
				// The Max controls join the page only in config mode, matching their setup above.
				if (showConfig)
				{
					Controls.Add(stdMaxTrack);
					Controls.Add(stdMaxLabel);
					Controls.Add(stdMaxValue);
				}

				ResumeLayout();

				// Revert runs after every slider exists, so the stored values reach them; until it
				// runs, all six working fields are zero. OnRefreshDisplay is then registered on a
				// repeating timer with a period of 1000.
				Revert();
				IXMETRA.Timer.Current.AddRepeat(1000, new System.EventHandler(OnRefreshDisplay));
				ok = true;
			}
			finally
			{
				if (!ok)
					Dispose(true);
			}
		}

		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize(e);
			SetRedraw();
		}

		/// <summary>
		/// Positions every control in rows and returns available unchanged; the vertical space the
		/// page uses is reported through SplitterLimit instead.
		/// </summary>
		public override System.Drawing.Size Calculate(System.Drawing.Graphics g, System.Drawing.Size available)
		{
			int thickness;
			int topOfThreshold;

			// Widths under 860 select compact spacing. For example, vSpacing 20 gives thickness
			// 16, button spacing 60, row step 30 and slider length 120, against 22, 80, 40 and 170
			// otherwise.
			if (available.Width < 860)
				smallScreen = true;
			else
				smallScreen = false;

			SuspendLayout();

			Font		labelFont		= Lorlerix.API.Scaler.Standard.ButtonFont;
			int vSpacing = Lorlerix.API.Scaler.Standard.TheValue;

			int buttonSpacing;
			int leftMargin;
			int innerMargin;

			if (smallScreen)
			{
				thickness = (int)(0.8 * vSpacing);
				buttonSpacing = vSpacing * 3;
			}
			else
			{
				thickness = (int)(1.1 * vSpacing);
				buttonSpacing = vSpacing * 4;
			}

			topOfThreshold = TopLine;
			leftMargin = labelFont.Height;
			innerMargin = topOfThreshold + vSpacing;

			// standard limits
			Size stdLabelSize = stdWarningLabel.Size;
			int stdLabelWidth = stdLabelSize.Width;
			int vInc;
			int trackHeight = 0;
			if (smallScreen)
				vInc = IXMETRA.Number.ClosestInt((double)vSpacing * 1.5);
			else
				vInc = vSpacing * 2;

			Point stdLabelLoc;
			// The Non-PPP header sits on the first row, 2.25 vSpacing beyond the caption column.
			stdLabelLoc = new Point((int)(leftMargin + stdLabelWidth + 2.25 * vSpacing), innerMargin);
			stdLabel.Location = stdLabelLoc;
			innerMargin = innerMargin + vInc;

			Size stdErrorLabelSize = stdErrorLabel.Size;
			Point stdErrorLabelLoc;
			// Red Alert takes the second row and Amber Alert the third; the first row is shared
			// with the Max value and slider.
			stdErrorLabelLoc = new Point((leftMargin + stdLabelWidth - stdErrorLabelSize.Width), innerMargin);
			stdErrorLabel.Location = stdErrorLabelLoc;
			innerMargin = innerMargin + vInc;

			Size stdWarningLabelSize = stdWarningLabel.Size;
			Point stdWarningLabelLoc;
			stdWarningLabelLoc = new Point((leftMargin + stdLabelWidth - stdWarningLabelSize.Width), innerMargin);
			stdWarningLabel.Location = stdWarningLabelLoc;
			innerMargin = innerMargin + vInc;

			stdMaxLabel.Font = labelFont;
			stdErrorLabel.Font = labelFont;
			stdWarningLabel.Font = labelFont;
			Color stdMaxLabelCol;
			stdMaxLabelCol = LorlerixColours.TheColours.Foreground.TheColour;
			stdMaxLabel.ForeColor = stdMaxLabelCol;
			Color stdErrorLabelCol;
			stdErrorLabelCol = LorlerixColours.TheColours.Foreground.TheColour;
			stdErrorLabel.ForeColor = stdErrorLabelCol;
			Color stdWarningLabelCol;
			stdWarningLabelCol = LorlerixColours.TheColours.Foreground.TheColour;
			stdWarningLabel.ForeColor = stdWarningLabelCol;

			// Reset to the header row: the Max value shares it with the Non-PPP header, and the
			// Red and Amber values follow one row step apart.
			innerMargin = topOfThreshold + vSpacing;
			Point stdMaxValLoc;
			stdMaxValLoc = new Point((leftMargin + stdLabelWidth), innerMargin);
			stdMaxValue.Location = stdMaxValLoc;
			innerMargin = innerMargin + vInc;
			Point stdErrorValLoc;
			stdErrorValLoc = new Point((leftMargin + stdLabelWidth), innerMargin);
			stdErrorValue.Location = stdErrorValLoc;
			innerMargin = innerMargin + vInc;
			Point stdWarningValLoc;
			stdWarningValLoc = new Point((leftMargin + stdLabelWidth), innerMargin);
			stdWarningValue.Location = stdWarningValLoc;
			innerMargin = innerMargin + vInc;

			stdMaxValue.Font = labelFont;
			stdErrorValue.Font = labelFont;
			stdWarningValue.Font = labelFont;
			Color stdMaxValueCol;
			stdMaxValueCol = LorlerixColours.TheColours.Foreground.TheColour;
			stdMaxValue.ForeColor = stdMaxValueCol;
			Color stdErrorValueCol;
			stdErrorValueCol = LorlerixColours.TheColours.Foreground.TheColour;
			stdErrorValue.ForeColor = stdErrorValueCol;
			Color stdWarningValueCol;
			stdWarningValueCol = LorlerixColours.TheColours.Foreground.TheColour;
			stdWarningValue.ForeColor = stdWarningValueCol;

			// The slider column begins after the caption column, one row step and a quarter
			// vSpacing. For example, font height 16, caption width 90, vInc 40 and vSpacing 20
			// give x = 16 + 90 + 40 + 5 = 151.
			leftMargin = (int)(leftMargin + (stdLabelWidth + vInc + (0.25 * vSpacing)));
			innerMargin = TopLine + vSpacing;
			if (smallScreen)
				trackHeight = 6 * vSpacing;
			else
				trackHeight = (int)(8.5 * vSpacing);

			Point stdMaxLoc;
			stdMaxLoc = new Point(leftMargin, innerMargin);
			stdMaxTrack.Location = stdMaxLoc;
			innerMargin = innerMargin + vInc;
			Size stdMaxSz;
			// The sliders are horizontal, so trackHeight serves as the width and thickness as the
			// height.
			stdMaxSz = new Size(trackHeight, thickness);
			stdMaxTrack.Size = stdMaxSz;

			Point stdErrorLoc;
			stdErrorLoc = new Point(leftMargin, innerMargin);
			stdErrorTrack.Location = stdErrorLoc;
			innerMargin = innerMargin + vInc;
			Size stdErrorSz;
			stdErrorSz = new Size(trackHeight, thickness);
			stdErrorTrack.Size = stdErrorSz;

			Point stdWarningLoc;
			stdWarningLoc = new Point(leftMargin, innerMargin);
			stdWarningTrack.Location = stdWarningLoc;
			innerMargin = innerMargin + vInc;
			Size stdWarningSz;
			stdWarningSz = new Size(trackHeight, thickness);
			stdWarningTrack.Size = stdWarningSz;

			// ppp limts
			int lineSep = innerMargin - vSpacing;

			leftMargin = labelFont.Height;

			// The PPP block reuses the standard caption width, so both blocks line up.
			int pppLabelWidth = stdLabelWidth;

			Point pppLabelLoc;
			pppLabelLoc = new Point((int)(leftMargin + pppLabelWidth + 2.25 * vSpacing), innerMargin);
			pppLabel.Location = pppLabelLoc;
			innerMargin = innerMargin + vInc;

			Size pppErrorLabelSize = pppErrorLabel.Size;
			Point pppErrorLabelLoc;
			pppErrorLabelLoc = new Point((leftMargin + pppLabelWidth - pppErrorLabelSize.Width), innerMargin);
			pppErrorLabel.Location = pppErrorLabelLoc;
			innerMargin = innerMargin + vInc;

			Size pppWarningLabelSize = pppWarningLabel.Size;
			Point pppWarningLabelLoc;
			pppWarningLabelLoc = new Point((leftMargin + pppLabelWidth - pppWarningLabelSize.Width), innerMargin);
			pppWarningLabel.Location = pppWarningLabelLoc;
			innerMargin = innerMargin + vInc;

			pppErrorLabel.Font = labelFont;
			pppWarningLabel.Font = labelFont;
			Color pppErrorLabelCol;
			pppErrorLabelCol = LorlerixColours.TheColours.Foreground.TheColour;
			pppErrorLabel.ForeColor = pppErrorLabelCol;
			Color pppWarningLabelCol;
			pppWarningLabelCol = LorlerixColours.TheColours.Foreground.TheColour;
			pppWarningLabel.ForeColor = pppWarningLabelCol;

			// Back to the PPP header row, then one row down; the header row is skipped because
			// there is no PPP max value.
			innerMargin = lineSep + vSpacing;

			innerMargin = innerMargin + vInc;
			Point pppErrorValLoc;
			pppErrorValLoc = new Point((leftMargin + pppLabelWidth), innerMargin);
			pppErrorValue.Location = pppErrorValLoc;
			innerMargin = innerMargin + vInc;
			Point pppWarningValLoc;
			pppWarningValLoc = new Point((leftMargin + pppLabelWidth), innerMargin);
			pppWarningValue.Location = pppWarningValLoc;
			innerMargin = innerMargin + vInc;

			pppErrorValue.Font = labelFont;
			pppWarningValue.Font = labelFont;
			Color pppErrorValueCol;
			pppErrorValueCol = LorlerixColours.TheColours.Foreground.TheColour;
			pppErrorValue.ForeColor = pppErrorValueCol;
			Color pppWarningValueCol;
			pppWarningValueCol = LorlerixColours.TheColours.Foreground.TheColour;
			pppWarningValue.ForeColor = pppWarningValueCol;

			leftMargin = (int)(leftMargin + (pppLabelWidth + vInc + 0.25 * vSpacing));
			// The PPP sliders use the same column and length as the standard ones and also start
			// one row below their header.
			innerMargin = lineSep + vSpacing;
			if (smallScreen)
				trackHeight = 6 * vSpacing;
			else
				trackHeight = (int)(8.5 * vSpacing);

			innerMargin = innerMargin + vInc;
			Point pppErrorLoc;
			pppErrorLoc = new Point(leftMargin, innerMargin);
			pppErrorTrack.Location = pppErrorLoc;
			innerMargin = innerMargin + vInc;
			Size pppErrorSz;
			pppErrorSz = new Size(trackHeight, thickness);
			pppErrorTrack.Size = pppErrorSz;

			Point pppWarningLoc;
			pppWarningLoc = new Point(leftMargin, innerMargin);
			pppWarningTrack.Location = pppWarningLoc;
			innerMargin = innerMargin + vInc;
			Size pppWarningSz;
			pppWarningSz = new Size(trackHeight, thickness);
			pppWarningTrack.Size = pppWarningSz;

			// The buttons sit on the seventh row. Apply starts two button spacings left of the
			// slider column (a further row step left when compact), shifted right by its own
			// width; e.g. 151 − 160 + 80 = 71 for an 80-pixel button. Each later button follows
			// the previous one's width plus a font-height gap.
			if (smallScreen)
				leftMargin = leftMargin - (buttonSpacing * 2 + vInc);
			else
				leftMargin = leftMargin - buttonSpacing * 2;
			leftMargin = leftMargin + apply.Size.Width;
			Point applyLoc;
			applyLoc = new Point(leftMargin, innerMargin);
			apply.Location = applyLoc;
			leftMargin = leftMargin + (apply.Size.Width + labelFont.Height);
			Point revertLoc;
			revertLoc = new Point(leftMargin, innerMargin);
			revert.Location = revertLoc;
			leftMargin = leftMargin + (revert.Size.Width + labelFont.Height);
			Point defaultLoc;
			defaultLoc = new Point(leftMargin, innerMargin);
			dfault.Location = defaultLoc;

			apply.Font = labelFont;
			revert.Font = labelFont;
			dfault.Font = labelFont;
			Color applyFore;
			applyFore = LorlerixColours.TheColours.ButtonFore.TheColour;
			apply.ForeColor = applyFore;
			Color applyBack;
			applyBack = LorlerixColours.TheColours.ButtonBack.TheColour;
			apply.BackColor = applyBack;
			Color revertFore;
			revertFore = LorlerixColours.TheColours.ButtonFore.TheColour;
			revert.ForeColor = revertFore;
			Color revertBack;
			revertBack = LorlerixColours.TheColours.ButtonBack.TheColour;
			revert.BackColor = revertBack;
			Color defaultFore;
			defaultFore = LorlerixColours.TheColours.ButtonFore.TheColour;
			dfault.ForeColor = defaultFore;
			Color defaultBack;
			defaultBack = LorlerixColours.TheColours.ButtonBack.TheColour;
			dfault.BackColor = defaultBack;

			// SplitterLimit marks the button row's top plus 1.5 thickness. For example, TopLine 0,
			// vSpacing 20, vInc 40 and thickness 22 give 20 + 240 + 33 = 293.
			SplitterLimit = (int)(innerMargin + (1.5 * thickness));

			ResumeLayout();

			return available;
		}

		public override void Draw(System.Drawing.Graphics g)
		{
			int rectX, rectY, rectHeight;
			double indicatorValLine;
			Point std_stdLabel;
			int minsepStd;
			PointF[] triangle;
			double indicatorX;
			double indicatorPos;
			double indicatorOffset;
			double latencyValue;
			double softwareLimit;
			string latencyText;
			int yellowStd, redStd;
			int pppHeight, yellowPPP, redPPP;
			Font labelFont;
			SizeF labelTextSize;
			double measuredValue;
			bool isPPP;
			int thickness;

			// This thickness is half the scaler value and is unrelated to Calculate's; each bar is
			// three of these wide.
			thickness = (int)(0.5 * Lorlerix.API.Scaler.Standard.TheValue);
			minsepStd = thickness * 3;

			DiffInfo		diffInfo;

			// Bar geometry comes from the slider positions set by Calculate. The bar sits just
			// right of the slider column, its top is at the Max slider row and its bottom at the
			// Amber slider's bottom edge.
			std_stdLabel = stdMaxTrack.Location;
			rectX = std_stdLabel.X + stdWarningTrack.Size.Width + (int)(0.25 * thickness);
			rectY = stdMaxTrack.Location.Y;
			rectHeight = (stdWarningTrack.Location.Y + stdWarningTrack.Size.Height) - rectY;
			// The PPP bar has the same height but is shifted down by 12.5 thickness.
			pppHeight = (int)(thickness * 12.5);

			// A value v maps to rectY + rectHeight·(Max − v)/Max, so 0 is at the bottom and Max at
			// the top. Green fills the whole bar, yellow repaints from the top down to the warning
			// level, and red from the top down to the error level. For example, height 100, Max
			// 30, Warning 10 and Error 20 give yellow 66 px and red 33 px through integer
			// division. StdMax and PPPMax must be nonzero here, as they are divisors.
			yellowStd = rectHeight * (StdMax - StdWarning) / StdMax;
			redStd = rectHeight * (StdMax - StdError) / StdMax;

			//std
			FillRectangle(g, IXMETRA.Colour.Green, rectX, rectY, minsepStd, rectHeight);
			FillRectangle(g, IXMETRA.Colour.Yellow, rectX, rectY, minsepStd, yellowStd);
			FillRectangle(g, IXMETRA.Colour.Red, rectX, rectY, minsepStd, redStd);

			//ppp
			yellowPPP = rectHeight * (PPPMax - PPPWarning) / PPPMax;
			redPPP = rectHeight * (PPPMax - PPPError) / PPPMax;

			FillRectangle(g, IXMETRA.Colour.Green, rectX, (rectY + pppHeight), minsepStd, rectHeight);
			FillRectangle(g, IXMETRA.Colour.Yellow, rectX, (rectY + pppHeight), minsepStd, yellowPPP);
			FillRectangle(g, IXMETRA.Colour.Red, rectX, (rectY + pppHeight), minsepStd, redPPP);

			// With no position data, or no DiffInfo feature on the current position, only the bars
			// are drawn.
			if (posnData == null)
				return;

			// Get the diffinfo
			diffInfo = Position.FindValue<DiffInfoFeature, DiffInfo>(DiffInfoFeature.DIFFINFO_ID, posnData.Position);

			if (diffInfo == null)
				return;

			// The PPP scale is chosen only for the PPPwithRTCM and PPPWithFallback services; any
			// other service, or missing fix info, uses the standard bar.
			isPPP = false;
			IPosition tempPos;
			tempPos = posnData.Position;
			if (tempPos != null && tempPos.FixInfo != null)
			{
				if (tempPos.FixInfo.Service == PositionService.PPPwithRTCM ||
					tempPos.FixInfo.Service == PositionService.PPPWithFallback)
					isPPP = true;
			}

			// measuredValue stays raw for the text, while latencyValue is clamped to the active
			// max so the marker never rises above the bar. For example, StdMax 30 and latency 45.2
			// put the marker at the top and print "45.2".
			measuredValue = diffInfo.GPSLatency.TotalSeconds;
			latencyValue = measuredValue;
			if (isPPP)
				softwareLimit = PPPMax;
			else
				softwareLimit = StdMax;
			if (latencyValue > softwareLimit)
				latencyValue = softwareLimit;

			labelFont = Lorlerix.API.Scaler.Standard.ButtonFont;

			// Indicator at PPP values:
			indicatorValLine = rectY + (rectHeight * (StdMax - latencyValue) / StdMax) - 1;
			indicatorPos = rectX + 0.5 * minsepStd;
			indicatorOffset = 0.5 * labelFont.Height;
			if (isPPP)
				indicatorValLine = rectY + (rectHeight * (PPPMax - latencyValue) / PPPMax) - 1 + pppHeight;
			// The four points are left, top, right and bottom of a diamond, each half a font
			// height from the bar's centre line.
			indicatorX = indicatorPos - indicatorOffset;
			PointF indSausage_a = new PointF((float)indicatorX, (float)indicatorValLine);
			indicatorX = indicatorPos;
			PointF indCrianglTps_a = new PointF((float)indicatorX, (float)(indicatorValLine - indicatorOffset));
			indicatorX = indicatorPos + indicatorOffset;
			PointF indSausage_b = new PointF((float)indicatorX, (float)indicatorValLine);
			indicatorX = indicatorPos;
			PointF indCrianglTps_b = new PointF((float)indicatorX, (float)(indicatorValLine + indicatorOffset));

			triangle = new PointF[4];
			triangle[0] = indSausage_a;
			triangle[1] = indCrianglTps_a;
			triangle[2] = indSausage_b;
			triangle[3] = indCrianglTps_b;

			g.FillPolygon(System.Drawing.Brushes.Blue, triangle);

			// draw the current position latency as text
			latencyText = string.Format("{0:0.0}", measuredValue);
			labelTextSize = IXMETRA.Utility.MeasureString(g, latencyText, labelFont);
			IXMETRA.Utility.DrawString(g, latencyText, labelFont, LorlerixColours.TheColours.Foreground.Brush, rectX + minsepStd + 1, indicatorValLine - (0.5 * labelTextSize.Height));
		}
		/// <summary>
		/// Revert here discards any slider changes not yet applied whenever the nav bar is rebuilt.
		/// </summary>
		public override void UpdateNavBar()
		{
			TheNavBar.AddItem(new NavBar.Item("Latency", this));
			Revert();
		}
		/// <summary>
		/// The six properties are plain accessors with no checks; ordering is enforced only in the
		/// Update*Controls(Parameter) methods.
		/// </summary>
		public int StdWarning
		{
			get { return stdWarning; }
			set { stdWarning = value; }
		}

		public int StdError
		{
			get { return stdError; }
			set { stdError = value; }
		}

		public int StdMax
		{
			get { return stdMax; }
			set { stdMax = value; }
		}

		public int PPPWarning
		{
			get { return pppWarning; }
			set { pppWarning = value; }
		}

		public int PPPError
		{
			get { return pppError; }
			set { pppError = value; }
		}

		public int PPPMax
		{
			get { return pppMax; }
			set { pppMax = value; }
		}

		/// <summary>
		/// Refreshes the standard and PPP controls from the current values.
		/// </summary>
		public void UpdateControls()
		{
			// Parameter.None means no clamping: the working values go to the sliders and labels
			// unchanged, which Revert, Default and Apply rely on after loading values.
			this.UpdateStdControls(Parameter.None);
			this.UpdatePPPControls(Parameter.None);
		}

		/// <summary>
		/// Reads all three slider values, not only the moved one, then enforces ordering in favour
		/// of the sender's tag. The sender must be a TrackBar whose Tag holds a Parameter.
		/// </summary>
		public void UpdateStdControls(object sender, System.EventArgs args)
		{
			Parameter param;

			param = (Parameter)((TrackBar)sender).Tag;

			// Get the current values from the sliders:
			StdWarning = (int)Decimal.ToDouble((decimal)stdWarningTrack.Value);
			StdError = (int)Decimal.ToDouble((decimal)stdErrorTrack.Value);
			StdMax = (int)Decimal.ToDouble((decimal)stdMaxTrack.Value);

			UpdateStdControls(param);
		}

		/// <summary>
		/// Method in response to any RTCM Age Parameter Adjustment.
		/// </summary>
		/// <param name="param">Param clicked may adjust </param>
		public void UpdateStdControls(Parameter param)
		{
			// Keeps 1 ≤ Warning ≤ Error ≤ Max by moving the other values toward the one just
			// changed. For example, from Warning 5, Error 10 and Max 20: dragging Warning to 15
			// raises Error to 15; dragging Error to 3 lowers Warning to 3; dragging Max to 8
			// lowers Error to 8 and leaves Warning at 5.
			switch (param)
			{
				case Parameter.Warning:
					// Check logic is preserved
					if (StdWarning < 1) StdWarning = 1;
					if (StdWarning > StdError) StdError = StdWarning;
					if (StdWarning > StdMax) StdMax = StdWarning;
					break;
				case Parameter.Error:
					// Check logic is preserved
					if (StdError < 1) StdError = 1;
					if (StdError > StdMax) StdMax = StdError;
					if (StdError < StdWarning) StdWarning = StdError;
					break;
				case Parameter.Max:
					// Check logic is preserved
					if (StdMax < 1) StdMax = 1;
					if (StdError > StdMax) StdError = StdMax;
					if (StdWarning > StdMax) StdWarning = StdMax;
					break;
			}

			// Update the sliders
			SuspendLayout();
			// All three sliders are written back, so any value moved by the clamping also moves
			// its slider; the hidden Max slider is updated as well.
			stdWarningTrack.Value = StdWarning;
			stdErrorTrack.Value = StdError;
			stdMaxTrack.Value = StdMax;
			stdWarningValue.Text = (string.Format("{0:}", StdWarning));
			stdErrorValue.Text = (string.Format("{0:}", StdError));
			stdMaxValue.Text = (string.Format("{0:}", StdMax));
			ResumeLayout();
			// Invalidate makes Draw repaint the bars in the new proportions.
			Invalidate();
		}

		public void UpdatePPPControls(object sender, System.EventArgs args)
		{
			Parameter param;

			param = (Parameter)((TrackBar)sender).Tag;

			// Get the current values from the sliders:
			PPPWarning = (int)Decimal.ToDouble((decimal)pppWarningTrack.Value);
			PPPError = (int)Decimal.ToDouble((decimal)pppErrorTrack.Value);
			// PPPMax is read from RTCMPPPAgeMaxLimit on every drag, replacing the working value.
			// The PPP sliders carry only Warning and Error tags, so the Max case below is reached
			// only by a direct call.
			PPPMax =(int)Decimal.ToDouble((decimal)(int)posnControl.PositionSettings.RTCMPPPAgeMaxLimit);

			UpdatePPPControls(param);
		}

		/// <summary>
		/// Method in response to any PPP Age Parameter Adjustment.
		/// </summary>
		/// <param name="param">Param clicked may adjust </param>
		public void UpdatePPPControls(Parameter param)
		{
			// Same ordering as the standard set. For example, with PPPMax 60 and Error 20,
			// dragging Warning to 25 raises Error to 25.
			switch (param)
			{
				case Parameter.Warning:
					// Check logic is preserved
					if (PPPWarning < 1) PPPWarning = 1;
					if (PPPWarning > PPPError) PPPError = PPPWarning;
					if (PPPWarning > PPPMax) PPPMax = PPPWarning;
					break;
				case Parameter.Error:
					// Check logic is preserved
					if (PPPError < 1) PPPError = 1;
					if (PPPError > PPPMax) PPPMax = PPPError;
					if (PPPError < PPPWarning) PPPWarning = PPPError;
					break;
				case Parameter.Max:
					// Check logic is preserved
					if (PPPMax < 1) PPPMax = 1;
					if (PPPError > PPPMax) PPPError = PPPMax;
					if (PPPWarning > PPPMax) PPPWarning = PPPMax;
					break;
			}

			// Update the sliders
			SuspendLayout();
			// There is no PPP max control, so only two sliders and two labels are refreshed.
			pppWarningTrack.Value = PPPWarning;
			pppErrorTrack.Value = PPPError;
			pppWarningValue.Text = string.Format("{0:}", PPPWarning);
			pppErrorValue.Text = string.Format("{0:}", PPPError);
			ResumeLayout();
			Invalidate();
		}

		/// <summary>
		/// Method in response to Apply button being clicked.
		/// </summary>
		/// <param name="sender">The button requesting update.</param>
		/// <param name="args">Event arguments. Not used.</param>
		public void OnApply(object sender, System.EventArgs args)
		{
			this.Apply();
		}

		/// <summary>
		/// Method in response to Revert button being clicked.
		/// </summary>
		/// <param name="sender">The button requesting update.</param>
		/// <param name="args">Event arguments. Not used.</param>
		public void OnRevert(object sender, System.EventArgs args)
		{
			this.Revert();
		}

		/// <summary>
		/// Method in response to Default button being clicked.
		/// </summary>
		/// <param name="sender">The button requesting update.</param>
		/// <param name="args">Event arguments. Not used.</param>
		public void OnDefault(object sender, System.EventArgs args)
		{
			this.Default();
		}

		/// <summary>
		/// Updates the RTCM age thresholds from the available UI controls
		/// and applies them to the hardware equipment.
		/// </summary>
		public void Apply()
		{
			Thresholds input;
			// Both threshold objects are updated from the working values. Each Update's bool
			// result gates the logging, the GPS call and the settings write for its set, and one
			// save runs if either reports true.
			Thresholds thrshld = posnData.RTCMAgeThreshold;
			input = posnData.RTCMPPPAgeThreshold;
			bool updated;
			bool pppUpdated;

			updated = thrshld.Update(StdWarning, StdError, StdMax);
			pppUpdated = input.Update(PPPWarning, PPPError, PPPMax);

			//Handle the Standard Update Threshold values
			if (updated == true)
			{
				string eventDescription = "Standard Latency Thresholds: " + thrshld.ToString();
				EventLogger.TheEventLog.ReportEvent(eventDescription, EventType.AppSettings);

				// The GPS receives only the Error threshold, rounded. The settings take all three
				// values back from the threshold object after its Update.
				gpsControl.SetRTCMAgeLimit(IXMETRA.Number.ClosestInt(StdError));
				posnControl.PositionSettings.RTCMAgeWarningLimit = thrshld.Warning;
				posnControl.PositionSettings.RTCMAgeErrorLimit = thrshld.Error;
				// Writing RTCMAgeMaxLimit does not change the range of the sliders built in the
				// constructor. RTCMPPPAgeMaxLimit, written below, is read by the next PPP drag.
				posnControl.PositionSettings.RTCMAgeMaxLimit = thrshld.Max;
			}

			//Handle the PPP Update Threshold values
			if (pppUpdated == true)
			{
				string eventDescription = "Standard ppp Latency Thresholds: " + input.ToString();
				EventLogger.TheEventLog.ReportEvent(eventDescription, EventType.AppSettings);

				gpsControl.SetRTCMPPPAgeLimit(IXMETRA.Number.ClosestInt(PPPError));
				posnControl.PositionSettings.RTCMPPPAgeWarningLimit = input.Warning;
				posnControl.PositionSettings.RTCMPPPAgeErrorLimit = input.Error;
				posnControl.PositionSettings.RTCMPPPAgeMaxLimit = input.Max;
			}

			//Save to file and update controls
			if (updated || pppUpdated)
			{
				posnControl.SaveSettings();
				// UpdateControls passes None, so the working values are shown without further
				// clamping.
				this.UpdateControls();
			}
		}

		/// <summary>
		/// Changes current values to those held in the position data thresholds.
		/// </summary>
		public void Revert()
		{
			// The int casts truncate any fractional part the stored thresholds hold.
			StdWarning = (int)posnData.RTCMAgeThreshold.Warning;
			StdError = (int)posnData.RTCMAgeThreshold.Error;
			StdMax = (int)posnData.RTCMAgeThreshold.Max;

			PPPWarning = (int)posnData.RTCMPPPAgeThreshold.Warning;
			PPPError = (int)posnData.RTCMPPPAgeThreshold.Error;
			PPPMax = (int)posnData.RTCMPPPAgeThreshold.Max;

			this.UpdateControls();
		}

		/// <summary>
		/// Changes current values to those known by the GPS as defaults.
		/// </summary>
		public void Default()
		{
			// First update the input thresholds to their matching defaults
			StdMax = (int)posnControl.PositionSettings.DefaultRTCMAgeMaxLimit;
			// These are plain setters, so the assignment order does not matter and no ordering
			// check runs on the defaults.
			StdError = (int)posnControl.PositionSettings.DefaultRTCMAgeErrorLimit;
			StdWarning = (int)posnControl.PositionSettings.DefaultRTCMAgeWarningLimit;

			// Update the input values
			Thresholds thrshld = posnData.RTCMAgeThreshold;
			// The return value is ignored; the settings then read back whatever thrshld holds
			// after Update.
			thrshld.Update(StdWarning, StdError, StdMax);

			// Shove the values to the relevant posn settings
			posnControl.PositionSettings.RTCMAgeWarningLimit = thrshld.Warning;
			posnControl.PositionSettings.RTCMAgeErrorLimit = thrshld.Error;
			posnControl.PositionSettings.RTCMAgeMaxLimit = thrshld.Max;
			
			PPPMax = (int)posnControl.PositionSettings.DefaultRTCMPPPAgeMaxLimit;
			PPPError = (int)posnControl.PositionSettings.DefaultRTCMPPPAgeErrorLimit;
			PPPWarning = (int)posnControl.PositionSettings.DefaultRTCMPPPAgeWarningLimit;

			// Update the input values
			Thresholds pppthrshld = posnData.RTCMPPPAgeThreshold;
			pppthrshld.Update(PPPWarning, PPPError, PPPMax);

			// Shove the values to the relevant posn settings
			posnControl.PositionSettings.RTCMPPPAgeWarningLimit = pppthrshld.Warning;
			posnControl.PositionSettings.RTCMPPPAgeErrorLimit = pppthrshld.Error;
			posnControl.PositionSettings.RTCMPPPAgeMaxLimit = pppthrshld.Max;

			// Unlike Apply, this path always sends both error limits to the GPS, saves and logs.
			// It uses the working StdError and PPPError, which are the defaults, rather than
			// values read back from the thresholds.
			gpsControl.SetRTCMAgeLimit(IXMETRA.Number.ClosestInt(StdError));
			gpsControl.SetRTCMPPPAgeLimit(IXMETRA.Number.ClosestInt(PPPError));
			posnControl.SaveSettings();

			string eventDescription = "Latency Thresholds Restored to Defaults";
			EventLogger.TheEventLog.ReportEvent(eventDescription, EventType.AppSettings);

			// The refresh passes None, so the defaults appear on the sliders as loaded.
			this.UpdateControls();
		}

	}
}
