/*
 * Lays out GPS measurement data as a grid of text cells through a TextTable with fifteen fixed
 * columns, giving each satellite three rows for its CA, L1 and L2 signals. Assigning a measurement
 * set recomputes the suggested pixel size and raises SizeChanged only when that size actually
 * differs. Draw computes the layout, draws the titles, then writes each satellite's PRN and, when
 * known, its elevation and azimuth on the first of its rows. The per-signal values go into columns
 * 4 onward through a shared cursor, currentCol, which every written or skipped value advances, so
 * a missing value never shifts later ones out of their columns.
 */
using System;
using System.Drawing;

namespace IXMETRA.GNSS
{
  /// <summary>
  /// Draws a table of GPS Measurement information.
  /// </summary>
  public class GPSMeasTable
  {
    // --------------------------------------------------------------
    // Events.
    // --------------------------------------------------------------
    private EventHandler sizeChanged;

    /// <summary>
    /// Raised by UpdateSize after the suggested size has changed, for example when a new set has a
    /// different satellite count or the font size changes.
    /// </summary>
    public event EventHandler SizeChanged
    {
      add { sizeChanged += value; }
      remove { sizeChanged -= value; }
    }

    // --------------------------------------------------------------
    // Construction and Destruction.
    // --------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <see cref="GPSMeasTable"/> class.
    /// </summary>
    public GPSMeasTable()
    {
      this.meas = null;
      this.textTable = new TextTable();
      // The order of these calls fixes the column indexes used when drawing: PRN 0, Elev 1, Azi 2,
      // Freq 3, then SNR 4 through PhaseSD 14, which is the sequence WriteDetailsToRow walks with
      // its cursor.
      this.textTable.AddColumn("PRN", "00", TextTable.Align.Centre);
      this.textTable.AddColumn("Elev", "  00.0  ", TextTable.Align.Centre);
      this.textTable.AddColumn("Azi", " 000.0  ", TextTable.Align.Centre);
      this.textTable.AddColumn("Freq", " 000.0  ", TextTable.Align.Centre);

      this.textTable.AddColumn("SNR", "000.00", TextTable.Align.Centre);
      this.textTable.AddColumn("Range", "    0000000000.00  ", TextTable.Align.Centre);
      this.textTable.AddColumn("RangeSD", "    00.00  ", TextTable.Align.Centre);
      this.textTable.AddColumn("CycleSlipRet", "  PossibleSlip  ", TextTable.Align.Centre);
      this.textTable.AddColumn("Dopler", "    0000.00  ", TextTable.Align.Centre);
      this.textTable.AddColumn("DopplerSD", "    00.00  ", TextTable.Align.Centre);
      this.textTable.AddColumn("SmoothRange", "    0000000000.00  ", TextTable.Align.Centre);
      this.textTable.AddColumn("SmoothRangeSD", "    00.00  ", TextTable.Align.Centre);
      this.textTable.AddColumn("LockTime", "    000.00  ", TextTable.Align.Centre);
      this.textTable.AddColumn("Phase", "    0000000000.00  ", TextTable.Align.Centre);
      this.textTable.AddColumn("PhaseSD", "    00.00  ", TextTable.Align.Centre);

      // Puts the cursor on column 4, the SNR column, where every measurement row starts.
      this.ResetCurrentCol();

      this.size = new Size();
      // With no measurement set yet, the satellite count is 0, so the height computes to 0.
      this.UpdateSize();
    }

    // --------------------------------------------------------------
    // Public Properties.
    // --------------------------------------------------------------
    /// <summary>
    /// Gets / Sets the font size.
    /// </summary>
    public float FontSize
    {
      get { return this.textTable.FontSize; }
      set
      {
        this.textTable.SetFontSize(value);
        // A new font changes the table's cell width and height, so the suggested size is
        // recomputed.
        this.UpdateSize();
      }
    }

    /// <summary>
    /// Gets or sets the GPS meas data.
    /// </summary>
    public IGPSMeasSet MeasSet
    {
      get { return this.meas; }
      set { this.OnGPSMeasSet(value); }
    }

    /// <summary>
    /// Gets the suggested size of the table of information.
    /// </summary>
    public Size Size
    {
      get { return this.size; }
    }

    // --------------------------------------------------------------
    // Event Handlers.
    // --------------------------------------------------------------
    public void OnGPSMeasSet(IGPSMeasSet measIn)
    {
      this.meas = measIn;
      // A different satellite count changes the height, while a set with the same count leaves the
      // size equal and raises no event.
      this.UpdateSize();
    }


    // --------------------------------------------------------------
    // Rendering Methods.
    // --------------------------------------------------------------
    /// <summary>
    /// Draws the table at the given offset.
    /// </summary>
    /// <param name="g">The graphics to draw on.</param>
    public void Draw(Graphics g, int x, int y)
    {
      g.TranslateTransform(x, y);
      this.Draw(g);
      // Reverses the offset applied above so the caller's transform is restored after drawing.
      g.TranslateTransform(-x, -y);
    }

