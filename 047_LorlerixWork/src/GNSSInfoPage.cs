/*
 * Shows a live GNSS status page: ages of the latest time, position and observation data above
 * per-satellite GPS and GLONASS tables. Event handlers store the newest receiver, position and
 * measurement objects and stamp their arrival. A repeating UI timer (OnUpdate) turns the stamps
 * into ages and decides whether a fresh measurement set exists. It then rebuilds the satellite
 * list from almanac, measurements and the position fix, and asks for a redraw. Calculate creates
 * the tables and steps their font sizes to fit the view, so it must run before Draw. Draw paints
 * the tables, or a warning box when observations are too old.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Work
{
	public class GNSSInfoPage : Page
	{
		/// <summary>
		/// Refreshed from the current fix in Calculate; it only affects the first width estimate
		/// there.
		/// </summary>
		private Lorlerix.API.PositionConstellation	constellationType = 0;

		/// <summary>
		/// Arrival stamps taken from IXMETRA.Timer.AgeMS. OnUpdate subtracts each from the current
		/// timer value. They start at 0, so until the first event arrives the age is measured from
		/// a stamp of 0.
		/// </summary>
		private int			msTimeRx		= 0;
		private int			msPosRx			= 0;
		private int			msObsRx			= 0;
		/// <summary>
		/// Set by OnUpdate and read by the drawing and populate methods: true only when a non-empty
		/// measurement set arrived at most 2.5 s ago.
		/// </summary>
		private bool		hasMeasSet		= false;

		/// <summary>
		/// Static, so one GPSInfoCount is shared by every instance of this page; an update carrying
		/// the same count as the last one seen by any instance is ignored.
		/// </summary>
		private static int	msGPSCount		= 0;

		/// <summary>
		/// Ages in seconds computed on each timer tick. The constructor sets them to -1.0, which
		/// stays below any positive threshold, so the page draws as fresh until the first tick.
		/// </summary>
		private double				timeRxSeconds;
		private double				posRxSeconds;
		private double				obsRxSeconds;
		private DateTime			posUTCTime;
		/// <summary>
		/// Warning and Error limits for the three ages; DrawTimeIcons colours an age as an error
		/// above Error, as a warning above Warning, and as good otherwise. Draw also hides the
		/// satellite tables when the observation age exceeds Error.
		/// </summary>
		private Lorlerix.API.Thresholds rxTimeThresholds;

		private Lorlerix.API.CorrectionDevice.ILBandControllerSet	lbandControl;
		private IGPSController		gpsControl;
		private IGPSInputData		gpsData;

		private Lorlerix.API.IPositionInputData	posnData;
		private Lorlerix.API.IObservation		observation;
		private IXMETRA.GNSS.IAlmanac			almanac;
		private IXMETRA.GNSS.IGPSEphemeris		gpsEphemeris;
		private IXMETRA.GNSS.IGlonassEphemeris	gloEphemeris;

		private int					nmrGPS					= 0;
		private int					nmrGlonass				= 0;
		/// <summary>
		/// Satellites shown in the tables, cleared and rebuilt on every timer tick by
		/// CalculateConstellation; its GPS and GLONASS counts become nmrGPS and nmrGlonass.
		/// </summary>
		private IXMETRA.GNSS.Constellation	constellation			= new IXMETRA.GNSS.Constellation();
		/// <summary>
		/// Copy of the position solution's constellation; Populate*Constellation reads IsUsed from
		/// it to flag satellites used in the fix.
		/// </summary>
		private IXMETRA.GNSS.Constellation	posnConstel				= new IXMETRA.GNSS.Constellation();
		/// <summary>
		/// Latest measurement set from MeasurementsChanged; it may be null or empty, which OnUpdate
		/// checks before setting hasMeasSet.
		/// </summary>
		private IXMETRA.GNSS.IGNSSMeasSet	gnssMeas				= null;

		/// <summary>
		/// Created lazily by InitTables from Calculate; Draw and the Draw* helpers assume they
		/// already exist.
		/// </summary>
		private IXMETRA.TextTable			timesTable				= null;
		private IXMETRA.TextTable			gpsTable				= null;
		private IXMETRA.TextTable			gloTable				= null;

		private EventHandler		onUpdate;
		/// <summary>
		/// Chooses which two-line message the no-measurements warning shows, both when sizing it in
		/// Calculate and when drawing it.
		/// </summary>
		private bool				isLD6;

		public GNSSInfoPage( int threadID,
							IGPSController				controller,
							Lorlerix.API.IPositionController posnController,
							Lorlerix.API.CorrectionDevice.ILBandControllerSet		lbandController,
							IPageChanger				changer,
							NavBar						navBar,
							bool isLD6
			)	: base ( threadID, changer, navBar )
		{
			// Set only after every step succeeds; if any step throws, the finally block disposes
			// the partly built page before the exception leaves the constructor.
			bool ok = false;

			try
			{
				SuspendLayout();

				this.isLD6 = isLD6;

				this.msTimeRx		= 0;
				this.msPosRx		= 0;
				this.msObsRx		= 0;

				DateTime now		= DateTime.Now;
				this.posUTCTime		= now;

				// Negative ages mean "not yet computed" until OnUpdate runs for the first time.
				this.timeRxSeconds	= -1.0;
				this.posRxSeconds	= -1.0;
				this.obsRxSeconds	= -1.0;

				// The three values become the Thresholds object whose Warning and Error members
				// the colouring code reads.
				this.rxTimeThresholds	= new Lorlerix.API.Thresholds(5.0, 10.0, 15.0);

				gpsControl			= controller;
				gpsData				= (IGPSInputData) gpsControl.GPSData;
				// The handler stamps msTimeRx; the controller's current data is also kept right
				// away so the page has data before the first event.
				controller.GPSDataChanged				+= new IGPSInputData.Handler( this.OnGPSInputData );

				posnData			= posnController.PositionData;
				posnController.PositionDataChanged		+= new Lorlerix.API.IPositionInputDataHandler( this.OnPositionInputData );

				lbandControl		= lbandController;

				this.SplitterLimit	= 0;

				gpsTable			= null;

				observation			= null;
				almanac				= (IAlmanac) null;
				gpsEphemeris		= (IGPSEphemeris) null;
				gloEphemeris		= (IGlonassEphemeris) null;

				this.constellation	= new IXMETRA.GNSS.Constellation();
				this.posnConstel	= new IXMETRA.GNSS.Constellation();
				this.nmrGPS			= 0;
				this.nmrGlonass		= 0;

				// Tries to attach to the receiver's observation object now. If it is present,
				// Assert also subscribes to its almanac, measurement and position events. Assert
				// subscribes only when observation goes from null to non-null, so later calls do
				// not add duplicate handlers.
				Assert();

				// The delegate is held in a field and registered with a repeating UI timer using
				// the value 250; each tick recomputes ages and the constellation.
				this.onUpdate		= new EventHandler( this.OnUpdate );

				IXMETRA.Timer.UI.AddRepeat( 250, onUpdate );

				ResumeLayout();

				ok = true;
			}
			finally
			{
				if ( !ok )
					Dispose( true );
			}
		}
		
		#region Overrides

		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );

			// Any size change invalidates the font sizes chosen by Calculate, so a redraw is
			// requested.
			SetRedraw();
		}
		
		public override Size Calculate( Graphics g, Size available )
		{
			SuspendLayout();

			int size;
			// Row band height: 1.25 times the button font height, never less than 45. For example,
			// a font height of 30 gives 37, which is raised to 45, so offsetY = TopLine + 22 after
			// truncation.
			size = (int) ( 1.25 * Scaler.Standard.ButtonFont.Height );
			if ( size < 45 )
				size = 45;
			int offsetY;
			offsetY = (int) ( this.TopLine + 0.5 * size );

			if ( posnData != null )
			{
				Lorlerix.API.IPosition posn = posnData.Position;
				if ( posn != null)
					constellationType = posn.FixInfo.Constellation;
			}

			// The tables are built on the first layout pass, and again if any of them is missing.
			if ( this.gpsTable == null || this.timesTable == null || this.gloTable == null )
				InitTables();


			timesTable.Calculate( g );
			gpsTable.Calculate( g );
			gloTable.Calculate( g );


			int spacing;

			spacing =  5;

			double	tableH;
			double	tableW;

			// Height of the tallest table: the GLONASS table is used only when GLONASS satellites
			// exist and are at least as many as GPS. The one-row times table and the spacing are
			// added on top.
			if ( !HasGlonass() || (nmrGPS  > nmrGlonass) )
				tableH = gpsTable.FullHeight(nmrGPS);
			else
				tableH = gloTable.FullHeight(nmrGlonass);

			tableH += timesTable.FullHeight( 1 ) + spacing;
			tableW	= gpsTable.Width + 2*spacing;

			// This first width estimate includes the GLONASS table whenever the fix is not
			// GPS-only. The loops below instead use HasGlonass.
			if ( this.constellationType != PositionConstellation.GPSOnly )
				tableW += this.gloTable.Width;

			Size clientRect = this.ViewSize;
			// Example: a 800x600 view with offsetY 100 gives availH = 600-10-100 = 490 and availW
			// = 790. Growth continues while tableH < 480 or tableW < 780.
			int availH			= clientRect.Height - 2*spacing - offsetY;
			int availW			= clientRect.Width  - 2*spacing;

			bool doFont = (	tableH < availH - (2*spacing)
						||	tableW < availW - (2*spacing) );

			// Grow phase: all three fonts step up together by 0.25, and sizes are recomputed after
			// each step. It stops once neither dimension has room left, or once the GPS font
			// passes 50. It can overshoot in one dimension, which the shrink phase corrects.
			while ( doFont )
			{
				timesTable.FontSize = timesTable.FontSize + 0.25f;
				timesTable.Calculate( g );

				gpsTable.FontSize	= gpsTable.FontSize + 0.25f;
				gpsTable.Calculate( g );

				gloTable.FontSize	= gloTable.FontSize + 0.25f;
				gloTable.Calculate( g );

				if ( this.nmrGPS > this.nmrGlonass )
					tableH = gpsTable.FullHeight(nmrGPS);
				else
					tableH = gloTable.FullHeight(nmrGlonass);

				tableH += timesTable.FullHeight( 1 ) + spacing;

				tableW	= gpsTable.Width + 2 * spacing;

				if ( this.HasGlonass() )
					tableW += this.gloTable.Width;

				if ( gpsTable.FontSize > 50 )
					doFont = false;
				else
				{
					availH			= clientRect.Height - 2*spacing - offsetY;
					availW			= clientRect.Width - 2 * spacing;

					doFont = (	tableH < availH - (2*spacing)
							||	tableW < availW - (2*spacing) );
				}
			}

			doFont = true;

			// Shrink phase: fonts step down by 0.25 while the tables are taller or wider than the
			// available area. It stops when both fit, or when the GPS font drops below 1.5 so that
			// the loop cannot run without end.
			while ( doFont )
			{
				if (	tableH > availH
					 ||	tableW > availW )
				{
					timesTable.FontSize = timesTable.FontSize - 0.25f;
					timesTable.Calculate( g );

					gpsTable.FontSize	= gpsTable.FontSize - 0.25f;
					gpsTable.Calculate( g );

					gloTable.FontSize	= gloTable.FontSize - 0.25f;
					gloTable.Calculate( g );

					if ( !this.HasGlonass() || this.nmrGPS > this.nmrGlonass )
						tableH = gpsTable.FullHeight(nmrGPS);
					else
						tableH = gloTable.FullHeight(nmrGlonass);

					tableH += timesTable.FullHeight( 1 ) + spacing;

					tableW	= gpsTable.Width + 2 * spacing;

					if ( this.HasGlonass() )
						tableW += this.gloTable.Width;

					if ( gpsTable.FontSize < 1.5 )
						doFont = false;
					else
					{
						availH			= clientRect.Height - 2*spacing - offsetY;
						availW			= clientRect.Width - 2 * spacing;
					}
				}
				else
					doFont = false;
			}

			// SplitterLimit marks where this page's content ends. It is the table block when
			// measurements exist, otherwise the two-line warning box, sized the same way
			// DrawNoMeasWarning sizes it.
			if ( this.hasMeasSet )
				SplitterLimit = (int) ( offsetY + tableH + 0.5*size );
			else
			{
				Size				vs		= ViewSize;
				// The font scale grows with view width: a 1200-pixel-wide view gives hMM = 2,
				// doubling the control font height, which is then used as a point size.
				float				hMM		= (float) ( vs.Width / 600.0 );
				string				error, error2;
				if ( isLD6 )
				{
					error = "NO RECEIVER";
					error2 = "MEASUREMENTS";
				}
				else
				{
					error = "LD5 NOT";
					error2 = "CONNECTED";
				}
				Font				f		= Scaler.Standard.ControlFont;
				Font				font	= new Font( f.FontFamily, (float) ((float) f.Height * hMM), f.Style, GraphicsUnit.Point );
				SizeF				sz		= Utility.MeasureString( g, error, font );
				SizeF				sz2		= Utility.MeasureString( g, error2, font);
				int					space	= Number.ClosestInt( 0.01 * sz.Width );
				// Box height is both text lines plus twice the margin; the margin is 1% of the
				// first line's width.
				int					height	= Number.ClosestInt( (double) sz.Height + sz2.Height + 2 * space );
			
				SplitterLimit = offsetY + height + (int)(1.5*size);
			}

			ResumeLayout();

			// The full available size is always returned; only font sizes and SplitterLimit
			// change.
			return available;
		}
		
		/// <summary>
		/// Uses the tables and font sizes set by Calculate, so it depends on Calculate having run
		/// at least once.
		/// </summary>
		public override void Draw( Graphics g )
		{
			int	size		= (int) ( 1.25 * Scaler.Standard.ButtonFont.Height );
			if ( size < 45 )
				size = 45;
			
			int	xOffset;
			
			int	yOffset		= (int) ( TopLine + 0.5 * size );

			int	spacing		= 5;

			double tableH;
			double tableW;

			// Unlike Calculate, the times table height is not added here; the tables are placed
			// below it by advancing yOffset.
			if ( nmrGPS > nmrGlonass )
				tableH = gpsTable.FullHeight(nmrGPS);
			else
				tableH = gloTable.FullHeight(nmrGlonass);

			tableW	= gpsTable.Width + 2*spacing;

			if ( HasGlonass() )
				tableW += gloTable.Width;

			Size clientRect = this.ViewSize;
			int availH			= clientRect.Height - 2*spacing - yOffset;
			int availW			= clientRect.Width  - 2*spacing;

			// Centres the table block horizontally. Example: availW 790 and tableW 600 give
			// xOffset = 95. tableW already includes 2*spacing.
			xOffset = Number.ClosestInt( 0.5 * ( availW - tableW ) );

			DrawTimeIcons( g, xOffset, yOffset );

			bool drawTables		= true;

			// Observations older than the Error limit replace the satellite tables with the
			// warning box; the times strip is always drawn.
			if ( this.obsRxSeconds > this.rxTimeThresholds.Error )
				drawTables		= false;

			yOffset			+= (int)( timesTable.FullHeight( 1 ) + spacing );

			if ( drawTables )
			{
				DrawGPSTable( g, xOffset, yOffset );

				if ( HasGlonass() )
				{
					// The GLONASS table sits to the right of the GPS table, one spacing further
					// along.
					xOffset		+= (int)( gpsTable.Width + spacing );
					DrawGlonassTable( g, xOffset, yOffset );
				}
			}
			else
			{
				DrawNoMeasWarning( g, yOffset );
			}
		}
		
		public override void UpdateNavBar()
		{
			// Registers this page in the navigation bar under the label "GNSS".
			this.TheNavBar.AddItem( new NavBar.Item( "GNSS", this ) );
		}

		#endregion

		#region Event Handlers

		public void OnGPSInputData( IGPSInputData gpsData )
		{
			// Only a new GPSInfoCount counts as fresh data, so repeated callbacks for the same
			// update do not reset the time age.
			if ( gpsData != null && msGPSCount != gpsData.GPSInfoCount )
			{
				this.gpsData		= gpsData;
				msGPSCount			= this.gpsData.GPSInfoCount;

				if ( this.gpsData.HasGPS )
				{
					// The time age is reset only when the update actually carries GPS data.
					this.msTimeRx	= (int) IXMETRA.Timer.AgeMS;
				}
			}
		}

		public void OnPositionInputData( Lorlerix.API.IPositionInputData positionData )
		{
			// Only stores the newest position data; arrival stamping for positions happens in
			// OnRxPosition.
			this.posnData = positionData;
		}

		public void OnRxPosition( Lorlerix.API.IPosition posn )
		{
			if ( posn != null )
			{
				if ( posn.FixInfo.HasUTC )
				{
					// A fix counts as new only when its UTC time differs from the last one seen.
					// Repeated reports of the same fix leave msPosRx alone, so the position age
					// keeps growing.
					if ( posn.FixInfo.UTCTime != posUTCTime )
					{
						this.msPosRx = (int) IXMETRA.Timer.AgeMS;
					}

					// Stored on every UTC-bearing fix, new or not; the constructor seeds it with
					// the local time at creation.
					posUTCTime = posn.FixInfo.UTCTime;
				}
			}
		}

		#endregion

		public bool HasGlonass()
		{
			// GLONASS is counted as present only once at least one GLONASS satellite was added to
			// the constellation on the last tick.
			return this.nmrGlonass > 0;
		}

		#region Drawing routines

		/// <summary>
		/// Draws the one-row strip of data ages. Column 0 is time, column 1 position and column 2
		/// observations, and each cell is coloured against rxTimeThresholds. The translation is
		/// undone at the end so later drawing uses page coordinates.
		/// </summary>
		private void DrawTimeIcons( Graphics g, int offsetX, int offsetY )
		{
			g.TranslateTransform( offsetX, offsetY );

			timesTable.DrawTitle( g );
			timesTable.DrawBackground( g, 1, false );

			IXMETRA.IColour normalColour = IXMETRA.Colour.Black;
			IXMETRA.IColour colour = Lorlerix.API.LorlerixColours.TheColours.Good;

			if ( this.timeRxSeconds > this.rxTimeThresholds.Error )
				colour = Lorlerix.API.LorlerixColours.TheColours.Error;
			else if ( this.timeRxSeconds > this.rxTimeThresholds.Warning )
				colour = Lorlerix.API.LorlerixColours.TheColours.Warning;

			// Example with Warning 5 and Error 10: an age of 7.0 s exceeds Warning but not Error
			// and is drawn in the warning colour.
			timesTable.Draw( g, 0, 0, this.timeRxSeconds, normalColour, colour );

			colour = Lorlerix.API.LorlerixColours.TheColours.Good;

			if ( this.posRxSeconds > this.rxTimeThresholds.Error )
				colour = Lorlerix.API.LorlerixColours.TheColours.Error;
			else if ( this.posRxSeconds > this.rxTimeThresholds.Warning )
				colour = Lorlerix.API.LorlerixColours.TheColours.Warning;

			timesTable.Draw( g, 0, 1, this.posRxSeconds, normalColour, colour );

			colour = Lorlerix.API.LorlerixColours.TheColours.Good;

			if ( this.obsRxSeconds > this.rxTimeThresholds.Error )
				colour = Lorlerix.API.LorlerixColours.TheColours.Error;
			else if ( this.obsRxSeconds > this.rxTimeThresholds.Warning )
				colour = Lorlerix.API.LorlerixColours.TheColours.Warning;

			timesTable.Draw( g, 0, 2, this.obsRxSeconds, normalColour, colour );
			g.TranslateTransform( -offsetX, -offsetY );
			return;
		}

		/// <summary>
		/// Draws one table row per GPS satellite in the constellation. The local counter named row
		/// steps through the eight columns in the order InitTables added them. Each branch must
		/// advance it the same number of times, or later cells would land in the wrong columns.
		/// </summary>
		private void DrawGPSTable( Graphics g, int offsetX, int offsetY )
		{
			g.TranslateTransform( offsetX, offsetY );

			gpsTable.DrawTitle( g );
			gpsTable.DrawBackground( g, nmrGPS, false );
			// These early returns undo the translation before leaving.
			if ( this.constellation.GPS == null )
			{
				g.TranslateTransform( -offsetX, -offsetY );
				return;
			}
			// The position constellation should always match the measurements constellation or we wouldn't have a position.
			// The almanac probably matches both constellations, but maybe not - use this constellation for the colour.
			IGPSSVInfoSet posnGPSConstel = null;
			// Without an observation carrying a position constellation, only the title and empty
			// backgrounds are drawn.
			if ( this.observation != null && this.observation.Position != null )
				if ( this.observation.Position.Constellation != null )
					posnGPSConstel = this.observation.Position.Constellation.GPS;

			if ( posnGPSConstel == null )
			{
				g.TranslateTransform( -offsetX, -offsetY );
				return;
			}

			Lorlerix.API.Thresholds snrThreshold = null;
			if ( this.posnData != null )
				snrThreshold = this.posnData.SNRThreshold;

			for ( int i = 0; i < nmrGPS; ++i )
			{
				int row = 0;

				GPSSVInfo sv = this.constellation.GPS.GetSV(i) as GPSSVInfo;
				IGPSSVInfo posnSV = null;
				// Looks up the same PRN in the position solution; values from there take
				// precedence over the constellation entry for SNR.
				int posnIdx = posnGPSConstel.Find( sv.PRN );
				if ( posnIdx > -1 )
					posnSV = posnGPSConstel.GetSV( posnIdx );

				IXMETRA.IColour normalColour = Colour.Black;
				IXMETRA.IColour colour = Colour.Control;

				gpsTable.Draw( g, i, row, sv.PRN, normalColour, null );
				row++;

				bool haveMeasurements = false;
				IGPSMeasSV meas = null;
				// A satellite counts as measured only when a fresh set exists and it has CA, L1 or
				// L2 data. Without measurements, most cells are drawn empty or uncoloured.
				if ( this.hasMeasSet )
				{
					if ( this.gnssMeas != null )
					{
						int idx = this.gnssMeas.GPS.SV.Find( sv.PRN );
						if ( idx > -1 )
							meas = this.gnssMeas.GPS.SV.GetSV( idx );
					}

					if ( meas != null )
					{
						if ( meas.HasCA )
							haveMeasurements = true;
						else if ( meas.HasL1 )
							haveMeasurements = true;
						else if ( meas.HasL2 )
							haveMeasurements = true;
					}
				}
				else
					haveMeasurements = false;


				/* SVInfo */
				bool hasSNR = sv.HasSNR;
				bool hasSNRL2 = sv.HasSNRL2;
				double snr = sv.SNR;
				double snrL2 = sv.SNR_L2;
				if ( posnSV != null)
				{
					hasSNR		= posnSV.HasSNR;
					hasSNRL2	= posnSV.HasSNRL2;
					snr			= posnSV.SNR;
					snrL2		= posnSV.SNR_L2;
				}


				/* Signals */
				if ( snrThreshold != null )
				{
					// The SNR colour bands use the threshold the other way round from ages: at or
					// above Warning is good, at or above Error is a warning, below is an error.
					// For example, with Warning 40 and Error 30, an SNR of 35 is a warning.
					if ( snr >= snrThreshold.Warning )
						colour = Lorlerix.API.LorlerixColours.TheColours.Good;
					else if ( snr >= snrThreshold.Error )
						colour = Lorlerix.API.LorlerixColours.TheColours.Warning;
					else
						colour = Lorlerix.API.LorlerixColours.TheColours.Error;
				}

				if ( !haveMeasurements )
					gpsTable.Draw( g, i, row, "", normalColour, null );
				else if ( hasSNR ) 
					gpsTable.Draw( g, i, row, String.Format( "{0:F1}", snr ), normalColour, colour );

				row++;

				if ( snrThreshold != null )
				{
					if ( snrL2 >= snrThreshold.Warning )
						colour = Lorlerix.API.LorlerixColours.TheColours.Good;
					else if ( snrL2 >= snrThreshold.Error )
						colour = Lorlerix.API.LorlerixColours.TheColours.Warning;
					else
						colour = Lorlerix.API.LorlerixColours.TheColours.Error;
				}

				if ( !haveMeasurements )
					gpsTable.Draw( g, i, row, "", normalColour, null );
				else if ( hasSNRL2 ) 
					gpsTable.Draw( g, i, row, String.Format( "{0:F1}", snrL2 ), normalColour, colour );

				row++;



				/* Ephemeris */
				colour = null;
				if ( !haveMeasurements )
				{
				}
				else if ( this.gpsEphemeris != null && this.gpsEphemeris.Contains( sv.PRN ) )
				{
					IXMETRA.GNSS.IGPSEphemerisSV ephem = this.gpsEphemeris.Find( sv.PRN );
					if ( ephem.HasEphemeris )
					{
						if ( ephem.IsHealthy )
							colour = Colour.White;
						else
							colour = Lorlerix.API.LorlerixColours.TheColours.Warning;

						gpsTable.Draw( g, i, row, ephem.Current.IODE, normalColour, colour );
					}
					else
					{
						colour = Colour.White;
						gpsTable.Draw( g, i, row, "", normalColour, colour );
					}
				}
				else
				{
					colour = Colour.White;
					gpsTable.Draw( g, i, row, "", normalColour, colour );
				}

				row++;



				/* Almanac */
				if ( this.almanac != null && this.almanac.ContainsGPSSV( sv.PRN ) )
				{
					int health = this.almanac.FindGPSSV( sv.PRN ).Health;
					if ( health == 0 ) colour = Colour.White;
					else colour = Lorlerix.API.LorlerixColours.TheColours.Warning;
				}
				else
					colour = Lorlerix.API.LorlerixColours.TheColours.Error;

				gpsTable.Draw( g, i, row, "", normalColour, colour );
				row++;



				/* Elevation & Azimuth */
				IXMETRA.SAngle	posnElev	= new IXMETRA.SAngle(), 
					posnAzi		= new IXMETRA.SAngle();

				bool		posnHasPosn	= sv.HasPosition;
				posnElev				= sv.Elev;
				posnAzi					= sv.Azi;

				// Elevation and azimuth both exactly 0 mark a satellite added without a known
				// position by PopulateGPSConstellation, so it is treated as having no position.
				// Measurement positions win over position-solution ones.
				if ( posnElev.AsDegree.Value == 0 && posnAzi.AsDegree.Value == 0 )
					posnHasPosn = false;

				if ( haveMeasurements && meas.HasPosition )
				{
					posnHasPosn		= true;
					posnElev		= meas.Elev;
					posnAzi			= meas.Azi;
				}
				else if ( posnSV != null && posnSV.HasPosition )
				{
					posnHasPosn		= true;
					posnElev		= posnSV.Elev;
					posnAzi			= posnSV.Azi;
				}

				if ( posnHasPosn )
				{
					colour			= null;

					if ( haveMeasurements )
					{
						// Get the mask from the position code.
						Lorlerix.API.IFixInfo fixInfo = null;
						if ( this.posnData.Position != null )
							fixInfo = this.posnData.Position.FixInfo;

						// With an elevation mask from the fix, satellites below the mask are shown
						// on white and those at or above it in the good colour; without a mask the
						// cell stays uncoloured.
						if ( fixInfo != null && fixInfo.HasMask )
						{
							double mask = fixInfo.Mask;
							if ( posnElev.AsDegree.Value < mask )
								colour = Colour.White;
							else
								colour = Lorlerix.API.LorlerixColours.TheColours.Good;
						}
					}

					gpsTable.Draw( g, i, row, String.Format( "{0:F1}", posnElev ), normalColour, colour );
					row++;
					gpsTable.Draw( g, i, row, String.Format( "{0:F1}", posnAzi.AsHeading ), normalColour, null );
					row++;
				}
				else
				{
					// Skips both the elevation and azimuth columns so the Used column stays
					// aligned.
					row++;
					row++;
				}

				/* Used */
				colour = null;

				// Good when the satellite was used in the solution, white when measured but
				// unused, and uncoloured when not measured.
				if ( !haveMeasurements )
					colour = null;
				else if ( sv.IsUsed )
					colour = Lorlerix.API.LorlerixColours.TheColours.Good;
				else
					colour = Colour.White;

				gpsTable.Draw( g, i, row, "", normalColour, colour );
				row++;
			}

			g.TranslateTransform( -offsetX, -offsetY );
			return;
		}

		/// <summary>
		/// Same layout as DrawGPSTable but keyed by Slot, with an extra Channel column, so the
		/// column counter advances nine times per row.
		/// </summary>
		private void DrawGlonassTable( Graphics g, int offsetX, int offsetY )
		{
			g.TranslateTransform( offsetX, offsetY );

			gloTable.DrawTitle( g );
			gloTable.DrawBackground( g, nmrGlonass, false );

			// These early exits return without reversing the TranslateTransform made above.
			if (this.constellation.Glonass == null)
				return;
			IGlonassSVInfoSet posnGloConstel = null;
			if ( this.observation != null && this.observation.Position != null )
				if ( this.observation.Position.Constellation != null )
					posnGloConstel = this.observation.Position.Constellation.Glonass;

			if ( posnGloConstel == null )
				return;

			Lorlerix.API.Thresholds snrThreshold = null;
			if ( this.posnData != null )
				snrThreshold = this.posnData.SNRThreshold;

			for ( int i = 0; i < nmrGlonass; ++i )
			{
				int row = 0;

				GlonassSVInfo sv = this.constellation.Glonass.GetSV(i) as GlonassSVInfo;
				IGlonassSVInfo posnSV = null;
				int posnIdx = posnGloConstel.Find( sv.Slot );
				if ( posnIdx > -1 )
					posnSV = posnGloConstel.GetSV( posnIdx );

				IXMETRA.IColour normalColour = Colour.Black;
				IXMETRA.IColour colour = null;

				gloTable.Draw( g, i, row, sv.Slot, normalColour, colour );
				row++;

				string text = string.Empty;
				bool haveMeasurements = false;
				IGlonassMeasSV meas = null;
				if ( this.hasMeasSet )
				{
					if ( this.gnssMeas != null )
					{
						int idx = this.gnssMeas.Glonass.SV.Find( sv.Slot );
						if ( idx > -1 )
							meas = this.gnssMeas.Glonass.SV.GetSV( idx );
					}

					if ( meas != null )
					{
						if ( meas.HasCA )
							haveMeasurements = true;
						else if ( meas.HasL1 )
							haveMeasurements = true;
						else if ( meas.HasL2 )
							haveMeasurements = true;
					}
				}
				else
					haveMeasurements = false;

				// The channel number comes from the almanac entry for this slot and is shown only
				// for measured satellites.
				if ( haveMeasurements )
				{
					IAlmanacGlonassSV almaSV = null;
					if ( this.almanac != null )
						almaSV = this.almanac.FindGloSV( sv.Slot );

					if ( almaSV != null )
						text = String.Format( "{0}", almaSV.Channel );
				}
				gloTable.Draw( g, i, row, text, normalColour, colour );
				row++;

				bool hasSNR = sv.HasSNR;
				bool hasSNRL2 = sv.HasSNRL2;
				double snr		= sv.SNR;
				double snrL2	= sv.SNR_L2;

				/* SVInfo */
				if ( posnSV != null )
				{
					hasSNR			= posnSV.HasSNR;
					hasSNRL2		= posnSV.HasSNRL2;
					snr				= posnSV.SNR;
					snrL2			= posnSV.SNR_L2;
				}



				/* Signals */
				if ( snrThreshold != null )
				{
					if ( snr >= snrThreshold.Warning )
						colour = Lorlerix.API.LorlerixColours.TheColours.Good;
					else if ( snr >= snrThreshold.Error )
						colour = Lorlerix.API.LorlerixColours.TheColours.Warning;
					else
						colour = Lorlerix.API.LorlerixColours.TheColours.Error;
				}

				if ( !haveMeasurements )
					gloTable.Draw( g, i, row, "", normalColour, null );
				else if ( hasSNR )
					gloTable.Draw( g, i, row, String.Format( "{0:F1}", snr ), normalColour, colour );

				row++;

				if ( snrThreshold != null )
				{
					if ( snrL2 >= snrThreshold.Warning )
						colour = Lorlerix.API.LorlerixColours.TheColours.Good;
					else if ( snrL2 >= snrThreshold.Error )
						colour = Lorlerix.API.LorlerixColours.TheColours.Warning;
					else
						colour = Lorlerix.API.LorlerixColours.TheColours.Error;
				}

				if ( !haveMeasurements )
					gloTable.Draw( g, i, row, "", normalColour, null );
				else if ( hasSNRL2 )
					gloTable.Draw( g, i, row, String.Format( "{0:F1}", snrL2 ), normalColour, colour );

				row++;

				/* Ephemeris */
				colour = null;
				if ( !haveMeasurements )
					gloTable.Draw( g, i, row, "", normalColour, colour );
				else if ( this.gloEphemeris != null && this.gloEphemeris.Contains( sv.Slot ) )
				{
					IXMETRA.GNSS.IGlonassEphemerisSV ephem = this.gloEphemeris.Find( sv.Slot );
					if ( ephem.HasEphemeris )
					{
						// GLONASS ephemeris health is read from the current record's status; the
						// cell shows its Tb value.
						if ( ephem.Current.Status.IsHealthy() )
							colour = Colour.White;
						else
							colour = LorlerixColours.TheColours.Warning;

						gloTable.Draw( g, i, row, (object) ephem.Current.Posn.Tb, normalColour, colour );
					}
					else
					{
						colour = Colour.White;
						gloTable.Draw( g, i, row, "", normalColour, colour );
					}
				}
				else
				{
					colour = Colour.White;
					gloTable.Draw( g, i, row, "", normalColour, colour );
				}

				row++;



				/* Almanac */
				if ( this.almanac != null && this.almanac.ContainsGloSV( sv.Slot ) )
				{
					int health = this.almanac.FindGloSV( sv.Slot).Health;
					// Unlike GPS, a GLONASS almanac health value of 1 is the one shown on white;
					// any other value is drawn in the warning colour. PopulateGlonassConstellation
					// flags BadSVAlmanac on the same rule.
					if ( health == 1 ) colour = Colour.White;
					else colour = LorlerixColours.TheColours.Warning;
				}
				else
					colour = LorlerixColours.TheColours.Error;

				gloTable.Draw( g, i, row, "", normalColour, colour );
				row++;



				/* Elevation & Azimuth */
				IXMETRA.SAngle	posnElev	= new IXMETRA.SAngle(), 
					posnAzi		= new IXMETRA.SAngle();

				bool		posnHasPosn	= sv.HasPosition;
				posnElev					= sv.Elev;
				posnAzi						= sv.Azi;

				if ( posnElev.AsDegree.Value == 0 && posnAzi.AsDegree.Value == 0 )
					posnHasPosn = false;

				if ( haveMeasurements && meas.HasPosition )
				{
					posnHasPosn		= true;
					posnElev		= meas.Elev;
					posnAzi			= meas.Azi;
				}
				else if ( posnSV != null && posnSV.HasPosition )
				{
					posnHasPosn		= true;
					posnElev		= posnSV.Elev;
					posnAzi			= posnSV.Azi;
				}

				if ( posnHasPosn )
				{
					colour			= null;

					if ( haveMeasurements )
					{
						// Get the mask from the position code.
						Lorlerix.API.IFixInfo fixInfo = null;
						if ( this.posnData.Position != null )
							fixInfo = this.posnData.Position.FixInfo;

						if ( fixInfo != null && fixInfo.HasMask )
						{
							double mask = fixInfo.Mask;
							if ( posnElev.AsDegree.Value < mask )
								colour = Colour.White;
							else
								colour = LorlerixColours.TheColours.Good;
						}
					}

					gloTable.Draw( g, i, row, String.Format( "{0:F1}", posnElev ), normalColour, colour );
					row++;
					gloTable.Draw( g, i, row, String.Format( "{0:F1}", posnAzi.AsHeading ), normalColour, null );
					row++;
				}
				else
				{
					row++;	row++;
				}

				/* Used */
				colour = null;

				if ( !haveMeasurements )
					colour = null;
				else if ( sv.IsUsed )
					colour = LorlerixColours.TheColours.Good;
				else
					colour = Colour.White;

				gloTable.Draw( g, i, row, "", normalColour, colour );
				row++;
			}

			g.TranslateTransform( -offsetX, -offsetY );
			return;
		}

		/// <summary>
		/// Draws a translucent rounded box holding the two-line message, centred on half the page
		/// width, with its top at offsetY. All GDI objects it creates are disposed at the end.
		/// </summary>
		private void DrawNoMeasWarning( Graphics g, int offsetY )
		{
			double width3 = this.Width / 2.0;
			double yOffset;
			double x, y, xpos, ypos;

			string error;
			string error2;
			Size				vs		= ViewSize;
			float				hMM		= (float) ( vs.Width / 600.0 );
			if ( this.isLD6 )
			{
				error  = "NO RECEIVER";
				error2 = "MEASUREMENTS";
			}
			else
			{
				error  = "LD5 NOT";
				error2 = "CONNECTED";
			}
			Font				f		= Scaler.Standard.ControlFont;
			Font				font	= new Font( f.FontFamily, (float) ((float) f.Height * hMM), f.Style, GraphicsUnit.Point );
			SizeF				sz		= Utility.MeasureString( g, error, font );
			SizeF				sz2		= Utility.MeasureString( g, error2, font);
			SizeF				sz3		= sz;
			if ( sz2.Width > sz.Width )
				sz3 = sz2;
			int					space	= Number.ClosestInt( 0.01 * sz.Width );
			// The box is as wide as the longer line plus 4.5 margins; wide is half that, so the
			// box's left edge x puts its centre at width3.
			int					width	= Number.ClosestInt( sz3.Width + 4.5*space );
			int					height	= Number.ClosestInt( (double) sz.Height + sz2.Height + 2*space );
			int					wide	= Number.ClosestInt( width * 0.5 );

			// A rounded rectangle.
			double				rad		= width / 45.0;
			xpos	= 0.0;
			x		= Number.ClosestInt( width3 - wide + xpos );
			yOffset = offsetY;
			// y holds the rounded horizontal centre (half the page width); each text line is
			// centred on it by subtracting half its own width.
			y		= Number.ClosestInt( width3  + xpos );
			ypos	= yOffset + space;
			System.Drawing.Drawing2D.GraphicsPath path = RoundedRectangle.Create( x, yOffset, width, height, rad );

			Color foreCol		= Lorlerix.API.LorlerixColours.TheColours.Foreground.Day.TheColour;
			// The fill is the day foreground colour with alpha 200, so the tables area behind it
			// stays partly visible; the outline and text use the night foreground colour.
			Color backCol		= System.Drawing.Color.FromArgb( (byte) 200, foreCol );
			SolidBrush brush	= new SolidBrush(backCol);

			g.FillPath( brush, path );
			Pen pen				= new Pen(Lorlerix.API.LorlerixColours.TheColours.Foreground.Night.TheColour, 1.5f );
			g.DrawPath(pen, path);

			Utility.DrawString( g, error,  font, Lorlerix.API.LorlerixColours.TheColours.Foreground.Night.Brush, y - sz.Width * 0.5,  ypos );
			Utility.DrawString( g, error2, font, Lorlerix.API.LorlerixColours.TheColours.Foreground.Night.Brush, y - sz2.Width * 0.5, ypos + font.Height );

			pen.Dispose();
			brush.Dispose();
			path.Dispose();
			font.Dispose();
		}

		#endregion

		#region Implementation

		#region Lists

		/// <summary>
		/// Column order here fixes the column indices the Draw* methods use: eight GPS columns and
		/// nine GLONASS columns. Adding, removing or reordering a column requires the matching
		/// change to the column counter there.
		/// </summary>
		private void InitTables()
		{
			this.timesTable = new IXMETRA.TextTable();
			this.timesTable.AddColumn( "Time (s)",				"0.0",	"{0:F1}",	IXMETRA.TextTable.Align.Right );
			this.timesTable.AddColumn( "Position (s)",			"0.0",	"{0:F1}",	IXMETRA.TextTable.Align.Right );
			this.timesTable.AddColumn( "Observations (s)",		"0.0",	"{0:F1}",	IXMETRA.TextTable.Align.Right );
			// Font sizes are in millimetres, and Calculate steps them in 0.25 increments.
			this.timesTable.FontUnit = GraphicsUnit.Millimeter;

			gpsTable = new IXMETRA.TextTable();
			gpsTable.AddColumn( "PRN",		"000",	"{0}",		IXMETRA.TextTable.Align.Right );
			gpsTable.AddColumn( "SNR (dB)",	"00.0",	"{0:F1}",	IXMETRA.TextTable.Align.Left,	0 );
			gpsTable.AddColumn( "SNR L2 (dB)", "00.0", "{0:F1}", IXMETRA.TextTable.Align.Left, 0 );
			gpsTable.AddColumn( "IODE",		"000",	"{0:F0}",	IXMETRA.TextTable.Align.Left,	0 );
			gpsTable.AddColumn( "Alm.",		"00.0", "{0:F1}",	IXMETRA.TextTable.Align.Left,	0 );
			gpsTable.AddColumn( "Elev. (\xbA)",	"00.0",	"{0:F1}",	IXMETRA.TextTable.Align.Left,	0 );

			gpsTable.AddColumn( "Azi. (\xbA)",	"000.0",	"{0:F1}",	IXMETRA.TextTable.Align.Left,	0 );
			gpsTable.AddColumn( "Used",		"X",	"{0}",		IXMETRA.TextTable.Align.Right );
			gpsTable.FontUnit = GraphicsUnit.Millimeter;


			gloTable = new IXMETRA.TextTable();
			gloTable.AddColumn( "Slot",		"000", "{0}",		IXMETRA.TextTable.Align.Right );
			gloTable.AddColumn( "Channel",	"00", "{0}",		IXMETRA.TextTable.Align.Right, 0 );
			gloTable.AddColumn( "SNR (dB)", "00.0", "{0:F1}",	IXMETRA.TextTable.Align.Left, 0 );
			gloTable.AddColumn( "SNR L2 (dB)", "00.0", "{0:F1}",IXMETRA.TextTable.Align.Left, 0 );
			gloTable.AddColumn( "tb",		"00000", "{0:F0}",	IXMETRA.TextTable.Align.Left, 0 );
			gloTable.AddColumn( "Alm.",		"00.0", "{0:F1}",	IXMETRA.TextTable.Align.Left, 0 );
			gloTable.AddColumn( "Elev. (\xbA)", "00.0", "{0:F1}", IXMETRA.TextTable.Align.Left, 0 );
			gloTable.AddColumn( "Azi. (\xbA)", "000.0", "{0:F1}", IXMETRA.TextTable.Align.Left, 0 );
			
			gloTable.AddColumn( "Used",	"X",	"{0}",		IXMETRA.TextTable.Align.Right );
			gloTable.FontUnit = GraphicsUnit.Millimeter;
		}

		#endregion

		#region Constellation

		/// <summary>
		/// Runs on every timer tick. It refreshes the position constellation copy and the almanac
		/// before rebuilding the satellite list. Populate*Constellation reads both, so this order
		/// matters. With no observation object, both counts drop to 0 and the tables are drawn
		/// empty.
		/// </summary>
		private void CalculateConstellation()
		{
			if ( this.posnData.Position != null )
				this.posnConstel.Copy( this.posnData.Position.Constellation );

			if ( this.observation != null )
				this.almanac = this.observation.Almanac;

			// The list is cleared first, so each tick rebuilds it from scratch rather than
			// accumulating satellites.
			constellation.Clear();
			if ( this.observation != null )
			{
				this.nmrGPS		= CalculateGPS();
				this.nmrGlonass	= CalculateGlonass();
			}
			else
			{
				this.nmrGPS		= 0;
				this.nmrGlonass	= 0;
			}
		}

		private int CalculateGPS()
		{
			int result;
			// Assert returns false only while no observation object can be obtained, and the count
			// is 0 in that case.
			if ( !Assert() )
				result = 0;
			else
			{
				PopulateGPSConstellation();
				result = this.constellation.GPS.NmrSV;
			}
			return result;
		}

		private int CalculateGlonass()
		{
			int result;

			if ( !Assert() )
				result = 0;
			else
			{
				PopulateGlonassConstellation();
				result = constellation.Glonass.NmrSV;
			}

			return result;
		}

		/// <summary>
		/// Returns true once an observation object is held. The first time one is obtained from the
		/// GPS controller, it subscribes to that object's almanac, measurement and position events.
		/// The subscription happens only on that null to non-null step, so handlers are never added
		/// twice.
		/// </summary>
		private bool Assert()
		{
			bool result;

			if ( this.observation != null )
				result = true;
			else
			{
				this.observation = this.gpsControl.Observation;

				if ( this.observation == null )
					result = false;
				else
				{
					this.observation.AlmanacChanged					+= new EventHandler( this.AlmanacChanged );
					this.observation.MeasChanged					+= new IXMETRA.GNSS.GNSSMeasSetHandler( this.MeasurementsChanged );
					this.observation.PositionReceived				+= new Lorlerix.API.PositionHandler( this.OnRxPosition );

					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Adds every GPS PRN that can be placed or measured. Satellites are placed by
		/// almanac-predicted elevation and azimuth at the measurement GPS time, as seen from the
		/// current position. The fallback is measured elevation, then 0/0 for measured satellites
		/// with no usable position. Without an almanac or a measurement set, nothing is added.
		/// </summary>
		private void PopulateGPSConstellation()
		{
			IGPSSVInfoSet userSet = this.constellation.GPS;

			// Both ephemeris fields are refreshed here on every tick; DrawGPSTable and
			// DrawGlonassTable read them.
			this.gpsEphemeris	= this.observation.GPSEphemeris;
			this.gloEphemeris	= this.observation.GlonassEphemeris;

			IXMETRA.GNSS.AlmanacCalculator calculator = null;
			Geog geog = null;
			FlatEarth projection = null;
			if( this.almanac != null )
			{
				calculator = new IXMETRA.GNSS.AlmanacCalculator( this.almanac as IXMETRA.GNSS.Almanac );

				IGNSSMeasSet meas = this.observation.Meas;
				if ( meas == null )
					return;

				GPSTime gpsTime = meas.GPS.GPSTime;

				if ( this.posnData != null && this.posnData.Position != null )
					geog = this.posnData.Position.Geog;

				if ( geog != (Geog) null )
					projection = new FlatEarth( geog );

				foreach ( PRN i in PRN.All )
				{
					/* If there isn't already a signal... */
					if ( userSet.Find( i ) < 0 )
					{
						bool positionHasIt = false;

						IGPSSVInfo posnSV = null;
						if ( this.posnConstel != null )
						{
							int idx = this.posnConstel.GPS.Find( i );
							if ( idx >= 0 )
							{
								posnSV = this.posnConstel.GPS.GetSV(idx);

								if ( posnSV != null && posnSV.IsUsed )
									positionHasIt = true;
							}
						}

						// Flags are assigned, not combined: a satellite used in the solution gets
						// UsedInSolution even if its almanac health is bad.
						SVInfoFlags flags = 0;
						IAlmanacGPSSV almaSV = this.almanac.FindGPSSV( i );
						if ( almaSV != null && almaSV.Health != 0 )
							flags = SVInfoFlags.BadSVAlmanac;

						if ( positionHasIt )
							flags = SVInfoFlags.UsedInSolution;

						bool okElevAzi = false;
						ECEF ecef;

						if ( projection != (FlatEarth) null )
						{
							ecef = new ECEF();
							if ( calculator.CalculatePosn( i, gpsTime, ecef ) )
							{
								IXMETRA.Coord.Grid grid = new IXMETRA.Coord.Grid();
								if ( projection.ECEFToGrid( ecef, grid ) )
								{
									// Elevation and azimuth come from the satellite's offset from
									// the projection origin, which is the current position; only
									// satellites above the horizon (elevation > 0) are added this
									// way.
									IXMETRA.Coord.Grid.Polar polar = new IXMETRA.Coord.Grid.Polar( grid - projection.GridOrigin );
									if ( polar.elevation > IXMETRA.SAngle.Zero )
									{
										constellation.AddSV( i, (Angle) polar.elevation, (Angle) polar.azimuth, flags );
										okElevAzi = true;
									}
								}
							}
						}

						if ( !okElevAzi )
						{
							bool haveMeasurements = false;

							IGPSMeasSV set = null;
							if ( this.hasMeasSet )
							{
								if ( meas != null )
								{
									int idx = meas.GPS.SV.Find( i );
									if ( idx > -1 )
										set = meas.GPS.SV.GetSV( idx );
								}

								if ( set != null )
								{
									if ( set.HasCA )
										haveMeasurements = true;
									else if ( set.HasL1 )
										haveMeasurements = true;
									else if ( set.HasL2 )
										haveMeasurements = true;
								}
							}

							if ( haveMeasurements && set.HasPosition )
							{
								// The measured elevation is used only when it is above zero;
								// otherwise a measured satellite falls through to the 0/0 entry
								// below.
								if ( set.Elev > IXMETRA.SAngle.Zero )
								{
									Angle eleva = (Angle) set.Elev;
									Angle azi	= (Angle) set.Azi;

									constellation.AddSV( i, eleva, azi, flags );
									okElevAzi = true;
									continue;
								}
							}
							if ( haveMeasurements )
							{
								// A measured satellite with no usable position is still listed, at
								// elevation 0 and azimuth 0. The Draw* methods treat that pair as
								// "no position" and leave those cells blank.
								SAngle azi = IXMETRA.SAngle.FromDegrees(0);
								SAngle elev  = IXMETRA.SAngle.FromDegrees(0);
								constellation.AddSV( i, (Angle) elev, (Angle) azi, flags );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same steps as PopulateGPSConstellation, but over every GLONASS slot. The almanac
		/// position still uses the GPS time of the measurement set. Almanac health other than 1
		/// marks a satellite as bad.
		/// </summary>
		private void PopulateGlonassConstellation()
		{
			IGlonassSVInfoSet	userSet = constellation.Glonass;

			this.gloEphemeris = this.observation.GlonassEphemeris;

			IXMETRA.GNSS.AlmanacCalculator calculator = null;
			Geog geog = null;
			FlatEarth projection = null;
            if(this.almanac != null)
			{
				calculator = new IXMETRA.GNSS.AlmanacCalculator( almanac as IXMETRA.GNSS.Almanac );

				IGNSSMeasSet meas = this.observation.Meas;
				if ( meas == null )
					return;

                GPSTime gpsTime = meas.GPS.GPSTime;

				if ( this.posnData != null && this.posnData.Position != null )
					geog = this.posnData.Position.Geog;

				if ( geog != (Geog) null )
					projection = new FlatEarth( geog );

				foreach ( Slot i in Slot.All )
				{
					/* If there isn't already a signal... */
					if ( userSet.Find( i ) < 0 )
					{
						bool positionHasIt = false;

						IGlonassSVInfo posnSV = null;
						if ( this.posnConstel != null )
						{
							int idx = this.posnConstel.Glonass.Find( i );
							if ( idx >= 0 )
							{
								posnSV = this.posnConstel.Glonass.GetSV(idx);

								if ( posnSV != null && posnSV.IsUsed )
									positionHasIt = true;
							}
						}

						SVInfoFlags flags = 0;
						IAlmanacGlonassSV almaSV = this.almanac.FindGloSV( i );
						if ( almaSV != null && almaSV.Health != 1 )
							flags = SVInfoFlags.BadSVAlmanac;

						if ( positionHasIt )
							flags = SVInfoFlags.UsedInSolution;

						bool okElevAzi = false;
						ECEF ecef;

						if ( projection != (FlatEarth) null )
						{
							ecef = new ECEF();
							if ( calculator.CalculatePosn( i, gpsTime, ecef ) )
							{
								IXMETRA.Coord.Grid grid = new IXMETRA.Coord.Grid();
								if ( projection.ECEFToGrid( ecef, grid ) )
								{
									IXMETRA.Coord.Grid.Polar polar = new IXMETRA.Coord.Grid.Polar( grid - projection.GridOrigin );

									if ( polar.elevation > IXMETRA.SAngle.Zero )
									{
										constellation.AddSV( i, (Angle) polar.elevation, (Angle) polar.azimuth, flags );
										okElevAzi = true;
									}
								}
							}
						}

						if ( !okElevAzi )
						{
							bool haveMeasurements = false;

							IGlonassMeasSV set = null;
							if ( this.hasMeasSet )
							{
								if ( meas != null )
								{
									int idx = meas.Glonass.SV.Find( i );
									if ( idx > -1 )
										set = meas.Glonass.SV.GetSV( idx );
								}

								if ( set != null )
								{
									if ( set.HasCA )
										haveMeasurements = true;
									else if ( set.HasL1 )
										haveMeasurements = true;
									else if ( set.HasL2 )
										haveMeasurements = true;
								}
							}

							if ( haveMeasurements && set.HasPosition )
							{
								if ( set.Elev > IXMETRA.SAngle.Zero )
								{
									Angle eleva = (Angle) set.Elev;
									Angle azi	= (Angle) set.Azi;

									constellation.AddSV( i, eleva, azi, flags );
									okElevAzi = true;
									continue;
								}
							}
							if ( haveMeasurements )
							{

								SAngle azi = IXMETRA.SAngle.FromDegrees(0);
								SAngle elev  = IXMETRA.SAngle.FromDegrees(0);
								constellation.AddSV( i, (Angle) elev, (Angle) azi, flags );
							}
						}
					}
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Does nothing; the almanac is picked up from the observation on every tick by
		/// CalculateConstellation instead.
		/// </summary>
		private void AlmanacChanged( object sender, EventArgs args )
		{
			return;
		}

		private void MeasurementsChanged( IXMETRA.GNSS.IGNSSMeasSet meas )
		{
			// The set is kept even when empty, but only a set with at least one GPS or GLONASS
			// satellite resets the observation age.
			this.gnssMeas = meas;
			if ( this.gnssMeas == null )
				return;

			int gpsN	= this.gnssMeas.GPS.All.Count;
			int gloN	= this.gnssMeas.Glonass.All.Count;

			if ( gpsN + gloN > 0 )
			{
				this.msObsRx = (int) IXMETRA.Timer.AgeMS;
			}
		}

		/// <summary>
		/// Timer tick, and the one place where ages and hasMeasSet are recomputed. Example: timer
		/// at 12000 and msObsRx at 9500 give obsRxSeconds = 2.5. That is not above 2.5, so the set
		/// still counts as fresh if it is non-null and non-empty.
		/// </summary>
		private void OnUpdate( object sender, EventArgs args )
		{
			int		msNow;
			msNow	= (int) IXMETRA.Timer.AgeMS;

			this.timeRxSeconds	= (msNow - this.msTimeRx) / 1000.0;
			this.posRxSeconds	= (msNow - this.msPosRx ) / 1000.0;
			this.obsRxSeconds	= (msNow - this.msObsRx ) / 1000.0;

			// hasMeasSet must be settled before CalculateConstellation, because the populate
			// methods use it to decide which satellites count as measured.
			this.hasMeasSet		= true;

			if ( this.obsRxSeconds > 2.5 )
				this.hasMeasSet = false;
			else if ( this.gnssMeas == null )
				this.hasMeasSet = false;
			else
			{
				int gpsN	= this.gnssMeas.GPS.All.Count;
				int gloN	= this.gnssMeas.Glonass.All.Count;

				if ( gpsN + gloN == 0 )
					this.hasMeasSet = false;
			}

			CalculateConstellation();
			SetRedraw();
			return;
		}

		#endregion

		#endregion
	}
}
