/*
 * Shows one toggle button per Glonass slot and, for the slot the user selects, paints a table of
 * that satellite's ephemeris records. The constructor builds the form, tags each button with its
 * Slot through InitSlots and sets up the table columns. AssertEphemeris then brings each button's
 * enabled and checked state into line with the ephemeris and the single active satellite. It runs
 * at start-up, after each button toggle via OnSlot, and whenever EphemerisChanged is called.
 * OnPaint writes row labels into column 0 and one column per record, with currentRow as the shared
 * row cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace IXMETRA.GNSS
{
	public partial class GlonassEphemerisViewer : System.Windows.Forms.Form
	{
		private IGlonassEphemeris ephemeris;
		/// <summary>
		/// The satellite whose records are painted; null means nothing is selected, so at most one
		/// button ends up checked.
		/// </summary>
		private IGlonassEphemerisSV active;
		/// <summary>
		/// Index i holds the button for slot i+1; UpdateButtonColours indexes by slot number, so
		/// InitSlots must add the buttons in slot order.
		/// </summary>
		private List<CheckBox> slots;
		private IColour healthyColour;
		private IColour unhealthyColour;
		private IColour depressedUnhealthyColour;
		/// <summary>
		/// Column widths come from the sample strings passed to AddColumn: a label column followed
		/// by three right-aligned value columns.
		/// </summary>
		private TextTable textTable;
		/// <summary>
		/// Row cursor that AddEntry advances and ResetCurrentRow sets back to zero at the start of
		/// each column.
		/// </summary>
		private int currentRow;

		public GlonassEphemerisViewer(IGlonassEphemeris _ephemeris) : this(_ephemeris, string.Empty)
		{
		}

		public GlonassEphemerisViewer(IGlonassEphemeris _ephemeris, string title)
		{
			Text += title;
			// The buttons are created here, so this must run before InitSlots touches them.
			InitializeComponent();
			ephemeris = _ephemeris;
			slots = new List<CheckBox>();
			InitSlots();
			healthyColour = Colour.Black;
			unhealthyColour = Colour.Mix(Colour.Yellow, Colour.Maroon, 0.2);
			depressedUnhealthyColour = Colour.Mix(unhealthyColour, Colour.Grey, 0.5);
			textTable = new TextTable();
			textTable.AddColumn("Pararmeter", "Accel d2X");
			textTable.AddColumn("", "0000000000.000000000000000000", TextTable.Align.Right);
			textTable.AddColumn("", "0000000000.000000000000000000", TextTable.Align.Right);
			textTable.AddColumn("", "0000000000.000000000000000000", TextTable.Align.Right);
			// Initial sync, so buttons for slots absent from the ephemeris are disabled before the
			// form is first shown.
			AssertEphemeris(this, EventArgs.Empty);
		}

		/// <summary>
		/// Each button's Tag carries its Slot, which OnSlot and AssertEphemeris read back with a
		/// cast.
		/// </summary>
		private void InitSlots()
		{
			glo01box.Tag = new Slot(1);
			glo01box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo01box);
			glo02box.Tag = new Slot(2);
			glo02box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo02box);
			glo03box.Tag = new Slot(3);
			glo03box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo03box);
			glo04box.Tag = new Slot(4);
			glo04box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo04box);
			glo05box.Tag = new Slot(5);
			glo05box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo05box);
			glo06box.Tag = new Slot(6);
			glo06box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo06box);
			glo07box.Tag = new Slot(7);
			glo07box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo07box);
			glo08box.Tag = new Slot(8);
			glo08box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo08box);
			glo09box.Tag = new Slot(9);
			glo09box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo09box);
			glo10box.Tag = new Slot(10);
			glo10box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo10box);
			glo11box.Tag = new Slot(11);
			glo11box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo11box);
			glo12box.Tag = new Slot(12);
			glo12box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo12box);
			glo13box.Tag = new Slot(13);
			glo13box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo13box);
			glo14box.Tag = new Slot(14);
			glo14box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo14box);
			glo15box.Tag = new Slot(15);
			glo15box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo15box);
			glo16box.Tag = new Slot(16);
			glo16box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo16box);
			glo17box.Tag = new Slot(17);
			glo17box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo17box);
			glo18box.Tag = new Slot(18);
			glo18box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo18box);
			glo19box.Tag = new Slot(19);
			glo19box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo19box);
			glo20box.Tag = new Slot(20);
			glo20box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo20box);
			glo21box.Tag = new Slot(21);
			glo21box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo21box);
			glo22box.Tag = new Slot(22);
			glo22box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo22box);
			glo23box.Tag = new Slot(23);
			glo23box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo23box);
			glo24box.Tag = new Slot(24);
			glo24box.CheckedChanged += new EventHandler(OnSlot);
			slots.Add(glo24box);
		}

		/// <summary>
		/// Public handler for outside changes to the ephemeris: re-syncs the buttons and forces a
		/// repaint.
		/// </summary>
		public void EphemerisChanged(object sender, EventArgs args)
		{
			AssertEphemeris(sender, args);
			Invalidate();
		}

		private void AssertEphemeris(object sender, EventArgs args)
		{
			foreach (CheckBox box in slots)
			{
				Slot slot = (Slot)box.Tag;
				// A slot the ephemeris does not contain cannot be selected.
				box.Enabled = ephemeris.Contains(slot);
				bool isChecked = box.Checked;
				bool isActive = active != null && active.Slot == slot;
				// Setting Checked raises CheckedChanged and re-enters OnSlot. For example, with
				// slot 3 active the user checks slot 5: active becomes slot 5, box 3 is unchecked
				// here, and its OnSlot returns early because the active slot is 5.
				if (isChecked != isActive)
				{
					box.Checked = isActive;
				}
			}
			UpdateButtonColours();
		}

		private void OnSlot(object sender, EventArgs args)
		{
			CheckBox checkBox = sender as CheckBox;
			if (checkBox == null)
			{
				return;
			}
			Slot slot = (Slot)checkBox.Tag;
			if (!checkBox.Checked)
			{
				// An uncheck that does not concern the active slot, such as the one
				// AssertEphemeris makes, leaves the selection alone.
				if (active == null || active.Slot != slot)
				{
					return;
				}
				active = null;
			}
			else
			{
				// If Find gives null, active stays null and the following AssertEphemeris unchecks
				// this box again.
				active = ephemeris.Find(slot);
			}
			AssertEphemeris(sender, args);
			Invalidate();
		}

		private void UpdateButtonColours()
		{
			// Matches the 24 buttons held in slots.
			int slotCount = 24;
			for (int i = 1; i <= slotCount; i++)
			{
				IGlonassEphemerisSV sv = ephemeris.Find(new Slot(i));
				if (sv != null)
				{
					CheckBox box = slots[i - 1];
					// Only slots with data are shaded, darker for the checked one.
					box.BackColor = (box.CheckState == CheckState.Checked) ? Color.DarkGray : Color.LightGray;
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			// The heading sits 15 pixels below the lower row of buttons, and the table starts 15
			// pixels below the heading.
			Point pt = new Point(100, glo13box.Bottom + 15);
			float offsetX = 0f;
			float offsetY = (float)(pt.Y + 15);
			if (active == null)
			{
				g.DrawString("No Ephemeris Selected", new Font("Trebuchet", textTable.FontSize), Brushes.Black, pt);
				return;
			}
			IColour healthColour = healthyColour;
			g.DrawString(string.Format("Glonass Ephemeride {0} Selected", active.Slot), new Font("Trebuchet", textTable.FontSize), healthColour.Brush, pt);
			// Table rows are drawn relative to this origin. The early return above comes before
			// the translation, so only this path has to undo it at the end.
			g.TranslateTransform(offsetX, offsetY);
			// Lets the table measure its layout with this Graphics before any Draw call.
			textTable.Calculate(g);
			ResetCurrentRow();
			// Labels fill column 0, and their order must match the order of the values written in
			// the loop below, row for row.
			AddEntry(g, "Channel", 0);
			AddEntry(g, "ToI", 0);
			AddEntry(g, "Day Num", 0);
			AddEntry(g, "Tk", 0);
			AddEntry(g, "Tb", 0);
			AddEntry(g, "Posn X", 0);
			AddEntry(g, "Posn Y", 0);
			AddEntry(g, "Posn Z", 0);
			AddEntry(g, "Vel dX", 0);
			AddEntry(g, "Vel dY", 0);
			AddEntry(g, "Vel dZ", 0);
			AddEntry(g, "Accel dX2", 0);
			AddEntry(g, "Accel dY2", 0);
			AddEntry(g, "Accel dZ2", 0);
			AddEntry(g, "En", 0);
			AddEntry(g, "Glonass-M", 0);
			AddEntry(g, "Tau", 0);
			AddEntry(g, "Gamma", 0);
			AddEntry(g, "BN", 0);
			AddEntry(g, "P1", 0);
			AddEntry(g, "P2", 0);
			AddEntry(g, "P3", 0);
			AddEntry(g, "P4", 0);
			// Each record gets its own column, starting at 1 to the right of the labels.
			int column = 1;
			int nmrEphem = active.NmrEphem;
			for (int i = 0; i < nmrEphem; i++)
			{
				// Each record column starts again at the top row.
				ResetCurrentRow();
				IGlonassEphemeride glonassEphemeride = active.GetEphem(i);
				AddEntry(g, string.Format("{0}", glonassEphemeride.Status.Channel), column);
				GloTime toi = glonassEphemeride.ToI;
				AddEntry(g, glonassEphemeride.ToI.ToString(), column);
				GlonassPosn posn = glonassEphemeride.Posn;
				AddEntry(g, string.Format("{0}", posn.DayNo), column);
				AddEntry(g, string.Format("{0}", posn.Tk), column);
				AddEntry(g, string.Format("{0}", posn.Tb), column);
				AddEntry(g, string.Format("{0:f3}", posn.Position.X), column);
				AddEntry(g, string.Format("{0:f3}", posn.Position.Y), column);
				AddEntry(g, string.Format("{0:f3}", posn.Position.Z), column);
				AddEntry(g, string.Format("{0:f3}", posn.Velocity.X), column);
				AddEntry(g, string.Format("{0:f3}", posn.Velocity.Y), column);
				AddEntry(g, string.Format("{0:f3}", posn.Velocity.Z), column);
				AddEntry(g, string.Format("{0:f6}", posn.Acceleration.X), column);
				AddEntry(g, string.Format("{0:f6}", posn.Acceleration.Y), column);
				AddEntry(g, string.Format("{0:f6}", posn.Acceleration.Z), column);
				AddEntry(g, string.Format("{0}", posn.En), column);
				GlonassM glonassM = glonassEphemeride.M;
				AddEntry(g, string.Format("{0:d2} (No)", glonassM.FT), column);
				GlonassClock clock = glonassEphemeride.Clock;
				AddEntry(g, string.Format("{0:f12}", clock.Tau), column);
				AddEntry(g, string.Format("{0:f12}", clock.Gamma), column);
				GlonassStatus status = glonassEphemeride.Status;
				AddEntry(g, string.Format("{0}", status.BN), column);
				AddEntry(g, string.Format("{0}", status.P1), column);
				AddEntry(g, string.Format("{0}", status.P2), column);
				AddEntry(g, string.Format("{0}", status.P3), column);
				AddEntry(g, string.Format("{0}", status.P4), column);
				column++;
			}
			g.TranslateTransform(-offsetX, -offsetY);
		}

		/// <summary>
		/// Draws one cell and moves down a row, so rows are assigned by call order.
		/// </summary>
		private void AddEntry(Graphics g, string toWrite, int col)
		{
			textTable.Draw(g, currentRow, col, toWrite);
			currentRow++;
		}

		private void ResetCurrentRow()
		{
			currentRow = 0;
		}

		private void ShiftCurrentRow(int rows)
		{
			currentRow += rows;
		}
	}
}
