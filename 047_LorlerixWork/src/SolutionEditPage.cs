/*
 * Shows a GNSS solution-quality page and lets the user open pages that edit each quality
 * threshold. There is one row per measure: HDOP, PDOP, optionally mean L1 SNR, satellite count,
 * correction latency, error-ellipse semi-major axis and elevation mask. Each row has a label
 * button coloured by its error level, a printed value, a coloured threshold bar and a blue diamond
 * marking the current value. Calculate lays out the controls and sets smallScreen, which Draw then
 * reads. Draw takes its values from the position data most recently pushed through the
 * PositionDataChanged handler. A self-rearming UI timer recolours the buttons and invalidates the
 * page about every 1000 timer units.
 */
using System;


using System.Drawing;
using System.Threading;

using System.Management;

using System.Windows.Forms;


using Lorlerix.API;

using IXMETRA;
using Utility = IXMETRA.Utility;
using IXMETRA.Coord;
using IXMETRA.GNSS;

namespace Lorlerix.Work  {
public class SolutionEditPage : Page {
	/// <summary>
	/// Set by Calculate when the available width is under 860; Draw reads it, so Draw's offsets
	/// match the last layout pass.
	/// </summary>
	bool smallScreen;
	/// <summary>
	/// When false, the SNR label, edit button, edit page, text and bar are all skipped, and the
	/// layout closes up the gap.
	/// </summary>
	bool showSNR;
	bool showConfig;

	/// <summary>
	/// Threshold edit pages, built once in the constructor and reused; each is opened by its row's
	/// edit button.
	/// </summary>
	Page rtcmAgeEditPage;
	Page semiMajorEditPage;
	Page hdopEditPage;
	Page pdopEditPage;
	Page snrEditPage;
	Page nmrSVEditPage;

	/// <summary>
	/// Each measured row pairs a label Button, recoloured by UpdateButtons, with a RoundButton that
	/// opens the edit page; elev has no edit button.
	/// </summary>
	Button hdop;
	RoundButton hdopEdit;
	Button pdop;
	RoundButton pdopEdit;
	Button snr;
	RoundButton snrEdit;
	Button nSV;
	RoundButton nSVEdit;
	Button age;
	RoundButton ageEdit;
	Button elev;
	Button semiMajor;
	RoundButton semiMajorEdit;

	/// <summary>
	/// The controllers are kept for their change events and, in Draw, for the controller's own SV
	/// mask setting.
	/// </summary>
	IGPSController gpsControl;
	IGPSInputData gpsData;
	IPositionController posnControl;
	IPositionInputData posnData;

	/// <summary>
	/// Kept so OnUpdate can re-arm the timer with the same delegate on every tick.
	/// </summary>
	EventHandler updateHandler;

	/// <summary>
	/// Static, so the last GPSInfoCount seen is shared by every instance of this page.
	/// </summary>
	static int updateCount = 0;

