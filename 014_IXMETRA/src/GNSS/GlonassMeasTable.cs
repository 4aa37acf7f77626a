// GlonassMeasTable.cs
// Jan 4, 2017

using System;
using System.Drawing;

namespace IXMETRA.GNSS {
	/// <summary>
	/// Draws a measurement set as a text table with three rows per satellite (CA, L1, L2): fixed
	/// columns for slot, elevation and azimuth, then measurement columns filled left to right from
	/// a shared column cursor.
	/// </summary>
	public class GlonassMeasTable {
		private IGlonassMeasSet meas;
		private TextTable textTable;
		private Size size;
		/// <summary>
		/// This is the next column WriteEntry draws into; ShiftCol moves it past absent fields, and
		/// ResetCurrentCol sets it back to 4, the SNR column, at the start of each row.
		/// </summary>
		private int currentCol;

		public GlonassMeasTable() {
			meas = null;
			textTable = new TextTable();
			// Column indices follow this order: 0 Slot, 1 Elev, 2 Azi, 3 Freq (which holds the CA,
			// L1, L2 label), 4 SNR, then 5 to 14 for the measurement values and their SDs;
			// WriteDetailsToRow depends on this order.
			textTable.AddColumn("Slot", "00", TextTable.Align.Centre);
			textTable.AddColumn("Elev", "  00.0  ", TextTable.Align.Centre);
			textTable.AddColumn("Azi", " 000.0  ", TextTable.Align.Centre);
			textTable.AddColumn("Freq", " 000.0  ", TextTable.Align.Centre);
			textTable.AddColumn("SNR", "000.00", TextTable.Align.Centre);
			textTable.AddColumn("Range", "    0000000000.00  ", TextTable.Align.Centre);
			textTable.AddColumn("RangeSD", "    00.00  ", TextTable.Align.Centre);
			textTable.AddColumn("CycleSlipRet", "  PossibleSlip  ", TextTable.Align.Centre);
			textTable.AddColumn("Dopler", "    0000.00  ", TextTable.Align.Centre);
			textTable.AddColumn("DopplerSD", "    00.00  ", TextTable.Align.Centre);
			textTable.AddColumn("SmoothRange", "    0000000000.00  ", TextTable.Align.Centre);
			textTable.AddColumn("SmoothRangeSD", "    00.00  ", TextTable.Align.Centre);
			textTable.AddColumn("LockTime", "    000.00  ", TextTable.Align.Centre);
			textTable.AddColumn("Phase", "    0000000000.00  ", TextTable.Align.Centre);
			textTable.AddColumn("PhaseSD", "    00.00  ", TextTable.Align.Centre);
			ResetCurrentCol();
			size = new Size();
			// The size is computed here before any subscriber can be attached, so construction
			// raises SizeChanged to no handler.
			UpdateSize();
		}

        public float FontSize {
            get {
                return textTable.FontSize;
            }
            set {
                textTable.SetFontSize(value);
                UpdateSize();
            }
        }

        public IGlonassMeasSet MeasSet {
            get {
                return meas;
            }
            set {
                // Setting goes through OnGPSMeasSet, so the height is recomputed for the new
                // satellite count and SizeChanged can fire.
                OnGPSMeasSet(value);
            }
        }
        public Size Size {
            get {
                return size;
            }
        }
        public event EventHandler SizeChanged;

		public void OnGPSMeasSet(IGlonassMeasSet measIn) {
			meas = measIn;
			UpdateSize();
		}

		public void Draw(System.Drawing.Graphics g, int x, int y) {
			// The table draws at its own origin, and the translation is undone afterwards so later
			// drawing on g is not offset.
			g.TranslateTransform(x, y);
			Draw(g);
			g.TranslateTransform(-x, -y);
		}

