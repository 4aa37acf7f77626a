/*
 * A Windows Forms window that paints the measurements of a GPS measurement list as a text grid.
 * Init builds a thirteen-column table once. SetList replaces the list and requests a repaint.
 * OnPaint sizes the table against the current Graphics, draws a header in row 0, and then hands
 * each measurement to WriteDetailsToRow for rows 1 onward.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Lorlerix.API.GNSSDevice
{
/// <summary>
/// Displays a table with the measurements of a GPS measurement list.
/// </summary>
public class GPSMeasListViewer : Form
{
	/// <summary>
	/// Column layout that both the header and the data rows draw into, addressed by row and column
	/// index.
	/// </summary>
	IXMETRA.TextTable textTable;
	IXMETRA.GNSS.IGPSMeasList list;
	#region Designer Created

	private System.ComponentModel.IContainer components = null;

	protected override void Dispose( bool disposing )
	{
		if ( disposing && ( components != null ) )
		{
			components.Dispose();
		}
		base.Dispose( disposing );
	}
	private void InitializeComponent()
	{
	    this.SuspendLayout();
	    //
	    // GPSMeasViewer
	    //
	    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	    this.ClientSize = new System.Drawing.Size(815, 579);
	    this.Name = "GPSMeasViewer";
	    this.Text = "GPSMeasViewer";
	    this.ResumeLayout(false);

	}
	#endregion
	public GPSMeasListViewer()
	{
		Init();
	}
	/// <summary>
	/// Runs only while no list exists, so a second call keeps the existing list and columns. It
	/// starts with an empty list, so the first paint shows only the header.
	/// </summary>
	public void Init()
	{
		if ( list != null )
		return;
		list = new IXMETRA.GNSS.GPSMeasList();
		textTable = new IXMETRA.TextTable();
		
		// The order of these calls fixes the column indices 0 to 12 that OnPaint and
		// WriteDetailsToRow use.
		textTable.AddColumn("PRN", " 00.00  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("Freqy", " CA ", IXMETRA.TextTable.Align.Centre);
		textTable.AddColumn("SNR", "000.00", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("Range", "    0000000000.00  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("RangeSD", "    00.00  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("CycleSlipRet", "  PossibleSlip  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("Dopler", "    0000.00  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("DopplerSD", "    00.00  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("SmoothRange", "    0000000000.00  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("SmoothRandeSD", "    00.00  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("LockTime", "    000.00  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("Phase", "    0000000000.00  ", IXMETRA.TextTable.Align.Right);
		textTable.AddColumn("PhaseSD", "    00.00  ", IXMETRA.TextTable.Align.Right);
	}

	/// <summary>
	/// The index moves past a field's columns even when the measurement lacks that field, so later
	/// values stay under their headers. Range, Doppler, smooth range and phase each take two
	/// columns, value then SD, so the columns run: PRN 0, Freq 1, SNR 2, Range 3 and 4, cycle slip
	/// 5, Doppler 6 and 7, smooth range 8 and 9, lock time 10, phase 11 and 12.
	/// </summary>
	void WriteDetailsToRow( Graphics g, int iRow, IXMETRA.GNSS.IGPSMeas meas )
	{
		if ( meas == null )
		return;
		int index = 0;
		textTable.Draw( g, iRow, index++, meas.PRN.ToString() );
		textTable.Draw( g, iRow, index++, string.Format("{0:00.0}", meas.Freqy.Name) );
		
		if ( meas.HasSNR )
		textTable.Draw( g, iRow, index, string.Format("{0:00.0}", meas.SNR) );
		index++;
		
		if ( meas.HasRange ) 
		{
			IXMETRA.QValue range = meas.Range;
			textTable.Draw( g, iRow, index, string.Format("  {0:00000000.00}", range.Value ));
			// The SD cell is left blank unless the value reports itself valid, while the value
			// cell is still drawn.
			if ( range.IsValid )
			textTable.Draw( g, iRow, index+1, string.Format("  {0:00.00}", range.SD ));
		}
		index += 2;
			textTable.Draw( g, iRow, index++, string.Format(" {0} ", meas.CycleSlip ));
		if ( meas.HasDoppler )
		{
						IXMETRA.QValue doppler = meas.Doppler;
			textTable.Draw( g, iRow, index, string.Format("  {0:0000.00}", doppler.Value ));
			if ( doppler.IsValid )
			textTable.Draw( g, iRow, index+1, string.Format("  {0:00.00}", doppler.SD ));
		}
		index += 2;
		if ( meas.HasSmoothRange )
		{
		IXMETRA.QValue smooth = meas.SmoothRange;
		textTable.Draw( g, iRow, index, string.Format("  {0:00000000.00}", smooth.Value ) );
		
		if ( smooth.IsValid )
		textTable.Draw( g, iRow, index+1, string.Format("  {0:00.00}", smooth.SD ) );
		}
		index += 2;
		if ( meas.HasLockTime )
		textTable.Draw( g, iRow, index, string.Format("  {0:000.00}", meas.LockTime) );
		index++;
		
		if ( meas.HasPhase )
		{
		IXMETRA.QValue phase = meas.Phase;
		
		textTable.Draw( g, iRow, index, string.Format("  {0:00000000.00}", phase.Value) );
		if ( phase.IsValid )
		textTable.Draw( g, iRow, index+1, string.Format("  {0:00.00}", phase.SD) );
		}
	}
	public void SetList(IXMETRA.GNSS.IGPSMeasList _list)
	{
		list = _list;
		// Invalidate leads to OnPaint, which draws nothing when the new list is null.
		Invalidate();
	}

	#region Overrides

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint (e);
		Graphics g = e.Graphics;

		float x = 2.0f;
		float y = 2.0f;

		if ( textTable == null )
		return;
		if ( list == null )
		return;

		// Offsets the whole table by 2 pixels right and down; the opposite translation at the end
		// undoes it on the shared Graphics.
		g.TranslateTransform(x, y);
		// Calculate runs before any Draw call so it can use this paint's Graphics.
		textTable.Calculate(g);

		// write the header
		textTable.Draw( g, 0, 0, string.Format( "PRN" ) );
		textTable.Draw( g, 0, 1, string.Format( "Freq" ) );
		textTable.Draw( g, 0, 2, string.Format( "SNR" ) );
		textTable.Draw( g, 0, 3, string.Format( "Range" ) );
		textTable.Draw( g, 0, 4, string.Format( "RangeSD" ) );
		textTable.Draw( g, 0, 5, string.Format( "CycleSlipRet" ) );
		textTable.Draw( g, 0, 6, string.Format( "Doppler" ) );
		textTable.Draw( g, 0, 7, string.Format( "DopplerSD" ) );
		textTable.Draw( g, 0, 8, string.Format( "SmoothRange" ) );
		textTable.Draw( g, 0, 9, string.Format( "SRangeSD" ) );
		textTable.Draw( g, 0, 10, string.Format( "LockTime" ) );
		textTable.Draw( g, 0, 11, string.Format( "Phase" ) );
		textTable.Draw( g, 0, 12, string.Format( "PhaseSD" ) );

		// Data rows start at 1 because row 0 holds the header.
		int count = 1;
		foreach (IXMETRA.GNSS.IGPSMeas meas in list)
		{
			WriteDetailsToRow( g, count, meas );
			count++;
		}

		g.TranslateTransform(-x, -y);
	}

	#endregion

}
}
