/*
 * Displays a GPS ephemeris set in a window with 32 toggle buttons, one per PRN, that select at
 * most one satellite for display. The constructor tags each button with its PRN and routes every
 * CheckedChanged event to OnPRN. OnPRN and EphemerisChanged update the shared active field, then
 * call AssertEphemeris to bring every button's enabled state, checked state and colour in line
 * with it, then Invalidate so that OnPaint redraws. OnPaint draws either an overview of the stored
 * IODEs per PRN when nothing is selected, or the full parameter table of the active satellite, one
 * column per ephemeride.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IXMETRA.GNSS {
  /// <summary>
  /// Control containing meaasurement information for GPS ephemeris
  /// and capability to select one of them.
  /// </summary>
  public partial class GPSEphemerisViewer : Form {
    /// <summary>
    /// The ephemeris set is held for the life of the form and is queried again on every assert and
    /// every paint.
    /// </summary>
    public GPSEphemerisViewer(IGPSEphemeris _ephemeris) {
      ephemeris = _ephemeris;
      active = null;
      prns = new List<CheckBox>();

      //
      // Required for components
      //
      InitializeComponent();
      
      //
      // Register each button to its PRN
      //
      prn01Box.Tag =  new PRN(1);
      // Each button carries its PRN in Tag, which is how OnPRN and AssertEphemeris know which
      // satellite a box stands for.
      prn01Box.CheckedChanged += new EventHandler(OnPRN);
      // Buttons are added in PRN order, so prns[n - 1] is the box for PRN n; UpdateButtonColours
      // relies on this index mapping.
      prns.Add(prn01Box);
      prn02Box.Tag =  new PRN(2);
      prn02Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn02Box);
      prn03Box.Tag =  new PRN(3);
      prn03Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn03Box);
      prn04Box.Tag =  new PRN(4);
      prn04Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn04Box);
      prn05Box.Tag =  new PRN(5);
      prn05Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn05Box);
      prn06Box.Tag =  new PRN(6);
      prn06Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn06Box);
      prn07Box.Tag =  new PRN(7);
      prn07Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn07Box);
      prn08Box.Tag =  new PRN(8);
      prn08Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn08Box);
      prn09Box.Tag =  new PRN(9);
      prn09Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn09Box);
      prn10Box.Tag = new PRN(10);
      prn10Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn10Box);
      prn11Box.Tag = new PRN(11);
      prn11Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn11Box);
      prn12Box.Tag = new PRN(12);
      prn12Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn12Box);
      prn13Box.Tag = new PRN(13);
      prn13Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn13Box);
      prn14Box.Tag = new PRN(14);
      prn14Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn14Box);
      prn15Box.Tag = new PRN(15);
      prn15Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn15Box);
      prn16Box.Tag = new PRN(16);
      prn16Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn16Box);
      prn17Box.Tag = new PRN(17);
      prn17Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn17Box);
      prn18Box.Tag = new PRN(18);
      prn18Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn18Box);
      prn19Box.Tag = new PRN(19);
      prn19Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn19Box);
      prn20Box.Tag = new PRN(20);
      prn20Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn20Box);
      prn21Box.Tag = new PRN(21);
      prn21Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn21Box);
      prn22Box.Tag = new PRN(22);
      prn22Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn22Box);
      prn23Box.Tag = new PRN(23);
      prn23Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn23Box);
      prn24Box.Tag = new PRN(24);
      prn24Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn24Box);
      prn25Box.Tag = new PRN(25);
      prn25Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn25Box);
      prn26Box.Tag = new PRN(26);
      prn26Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn26Box);
      prn27Box.Tag = new PRN(27);
      prn27Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn27Box);
      prn28Box.Tag = new PRN(28);
      prn28Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn28Box);
      prn29Box.Tag = new PRN(29);
      prn29Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn29Box);
      prn30Box.Tag = new PRN(30);
      prn30Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn30Box);
      prn31Box.Tag = new PRN(31);
      prn31Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn31Box);
      prn32Box.Tag = new PRN(32);
      prn32Box.CheckedChanged += new EventHandler(OnPRN);
      prns.Add(prn32Box);

      // The colours must be set before AssertEphemeris runs, because it calls UpdateButtonColours,
      // which reads them.
      healthyColour = Colour.Black;
      unhealthyColour = Colour.Mix(Colour.Yellow, Colour.Maroon, 0.2);
      depressedUnhealthyColour = Colour.Mix(unhealthyColour, Colour.Grey, 0.5);
      // This runs after the prns list is filled, so the buttons start enabled only for PRNs
      // present in the set, with none checked because active is null.
      AssertEphemeris(this, EventArgs.Empty);

      //
      // Set up table describing one ephemeride
      //
      textTable = new TextTable();
      // The second argument of each column appears to be sample text that sizes the column. Column
      // 0 holds the parameter labels, and columns 1 to 3 hold up to three ephemerides of the
      // selected PRN.
      textTable.AddColumn("Pararmeter", "OMEGA DOT");
      textTable.AddColumn("IODE1",      "0000000000.000000000000000000", TextTable.Align.Decimal);
      textTable.AddColumn("IODE2",      "0000000000.000000000000000000", TextTable.Align.Decimal);
      textTable.AddColumn("IODE3",      "0000000000.000000000000000000", TextTable.Align.Decimal);

      //
      // Set up table describing overview of IODEs
      //
      overviewTable = new TextTable();
      // The overview has one row per PRN number and up to three IODEs, each formatted as three
      // digits.
      overviewTable.AddColumn("PRN",   "000");
      overviewTable.AddColumn("IODE1", "000", TextTable.Align.Decimal);
      overviewTable.AddColumn("IODE2", "000", TextTable.Align.Decimal);
      overviewTable.AddColumn("IODE3", "000", TextTable.Align.Decimal);

      // The 25 passed here matches the 25 parameter rows, 0 to 24, that OnPaint draws for an
      // active satellite.
      this.Height = (int)textTable.FullHeight(25) + 2000;
    }

    /// <summary>
    /// Invoked when the ephemeris set has changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void EphemerisChanged(Object sender, EventArgs args) {
      // The new set may no longer hold the active PRN, so active is looked up again in it.
      // Reasserting then disables a button whose PRN is gone and unchecks it.
      if (active != null) {
        active = ephemeris.Find(active.PRN);
      }
      AssertEphemeris(sender, args);
      // Invalidate makes OnPaint run again, so the table reflects the new set.
      Invalidate();
    }

    //
    // Enables the buttons of the PRNs present and keeps the checked
    // state in line with the active ephemeris
    //
    private void AssertEphemeris(Object sender, EventArgs args) {
      foreach (CheckBox box in prns) {
        PRN prn = (PRN)box.Tag;
        // A PRN missing from the set cannot be selected, because its button is disabled.
        box.Enabled = ephemeris.Contains(prn);

        bool c0 = box.Checked;
        bool c1 = active != null && active.PRN == prn;
        // Writing Checked raises CheckedChanged and re-enters OnPRN, so the value is written only
        // when it actually differs.
        if (c0 != c1) {
          box.Checked = c1;
        }
      }
      // Colours are refreshed last, so they match the checked states just set.
      UpdateButtonColours();
    }

    //
    // Invoked when one of the PRN buttons are clicked
    //
    private void OnPRN(Object sender, EventArgs args) {
      CheckBox self = sender as CheckBox;
      if (self == null) { return; }

      PRN prn = (PRN)self.Tag;
      // When a box is checked, it becomes the selection. The following AssertEphemeris then
      // unchecks the previously active box. For example, with PRN 3 active, clicking PRN 7 sets
      // active to 7, and box 3 is unchecked.
      if (self.Checked)  {
        active = ephemeris.Find(prn);
      } else if (active != null && active.PRN == prn) {
        // Unchecking the active box clears the selection, so OnPaint falls back to the overview.
        active = null;
      } else {
        //
        // Toggled an inactive button off - do nothing
        //
        return;
      }
      // The re-entrant call for the box unchecked here reaches the do-nothing branch, because
      // active already names another PRN.
      AssertEphemeris(sender, args);
      Invalidate();
    }

    //
    // Assert that button colours all indicate which ephemeris
    // is selected and which are present in the stack.
    //
    private void UpdateButtonColours() {
      // PRNs missing from the set are skipped, so their buttons keep whatever BackColor they had
      // before.
      for (int i = 1, count = 32; i <= count; ++i) {
        IGPSEphemerisSV sv = ephemeris.Find(new PRN(i));
        if (sv == null) { continue; }

        CheckBox box = prns[i - 1];
        // Healthy satellites use grey shades, darker when checked. Unhealthy ones use the mixed
        // colours, switching to the grey-blended variant when checked.
        if (sv.IsHealthy) {
          box.BackColor = box.CheckState == CheckState.Checked ? Color.DarkGray : Color.LightGray;
        } else {
          box.BackColor = (box.CheckState == CheckState.Checked ? depressedUnhealthyColour : unhealthyColour).TheColour;
        }
      }
    }

    //
    // Draw the table
    //
    protected override void OnPaint(PaintEventArgs pe) {
      base.OnPaint(pe);
      Graphics gfx = pe.Graphics;
      // The heading is drawn at pos, and the table is shifted 110 pixels down by the transform
      // below.
      Point pos = new Point(100, 100);
      float offsetX = 0f;
      float offsetY = 110f;

      if (active == null) {
        //
        // No active ephemeris, display a message and an overview of
        // the stored IODEs since there may be old ephemeris data around
        //
        gfx.DrawString("No Ephemeris Selected", new Font("Trebuchet", textTable.FontSize), Brushes.Black, pos);
        // Every TranslateTransform here is undone with the negated offsets at the end of its
        // branch, so the transform is left as it was found.
        gfx.TranslateTransform(offsetX, offsetY);
        // Calculate is called with the current Graphics before any Draw, presumably so that cell
        // sizes are based on the font metrics of this paint.
        overviewTable.Calculate(gfx);
        for (int i = 1, count = 32; i <= count; ++i) {
          IGPSEphemerisSV sv = ephemeris.Find(new PRN(i));
          if (sv == null) { continue; }

          // The row index is the PRN number itself, so a PRN absent from the set leaves its row
          // empty.
          overviewTable.Draw(gfx, i, 0, sv.PRN);
          //
          // Overview about each IODE in each ephemeride for a PRN
          //
          int j = 1;
          foreach (IGPSEphemeride eph in sv) {
            // Only the first three ephemerides of a satellite fit, in columns 1 to 3. Any further
            // ones are iterated but not drawn.
            if (j < 4) {
              overviewTable.Draw(gfx, i, j, string.Format("{0:000}", eph.IODE));
              ++j;
            }
          }
        }
        gfx.TranslateTransform(-offsetX, -offsetY);
      } else {
        // Active ephemeris to display the parameter set
        IColour healthColour = active.IsHealthy ? healthyColour : depressedUnhealthyColour;
        gfx.DrawString(string.Format("GPS Ephemeride {0} Selected", active.PRN), new Font("Trebuchet", textTable.FontSize), healthColour.Brush, pos);
        gfx.TranslateTransform(offsetX, offsetY);
        textTable.Calculate(gfx);
        //
        // Various descriptions for each row
        //
        textTable.Draw(gfx, 0, 0, "IODE");
        textTable.Draw(gfx, 1, 0, "Toe");
        textTable.Draw(gfx, 2, 0, "RootA");
        textTable.Draw(gfx, 3, 0, "e");
        textTable.Draw(gfx, 4, 0, "m0");
        textTable.Draw(gfx, 5, 0, "(OMEGA)0");
        textTable.Draw(gfx, 6, 0, "i0");
        textTable.Draw(gfx, 7, 0, "OMEGA");
        textTable.Draw(gfx, 8, 0, "deltaN");
        textTable.Draw(gfx, 9, 0, "OMEGADOT");
        textTable.Draw(gfx, 10, 0, "IDOT");
        textTable.Draw(gfx, 11, 0, "Crc");
        textTable.Draw(gfx, 12, 0, "Crs");
        textTable.Draw(gfx, 13, 0, "Cuc");
        textTable.Draw(gfx, 14, 0, "Cus");
        textTable.Draw(gfx, 15, 0, "Cic");
        textTable.Draw(gfx, 16, 0, "Cis");
        textTable.Draw(gfx, 17, 0, "IODC");
        textTable.Draw(gfx, 18, 0, "af0");
        textTable.Draw(gfx, 19, 0, "af1");
        textTable.Draw(gfx, 20, 0, "af2");
        textTable.Draw(gfx, 21, 0, "TGD");
        textTable.Draw(gfx, 22, 0, "health");
        textTable.Draw(gfx, 23, 0, "curve fit");
        textTable.Draw(gfx, 24, 0, "accuracy");

        //
        // Each column that has an ephemeride
        //
        int i = 1;
        foreach (IGPSEphemeride eph in active) {
          // Ephemerides whose column index reaches textTable.Count are not drawn. The counter
          // still increments, so later ones are skipped as well.
          if (i < textTable.Count) {
            textTable.Draw(gfx, 0, i, string.Format("{0:000} ", eph.IODE));
            // Each value uses the format string of its ICDDefinition entry, so the displayed
            // precision is set there and not in this form.
            textTable.Draw(gfx, 1, i, string.Format(ICDDefinition.ToE.Format, eph.ToE.Seconds));
            textTable.Draw(gfx, 2, i, string.Format(ICDDefinition.RootA.Format, eph.RootA));
            textTable.Draw(gfx, 3, i, string.Format(ICDDefinition.E.Format, eph.E));
            textTable.Draw(gfx, 4, i, string.Format(ICDDefinition.M0.Format, eph.M0));
            textTable.Draw(gfx, 5, i, string.Format(ICDDefinition.Omega0.Format, eph.Omega0));
            textTable.Draw(gfx, 6, i, string.Format(ICDDefinition.I0.Format, eph.I0));
            textTable.Draw(gfx, 7, i, string.Format(ICDDefinition.Omega.Format, eph.Omega));
            textTable.Draw(gfx, 8, i, string.Format(ICDDefinition.DeltaN.Format, eph.DeltaN));
            textTable.Draw(gfx, 9, i, string.Format(ICDDefinition.OmegaDot.Format, eph.OmegaDot));
            textTable.Draw(gfx, 10, i, string.Format(ICDDefinition.IDot.Format, eph.IDot));
            textTable.Draw(gfx, 11, i, string.Format(ICDDefinition.Crc.Format, eph.Crc));
            textTable.Draw(gfx, 12, i, string.Format(ICDDefinition.Crs.Format, eph.Crs));
            textTable.Draw(gfx, 13, i, string.Format(ICDDefinition.Cuc.Format, eph.Cuc));
            textTable.Draw(gfx, 14, i, string.Format(ICDDefinition.Cus.Format, eph.Cus));
            textTable.Draw(gfx, 15, i, string.Format(ICDDefinition.Cic.Format, eph.Cic));
            textTable.Draw(gfx, 16, i, string.Format(ICDDefinition.Cis.Format, eph.Cis));
            textTable.Draw(gfx, 17, i, string.Format(ICDDefinition.IODC.Format, eph.IODC));
            textTable.Draw(gfx, 18, i, string.Format(ICDDefinition.Af0.Format, eph.Af0));
            textTable.Draw(gfx, 19, i, string.Format(ICDDefinition.Af1.Format, eph.Af1));
            textTable.Draw(gfx, 20, i, string.Format(ICDDefinition.Af2.Format, eph.Af2));
            textTable.Draw(gfx, 21, i, string.Format(ICDDefinition.Tgd.Format, eph.Tgd));
            // Health, curve fit and accuracy are drawn from text the ephemeride already provides,
            // not formatted here.
            textTable.Draw(gfx, 22, i, eph.HealthDesc);
            textTable.Draw(gfx, 23, i, eph.CurveFitDesc);
            textTable.Draw(gfx, 24, i, eph.AccuracyDesc);
          }
          ++i;
        }
        gfx.TranslateTransform(-offsetX, -offsetY);
      }
    }

    /// <summary>
    /// The whole set is shared by the button logic and the painting. It must contain a satellite
    /// for its PRN to become selectable.
    /// </summary>
    private IGPSEphemeris ephemeris;
    /// <summary>
    /// Either the selected satellite, or null when none is selected. This field decides which view
    /// OnPaint draws and which single box AssertEphemeris leaves checked.
    /// </summary>
    private IGPSEphemerisSV active;
    /// <summary>
    /// The PRN buttons, where index n - 1 holds PRN n.
    /// </summary>
    private List<CheckBox> prns;
    /// <summary>
    /// The parameter table for the active satellite.
    /// </summary>
    private TextTable textTable;
    /// <summary>
    /// The IODE overview table shown when nothing is selected.
    /// </summary>
    private TextTable overviewTable;
    private IColour healthyColour;
    private IColour unhealthyColour;
    /// <summary>
    /// The blend of unhealthyColour with grey, used for a checked unhealthy button and for an
    /// unhealthy heading.
    /// </summary>
    private IColour depressedUnhealthyColour;
  }
}