	/// <summary>
	/// Builds the sub-pages before the controls; any failure while building controls disposes the
	/// half-built page and rethrows.
	/// </summary>
	public SolutionEditPage(int threadID, 
	        IGPSController controller, IPositionController posnController,
	        IPageChanger changer, NavBar navBar,
	        bool _showConfig, bool _showSNR)
	: base(threadID, changer, navBar) {
		
		smallScreen = false;
		showSNR = _showSNR;
		showConfig = _showConfig;

		rtcmAgeEditPage = new RTCMAgeEditPage(threadID, controller, posnController, changer, navBar, _showConfig);
		semiMajorEditPage = new SemiMajorEditPage(threadID, posnController, changer, navBar, _showConfig);

		hdopEditPage = new DOPEditPage(threadID, controller, posnController, changer, navBar, DOPEditPage.DOPType.HDOP, _showConfig);
		pdopEditPage = new DOPEditPage(threadID, controller, posnController, changer, navBar, DOPEditPage.DOPType.PDOP, _showConfig);
		
		// snrEditPage stays null without SNR; OnEditSNR is then unreachable because snrEdit is
		// never created.
		if(showSNR) {
			snrEditPage = new SNREditPage(threadID, controller, posnController, changer, navBar, _showConfig);
		}
		
		nmrSVEditPage = new NmrSVEditPage(threadID, controller, posnController, changer, navBar, _showConfig);

		try {
			SuspendLayout();

			gpsControl = controller;
			gpsData = gpsControl.GPSData;
			// Subscribes before any control exists, so the handlers only swap references and never
			// touch controls.
			gpsControl.GPSDataChanged += new IGPSInputData.Handler(OnGPSInputData);

			posnControl = posnController;
			posnData = posnControl.PositionData;
			posnControl.PositionDataChanged += new IPositionInputDataHandler(OnPositionInputData);

			// Reset here and recomputed in Calculate from the bottom of the last edit row.
			SplitterLimit = 0;
			
			hdop = new Button();
			hdop.Text = "HDOP";

			// The edit button shows the "edit_off" image and swaps to "edit_on" while pressed.
			hdopEdit = new RoundButton("edit_off", "edit_on", RoundButton.SwapMode.OnDown);
			hdopEdit.Click += new EventHandler(OnEditHDOP);

			pdop = new Button();
			pdop.Text = "PDOP";

			pdopEdit = new RoundButton("edit_off", "edit_on", RoundButton.SwapMode.OnDown);
			pdopEdit.Click += new EventHandler(OnEditPDOP);

			if(showSNR) {
				snr = new Button();
				snr.Text = "SNR (L1)";

				snrEdit = new RoundButton("edit_off", "edit_on", RoundButton.SwapMode.OnDown);
				snrEdit.Click += new EventHandler(OnEditSNR);
			}

			nSV = new Button();
			nSV.Text = "SV";
			nSVEdit = new RoundButton("edit_off", "edit_on", RoundButton.SwapMode.OnDown);
			nSVEdit.Click += new EventHandler(OnEditSV);

			age = new Button();
			age.Text = "Latency";
			ageEdit = new RoundButton("edit_off", "edit_on", RoundButton.SwapMode.OnDown);
			ageEdit.Click += new EventHandler(OnEditAge);

			elev = new Button();
			elev.Text = "Mask";

			semiMajor = new Button();
			semiMajor.Text = "Semi-Major";

			semiMajorEdit = new RoundButton("edit_off", "edit_on", RoundButton.SwapMode.OnDown);
			semiMajorEdit.Click += new EventHandler(OnEditSemiMajor);

			// Each row's Add calls are guarded by the same showSNR test used when it was created,
			// so no null control is added.
			Controls.Add(hdop);
			Controls.Add(hdopEdit);

			Controls.Add(pdop);
			Controls.Add(pdopEdit);

			if(showSNR) {
				Controls.Add(snr);
				Controls.Add(snrEdit);
			}

			Controls.Add(nSV);
			Controls.Add(nSVEdit);

			Controls.Add(age);
			Controls.Add(ageEdit);

			Controls.Add(semiMajor);
			Controls.Add(semiMajorEdit);

			Controls.Add(elev);

			ResumeLayout();

			// Colours the label buttons once right away, before the first timer tick.
			UpdateButtons();

			updateHandler = new EventHandler(OnUpdate);
			// Starts the refresh cycle; OnUpdate arms the timer again each time, so this is the
			// only outside start.
			IXMETRA.Timer.UI.SetToFireAfter(updateHandler, 1000);

		} catch {
			// Calls Dispose(true) on the partly built page before rethrowing the original
			// exception.
			Dispose(true);
			throw;
		}
	}

	/// <summary>
	/// A resize only marks the page for redraw; the layout is recomputed on the next Calculate.
	/// </summary>
	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		SetRedraw();
	}

