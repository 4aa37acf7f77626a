/*
 * A settings page for three semi-major error-ellipse thresholds (amber, red and hardware limit),
 * each edited with a slider holding ten times the real value. Building the page loads the live
 * thresholds through Revert, so the position controller must already have position data. Moving a
 * slider runs UpdateControls, which clamps the moved value against the other two and then
 * refreshes the sliders, text and bar. Apply and Default write the values back to the shared
 * Thresholds object and to the position settings, and log an event. Draw paints a red/yellow/green
 * scale beside the sliders with a blue diamond at the current semi-major value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using IXMETRA;
using IXMETRA.Forms;

using Lorlerix.API;
using Lorlerix.API.Logging;

namespace Lorlerix.Work
{
	public class SemiMajorEditPage : Page
	{
		/// <summary>
		/// Threshold values in tenths, so 25 means 2.5; the sliders, the bar and the text labels
		/// all read these fields.
		/// </summary>
		private int warning;
		private int error;
		private int max;
		/// <summary>
		/// Set on every Calculate call and used there to choose narrower sliders and button
		/// offsets.
		/// </summary>
		private bool smallScreen;
		/// <summary>
		/// When false, the hardware-limit slider is hidden and gets no Tag or Scroll handler, so
		/// the user cannot change Max here.
		/// </summary>
		private bool showConfig;
		private Slider warningTrack;
		private Slider errorTrack;
		private Slider maxTrack;
		private Label warningLabel;
		private Label errorLabel;
		private Label maxLabel;
		private Label warningValue;
		private Label errorValue;
		private Label maxValue;
		private Button apply;
		private Button revert;
		private Button dfault;
		private IPositionController posnControl;
		/// <summary>
		/// Tells UpdateControls which value the user moved; None refreshes the display without any
		/// clamping.
		/// </summary>
		public enum Parameter { None, Warning, Error, Max };
        
		public SemiMajorEditPage(int threadID, IPositionController posnController, IPageChanger changer, NavBar navBar, bool _showConfig): base(threadID, changer, navBar)
		{
			// Stays false if any step throws, so the finally block disposes the partly built page
			// before the exception propagates.
			bool noError=false;
			try
			{
				smallScreen=false;
				SuspendLayout();

				showConfig=_showConfig;
				posnControl=posnController;
				// Zero until Calculate has laid out the controls and worked out the real limit.
				SplitterLimit=0;

				// Warning track
				warningTrack=new Slider(0, 100);
				warningTrack.Orientation=Orientation.Horizontal;
				warningTrack.Tag=Parameter.Warning;
				warningTrack.SmallChange=1;
				warningTrack.UseSmallChangeOnClick=true;
				warningTrack.AdjustForLargeSize=true;
				warningTrack.Scroll+=new System.EventHandler(this.UpdateControls);
				warningTrack.DrawBackground+=new System.Windows.Forms.PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
				
				// Error track
				errorTrack=new Slider(0, 100);
				errorTrack.Orientation=Orientation.Horizontal;
				errorTrack.Tag=Parameter.Error;
				errorTrack.SmallChange=1;
				errorTrack.UseSmallChangeOnClick=true;
				errorTrack.AdjustForLargeSize=true;
				errorTrack.Scroll+=new System.EventHandler(this.UpdateControls);
				errorTrack.DrawBackground+=new System.Windows.Forms.PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
				
				// Max track
				maxTrack=new Slider(0, 100);
				if (showConfig)
				{
					maxTrack.Orientation=Orientation.Horizontal;
					maxTrack.Tag=Parameter.Max;
					maxTrack.SmallChange=1;
					maxTrack.UseSmallChangeOnClick=true;
					maxTrack.AdjustForLargeSize=true;
					maxTrack.Scroll+=new System.EventHandler(this.UpdateControls);
					maxTrack.DrawBackground+=new System.Windows.Forms.PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
				}
				else
				{
					maxTrack.Visible=false;
				}
				// Warning label
				warningLabel=new Label();
				warningValue=new Label();
				warningLabel.Text="Amber Alert:";
				warningLabel.AutoSize=true;
				warningValue.AutoSize=true;

				// Error label
				errorLabel=new Label();
				errorValue=new Label();
				errorLabel.Text="Red Alert:";
				errorLabel.AutoSize=true;
				errorValue.AutoSize=true;

				// Max label
				maxLabel=new Label();
				maxValue=new Label();
				maxLabel.Text="Hardware Limit:";
				maxLabel.AutoSize=true;
				maxValue.AutoSize=true;

				// Apply button
				apply=new Button();
				apply.Text="Apply";
				apply.AutoSize=true;
				apply.Click+=new System.EventHandler(this.OnApply);

				// Revert button
				revert=new Button();
				revert.Text="Revert";
				revert.AutoSize=true;
				revert.Click+=new System.EventHandler(this.OnRevert);

				// Default button
				dfault=new Button();
				dfault.Text="Default";
				dfault.AutoSize=true;
				dfault.Click+=new System.EventHandler(this.OnDefault);

				Controls.Add(warningTrack);
				Controls.Add(errorTrack);
				Controls.Add(maxTrack);
				Controls.Add(warningLabel);
				Controls.Add(warningValue);
				Controls.Add(errorLabel);
				Controls.Add(errorValue);
				Controls.Add(maxLabel);
				Controls.Add(maxValue);
				Controls.Add(apply);
				Controls.Add(revert);
				Controls.Add(dfault);
				ResumeLayout();
				// Revert dereferences posnControl.PositionData, so construction fails if no
				// position data exists yet.
				Revert();
				noError=true;
			}
			finally
			{
				if (!noError)
				{
					Dispose(true);
				}
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Layout depends on the width, so every resize asks for a full relayout and redraw.
			SetRedraw();
		}

		public override Size Calculate(Graphics g, Size available)
		{
			// If width less than 860 then small
			if (available.Width<860)
			{
				smallScreen=true;
			}
			else
			{
				smallScreen=false;
			}

			SuspendLayout();

			int leftEdge;
			int thisLine;
			int fontHeight;
			int valueWidth;
			int size;
			int offset;
			int bigOffset;
			Font font=Scaler.Standard.ButtonFont;

			// Every distance below scales with this one unit, so the page grows with the scaler's
			// value; for example, size 20 gives valueWidth 22.
			size=Scaler.Standard.TheValue;
			valueWidth=(int)(1.1*Scaler.Standard.TheValue);
			
			if (smallScreen)
			{
				bigOffset=size*3;
			}
			else
			{
				bigOffset=size*4;
			}

			fontHeight=font.Height;
			leftEdge=fontHeight;
			thisLine=TopLine+size;
			// The first label starts at leftEdge, and the others are right-aligned to the right
			// edge of the hardware-limit label so that every colon lines up. Rows are 2*size apart
			// from TopLine+size; with size 20 and TopLine 0 they fall at 20, 60 and 100.
			maxLabel.Location=new Point(leftEdge+maxLabel.Size.Width-maxLabel.Size.Width, thisLine);

			thisLine+=size*2;
			errorLabel.Location=new Point(leftEdge+maxLabel.Size.Width-errorLabel.Size.Width, thisLine);

			thisLine+=size*2;
			warningLabel.Location=new Point(leftEdge+maxLabel.Size.Width-warningLabel.Size.Width, thisLine);

			thisLine+=size*2;
			maxLabel.Font=font;
			errorLabel.Font=font;
			warningLabel.Font=font;
			maxLabel.ForeColor=LorlerixColours.TheColours.Foreground.TheColour;
			errorLabel.ForeColor=LorlerixColours.TheColours.Foreground.TheColour;
			warningLabel.ForeColor=LorlerixColours.TheColours.Foreground.TheColour;

			thisLine=TopLine+size;
			// The value labels all start at the right edge of the hardware-limit label, on the
			// same rows as their captions.
			maxValue.Location=new Point(leftEdge+maxLabel.Size.Width, thisLine);

			thisLine+=size*2;
			errorValue.Location=new Point(leftEdge+maxLabel.Size.Width, thisLine);

			thisLine+=size*2;
			warningValue.Location=new Point(leftEdge+maxLabel.Size.Width, thisLine);

			thisLine+=size*2;
			maxValue.Font=font;
			errorValue.Font=font;
			warningValue.Font=font;
			maxValue.ForeColor=LorlerixColours.TheColours.Foreground.TheColour;
			errorValue.ForeColor=LorlerixColours.TheColours.Foreground.TheColour;
			warningValue.ForeColor=LorlerixColours.TheColours.Foreground.TheColour;

			// Sliders start 2.25 units to the right of the value column, leaving room for the
			// value text.
			leftEdge+=(int)(maxLabel.Size.Width+2.25*size);
			thisLine=TopLine+size;

			if (smallScreen)
			{
				offset=(int)(6.0*size);
			}
			else
			{
				offset=(int)(8.5*size);
			}
			maxTrack.Location=new Point(leftEdge, thisLine);
			thisLine+=size*2;
			// Width comes from offset (6 or 8.5 units, depending on screen width) and height from
			// valueWidth; Draw positions the bar from these sizes.
			maxTrack.Size=new Size(offset, valueWidth);
			errorTrack.Location=new Point(leftEdge, thisLine);
			thisLine+=size*2;
			errorTrack.Size=new Size(offset, valueWidth);
			warningTrack.Location=new Point(leftEdge, thisLine);
			thisLine+=size*2;
			warningTrack.Size=new Size(offset, valueWidth);

			// The buttons sit on the row below the sliders, starting two bigOffsets left of the
			// slider column, and are spaced one font height apart.
			leftEdge-=bigOffset*2;
			leftEdge+=apply.Size.Width;
			apply.Location=new Point(leftEdge, thisLine);
			leftEdge+=apply.Size.Width+fontHeight;
			revert.Location=new Point(leftEdge, thisLine);
			leftEdge+=revert.Size.Width+fontHeight;
			dfault.Location=new Point(leftEdge, thisLine);

			apply.Font=font;
			revert.Font=font;
			dfault.Font=font;
			apply.ForeColor=LorlerixColours.TheColours.ButtonFore.TheColour;
			apply.BackColor=LorlerixColours.TheColours.ButtonBack.TheColour;
			revert.ForeColor=LorlerixColours.TheColours.ButtonFore.TheColour;
			revert.BackColor=LorlerixColours.TheColours.ButtonBack.TheColour;
			dfault.ForeColor=LorlerixColours.TheColours.ButtonFore.TheColour;
			dfault.BackColor=LorlerixColours.TheColours.ButtonBack.TheColour;

			// The page needs space down to the button row plus 1.5 slider heights; with size 20
			// that is 140+33=173.
			SplitterLimit=(int)(thisLine+1.5*valueWidth);
			ResumeLayout();
			// The page fills whatever size it is offered.
			return available;
		}

		public override void Draw(Graphics g)
		{
			int red;
			int yellow;
			int green;
			int leftEdge;
			int topEdge;
			int height;
			// The bar is 1.5 units wide and starts a quarter of half a unit to the right of the
			// slider column.
			int width=(int)(Scaler.Standard.TheValue*0.5);

			leftEdge=maxTrack.Location.X+warningTrack.Size.Width+(int)(0.25*width);
			topEdge=maxTrack.Location.Y;
			width=width*3;
			// The bar spans from the top of the max slider to the bottom of the warning slider.
			height=warningTrack.Location.Y+warningTrack.Size.Height-topEdge;
			// The bands are measured from the top in proportion to (Max - limit)/Max, so Max must
			// be non-zero here. Example: height 100, Max 50, Warning 20, Error 35 gives yellow 60
			// and red 30.
			yellow=(height*(Max-Warning))/Max;
			red=(height*(Max-Error))/Max;
			green=height;
			// The bands are painted in order over each other: green over the full height, then
			// yellow over the top part, then red over the topmost part. In the example, the top 30
			// pixels end up red, 30 to 60 yellow and the rest green.
			FillRectangle(g, Colour.Green, leftEdge, topEdge, width, green);
			FillRectangle(g, Colour.Yellow, leftEdge, topEdge, width, yellow);
			FillRectangle(g, Colour.Red, leftEdge, topEdge, width, red);

			IPositionInputData posnData;
			posnData=posnControl.PositionData;
			// Without position data, only the scale is drawn.
			if (posnData==null)
				return;

			IXMETRA.GNSS.UKOOAStatistics stats;
			// The diamond and its text appear only when the position carries UKOOA statistics.
			stats=Position.FindValue<UKOOAFeature, IXMETRA.GNSS.UKOOAStatistics>(UKOOAFeature.UKOOA_ID, posnData.Position);
			if (stats!=null)
			{
				double semi;
				double value;
				semi=stats.ErrorEllipse.SemiMajor;
				// Scaled to tenths to match the slider values, and capped at Max so the marker
				// never goes above the bar.
				value=semi*10.0;
				if (value>Max)
					value=Max;

				Font font;
				double y;
				double x;
				double diff;
				PointF[] pp;
				font=Scaler.Standard.ButtonFont;

				// Same proportion as the bands, in floating point; semi 2.5 gives value 25, and
				// with Max 50 and height 100 the marker lands at topEdge+49.
				y=topEdge+height*(Max-value)/Max-1;
				x=leftEdge+0.5*width;
				diff=0.5*font.Height;
				// A diamond centred on the bar, with half-diagonals of half a font height.
				pp=new PointF[4];
				pp[0]=new PointF((float)(x-diff), (float) y);
				pp[1]=new PointF((float)x, (float) (y-diff));
				pp[2]=new PointF((float)(x+diff), (float) y);
				pp[3]=new PointF((float)x, (float)(y+diff));
				g.FillPolygon(Brushes.Blue, pp);

				string text;
				SizeF valueSize;
				// Shows the uncapped semi-major value to one decimal, to the right of the bar and
				// vertically centred on the marker.
				text=String.Format("{0:0.0}", semi);
				valueSize=Utility.MeasureString(g, text, font);
				Utility.DrawString(g, text, font, LorlerixColours.TheColours.Foreground.Brush,
					leftEdge+width+1, y-0.5*valueSize.Height);
			}
		}

		public override void UpdateNavBar()
		{
			TheNavBar.AddItem(new NavBar.Item("Semi-Major Thresholds", this));
			// Reloads the live thresholds whenever the page takes the nav bar, so any unapplied
			// slider edits are dropped.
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
				warning=value;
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
				error=value;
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
				max=value;
			}
		}
		public void UpdateControls(object sender, System.EventArgs args)
		{
			Parameter type;

			// Each slider's Tag holds its Parameter, which tells the clamping step which value the
			// user moved.
			type=(Parameter)((TrackBar) sender).Tag;

			// All three values are read again, not just the one that moved, before clamping.
			Warning=(int)System.Convert.ToDouble(warningTrack.Value);
			Error=(int)System.Convert.ToDouble(errorTrack.Value);
			Max=(int)System.Convert.ToDouble(maxTrack.Value);

			UpdateControls(type);
		}

		public void UpdateControls()
		{
			UpdateControls(Parameter.None);
		}

		public void UpdateControls(Parameter type)
		{
			// The moved value is kept at 1 or more and the others are pushed so that Warning <=
			// Error <= Max around it. For example, raising Warning to 40 while Error is 30 and Max
			// is 35 lifts both to 40.
			switch (type)
			{
				case Parameter.Warning:
					if (Warning<1)
						Warning=1;
					if (Warning>Error)
						Error=Warning;
					if (Warning>Max)
						Max=Warning;
					break;

				case Parameter.Error:
					if (Error<1)
						Error=1;
					if (Error>Max)
						Max=Error;
					if (Error<Warning)
						Warning=Error;
					break;

				case Parameter.Max:
					if (Max<1)
						Max=1;
					if (Error>Max)
						Error=Max;
					if (Warning>Max)
						Warning=Max;
					break;
			}

			SuspendLayout();
			// Clamped values are written back so that the sliders show them.
			warningTrack.Value=Warning;
			errorTrack.Value=Error;
			maxTrack.Value=Max;
			// Displayed in real units; 25 shows as 2.5.
			warningValue.Text=String.Format("{0:}", 0.1*Warning);
			errorValue.Text=String.Format("{0:}", 0.1*Error);
			maxValue.Text=String.Format("{0:}", 0.1*Max);
			ResumeLayout();
			// Repaints the bar and marker for the new thresholds.
			Invalidate();
		}

		public void OnApply(object sender, System.EventArgs args)
		{
			Apply();
		}

		public void OnRevert(object sender, System.EventArgs args)
		{
			Revert();
		}

		public void OnDefault(object sender, System.EventArgs args)
		{
			Default();
		}

		public void Apply()
		{
			Thresholds thr;
			thr=posnControl.PositionData.SemiMajorThreshold;
			// Tenths become real values here, so 25 is sent as 2.5.
			thr.Update(0.1*Warning, 0.1*Error, 0.1*Max);
			EventLogger.TheEventLog.ReportEvent(String.Concat("Semi-Major Thresholds: ", thr.ToString()), EventType.New);
			// Settings take what the Thresholds object holds after Update, not the page's own
			// fields.
			posnControl.PositionSettings.SemiMajorWarningLimit=thr.Warning;
			posnControl.PositionSettings.SemiMajorErrorLimit=thr.Error;
			posnControl.PositionSettings.SemiMajorMaxLimit=thr.Max;
			UpdateControls();
		}
		public void Revert()
		{
			IPositionInputData posnData;
			posnData=posnControl.PositionData;
			// The cast truncates, so a stored 2.57 loads as 25 and shows as 2.5.
			Warning=(int)(10.0*posnData.SemiMajorThreshold.Warning);
			Error=(int)(10.0*posnData.SemiMajorThreshold.Error);
			Max=(int)(10.0*posnData.SemiMajorThreshold.Max);
			UpdateControls();
		}
		public void Default()
		{
			// Defaults go straight into the fields with no clamping; the final UpdateControls()
			// only refreshes the display.
			Max=(int)(10.0*posnControl.PositionSettings.DefaultSemiMajorMaxLimit);
			Error=(int)(10.0*posnControl.PositionSettings.DefaultSemiMajorErrorLimit);
			Warning=(int)(10.0*posnControl.PositionSettings.DefaultSemiMajorWarningLimit);
			Thresholds thr;
			thr=posnControl.PositionData.SemiMajorThreshold;
			// The Thresholds update, settings copy and event log run at once, with no Apply
			// needed.
			thr.Update(0.1*Warning, 0.1*Error, 0.1*Max);
			string text;
			text="Semi-Major Thresholds Restored to Defaults";
			EventLogger.TheEventLog.ReportEvent(text, EventType.New);
			posnControl.PositionSettings.SemiMajorWarningLimit=thr.Warning;
			posnControl.PositionSettings.SemiMajorErrorLimit=thr.Error;
			posnControl.PositionSettings.SemiMajorMaxLimit=thr.Max;
			UpdateControls();
		}
	}
}
