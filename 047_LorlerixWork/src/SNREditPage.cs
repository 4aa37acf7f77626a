 /*
  * Edits the amber (warning) and red (error) L1 signal-to-noise thresholds on a page, and draws a
  * coloured scale beside the sliders with a marker for each satellite's current SNR. Warning,
  * Error and Max are held in tenths of the threshold unit, so they match the integer slider
  * positions, and are multiplied by 0.1 whenever they are shown or stored. Revert and Default load
  * these fields, slider scrolling feeds UpdateControls, which clamps them and refreshes the
  * labels, and Apply or Default write them to posnData.SNRThreshold and the position settings.
  * OnPaint runs Calculate for layout only when NeedsCalculation is set, then calls Draw on every
  * paint.
  */
 using System;
 using System.Drawing;
 using System.Threading;
 using System.Windows.Forms;
 using Microsoft.Win32;
 
 using IXMETRA;
 using IXMETRA.Forms;
 using IXMETRA.GNSS;

 using Lorlerix.API;
 using Lorlerix.API.Logging;

 namespace Lorlerix.Work
 {
  public class SNREditPage : Page
  { 
   public enum Parameter
    { None    = 0, 
      Warning = 1,
      Error   = 2,
      Max     = 3,
	} // Parameter.
	/// <summary>
	/// Held in tenths, so 250 here is a threshold of 25.0. The same applies to Error and Max.
	/// </summary>
	public double Warning { get { double temp = warning; return temp; } set { warning = value; } } double warning;
	public double Error   { get { double temp = error; return temp; } set { error = value; } } double error;
	public double Max     { get { double temp = max; return temp; } set { max = value; } } double max;
	/// <summary>
	/// Set by Calculate when the available width is under 860. It narrows the sliders and the
	/// button offset.
	/// </summary>
	bool      smallScreen;
	/// <summary>
	/// When true, Apply and Default also call SaveSettings, so the settings are stored as well as
	/// put into effect.
	/// </summary>
	bool      showConfig;

	IXMETRA.Forms.Slider warningTrack, errorTrack, maxTrack;
	Label             warningLabel, errorLabel, maxLabel;
	Label             warningValue, errorValue, maxValue;

	Button apply;
	Button revert;
	Button dfault;

	IGPSController          gpsControl;
	IPositionController     posnControl;
	IPositionInputData      posnData;

	public SNREditPage(int threadID, IGPSController controller, IPositionController posnController, IPageChanger changer, NavBar navBar, bool _showConfig) 
	: base(threadID, changer, navBar)
	{
	 // Stays false if any step below throws, so the finally block disposes the half-built page.
	 bool ready=false;
	 try
	 {
	  smallScreen = false;
      SuspendLayout();
	  showConfig  = _showConfig;

	  gpsControl    = controller;
	  posnControl   = posnController;
	  posnData      = posnControl.PositionData;
	  posnControl.PositionDataChanged += new IPositionInputDataHandler(OnPositionInputData);

	  SplitterLimit = 0;
	 
	  // The range is 10 times the default maximum limit, so one slider step is 0.1 of a threshold
	  // unit.
	  warningTrack  = new IXMETRA.Forms.Slider(0, (int)(10.0*posnControl.PositionSettings.DefaultSNRMaxLimit));
	  warningTrack.Orientation = Orientation.Horizontal;
	  // The Tag tells UpdateControls(object, EventArgs) which parameter the user moved.
	  warningTrack.Tag = SNREditPage.Parameter.Warning;
	  warningTrack.SmallChange = 1;
	  warningTrack.UseSmallChangeOnClick = true;
	  warningTrack.AdjustForLargeSize = true;
      warningTrack.Scroll += new EventHandler(UpdateControls);
      warningTrack.DrawBackground += new PaintEventHandler(LorlerixColours.TheColours.PaintBackground);

	  errorTrack    = new IXMETRA.Forms.Slider(0, (int)(10.0*posnControl.PositionSettings.DefaultSNRMaxLimit));
 	  errorTrack.Orientation = Orientation.Horizontal;
	  errorTrack.Tag = SNREditPage.Parameter.Error;
	  errorTrack.SmallChange = 1;
	  errorTrack.UseSmallChangeOnClick = true;
	  errorTrack.AdjustForLargeSize = true;
      errorTrack.Scroll += new EventHandler(UpdateControls);
      errorTrack.DrawBackground += new PaintEventHandler(LorlerixColours.TheColours.PaintBackground);
	  
 	  warningLabel = new Label();
	  warningValue = new Label();
	  warningLabel.Text = "Amber Alert:";
	  warningLabel.AutoSize = true;
	  warningValue.AutoSize = true;
	  errorLabel = new Label();
	  errorValue = new Label();
	  errorLabel.Text = "Red Alert:";
	  errorLabel.AutoSize = true;
	  errorValue.AutoSize = true;
	  maxLabel = new Label();
	  maxValue = new Label();
	  maxLabel.Text = "Maximum:";
	  maxLabel.AutoSize = true;
	  maxValue.AutoSize = true;

	  apply         = new System.Windows.Forms.Button();
	  apply.Text    = "Apply";
	  apply.AutoSize= true;
	  apply.Click  += new EventHandler(OnApply);
	  revert        = new System.Windows.Forms.Button();
	  revert.Text   = "Revert";
	  revert.AutoSize=true;
	  revert.Click += new EventHandler(OnRevert);
	  dfault        = new System.Windows.Forms.Button();
	  dfault.Text   = "Default";
	  dfault.AutoSize=true;
	  dfault.Click+= new EventHandler(OnDefault);


      Controls.Add(warningTrack);
      Controls.Add(errorTrack);
	  Controls.Add(warningLabel);
	  Controls.Add(warningValue);
	  Controls.Add(errorLabel);
      Controls.Add(errorValue);
	  Controls.Add(apply);
	  Controls.Add(revert);
	  Controls.Add(dfault);
      ResumeLayout();
	  // Calls OnRefreshDisplay repeatedly at a 2000 interval for the life of the timer entry.
	  IXMETRA.Timer.Current.AddRepeat(2000, new EventHandler(this.OnRefreshDisplay));				
      // Loads the current thresholds into the fields and sliders. It must come after the controls
      // exist, because UpdateControls writes to them.
      Revert();

	  ready = true;
	 }
	 finally
	 {
	  if (!ready) Dispose(true);
	 } // try .. finally.
	} // SNREditPage.

	protected override void OnResize(EventArgs e)
	{
	 base.OnResize(e);
	 SetRedraw();
	} // OnResize.

	public override Size Calculate(Graphics g, Size available)
	{
	 SuspendLayout();
	 // Recomputed on every layout pass, so the page switches between compact and wide layouts as
	 // the width changes.
	 if (available.Width < 860) smallScreen = true;
	 else                       smallScreen = false;

	 Font  bFont = Scaler.Standard.ButtonFont;
     int   gap;
     int   left;
     int   size;
     int   right;
     int   row;
     int   top;
     int   sliderW; 

	 size   = Scaler.Standard.TheValue;
	 gap    = (int)(1.1* Scaler.Standard.TheValue);
	 if (smallScreen) right = size*3;
	 else             right = size*4;
	 left   = bFont.Height;
	 top    = TopLine+size;

	 Size s = warningLabel.Size;
     // The warning label's width is the right edge used to align both labels. A label narrower
     // than this is shifted right by the difference, so both labels end at left+right0.
     int right0 = s.Width;
	 warningLabel.Location = new Point(left+right0-s.Width, top);	 
	 top   += size*2;
	 s = errorLabel.Size;
	 errorLabel.Location = new Point(left+right0-s.Width, top);	 
	 top   += size*2;

	 maxLabel.Font         = bFont;
	 warningLabel.Font     = bFont;
	 errorLabel.Font       = bFont;

     maxLabel.ForeColor     = LorlerixColours.TheColours.Foreground.TheColour;
     warningLabel.ForeColor = LorlerixColours.TheColours.Foreground.TheColour;
     errorLabel.ForeColor   = LorlerixColours.TheColours.Foreground.TheColour;

	 top  = TopLine+size;
	 warningValue.Location = new Point(left+right0, top);	 
	 top   += size*2;
	 errorValue.Location = new Point(left+right0, top);	 
	 top   += size*2;

	 maxValue.Font         = bFont;
	 warningValue.Font     = bFont;
	 errorValue.Font       = bFont;

     maxValue.ForeColor     = LorlerixColours.TheColours.Foreground.TheColour;
     warningValue.ForeColor = LorlerixColours.TheColours.Foreground.TheColour;
     errorValue.ForeColor   = LorlerixColours.TheColours.Foreground.TheColour;

	 // The sliders start 2.6 units right of the labels' right edge, which leaves room for the
	 // value labels.
	 left = (int)(left+ right0 + 2.6*size);

   	 top  = TopLine+size;
	 if (smallScreen) sliderW = (int)(6.0*size);
	 else             sliderW = (int)(8.5*size);
	 warningTrack.Location = new Point(left, top);	 
	 top   += size*2;
	 warningTrack.Size = new Size(sliderW, gap);
	 errorTrack.Location = new Point(left, top);	 
	 top   += size*2;
	 errorTrack.Size = new Size(sliderW, gap);

     // Pulls the button row back by two "right" widths from the slider column. With size 20 on a
     // wide screen that is 160 pixels, before the Apply width is added back.
     left -=  right*2;
	 left += apply.Size.Width;
	 apply.Location = new Point(left, top);
	 left += apply.Size.Width + bFont.Height;
	 revert.Location = new Point(left, top);
	 left += revert.Size.Width + bFont.Height;
	 dfault.Location = new Point(left, top);	 

	 apply.Font       = bFont; apply.ForeColor  = LorlerixColours.TheColours.ButtonFore.TheColour; apply.BackColor  = LorlerixColours.TheColours.ButtonBack.TheColour;
	 revert.Font      = bFont; revert.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour; revert.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
	 dfault.Font      = bFont; dfault.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour; dfault.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;

	 // Marks the page height the content needs: just below the button row plus 2.5 gaps.
	 SplitterLimit = (int)(top + 2.5*gap);
	 ResumeLayout();

	 // The size it is given is returned unchanged; the page does not report its own extent here.
	 return available;
	} // Calculate.

	public override void Draw(Graphics g)
	{ int size = (int)(0.5*Scaler.Standard.TheValue);
      int i;
      int j;
      int k;
      int n;
      int top;
      int ytop;
      int height;
      int height1;
      int height2;

      double x;
      double y;

      float  t; 
      double d;
      double r;

      IXMETRA.GNSS.IGPSSVInfo sv;

      double snr; 
      double y0;
      double cnr;

      Font font;

      IXMETRA.GNSS.IGPSSVInfoSet     gps;
      string s;

      i = warningTrack.Location.X + warningTrack.Size.Width + size;
      top = warningTrack.Location.Y;
      j = size*3;
      // The bar spans from the top of the warning slider to the bottom of the error slider.
      height = errorTrack.Location.Y + errorTrack.Size.Height - top;
      // Error is never above Warning after a slider move, so the green band (height1) is no taller
      // than the yellow one (height2). Layered red, then yellow, then green, this gives green at
      // the top, yellow in the middle and red at the bottom. Example: height 100, Max 500, Error
      // 200, Warning 300 gives green 0-40, yellow 40-60 and red 60-100.
      height2 = (int)(((double)height)*(Max-Error)/Max);
      height1 = (int)(((double)height)*(Max-Warning)/Max);
      FillRectangle(g, Colour.Red,    i, top, j, height); 
      FillRectangle(g, Colour.Yellow, i, top, j, height2); 
      FillRectangle(g, Colour.Green,  i, top, j, height1); 

      // The scale is always drawn. The satellite markers and the average need a full position with
      // a GPS constellation.
      if (posnData==null) return;
	  if (posnData.Position==null) return;
	  if (posnData.Position.Constellation==null) return;
	  gps = posnData.Position.Constellation.GPS;
	  if (gps==null) return;
	  font = Scaler.Standard.ButtonFont;
	  x    = i + 0.5*(double)j;
	  // Half the font height is the half-width of each diamond marker.
	  y    = 0.5*font.Height;

	  k   = gps.NmrSV;
	  cnr = 0.0;
	  t   = 0.0f;
	  for (n=0; n<k; n++)
	  {
	   sv = gps.GetSV(n);
	   if (!sv.HasSNR) continue;
	   // Scaled to tenths to match Max, so a marker sits on the same scale as the bands.
	   snr = 10.0*sv.SNR;
	   // The sum and count include satellites whose SNR is zero or negative. Only the marker
	   // drawing skips them below.
	   cnr += sv.SNR;
	   t += 1.0f;
	   if (snr <= 0.0) continue;
	   // Readings above Max are clamped, so the marker stops at the top of the bar instead of
	   // being drawn above it.
	   if (snr > Max) snr = Max;
	   y0  = top + height*(Max-snr)/Max - 1.0;
	   PointF[] p = 
	   {
 	    new PointF((float)(x-y), (float)y0), 
 	    new PointF((float)x,  (float)(y0-y)), 
 	    new PointF((float)(x+y), (float)y0), 
 	    new PointF((float)x,  (float)(y0+y)) 
	   };
	   g.FillPolygon(Brushes.Blue, p);
      } // For each SV. 
	  
	  // With no satellites reporting SNR, the average shown is 0.0.
	  if (t>0) d = cnr/t;
	  else     d = 0.0;

	  cnr = d;
      // Only the text position is clamped to Max. The text itself shows the unclamped average.
      r = 10.0*cnr; if (r>Max) r = Max;
      y0  = top + height*(Max-r)/Max - 1.0;
	 
      s = string.Format("{0:0.0}", cnr);
	  SizeF size2 = IXMETRA.Utility.MeasureString(g, s, font);
	  // The average is drawn just right of the bar, vertically centred on its level in the scale.
	  IXMETRA.Utility.DrawString(g, s, font, LorlerixColours.TheColours.Foreground.Brush, 1+i+j, y0 - 0.5*size2.Height);
	} // Draw. 

	public override void UpdateNavBar()
	{ TheNavBar.AddItem(new NavBar.Item("SNR (L1) Thresholds", this));
	  // Rebuilding the navigation entry also discards any slider changes that were not applied.
	  Revert();
	} // UpdateNavBar.

    public void OnPositionInputData(IPositionInputData positionData) 
	{;
	} // OnPositionInputData.



	public void UpdateControls(object sender, EventArgs args)
	{ Parameter parameter = (Parameter)((TrackBar)sender).Tag;
      Warning = warningTrack.Value;
	  Error   = errorTrack.Value;
      UpdateControls(parameter);
	} // UpdateControls.

	public void UpdateControls()
	{ UpdateControls(SNREditPage.Parameter.None); } // UpdateControls.
	
	public void UpdateControls(Parameter param)
	{ 
	 // Every case keeps Error <= Warning <= Max and keeps the value that moved at 1.0 or more (0.1
	 // in real units). Example: Warning dragged to 50 while Error is 80 sets Error to 50. The
	 // default case (None) only refreshes the display.
	 switch (param)
	 {
	  case Parameter.Warning:
       if (Warning<1.0)   Warning = 1.0;
	   if (Warning<Error) Error   = Warning;
	   if (Warning>Max)   Max     = Warning;
	   break;
	  case Parameter.Error:
       if (Error<1.0)   Error = 1.0;
	   if (Error>Max)   Max   = Error;
	   if (Error>Warning) Warning = Error;
	   break;
	  case Parameter.Max:
	   if (Max<1.0) Max = 1.0;
	   if (Error>Max)   Error   = Max;
	   if (Warning>Max) Warning = Max;
	   break;
	  default:
	   break;
	 } // switch.
	 SuspendLayout();
	 // The casts truncate, so the sliders show whole tenths even if a stored value has a finer
	 // fraction.
	 warningTrack.Value = (int)(Warning);
     errorTrack.Value   = (int)(Error);
	 warningValue.Text = string.Format("{0:0.0}", 0.1*Warning);
     errorValue.Text   = string.Format("{0:0.0}", 0.1*Error);
	 maxValue.Text     = string.Format("{0:0.0}", 0.1*Max);
     ResumeLayout();
	 // Repaints the scale so the bands follow the new thresholds.
	 Invalidate();
	} // UpdateControls.

	public void OnApply(object sender, EventArgs args)
	{ Apply(); } // OnApply.

	public void OnRevert(object sender, EventArgs args)
	{ Revert(); } // OnRevert.

	public void OnDefault(object sender, EventArgs args)
	{ Default(); } // OnDefault.

	public void Apply()
	{ Thresholds t = posnData.SNRThreshold;
      // If Update rejects the values, nothing is logged or saved, and the sliders keep the
      // unapplied values.
      if (!t.Update(0.1*Warning, 0.1*Error, 0.1*Max)) return;
	  string message = "SNR Thresholds: " + t.ToString();
      EventLogger.TheEventLog.ReportEvent(message, EventType.Information);
	  // The settings receive the values as stored by Thresholds, which may differ from the page
	  // fields.
	  posnControl.PositionSettings.SNRWarningLimit = t.Warning;
	  posnControl.PositionSettings.SNRErrorLimit   = t.Error;
	  posnControl.PositionSettings.SNRMaxLimit     = t.Max;
	  if (showConfig) posnControl.SaveSettings();
	  // Refreshes the labels and the scale after the change.
	  UpdateControls();
	} // Apply.

	public void Revert()
	{ Warning=10.0*posnData.SNRThreshold.Warning;
	  Error  =10.0*posnData.SNRThreshold.Error;
      Max    =10.0*posnData.SNRThreshold.Max;
	  UpdateControls();
	} // Revert.

	public void Default()
	{ Max		 = 10.0*posnControl.PositionSettings.DefaultSNRMaxLimit;
	  Error 	 = 10.0*posnControl.PositionSettings.DefaultSNRErrorLimit;
	  Warning 	 = 10.0*posnControl.PositionSettings.DefaultSNRWarningLimit;

	  Thresholds t = posnData.SNRThreshold;
	  // The result of Update is ignored here, so the log entry and settings write-back happen even
	  // if the update is refused.
	  t.Update(0.1*Warning, 0.1*Error, 0.1*Max);
	  string message = "SNR Thresholds Restored to Defaults";
	  EventLogger.TheEventLog.ReportEvent(message, EventType.Information);
	  posnControl.PositionSettings.SNRWarningLimit = t.Warning;
	  posnControl.PositionSettings.SNRErrorLimit   = t.Error;
      posnControl.PositionSettings.SNRMaxLimit     = t.Max;
	  if (showConfig) posnControl.SaveSettings();
	  UpdateControls();
	} // Default.

    protected override void OnPaint(PaintEventArgs e)
	{ base.OnPaint(e);
      Graphics g = e.Graphics;
      g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;	 
      // Layout is computed inside paint because Calculate needs a Graphics object. The flag then
      // stops it running again until the next layout request.
      if (NeedsCalculation)
      { Size size = ClientSize;
	    Size available = Calculate(g, size);
        NeedsCalculation = false;
	  } // if.
      Draw(g);
    } // OnPaint.
  } // SNREditPage.
 } // Lorlerix.Work.