	/// <summary>
	/// Lays out the label column on the left and the edit column to its right, with rows a step of
	/// 1.5 button heights apart. It returns the available size minus 150 in height.
	/// </summary>
	public override Size Calculate(Graphics g, Size available)
	{
		if(available.Width < 860) {
			smallScreen = true;
		}
		else {
			smallScreen = false;
		}

		SuspendLayout();
		Rectangle r = ClientRectangle;

		// Button height follows the font, with a minimum of 40 on small screens and 45 otherwise.
		// For example, a 30-pixel font gives 37, which is raised to 45.
		int buttonHeight = (int)(1.25 * Scaler.Standard.ButtonFont.Height);
		int buttonWidth = (int)(5.7 * Scaler.Standard.TheValue);

		int minimumHeight;

		if(smallScreen) {
			minimumHeight = 40;
		}
		else {
			minimumHeight = 45;
		}

		if(buttonHeight < minimumHeight) {
			buttonHeight = minimumHeight;
		}

		int y;
		int x;

		// The small layout starts the first row 1.25 button heights higher than the large one
		// (0.25 instead of 1.5); Draw subtracts the same amount.
		if(smallScreen) {
			y = (int) (TopLine + 0.25 * buttonHeight);
		}
		else {
			y = (int) (TopLine + buttonHeight + 0.5 * buttonHeight);
		}

		x = Scaler.Standard.ButtonFont.Height;

		// Label buttons are 76% of the nominal button width.
		double bFactor = 0.76;

		hdop.Location = new Point(x, y);
		hdop.Size = new Size((int)(bFactor * buttonWidth), buttonHeight);

		// Each row step is 1.5 × buttonHeight, truncated to int; with buttonHeight 45 that is 67
		// pixels.
		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		pdop.Location = new Point(x, y);
		pdop.Size = new Size((int)(bFactor * buttonWidth), buttonHeight);
		
		if(showSNR) {
			y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
			snr.Location = new Point(x, y);
			snr.Size = new Size((int)(bFactor * buttonWidth), buttonHeight);
		}

		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		nSV.Location = new Point(x, y);
		nSV.Size = new Size((int)(bFactor * buttonWidth), buttonHeight);

		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		age.Location = new Point(x, y);
		age.Size = new Size((int)(bFactor * buttonWidth), buttonHeight);

		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		semiMajor.Location = new Point(x, y);
		semiMajor.Size = new Size((int)(bFactor * buttonWidth), buttonHeight);

		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		elev.Location = new Point(x, y);
		elev.Size = new Size((int)(bFactor * buttonWidth), buttonHeight);

		// The edit column sits past the label column and two button widths of bar. On small
		// screens it moves left by half a button width, matching the shorter bar in Draw.
		x = (int) (Scaler.Standard.ButtonFont.Height + 3.5 * Scaler.Standard.TheValue + 2 * Scaler.Standard.TheValue + buttonWidth * 2 + 1 * Scaler.Standard.TheValue);

		if(smallScreen) {
			x = (int) (x - 0.5 * buttonWidth);
		}

		// Centres an edit button about 65 high on its row. With buttonHeight 45 on a large screen,
		// y = TopLine + 67.5 - 10, so the 65-pixel button straddles the 45-pixel label by 10 above
		// and below.
		if(smallScreen) {
			y = (int) (TopLine + buttonHeight + 0.5 * buttonHeight - 0.5 * (65 - buttonHeight) - 1.25 * buttonHeight);
		}
		else {
			y = (int) (TopLine + buttonHeight + 0.5 * buttonHeight - 0.5 * (65 - buttonHeight));
		}

		// Edit buttons have a fixed pixel size that does not scale with the font.
		Size editSize;
		if(smallScreen) {
			editSize = new Size(60, 60);
		}
		else {
			editSize = new Size(65, 65);
		}

		// Location is set before y advances, so each edit button takes the current row and leaves
		// y on the next one.
		hdopEdit.Location = new Point(x, y);
		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		hdopEdit.Size = editSize;

		pdopEdit.Location = new Point(x, y);
		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		pdopEdit.Size = editSize;
		
		if(showSNR) {
			snrEdit.Location = new Point(x, y);
			y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
			snrEdit.Size = editSize;
		}

		nSVEdit.Location = new Point(x, y);
		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		nSVEdit.Size = editSize;

		ageEdit.Location = new Point(x, y);
		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		ageEdit.Size = editSize;

		semiMajorEdit.Location = new Point(x, y);
		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));
		semiMajorEdit.Size = editSize;

		// One more step past the last edit row makes room for the mask row, which has no edit
		// button.
		y = (int) (y + (buttonHeight + 0.5 * buttonHeight));

		hdopEdit.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
		hdopEdit.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour;

		pdopEdit.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
		pdopEdit.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour;
		
		if(showSNR) {
			snrEdit.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
			snrEdit.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour;
		}

		nSVEdit.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
		nSVEdit.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour;

		ageEdit.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
		ageEdit.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour;

		semiMajorEdit.BackColor = LorlerixColours.TheColours.ButtonBack.TheColour;
		semiMajorEdit.ForeColor = LorlerixColours.TheColours.ButtonFore.TheColour;
		
		// The splitter limit lands half a row below the mask row.
		SplitterLimit = (int)(y + (0.5 * buttonHeight));

		ResumeLayout();

		available.Height -= 150;
		return available;
	}

	/// <summary>
	/// Paints every row's text value, bar and marker, using the same row arithmetic as Calculate.
	/// It depends on smallScreen from the last Calculate call.
	/// </summary>
	public override void Draw(Graphics g)
	{
		IFixInfo fixInfo = null;

		int y;
		
		int size;
		
		Font font = Lorlerix.API.Scaler.Standard.ButtonFont;
						
		// "8.8" is measured only for its height, so text is centred vertically on its row.
		SizeF measure = Utility.MeasureString(g,"8.8", font);
		
		// Same height and width rules as Calculate; they must stay in step or the text and bars
		// drift off the buttons.
		size = (int) (1.25 * Lorlerix.API.Scaler.Standard.ButtonFont.Height);
		int len = (int)(5.7 * Lorlerix.API.Scaler.Standard.TheValue);
		int mh;

		if(smallScreen) {
			mh = 40;
		}
		else {
			mh = 45;
		}

		if(size < mh) {
			size = mh;
		}

		// Text x lies to the right of the label buttons; the bars start 1.65 scale units further
		// right.
		int tHSpace = (int) (Lorlerix.API.Scaler.Standard.ButtonFont.Height + 4.5 * Lorlerix.API.Scaler.Standard.TheValue);
		
		// Top of the first row (TopLine + 1.5 size) plus half a row minus half the text height
		// gives the text's vertical centre.
		y = (int) (TopLine + size + 0.5 * size + 0.5 * size - 0.5 * measure.Height);

		if(smallScreen) {
			y = (int) (y - 1.25 * size);
		}
		
		float hHeight = 0.5f * font.Height;

		// Each FindValue call asks for the feature value by the key shown and may return null; a
		// row is drawn only when its value exists and, for DOP, is valid.
		DOP hdop = Position.FindValue<DOPFeature, DOP>(106, posnData.Position);
		bool hasDOP = hdop != null && hdop.IsValid;

		if(posnData.Position != null) {
			fixInfo = posnData.Position.FixInfo;
		}

		bool hasMask = fixInfo != null && fixInfo.HasMask;
		bool hasNmrSV = fixInfo != null && fixInfo.HasNmrSV;
		
		IServiceDesc desc = Lorlerix.API.ServiceDirectory.GetDesc(posnData.Position);
		bool isGlonass = desc != null && desc.IsGlonass;

		DiffInfo dInfo = Position.FindValue<DiffInfoFeature, DiffInfo>(108, posnData.Position);
		// Latency counts as present only when it is above zero seconds, so a zero latency shows no
		// text or marker.
		bool hasRTCM = dInfo != null && dInfo.GPSLatency.TotalSeconds > 0;

		UKOOAStatistics ukooa = Position.FindValue<UKOOAFeature, UKOOAStatistics>(107, posnData.Position);
		bool hasUKOOA = ukooa != null;

		// The constellation is read null-safely; gps and hasGPS stay unset when either it or its
		// GPS set is missing.
		IConstellation constellation = posnData == null ? null : posnData.Position == null ? null : posnData.Position.Constellation;
		IGPSSVInfoSet gps = null;
		bool hasGPS = false;

		if (constellation != null) {
			gps = constellation.GPS;
			hasGPS = gps != null;
		}
		
		double hdopAux = 0, pdopAux = 0, snrAux = 0, ageAux = 0, semiMajorAux = 0, maskAux = 0;

		// HDOP and PDOP come from the same DOP value and are drawn on the first two rows, one step
		// apart.
		if(hasDOP) {
			hdopAux = hdop.HDOP;
            pdopAux = hdop.PDOP;

			string hdopString = string.Format("{0:0.0}", hdopAux);
			Utility.DrawString(g, hdopString, font, LorlerixColours.TheColours.Foreground.Brush, tHSpace, y);
			

            string pdopString = string.Format("{0:0.0}", pdopAux);
            Utility.DrawString(g, pdopString, font, LorlerixColours.TheColours.Foreground.Brush, tHSpace, y + size + 0.5 * size);
		}
		
		// Two row steps are taken whether or not DOP was printed, so later rows keep their
		// positions.
		y = (int) (y + (size + 0.5 * size));
		y = (int) (y + (size + 0.5 * size));

		int nmrSV = 0;
		int nmrSVAux = 0;

		// SNR is the mean over satellites that report one. For example, SNRs 40 and 44 plus one
		// without SNR give 42.0. With none reporting, 0.0 is printed.
		if (hasGPS && showSNR) {
			nmrSV = gps.NmrSV;

			double av = 0;
			int avTotal = 0;

			// nmrSV stays 0 when there is no GPS set or SNR is hidden, so the later per-satellite
			// marker loop draws nothing.
			for (int i = 0; i < nmrSV; i++) {
				IGPSSVInfo sv = gps.GetSV(i);
				if (sv.HasSNR) {
					av += sv.SNR;
					avTotal++;
				}
			}

			if (avTotal > 0) {
				snrAux = av / avTotal;
			}
			else {
				snrAux = 0;
			}

			string snrString = string.Format("{0:0.0}", snrAux);
			Utility.DrawString(g, snrString, font, LorlerixColours.TheColours.Foreground.Brush, tHSpace, y);

		}
		
		// The SNR row takes vertical space only when shown, matching Calculate.
		if (showSNR) {
			y = (int) (y + (size + 0.5 * size));
		}

		if (hasNmrSV) {
			nmrSVAux = fixInfo.NmrSV;
			// The satellite count comes from the fix info, not from the GPS constellation used for
			// SNR.
			string nSVString = string.Format("{0:}", nmrSVAux);
			Utility.DrawString(g, nSVString, font, LorlerixColours.TheColours.Foreground.Brush, tHSpace, y);
		}
		
		y = (int) (y + (size + 0.5 * size));
		
		if (hasRTCM) {
			ageAux = dInfo.GPSLatency.TotalSeconds;
			string ageString = string.Format("{0:0.0}", ageAux);
			Utility.DrawString(g, ageString, font, LorlerixColours.TheColours.Foreground.Brush, tHSpace, y);
		}
		
		y = (int) (y + (size + 0.5 * size));
		if (hasUKOOA) {
			semiMajorAux = ukooa.ErrorEllipse.SemiMajor;
			string semiString = string.Format("{0:0.0}", semiMajorAux);
			Utility.DrawString(g, semiString, font, LorlerixColours.TheColours.Foreground.Brush, tHSpace, y);
		}
		y = (int) (y + (size + 0.5 * size));

		// The fix's own mask is used when present; otherwise the controller's SV mask setting is
		// used if supported. If neither exists, the row shows no text or marker.
		if (hasMask) {
			maskAux = fixInfo.Mask;
		}
		else {
			IGPSController controller = gpsControl;
			if(controller != null && controller.SVMask != null && controller.SVMask.IsSupported) {
				maskAux = controller.SVMask.Value.Value;
				hasMask = true;
			}
		}

		if (hasMask) {
			string maskString = string.Format("{0:0.0}°", maskAux);
			Utility.DrawString(g, maskString, font, LorlerixColours.TheColours.Foreground.Brush, tHSpace, y);
		}

		y = (int) (y + (size + 0.5 * size));
		
		// Bars start to the right of the text column, and y returns to the top of the first row,
		// not to the text baseline.
		tHSpace = (int) (tHSpace + 1.65 * Lorlerix.API.Scaler.Standard.TheValue);
		y = (int) (TopLine + size + 0.5 * size);

		if(smallScreen) {
			y = (int) (y - 1.25 * size);
		}

		// The bar is two button widths long, shortened by half a button width on small screens,
		// like the edit column shift.
		int wThick = 2 * len;
		
		if(smallScreen) {
			wThick = (int) (wThick - 0.5 * len);
		}

		int hThick = size;

		double max = 0;
		
		// HDOP and PDOP bars run green, then yellow, then red, because lower is better. SNR and
		// satellite count pass reverse = true because higher is better.
		FillRectangle(g, tHSpace, y, wThick, hThick, posnData.HDOPThreshold, false);
		
		y = (int) (y + (size + 0.5 * size));
		FillRectangle(g, tHSpace, y, wThick, hThick, posnData.PDOPThreshold, false);
		
		y = (int) (y + (size + 0.5 * size));

		if (showSNR) {
			FillRectangle(g, tHSpace, y, wThick, hThick, posnData.SNRThreshold, true);
			y = (int) (y + (size + 0.5 * size));
		}

		FillRectangle(g, tHSpace, y, wThick, hThick, posnData.NmrSVThreshold, true);
		
		y = (int) (y + (size + 0.5 * size));

		IPosition position = posnData.Position;

		// PPP services (global or regional) use their own age threshold, both for the bar here and
		// for the marker scale below.
		bool isPPP = false;
		if (position != null && position.FixInfo != null) {
			if (position.FixInfo.Service == PositionService.pppglobal || position.FixInfo.Service ==  PositionService.pppregional) {
				isPPP = true;
			}
		}

		if (isPPP) {
			FillRectangle(g, tHSpace, y, wThick, hThick, posnData.RTCMPPPAgeThreshold, false);
		}
		else {
			FillRectangle(g, tHSpace, y, wThick, hThick, posnData.RTCMAgeThreshold, false);
		}
		
		y = (int) (y + (size + 0.5 * size));
		
		FillRectangle(g, tHSpace, y, wThick, hThick, posnData.SemiMajorThreshold, false);
		
		y = (int) (y + (size + 0.5 * size));

		// Uses the min/max overload on a fixed 90 scale. With min and max both 90, both later
		// segments get zero width, so the mask bar is solid green.
		FillRectangle(g, tHSpace, y, wThick, hThick, 90, 90, true);
		
		y = (int) (y + (size + 0.5 * size));
        
		// Moves y to the vertical centre of the first bar so the diamonds sit on the bars.
		y = (int) (TopLine + size + 0.5 * size);
		if(smallScreen) {
			y = (int) (y - 1.25 * size);
		}
        
		y = (int) (y + 0.5 * hThick);

		int x;

		if(hasDOP) {

			max = posnData.HDOPThreshold.Max;

			double pdopMax = posnData.PDOPThreshold.Max;

			if(hdopAux > max) {
				hdopAux = max;
			}

			if(pdopAux > pdopMax) {
				pdopAux = pdopMax;
			}

			// The marker is placed linearly on 0..Max after clamping. For example, wThick 200, Max
			// 10 and HDOP 2.5 give x = tHSpace + 50, and HDOP 15 pins to the right end.
			x = (int)(tHSpace + 1.00f * wThick / max * hdopAux);

			PointF[] pointsA = { new PointF(x - hHeight, y), new PointF(x, y - hHeight), new PointF(x + hHeight, y), new PointF(x, y + hHeight) };
			g.FillPolygon(Brushes.Blue, pointsA);
			
			x = (int)(tHSpace + 1.00f * wThick / pdopMax * pdopAux);
			
			PointF[] pointsB = { new PointF(x - hHeight, (float)(y + size + 0.5 * size)), new PointF(x, (float)(y - hHeight + size + 0.5 * size)), new PointF(x + hHeight, (float)(y + size + 0.5 * size)), new PointF(x, (float)(y + hHeight + size + 0.5 * size)) };
			g.FillPolygon(Brushes.Blue, pointsB);
		}

		y = (int) (y + (size + 0.5 * size));
		y = (int) (y + (size + 0.5 * size));
		
		// The SNR maximum is read even when SNR is hidden.
		max = posnData.SNRThreshold.Max;
		
		if(showSNR) {
			// Draws one diamond per satellite with a positive SNR, so the SNR bar shows the spread
			// rather than the mean printed beside it.
			for (int i = 0; i < nmrSV; i++) {
				IGPSSVInfo sv = gps.GetSV(i);
				if (sv.HasSNR) {

					snrAux = sv.SNR;

					if(snrAux > 0) {
						if (snrAux > max) {
							snrAux = max;
						}

						x = (int)(tHSpace + 1.00f * wThick / max * snrAux);

						PointF[] points = { new PointF(x - hHeight, y), new PointF(x, y - hHeight), new PointF(x + hHeight, y), new PointF(x, y + hHeight) };
						g.FillPolygon(Brushes.Blue, points);
					}
				}
			}
			y = (int) (y + (size + 0.5 * size));			
		}
		
		// The count is clamped to the threshold maximum and truncated to int.
		if(hasNmrSV) {
			max = 0;

			if(position != null) {
				max = posnData.NmrSVThreshold.Max;
			}
			
			if(nmrSVAux > max) {
				nmrSVAux= (int)max;
			}
			
			x = (int)(tHSpace + 1.00f * wThick / max * nmrSVAux);
			
			PointF[] pointsE = { new PointF(x - hHeight, y), new PointF(x, y - hHeight), new PointF(x + hHeight, y), new PointF(x, y + hHeight) };
			
			g.FillPolygon(Brushes.Blue, pointsE);
		}
		
		y = (int) (y + (size + 0.5 * size));

		// The PPP age maximum replaces the ordinary maximum for PPP fixes, matching the bar drawn
		// above.
		if(hasRTCM) {
			max = posnData.RTCMAgeThreshold.Max;

			if(isPPP) {
				max = posnData.RTCMPPPAgeThreshold.Max;
			}

			if(ageAux > max) {
				ageAux = max;
			}
			
			x = (int)(tHSpace + 1.00f * wThick / max * ageAux);
			
			PointF[] pointsE = { new PointF(x - hHeight, y), new PointF(x, y - hHeight), new PointF(x + hHeight, y), new PointF(x, y + hHeight) };
			
			g.FillPolygon(Brushes.Blue, pointsE);
		}
			
		y = (int) (y + (size + 0.5 * size));
		
		if(hasUKOOA) {
			max = posnData.SemiMajorThreshold.Max;

			if(semiMajorAux > max) {
				semiMajorAux = max;
			}

			x = (int)(tHSpace + 1.00f * wThick / max * semiMajorAux);

			PointF[] pointsF = { new PointF(x - hHeight, y), new PointF(x, y - hHeight), new PointF(x + hHeight, y), new PointF(x, y + hHeight) };
			
			g.FillPolygon(Brushes.Blue, pointsF);
		}

		y = (int) (y + (size + 0.5 * size));
		
		// The mask marker uses the fixed 90 scale, so a 10° mask sits one ninth along the bar.
		if(hasMask) {
			max = 90;

			if(maskAux > max) {
				maskAux = max;
			}

			x = (int)(tHSpace + 1.00f * wThick / max * maskAux);

			PointF[] pointsF = { new PointF(x - hHeight, y), new PointF(x, y - hHeight), new PointF(x + hHeight, y), new PointF(x, y + hHeight) };
			
			g.FillPolygon(Brushes.Blue, pointsF);
			
		}

		y = (int) (y + (size + 0.5 * size));
	}
	
	/// <summary>
	/// Registers this page in the navigation bar under the label "Solution Status".
	/// </summary>
	public override void UpdateNavBar()
	{
		NavBar.Item item = new NavBar.Item("Solution Status", this);
		TheNavBar.AddItem(item);
	}
		
	/// <summary>
	/// Stores the new GPS data only when its GPSInfoCount differs from the last one recorded in the
	/// shared static counter.
	/// </summary>
	public void OnGPSInputData(IGPSInputData gpsData)
	{
		// A repeat of the same count returns early and leaves the stored data as it was.
		if (gpsData != null && updateCount == gpsData.GPSInfoCount) {
			return;
		}

		this.gpsData = gpsData;

		updateCount = this.gpsData.GPSInfoCount;
	}
	
	/// <summary>
	/// Only swaps the reference; the new data shows on the next timer tick or invalidate.
	/// </summary>
	public void OnPositionInputData(IPositionInputData positionData)
	{
		posnData = positionData;
	}
	
	/// <summary>
	/// Recolours the label buttons from the error levels in the current position data; SNR is
	/// recoloured only when shown.
	/// </summary>
	public void UpdateButtons() {
		if (posnData != null) {
			UpdateButton(hdop, posnData.HDOPErrorLevel);
			UpdateButton(pdop, posnData.PDOPErrorLevel);

			if(showSNR) {
				UpdateButton(snr, posnData.SNRErrorLevel);
			}

			UpdateButton(nSV, posnData.SVErrorLevel);
			UpdateButton(age, posnData.RTCMAgeErrorLevel);
			UpdateButton(semiMajor, posnData.SemiMajorErrorLevel);
		}

        // The mask label is always green with white text, whatever the mask value.
        Color c = Color.Green;
        elev.BackColor = c;
        Color b = Color.White;
        elev.ForeColor = b;
	}
	
	public void OnUpdate(object sender, EventArgs args) {
		OnUpdate();
	}
	
	/// <summary>
	/// Refreshes the button colours, requests a repaint, then re-arms the timer so the cycle
	/// repeats.
	/// </summary>
	public void OnUpdate() {
		UpdateButtons();
		Invalidate();

		IXMETRA.Timer.UI.SetToFireAfter(updateHandler, 1000);
	}
	
	/// <summary>
	/// Each edit handler switches to its prebuilt edit page.
	/// </summary>
	public void OnEditHDOP(object sender, EventArgs args)
	{
		ChangePageTo(hdopEditPage);
	}

	public void OnEditPDOP(object sender, EventArgs args)
	{
		ChangePageTo(pdopEditPage);
	}

	public void OnEditSNR(object sender, EventArgs args)
	{
		ChangePageTo(snrEditPage);
	}

	public void OnEditSV(object sender, EventArgs args)
	{
		ChangePageTo(nmrSVEditPage);
	}

	public void OnEditAge(object sender, EventArgs args)
	{
		ChangePageTo(rtcmAgeEditPage);
	}

	public void OnEditSemiMajor(object sender, EventArgs args)
	{
		ChangePageTo(semiMajorEditPage);
	}

	/// <summary>
	/// Colours a bar on a fixed 0..90 scale with a band between min and max. Normally it is red
	/// with a green band; with reverse it is green with a red band. Each later fill paints over the
	/// earlier one from its start point to the bar's end.
	/// </summary>
	void FillRectangle(Graphics g, int x, int y, int width, int height, double min, double max, bool reverse)
	{
		int length = 0;
		
		if(!reverse) {
			base.FillRectangle(g, IXMETRA.Colour.Red, x, y, width, height, true);

			length = (int)(width / 90.00 * min);
			base.FillRectangle(g, IXMETRA.Colour.Green, x + length, y, width - length, height, true);

			length = (int)(width / 90.00 * max);
			base.FillRectangle(g, IXMETRA.Colour.Red, x + length, y, width - length, height, true);
		}
		else {
			base.FillRectangle(g, IXMETRA.Colour.Green, x, y, width, height, true);

			length = (int)(width / 90.00 * min);
			base.FillRectangle(g, IXMETRA.Colour.Red, x + length, y, width - length, height, true);

			length = (int)(width / 90.00 * max);
			base.FillRectangle(g, IXMETRA.Colour.Green, x + length, y, width - length, height, true);
		}
	}

	/// <summary>
	/// Paints back to front: the full bar, then from warning to the end, then from error to the
	/// end. For example, with width 200, Max 10, warning 2 and error 5, the bar is green 0–40,
	/// yellow 40–100 and red 100–200. Reverse expects error below warning and gives red, then
	/// yellow, then green.
	/// </summary>
	void FillRectangle(Graphics g, int x, int y, int width, int height, double warning, double error, double max, bool reverse)
	{
		int length = 0;
		
		if(!reverse) {
			base.FillRectangle(g, IXMETRA.Colour.Green, x, y, width, height, true);

			length = (int)(width / max * warning);
			base.FillRectangle(g, IXMETRA.Colour.Yellow, x + length, y, width - length, height, true);

			length = (int)(width / max * error);
			base.FillRectangle(g, IXMETRA.Colour.Red, x + length, y, width - length, height, true);
		}
		else {
			base.FillRectangle(g, IXMETRA.Colour.Red, x, y, width, height, true);

			length = (int)(width / max * error);
			base.FillRectangle(g, IXMETRA.Colour.Yellow, x + length, y, width - length, height, true);

			length = (int)(width / max * warning);
			base.FillRectangle(g, IXMETRA.Colour.Green, x + length, y, width - length, height, true);
		}
	}

	/// <summary>
	/// Unpacks a Thresholds value into the warning, error and max overload.
	/// </summary>
	void FillRectangle(Graphics g, int x, int y, int width, int height, Thresholds thresholds, bool reverse)
	{
		FillRectangle(g, x, y, width, height, thresholds.Warning, thresholds.Error, thresholds.Max, reverse);
	}
}
}