    /// <summary>
    /// Draws the table.
    /// </summary>
    /// <param name="g">The graphics to draw on.</param>
    public void Draw(Graphics g)
    {
      // Layout is computed against this Graphics on every call, and the titles are drawn even when
      // there is no data.
      this.textTable.Calculate(g);
      this.textTable.DrawTitle(g);

      if (this.meas == null) return;

      for (int i = 0, num = this.meas.SV.Count; i < num; ++i)
      {
        IGPSMeasSV sv = this.meas.SV[i];

        // Three rows per satellite, e.g. satellite index 2 uses rows 6, 7 and 8 for CA, L1 and L2.
        int iRow = 3*i;

        this.textTable.Draw(g, iRow, 0, string.Format("{0} ", sv.PRN));

        if (sv.HasPosition)
        {
          this.textTable.Draw(g, iRow, 1, string.Format("{0:f1}", sv.Elev.AsDegree));
          this.textTable.Draw(g, iRow, 2, string.Format("{0:f1}", sv.Azi.AsHeading));
        }

        // draw frequency.
        this.textTable.Draw(g, iRow, 3, string.Format("CA"));
        this.textTable.Draw(g, iRow + 1, 3, string.Format("L1"));
        this.textTable.Draw(g, iRow + 2, 3, string.Format("L2"));

        // Each call resets the cursor to column 4 before filling its row.
        this.WriteDetailsToRow(g, iRow, sv.CA);
        this.WriteDetailsToRow(g, iRow + 1, sv.L1);
        this.WriteDetailsToRow(g, iRow + 2, sv.L2);
      }
    }

    private void WriteDetailsToRow(Graphics g, int iRow, IGPSMeas meas)
    {
      // The reset comes before the null check, so a missing signal leaves its row blank and the
      // next call still starts at column 4.
      this.ResetCurrentCol();

      if (meas == null)
      {
        return;
      }

      if (meas.HasSNR)
      {
        this.WriteEntry(g, string.Format("{0:00.0}", meas.SNR), iRow);
      }
      else
      {
        // Skip widths match what a written value would take: 1 for a single entry, 2 for a value
        // plus its SD.
        this.ShiftCol(1);
      }


      // range.
      if (meas.HasRange)
      {
        this.WriteQValue(g, meas.Range, iRow);
      }
      else
      {
        this.ShiftCol(2);
      }

      // cycle slip retry
      if (meas.HasCycleSlip)
      {
        this.WriteEntry(g, string.Format(" {0} ", meas.CycleSlip), iRow);
      }
      else
      {
        this.ShiftCol(1);
      }

      // doppler.
      if (meas.HasDoppler)
      {
        this.WriteQValue(g, meas.Doppler, iRow);
      }
      else
      {
        this.ShiftCol(2);
      }

      // smooth range.
      if (meas.HasSmoothRange)
      {
        this.WriteQValue(g, meas.SmoothRange, iRow);
      }
      else
      {
        this.ShiftCol(2);
      }

      // lock time.
      if (meas.HasLockTime)
      {
        this.WriteEntry(g, string.Format("  {0:000.00}", meas.LockTime), iRow);
      }
      else
      {
        this.ShiftCol(1);
      }

      // phase.
      if (meas.HasPhase)
      {
        this.WriteQValue(g, meas.Phase, iRow);
      }
      else
      {
        this.ShiftCol(2);
      }
    }

    /// <summary>
    /// Always advances the cursor by exactly two: the value column, then the SD column, which is
    /// drawn only when the QValue is valid.
    /// </summary>
    private void WriteQValue(Graphics g, QValue qValue, int iRow)
    {
      this.WriteEntry(g, string.Format("  {0:0.00}", qValue.Value), iRow);
      if (qValue.IsValid)
      {
        this.WriteEntry(g, string.Format("  {0:00.00}", qValue.SD), iRow);
      }
      else
      {
        this.ShiftCol(1);
      }
    }

    private void ResetCurrentCol()
    {
      this.currentCol = 4;
    }

    private void WriteEntry(Graphics g, string toWrite, int iRow)
    {
      this.textTable.Draw(g, iRow, this.currentCol, toWrite);
      ++this.currentCol;
    }

    private void ShiftCol(int num)
    {
      this.currentCol += num;
    }

    // --------------------------------------------------------------
    // Private Methods.
    // --------------------------------------------------------------
    private void UpdateSize()
    {
      int num = (this.meas == null) ? 0 : this.meas.SV.Count;
      // TextTable.Height is used as the height of one row and is multiplied by three rows per
      // satellite, e.g. a height of 12.5 with 4 satellites gives 12.5*4*3 = 150.
      Size newSize = new Size(Number.ClosestInt(this.textTable.Width),
        Number.ClosestInt(this.textTable.Height*num*3d));
      // Returning on an equal size keeps SizeChanged from firing when nothing changed.
      if (this.size == newSize) return;

      this.size = newSize;

      // The delegate is copied to a local so a handler removed after the null check cannot cause a
      // null call.
      EventHandler handler = this.sizeChanged;
      if (handler != null) handler(this, EventArgs.Empty);
    }

    // --------------------------------------------------------------
    // Fields.
    // --------------------------------------------------------------
    IGPSMeasSet meas;
    TextTable textTable;	// to do table work.

    Size size;

    /// <summary>
    /// Column cursor shared by WriteEntry, ShiftCol and ResetCurrentCol, and valid only within one
    /// row's writing.
    /// </summary>
    private int currentCol;
  }
}