		public void Draw(System.Drawing.Graphics g) {

			// Calculate is on visible
			textTable.Calculate(g);

			// Draw the title
			textTable.DrawTitle(g);

			// Stop if no meas
			if (meas == null) {
				return;
			}

			// Stop if no sv list
			IGlonassMeasSVList measSVList = meas.SV;
			if (measSVList == null) {
				return;
			}

			// Otherwise, loop through the SV to draw
			int nmrSV = measSVList.NmrSV;
			for (int iSV = 0; iSV < nmrSV; iSV++) {
				IGlonassMeasSV measSV = measSVList.GetSV(iSV);
				if (measSV == null) {
					continue;
				}
				// Each satellite takes three rows chosen by its index, so iSV 2 uses rows 6, 7 and
				// 8. A null entry leaves its three rows blank instead of moving later satellites
				// up.
				int row = 3 * iSV;

				// Write slot first
				textTable.Draw(g, row, 0, string.Format("{0} ", measSV.Slot));

				// Write info if there
				if (measSV.HasInfo) {
					textTable.Draw(g, row, 1, string.Format("{0:f1}", measSV.Elev.AsDegree));
					textTable.Draw(g, row, 2, string.Format("{0:f1}", measSV.Azi.AsHeading));
				}

				// Write type column
				textTable.Draw(g, row, 3, string.Format("CA"));
				textTable.Draw(g, row + 1, 3, string.Format("L1"));
				textTable.Draw(g, row + 2, 3, string.Format("L2"));

				// Write the details
				WriteDetailsToRow(g, row, measSV.CA);
				WriteDetailsToRow(g, row + 1, measSV.L1);
				WriteDetailsToRow(g, row + 2, measSV.L2);
			}
		}

		private void WriteDetailsToRow(Graphics g, int iRow, IGlonassMeas meas) {
			ResetCurrentCol();
			if (meas == null) {
				return;
			}

			// Write the SNR
			if (meas.HasSNR) {
				WriteEntry(g, string.Format("{0:00.0}", meas.SNR), iRow);
			} else {
				// Every absent field still moves the cursor by its width (1 for a single entry, 2
				// for a value plus SD), so later fields stay in their columns. With or without
				// SNR, the Range value lands in column 5.
				ShiftCol(1);
			}

			// Write the Range
			if (meas.HasRange) {
				WriteQValue(g, meas.Range, iRow);
			} else {
				ShiftCol(2);
			}

			// writ ethe cycle slip
			if (meas.HasCycleSlip) {
				WriteEntry(g, string.Format(" {0} ", meas.CycleSlip), iRow);
			} else {
				ShiftCol(1);
			}

			// Write the Doppler
			if (meas.HasDoppler) {
				WriteQValue(g, meas.Doppler, iRow);
			} else {
				ShiftCol(2);
			}

			// Smooth Range
			if (meas.HasSmoothRange) {
				WriteQValue(g, meas.SmoothRange, iRow);
			} else {
				ShiftCol(2);
			}

			// Lock Times
			if (meas.HasLockTime) {
				WriteEntry(g, string.Format("  {0:000.00}", meas.LockTime), iRow);
			} else {
				ShiftCol(1);
			}

			// Phase
			if (meas.HasPhase) {
				WriteQValue(g, meas.Phase, iRow);
			} else {
				ShiftCol(2);
			}


		}

		private void WriteQValue(Graphics g, QValue qValue, int iRow) {
			// The value is always written; the SD cell is filled only when IsValid and is
			// otherwise skipped to keep the columns aligned.
			WriteEntry(g, string.Format("  {0:0.00}", qValue.Value), iRow);

			if (qValue.IsValid) {
				WriteEntry(g, string.Format("  {0:00.00}", qValue.SD), iRow);
			} else {
				ShiftCol(1);
			}
		}

		private void ResetCurrentCol() {
			currentCol = 4;
		}

		private void WriteEntry(Graphics g, string toWrite, int iRow) {
			textTable.Draw(g, iRow, currentCol, toWrite);
			currentCol++;
		}

		private void ShiftCol(int num) {
			currentCol += num;
		}

		private void UpdateSize() {
			// Height is three rows per satellite; with no set the height is zero. A set without
			// an SV list also gives zero height, as in Draw.
			int nmrSV = (meas == null || meas.SV == null) ? 0 : meas.SV.NmrSV;
			// The height is the row height times three rows per satellite, rounded; a row height
			// of 12.0 with 4 satellites gives 144.
			Size newSize = new Size(Number.ClosestInt(textTable.Width),
				Number.ClosestInt(textTable.Height * nmrSV * 3));
			if (size == newSize) {
				return;
			}
			size = newSize;
			// Copying the handler to a local stops a concurrent unsubscribe from clearing it
			// between the null check and the call.
			EventHandler handler = this.SizeChanged;
			if (null != handler) {
				handler(this, EventArgs.Empty);
			}
		}
	}
}
