/*
 * Lets the user view and edit the amber, red and hardware-limit thresholds for either HDOP or
 * PDOP, chosen at construction. Values are held as integers in tenths of a DOP unit. Revert and
 * Default load them from the position data or settings, and the sliders change them.
 * UpdateControls pushes the other limits so the one just moved stays in order, then refreshes the
 * sliders and text. Apply writes the values back scaled by 0.1 and saves the settings. Calculate
 * lays out labels, sliders and buttons, and Draw paints a coloured threshold bar with a marker for
 * the current DOP reading.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using IXMETRA;
using IXMETRA.Forms;
using IXMETRA.GNSS;

using Lorlerix.API;
using Lorlerix.API.Logging;
using static Lorlerix.API.LorlerixColours;

namespace Lorlerix.Work
{
	/// <summary>
	/// Page for editing the DOP alert thresholds
	/// </summary>
	public class DOPEditPage : Page
	{
		/// <summary>
		/// Selects which DOP figure the page edits, shows and saves; every switch on this type
		/// branches on these two members.
		/// </summary>
		public enum DOPType : int { PDOP = 1, HDOP = 0 }
		/// <summary>
		/// Stored in each slider's Tag so the shared Scroll handler knows which limit moved; None
		/// skips all clamping.
		/// </summary>
		public enum Parameter : int { None = 0, Warning = 1, Error = 2, Max = 3 }

		/// <summary>
		/// Thresholds in tenths of a DOP unit, matching the slider range 0 to 200 (0.0 to 20.0), so
		/// 25 means 2.5.
		/// </summary>
		int warning, error, max;			// Parameter values
		/// <summary>
		/// Set by Calculate when the available width is under 860, giving narrower sliders and
		/// button gaps.
		/// </summary>
		bool smallScreen;
		/// <summary>
		/// When true the hardware-limit slider is wired up and shown, and Apply also sends the max
		/// limit to the GPS controller.
		/// </summary>
		private bool showConfig;

		private Slider warningTrack, errorTrack, maxTrack;					// Adjustment TrackBars
		private System.Windows.Forms.Label warningLabel, errorLabel, maxLabel, warningValue, errorValue, maxValue;
		private System.Windows.Forms.Button apply, revert, dfault;

		private IGPSController gpsControl;
		private Lorlerix.API.IPositionController posnControl;
		private Lorlerix.API.IPositionInputData posnData;
		DOPType dopType;

		public DOPEditPage(int threadID, IGPSController controller, Lorlerix.API.IPositionController posnController,
							IPageChanger changer, NavBar navBar, DOPType dopType, bool _showConfig)
                :base(threadID, changer, navBar)
		{
			// Initialise class variables
			smallScreen = false;
			// Only set once construction completes, so the finally block disposes the page if any
			// step throws, Revert included.
			bool created = false;
			try
			{
				SuspendLayout();

				showConfig = _showConfig;
				this.dopType = dopType;
				gpsControl = controller;
				posnControl = posnController;
				// Captured once; Apply, Revert and Default read thresholds through it, while Draw
				// returns early if it is null.
				posnData = posnControl.PositionData;
				// Stays 0 until Calculate places the buttons and sets it below them.
				SplitterLimit = 0;						// No splitter
				// Create TrackBar for warning  limit
				warningTrack = new Slider(0, 200);
				warningTrack.Orientation = Orientation.Horizontal;
				warningTrack.Tag = Parameter.Warning;
				warningTrack.SmallChange = 1;
				warningTrack.UseSmallChangeOnClick = true;
				warningTrack.AdjustForLargeSize = true;
				warningTrack.Scroll += new EventHandler(this.UpdateControls);
				warningTrack.DrawBackground += LorlerixColours.TheColours.PaintBackground;

				// Create TrackBar for error limit				
				errorTrack = new Slider(0, 200);
				errorTrack.Orientation = Orientation.Horizontal;
				errorTrack.Tag = Parameter.Error;
				errorTrack.SmallChange = 1;
				errorTrack.UseSmallChangeOnClick = true;
				errorTrack.AdjustForLargeSize = true;
				errorTrack.Scroll += new EventHandler(this.UpdateControls);
				errorTrack.DrawBackground += LorlerixColours.TheColours.PaintBackground;

				// Create TrackBar for max limit
				maxTrack = new Slider(0, 200);
				// The max slider is always created because Calculate, Draw and UpdateControls use
				// it, but it is only configured and added when showConfig is true.
				if (showConfig)
				{
					maxTrack.Orientation = Orientation.Horizontal;
					maxTrack.Tag = Parameter.Max;
					maxTrack.SmallChange = 1;
					maxTrack.UseSmallChangeOnClick = true;
					maxTrack.AdjustForLargeSize = true;
					maxTrack.Scroll += new EventHandler(this.UpdateControls);
					maxTrack.DrawBackground += LorlerixColours.TheColours.PaintBackground;
				}
				// Text display for warning limit
				warningLabel = new Label();
				warningValue = new Label();
				warningLabel.Text = "Amber Alert:";
				warningLabel.AutoSize = true;
				warningValue.AutoSize = true;
				// Text display for error limit
				errorLabel = new Label();
				errorValue = new Label();
				errorLabel.Text = "Red Alert:";
				errorLabel.AutoSize = true;
				errorValue.AutoSize = true;
				// Text display for max limit
				maxLabel = new Label();
				maxValue = new Label();
				maxLabel.Text = "Hardware Limit:";
				maxLabel.AutoSize = true;
				maxValue.AutoSize = true;

				// Apply button
				apply = new System.Windows.Forms.Button();
				apply.Text = "Apply";
				apply.AutoSize = true;
				apply.Click += new EventHandler(this.OnApply);
				// Revert button
				revert = new System.Windows.Forms.Button();
				revert.Text = "Revert";
				revert.AutoSize = true;
				revert.Click += new EventHandler(this.OnRevert);
				// Default button
				dfault = new System.Windows.Forms.Button();
				dfault.Text = "Default";
				dfault.AutoSize = true;
				dfault.Click += new EventHandler(this.OnDefault);	
	
				// Add controls
				this.Controls.Add(warningTrack);
				this.Controls.Add(errorTrack);
				if (showConfig)
				{
					this.Controls.Add(maxTrack);
				}
				this.Controls.Add(warningLabel);
				this.Controls.Add(warningValue);
				this.Controls.Add(errorLabel);
				this.Controls.Add(errorValue);
				// The hardware-limit label and value text are added whether or not the max slider
				// is shown.
				this.Controls.Add(maxLabel);
				this.Controls.Add(maxValue);
				this.Controls.Add(apply);
				this.Controls.Add(revert);
				this.Controls.Add(dfault);

				// All ready to go
				ResumeLayout();

				// Registers OnRefreshDisplay as a repeating timer handler with an interval
				// argument of 2000.
				IXMETRA.Timer.Current.AddRepeat(2000, new EventHandler(this.OnRefreshDisplay));

				// Loads the stored thresholds into the fields and controls before the page is
				// used.
				Revert();
				created = true;
			}
			finally
			{
				if (!created)			// Failed to create
				{
					this.Dispose(true);			// Ensure cleanup of anything created
				}
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			SetRedraw();
		}

		public override Size Calculate(Graphics g, Size available)
		{
			if(available.Width < 860)
			{
				smallScreen = true;
			}
			else
			{
				smallScreen = false;
			}
			this.SuspendLayout();
			Font theFont = Scaler.Standard.ButtonFont;
			int vd = Scaler.Standard.TheValue;
			int d = (int) (vd * 1.1);
			int buttonGap;
			if(smallScreen)
			{
				buttonGap = vd * 3;
			}
			else
			{
				buttonGap = vd * 4;
			}
			int step = vd * 2;
			int detailWidth, leftEdge, topEdge;
			Size s;

			Size	ms;
			int labelWidth;
			int stepHeight = theFont.Height;

			topEdge = TopLine + vd;

			// Find the largest of the labels
			ms = maxLabel.Size;
			// The column width comes from the hardware-limit label alone, and every label is
			// right-aligned to that edge.
			labelWidth = ms.Width;

			ms = maxLabel.Size;						// Align on right side
			// X is stepHeight + labelWidth − own width, so with labelWidth 120 a 70-wide label
			// starts 50 pixels further right and all labels end at the same x.
			maxLabel.Location = new Point(stepHeight + labelWidth - ms.Width, topEdge);
			topEdge += step;
			ms = errorLabel.Size;
			errorLabel.Location = new Point(stepHeight + labelWidth - ms.Width, topEdge);
			topEdge += step;
			ms = warningLabel.Size;
			warningLabel.Location = new Point(stepHeight + labelWidth - ms.Width, topEdge);
			topEdge += step;
			maxLabel.Font = theFont;
			errorLabel.Font = theFont;
			warningLabel.Font = theFont;
			maxLabel.ForeColor = LorlerixColours.TheColours.Foreground.TheColour;
			errorLabel.ForeColor = LorlerixColours.TheColours.Foreground.TheColour;
			warningLabel.ForeColor = LorlerixColours.TheColours.Foreground.TheColour;

			// Value texts restart at the top row and sit just right of the labels' shared right
			// edge.
			topEdge = TopLine + vd;
			maxValue.Location = new Point(stepHeight + labelWidth, topEdge);
			topEdge += step;
			errorValue.Location = new Point(stepHeight + labelWidth, topEdge);
			topEdge += step;
			warningValue.Location = new Point(stepHeight + labelWidth, topEdge);
			topEdge += step;
			maxValue.Font = theFont;
			errorValue.Font = theFont;
			warningValue.Font = theFont;
			maxValue.ForeColor = LorlerixColours.TheColours.Foreground.TheColour;
			errorValue.ForeColor = LorlerixColours.TheColours.Foreground.TheColour;
			warningValue.ForeColor = LorlerixColours.TheColours.Foreground.TheColour;

			// Track bars
			leftEdge = (int) ((double) (stepHeight + labelWidth + step + 0.25 * vd));
			topEdge = TopLine + vd;
			if(smallScreen)
			{
				detailWidth = (int) (6.0 * (double) vd);
			}
			else
			{
				detailWidth = (int) (8.5 * (double) vd);
			}
			// Rows run max, error, warning from top to bottom, each a step of 2 × vd below the
			// last, matching the label rows.
			maxTrack.Location = new Point(leftEdge, topEdge);
			topEdge += step;
			maxTrack.Size = new Size(detailWidth, d);
			errorTrack.Location = new Point(leftEdge, topEdge);
			topEdge += step;
			errorTrack.Size = new Size(detailWidth, d);
			warningTrack.Location = new Point(leftEdge, topEdge);
			topEdge += step;
			warningTrack.Size = new Size(detailWidth, d);

			// Buttons
			leftEdge = leftEdge - 2 * buttonGap;			// Set to centre
			leftEdge += apply.Size.Width;						// Set to right hand edge
			Point edgePoint;
			edgePoint = new Point(leftEdge, topEdge);
			apply.Location = edgePoint;
			leftEdge += (apply.Size.Width + theFont.Height);
			edgePoint = new Point(leftEdge, topEdge);
			revert.Location = edgePoint;
			leftEdge += (revert.Size.Width + theFont.Height);
			edgePoint = new Point(leftEdge, topEdge);
			dfault.Location = edgePoint;
			apply.Font = theFont;
			revert.Font = theFont;
			dfault.Font = theFont;
			apply.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour;
			apply.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
			revert.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour;
			revert.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
			dfault.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour;
			dfault.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
			// Marks the content's bottom as 1.5 slider heights below the button row.
			SplitterLimit = (int) (topEdge + 1.5 * d);
			
			this.ResumeLayout();
			// The page takes the whole available size; only the control positions change.
			s = available;
			return s;
		}

		public override void Draw(Graphics g)
		{ // Draw threshold bar
			// The bar sits just right of the sliders and spans from the top of the max slider to
			// the bottom of the warning slider.
			int gap = Scaler.Standard.TheValue /2;
			int barLeft = maxTrack.Location.X +warningTrack.Size.Width +(int)(0.75 * (double)gap);
			int barTop = maxTrack.Location.Y;
			int barWidth = (int)(3.0*(double)gap);
			int barHeight = warningTrack.Location.Y +warningTrack.Size.Height -barTop;
			// Pixel heights from the top of the bar, scaled by each threshold's share of Max. E.g.
			// barHeight 120, Max 100, Warning 40 gives 72 and Error 60 gives 48.
			int warningUpper = barHeight * (Max - Warning) / Max;
			int errorUpper = barHeight * (Max - Error) / Max;
			// Painted in layers: green fills the whole bar, yellow covers the top down to the
			// warning level and red covers the top down to the error level. High DOP therefore
			// shows red at the top and low DOP green at the bottom.
			FillRectangle(g, IXMETRA.Colour.Green, barLeft, barTop, barWidth, barHeight);
			FillRectangle(g, IXMETRA.Colour.Yellow, barLeft, barTop, barWidth, warningUpper);
			FillRectangle(g, IXMETRA.Colour.Red, barLeft, barTop, barWidth, errorUpper);

			// With no position data only the threshold bar is drawn.
			if (posnData == null) return;

			DOP pdop = Position.FindValue<Lorlerix.API.DOPFeature, DOP>(Lorlerix.API.DOPFeature.DOP_ID, posnData.Position);
			if ((pdop != null) && pdop.IsValid)
			{
				// draw bars
				double pdopValue = 0.0;
				switch (dopType)
				{
					case DOPType.HDOP:
						// Scaled by 10 so the reading matches the tenths used by the thresholds.
						pdopValue = pdop.HDOP * 10.0;
						break;
					case DOPType.PDOP:
						pdopValue = pdop.PDOP * 10.0;
						break;
				}
				// Clamped so a reading above Max puts the marker at the top of the bar.
				if (pdopValue > Max) pdopValue = Max;
				Font valueFont = Scaler.Standard.ButtonFont;
				// Higher DOP sits higher on the bar. E.g. DOP 2.5 gives 25, so with barHeight 120
				// and Max 100, yValue is barTop + 120 × 75 / 100 − 1 = barTop + 89.
				double yValue = barTop + ((barHeight * (Max - pdopValue)) / Max) - 1;
				double midX = barLeft +0.5*barWidth;
				double arrowSize = 0.5*(double) valueFont.Height;
				// A diamond centred on the bar at the reading's height, with half-width and
				// half-height of half the font height.
				PointF[] bounds = new PointF[4];
				bounds[0] = new PointF((float)(midX - arrowSize), (float)yValue);
				bounds[1] = new PointF((float)midX, (float)(yValue-arrowSize));
				bounds[2] = new PointF((float)(midX+arrowSize), (float)yValue);
				bounds[3] = new PointF((float)midX, (float)(yValue+arrowSize));
				g.FillPolygon(Brushes.Blue, bounds);
				string valueText = string.Empty;
				switch (dopType)
				{
					case DOPType.HDOP:
						valueText = string.Format("{0:0.0}", pdop.HDOP);
						break;
					case DOPType.PDOP:
						valueText = string.Format("{0:0.0}", pdop.PDOP);
						break;
				}
				
				SizeF metrics = Utility.MeasureString(g, valueText, valueFont);
				// The unscaled reading is printed just right of the bar, vertically centred on the
				// marker.
				Utility.DrawString(g, valueText, valueFont, LorlerixColours.TheColours.Foreground.Brush, (double)(barLeft + barWidth + 1), (double)(yValue - (0.5*metrics.Height)));
			}
		}

		public override void UpdateNavBar()
		{
			switch (dopType)
			{
					case DOPType.HDOP:
						TheNavBar.AddItem(new NavBar.Item("HDOP Thresholds", this));
						break;
					case DOPType.PDOP:
						TheNavBar.AddItem(new NavBar.Item("PDOP Thresholds", this));
						break;
			}
			
			// Reloads the stored thresholds whenever the nav bar is updated, so slider edits that
			// were not applied are discarded.
			Revert();
		}

		public int Warning
		{
			get
			{
				return warning;
			}
			set
			{
				warning = value;
			}
		}
		public int Error
		{
			get
			{
				return error;
			}
			set
			{
				error = value;
			}
		}
		public int Max
		{
			get
			{
				return max;
			}
			set
			{
				max = value;
			}
		}

		public void UpdateControls(object sender, EventArgs args)
		{
			Parameter lastChanged = (Parameter)((TrackBar)sender).Tag;

			Warning = (int) Decimal.ToDouble(warningTrack.Value);
			Error = (int)Decimal.ToDouble(errorTrack.Value);
			Max = (int)Decimal.ToDouble(maxTrack.Value);
			UpdateControls(lastChanged);
		}

		public void UpdateControls()
		{
			UpdateControls(Parameter.None);
		}

		/// <summary>
		/// Clamps for the named parameter, then pushes the fields into the sliders and text and
		/// triggers a redraw. None leaves the values unchanged.
		/// </summary>
		public void UpdateControls(Parameter param)
		{
			// Make sure new value is sensible			
			switch (param)
			{
				case Parameter.Warning:
					// Warning is kept at 1 or above and drags Error and Max up with it. E.g.
					// Warning 80 with Error 60 and Max 100 raises Error to 80.
					if (Warning < 1)
					{
						Warning = 1;
					}
					if (Warning > Error)
					{
						Error = Warning;
					}

					if (Warning > Max)
					{
						Max = Warning;
					}
					break;

				case Parameter.Error:
					// Error is kept at 1 or above; it raises Max if it goes past it and lowers
					// Warning if it drops below it.
					if (Error < 1)
					{
						Error = 1;
					}
					if (Error > Max)
					{
						Max = Error;
					}
					if (Error < Warning)
					{
						Warning = Error;
					}
					break;
				case Parameter.Max:
					// Max is kept at 1 or above and pulls Error and Warning down to it. E.g. Max
					// lowered to 50 with Error 60 and Warning 40 sets Error to 50.
					if (Max < 1)
					{
						Max = 1;
					}
					if (Error > Max)
					{
						Error = Max;
					}
					if (Warning > Max)
					{
						Warning = Max;
					}
					break;
			}
			this.SuspendLayout();

			// Set display
			warningTrack.Value = Warning;
			errorTrack.Value = Error;
			maxTrack.Value = Max;

			// Shown in DOP units, so 25 is displayed as "2.5".
			warningValue.Text = string.Format("{0:0.0}", 0.1 * Warning);
			errorValue.Text = string.Format("{0:0.0}", 0.1 * Error);
			maxValue.Text = string.Format("{0:0.0}", 0.1 * Max);

			this.ResumeLayout();
			// Forces Draw to repaint the threshold bar with the new levels.
			Invalidate();
		}

		public void OnApply(object sender, EventArgs args)
		{
			Apply();
		}

		public void OnRevert(object sender, EventArgs args)
		{
			Revert();
		}

		public void OnDefault(object sender, EventArgs args)
		{
			Default();
		}

		/// <summary>
		/// Converts the tenths to DOP units, updates the matching Thresholds object and logs it. It
		/// then copies that object's values into the position settings and saves them.
		/// </summary>
		public void Apply()
		{
			string message;
			// Both threshold objects are fetched, but only the one for dopType is updated and
			// copied.
			Thresholds thesHdop = posnData.HDOPThreshold;
			Thresholds thesPdop = posnData.PDOPThreshold;
			switch (dopType)
			{
				case DOPType.HDOP:
					thesHdop.Update(0.1 * Warning, 0.1 * Error, 0.1 * Max);
					message = string.Format("HDOP Thresholds: {0}", thesHdop.ToString());
					break;
				case DOPType.PDOP:
					thesPdop.Update(0.1 * Warning, 0.1 * Error, 0.1 * Max);
					message = string.Format("PDOP Thresholds: {0}", thesPdop.ToString());
					break;
				default:
					message = string.Empty;
					break;
			}
			
			EventLogger.TheEventLog.ReportEvent(message, EventType.Info);
			switch (dopType)
			{
				case DOPType.HDOP:
					// The hardware limit is sent to the receiver as the closest whole number, so
					// Max 73 (7.3) gives 7.
					if(showConfig) gpsControl.SetHDOPLimit(Number.ClosestInt(0.1 * Max));
					// Settings take their values from the Thresholds object after Update, not from
					// the page fields directly.
					posnControl.PositionSettings.HDOPWarningLimit = thesHdop.Warning;
					posnControl.PositionSettings.HDOPErrorLimit = thesHdop.Error;
					posnControl.PositionSettings.HDOPMaxLimit = thesHdop.Max;
					break;
				case DOPType.PDOP:
					if (showConfig) gpsControl.SetPDOPLimit(Number.ClosestInt(0.1 * Max));
					posnControl.PositionSettings.PDOPWarningLimit = thesPdop.Warning;
					posnControl.PositionSettings.PDOPErrorLimit = thesPdop.Error;
					posnControl.PositionSettings.PDOPMaxLimit = thesPdop.Max;
					break;
			}

			posnControl.SaveSettings();
			// Refreshes the controls without clamping so they show the applied values.
			UpdateControls();
		}

		/// <summary>
		/// Replaces the page values with the current thresholds multiplied by 10. The int cast
		/// truncates, so 2.5 becomes 25 and any finer fraction is dropped.
		/// </summary>
		public void Revert()
		{
			switch (dopType)
			{
				case DOPType.HDOP:
					Warning = (int)(10.0 * posnData.HDOPThreshold.Warning);
					Error = (int)(10.0 * posnData.HDOPThreshold.Error);
					Max = (int)(10.0 * posnData.HDOPThreshold.Max);
					break;
				case DOPType.PDOP:
					Warning = (int)(10.0 * posnData.PDOPThreshold.Warning);
					Error = (int)(10.0 * posnData.PDOPThreshold.Error);
					Max = (int)(10.0 * posnData.PDOPThreshold.Max);
					break;
			}
			UpdateControls();
		}

		/// <summary>
		/// Loads the settings defaults into the page, applies them to the matching Thresholds
		/// object, logs the restore and saves them as the current limits. Unlike Apply, it does not
		/// send a limit to the GPS controller.
		/// </summary>
		public void Default()
		{
			Thresholds thes =null;
			string message;
			switch (dopType)
			{
				case DOPType.HDOP:
					// Defaults go straight into the fields with no clamping between warning, error
					// and max.
					Max = (int)(10.0 * posnControl.PositionSettings.DefaultHDOPMaxLimit);
					Error = (int)(10.0 * posnControl.PositionSettings.DefaultHDOPErrorLimit);
					Warning = (int)(10.0 * posnControl.PositionSettings.DefaultHDOPWarningLimit);
					thes = posnData.HDOPThreshold;
					break;
				case DOPType.PDOP:
					Max = (int)(10.0 * posnControl.PositionSettings.DefaultPDOPMaxLimit);
					Error = (int)(10.0 * posnControl.PositionSettings.DefaultPDOPErrorLimit);
					Warning = (int)(10.0 * posnControl.PositionSettings.DefaultPDOPWarningLimit);
					thes = posnData.PDOPThreshold;
					break;
			}

			// thes remains null only for a dopType outside the two members, and then nothing is
			// logged or saved.
			if (thes == null) return;

			thes.Update(0.1 * Warning, 0.1 * Error, 0.1 * Max);

			// The enum name is formatted in, giving for example "HDOP Thresholds Restored to
			// Defaults".
			message = string.Format("{0} Thresholds Restored to Defaults", dopType);
			EventLogger.TheEventLog.ReportEvent(message, EventType.Info);
			
			switch (dopType)
			{
				case DOPType.HDOP:
					posnControl.PositionSettings.HDOPWarningLimit = thes.Warning;
					posnControl.PositionSettings.HDOPErrorLimit = thes.Error;
					posnControl.PositionSettings.HDOPMaxLimit = thes.Max;
					break;
				case DOPType.PDOP:
					posnControl.PositionSettings.PDOPWarningLimit = thes.Warning;
					posnControl.PositionSettings.PDOPErrorLimit = thes.Error;
					posnControl.PositionSettings.PDOPMaxLimit = thes.Max;
					break;
			}

			posnControl.SaveSettings();
			// Refreshes the sliders and text to the restored defaults and redraws the bar.
			UpdateControls();
		}

	}
}
