/*
 * Shows the contents of an IAlmanac in a Windows Forms window. The user can pick one GPS satellite
 * by PRN (1 to 32), one Glonass satellite by slot (1 to 24), or the GPS UTC or ionospheric
 * parameters, and the chosen record is painted as a two-column text table. Each toggle-style check
 * box carries its PRN or Slot in Tag. OnPRN and OnSlot turn a check into activeGPS or
 * activeGlonass, and the Assert methods push that choice back onto the boxes, so at most one box
 * per system stays checked. OnPaint reads only those two fields and the UTC and IONO boxes. The
 * owner calls AlmanacChanged after the almanac's contents change, so the selection is re-resolved
 * and the boxes are re-enabled.
 */
using System;
using System.Collections.Generic;
using IXMETRA;


namespace IXMETRA.GNSS
{
    /// <summary>
    /// All the boxes below are created in InitializeComponent at the end of the class, and the
    /// constructor must call it before anything touches them.
    /// </summary>
    public class AlmanacViewer : System.Windows.Forms.Form
    {
        //==================================================================================
        //
        //
        //                     DEFINITIONS AND CONSTRUCTORS
        //
        //
        //==================================================================================
        #region Definitions

        //------------------------------------------------------
        // The variables

        private IAlmanac             almanac;                 // The almanac
        /// <summary>
        /// The GPS record being painted. Null means no SV is selected, and painting then falls back
        /// to IONO, to UTC, or to a placeholder message.
        /// </summary>
        private IAlmanacGPSSV        activeGPS;               // The GPS almanac
        /// <summary>
        /// The Glonass record being painted, or null. The constructor never sets it, so it starts
        /// at its default null and changes only through OnSlot or AssertCurrentGlonassChoice.
        /// </summary>
        private IAlmanacGlonassSV    activeGlonass;           // The Glonass almanac

        /// <summary>
        /// Filled in PRN order by InitPRN, so index i holds the box for PRN i+1;
        /// UpdateGPSButtonColours relies on that order.
        /// </summary>
        private List<System.Windows.Forms.CheckBox> prns;     // The prn buttons
        /// <summary>
        /// Filled in slot order 1 to 24 by InitSlots.
        /// </summary>
        private List<System.Windows.Forms.CheckBox> slots;    // The slot buttons

        /// <summary>
        /// Used by the GPS, IONO and UTC views. Its FontSize also sets the font of every header
        /// line, including the Glonass one.
        /// </summary>
        private TextTable           gpsTextTable;             // A table to display GPS info
        private TextTable           glonassTextTable;         // A table to display Glonass info
        /// <summary>
        /// Text colour for headers of a healthy SV, IONO, UTC and every Glonass header.
        /// </summary>
        private IColour             healthyColour;            // The healthy colour
        /// <summary>
        /// Background of unchecked PRN boxes whose SV has a nonzero health value.
        /// </summary>
        private IColour             unhealthyColour;          // The unhealthy colour
        /// <summary>
        /// Background of a checked unhealthy PRN box, and header text colour when the selected GPS
        /// SV is unhealthy.
        /// </summary>
        private IColour             depressedUnhealthyColour; // The depressed unhealthy colour

        /// <summary>
        /// Row cursor advanced by AddEntry. It is reset before each column pass, so the label and
        /// value passes start on the same row.
        /// </summary>
        private int                 currentRow;               // The current text row

        /// <summary>
        /// Disposed by Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Toggle buttons for PRN 1 to 32, laid out in two rows of sixteen at a 36-pixel pitch; PRN
        /// n sits at x = 21 + 36 * ((n - 1) % 16).
        /// </summary>
        private System.Windows.Forms.CheckBox prn32Box;
        private System.Windows.Forms.CheckBox prn31Box;
        private System.Windows.Forms.CheckBox prn30Box;
        private System.Windows.Forms.CheckBox prn29Box;
        private System.Windows.Forms.CheckBox prn28Box;
        private System.Windows.Forms.CheckBox prn27Box;
        private System.Windows.Forms.CheckBox prn26Box;
        private System.Windows.Forms.CheckBox prn25Box;
        private System.Windows.Forms.CheckBox prn24Box;
        private System.Windows.Forms.CheckBox prn23Box;
        private System.Windows.Forms.CheckBox prn22Box;
        private System.Windows.Forms.CheckBox prn21Box;
        private System.Windows.Forms.CheckBox prn20Box;
        private System.Windows.Forms.CheckBox prn19Box;
        private System.Windows.Forms.CheckBox prn18Box;
        private System.Windows.Forms.CheckBox prn17Box;
        private System.Windows.Forms.CheckBox prn16Box;
        private System.Windows.Forms.CheckBox prn15Box;
        private System.Windows.Forms.CheckBox prn14Box;
        private System.Windows.Forms.CheckBox prn13Box;
        private System.Windows.Forms.CheckBox prn12Box;
        private System.Windows.Forms.CheckBox prn11Box;
        private System.Windows.Forms.CheckBox prn10Box;
        private System.Windows.Forms.CheckBox prn09Box;
        private System.Windows.Forms.CheckBox prn08Box;
        private System.Windows.Forms.CheckBox prn07Box;
        private System.Windows.Forms.CheckBox prn06Box;
        private System.Windows.Forms.CheckBox prn05Box;
        private System.Windows.Forms.CheckBox prn04Box;
        private System.Windows.Forms.CheckBox prn03Box;
        private System.Windows.Forms.CheckBox prn02Box;
        private System.Windows.Forms.CheckBox prn01Box;
        /// <summary>
        /// UTC and IONO toggles. The constructor subscribes to their Click event, which user clicks
        /// raise and CheckState writes in code do not, so the code can switch them off without
        /// re-entering OnUTC or OnIono.
        /// </summary>
        private System.Windows.Forms.CheckBox utcBox;
        private System.Windows.Forms.CheckBox ionoBox;
        /// <summary>
        /// One toggle per Glonass slot, 1 to 24, in two rows of twelve at a 53-pixel pitch; the
        /// bottom of glo13box positions the Glonass text block.
        /// </summary>
        private System.Windows.Forms.CheckBox glo01box;
        private System.Windows.Forms.CheckBox glo02box;
        private System.Windows.Forms.CheckBox glo03box;
        private System.Windows.Forms.CheckBox glo04box;
        private System.Windows.Forms.CheckBox glo05box;
        private System.Windows.Forms.CheckBox glo06box;
        private System.Windows.Forms.CheckBox glo07box;
        private System.Windows.Forms.CheckBox glo08box;
        private System.Windows.Forms.CheckBox glo09box;
        private System.Windows.Forms.CheckBox glo10box;
        private System.Windows.Forms.CheckBox glo11box;
        private System.Windows.Forms.CheckBox glo12box;
        private System.Windows.Forms.CheckBox glo13box;
        private System.Windows.Forms.CheckBox glo14box;
        private System.Windows.Forms.CheckBox glo15box;
        private System.Windows.Forms.CheckBox glo16box;
        private System.Windows.Forms.CheckBox glo17box;
        private System.Windows.Forms.CheckBox glo18box;
        private System.Windows.Forms.CheckBox glo19box;
        private System.Windows.Forms.CheckBox glo20box;
        private System.Windows.Forms.CheckBox glo21box;
        private System.Windows.Forms.CheckBox glo22box;
        private System.Windows.Forms.CheckBox glo23box;
        private System.Windows.Forms.CheckBox glo24box;
        #endregion // Definitions


        /// <summary>
        /// Initialises the viewer with the almanac to display
        /// </summary>
        //------------------------------------------------------------
        public AlmanacViewer(IAlmanac _almanac)
        {
            almanac = _almanac;

            // activeGlonass is not assigned here, so it keeps its default null.
            activeGPS = null;
            // Both lists must exist before InitPRN and InitSlots add to them.
            prns      = new List<System.Windows.Forms.CheckBox>();
            slots     = new List<System.Windows.Forms.CheckBox>();

            // InitializeComponent must come first, because it creates the boxes that InitPRN and
            // InitSlots tag and wire.
            InitializeComponent();
            InitPRN  ();
            InitSlots();

            // Click rather than CheckedChanged, so programmatic state changes on these two boxes
            // never call their handlers.
            ionoBox.Click += OnIono;
            utcBox .Click += OnUTC ;

            // The colours must be set before the Assert calls below, because
            // UpdateGPSButtonColours reads unhealthyColour and depressedUnhealthyColour.
            healthyColour           = Colour.Black;
            unhealthyColour         = Colour.Mix(Colour.Yellow, Colour.Maroon, 0.2);
            depressedUnhealthyColour= Colour.Mix(unhealthyColour, Colour.Grey, 0.5);

            // With nothing selected yet, these calls only enable the boxes for satellites in the
            // almanac and colour them. Every box stays unchecked, so no CheckedChanged handler
            // fires.
            AssertAlmanacGPS   (this, EventArgs.Empty);
            AssertAlmanacGlonass(this, EventArgs.Empty);

            // The tables can be built after the Assert calls, since only the paint methods use
            // them.
            gpsTextTable = new TextTable();
            gpsTextTable.AddColumn("Pararmeter", "OMEGA DOT" );
            gpsTextTable.AddColumn("IODE1", "0000000000.000000000000000000", TextTable.Align.Right);

            glonassTextTable = new TextTable();
            glonassTextTable.AddColumn("Parameter", "DeltaDracDot: " );
            glonassTextTable.AddColumn("Parameter", "0000000000.000000000000000000", TextTable.Align.Right);

            // The form height comes from the GPS table's FullHeight(25) plus 2000, which replaces
            // the height set by the ClientSize in InitializeComponent.
            this.Height = (int)gpsTextTable.FullHeight(25) + 2000;

            // Puts the row cursor at zero; each paint pass resets it again before drawing.
            ResetCurrentRow();
         }

        //==================================================================================
        //
        //
        //                     INITIALISATION
        //
        //
        //==================================================================================
        #region Initialisation

        //-----------------------------------------------------------------------------------
        private void InitPRN()
        {
            // Each box carries its own PRN in Tag, so the shared OnPRN handler and
            // AssertAlmanacGPS can tell the boxes apart. Adding them in PRN order keeps prns[i-1]
            // as the box for PRN i.
            prn01Box.Tag = new PRN( 1); prn01Box.CheckedChanged += OnPRN; prns.Add(prn01Box);
            prn02Box.Tag = new PRN( 2); prn02Box.CheckedChanged += OnPRN; prns.Add(prn02Box);
            prn03Box.Tag = new PRN( 3); prn03Box.CheckedChanged += OnPRN; prns.Add(prn03Box);
            prn04Box.Tag = new PRN( 4); prn04Box.CheckedChanged += OnPRN; prns.Add(prn04Box);
            prn05Box.Tag = new PRN( 5); prn05Box.CheckedChanged += OnPRN; prns.Add(prn05Box);
            prn06Box.Tag = new PRN( 6); prn06Box.CheckedChanged += OnPRN; prns.Add(prn06Box);
            prn07Box.Tag = new PRN( 7); prn07Box.CheckedChanged += OnPRN; prns.Add(prn07Box);
            prn08Box.Tag = new PRN( 8); prn08Box.CheckedChanged += OnPRN; prns.Add(prn08Box);
            prn09Box.Tag = new PRN( 9); prn09Box.CheckedChanged += OnPRN; prns.Add(prn09Box);
            prn10Box.Tag = new PRN(10); prn10Box.CheckedChanged += OnPRN; prns.Add(prn10Box);
            prn11Box.Tag = new PRN(11); prn11Box.CheckedChanged += OnPRN; prns.Add(prn11Box);
            prn12Box.Tag = new PRN(12); prn12Box.CheckedChanged += OnPRN; prns.Add(prn12Box);
            prn13Box.Tag = new PRN(13); prn13Box.CheckedChanged += OnPRN; prns.Add(prn13Box);
            prn14Box.Tag = new PRN(14); prn14Box.CheckedChanged += OnPRN; prns.Add(prn14Box);
            prn15Box.Tag = new PRN(15); prn15Box.CheckedChanged += OnPRN; prns.Add(prn15Box);
            prn16Box.Tag = new PRN(16); prn16Box.CheckedChanged += OnPRN; prns.Add(prn16Box);
            prn17Box.Tag = new PRN(17); prn17Box.CheckedChanged += OnPRN; prns.Add(prn17Box);
            prn18Box.Tag = new PRN(18); prn18Box.CheckedChanged += OnPRN; prns.Add(prn18Box);
            prn19Box.Tag = new PRN(19); prn19Box.CheckedChanged += OnPRN; prns.Add(prn19Box);
            prn20Box.Tag = new PRN(20); prn20Box.CheckedChanged += OnPRN; prns.Add(prn20Box);
            prn21Box.Tag = new PRN(21); prn21Box.CheckedChanged += OnPRN; prns.Add(prn21Box);
            prn22Box.Tag = new PRN(22); prn22Box.CheckedChanged += OnPRN; prns.Add(prn22Box);
            prn23Box.Tag = new PRN(23); prn23Box.CheckedChanged += OnPRN; prns.Add(prn23Box);
            prn24Box.Tag = new PRN(24); prn24Box.CheckedChanged += OnPRN; prns.Add(prn24Box);
            prn25Box.Tag = new PRN(25); prn25Box.CheckedChanged += OnPRN; prns.Add(prn25Box);
            prn26Box.Tag = new PRN(26); prn26Box.CheckedChanged += OnPRN; prns.Add(prn26Box);
            prn27Box.Tag = new PRN(27); prn27Box.CheckedChanged += OnPRN; prns.Add(prn27Box);
            prn28Box.Tag = new PRN(28); prn28Box.CheckedChanged += OnPRN; prns.Add(prn28Box);
            prn29Box.Tag = new PRN(29); prn29Box.CheckedChanged += OnPRN; prns.Add(prn29Box);
            prn30Box.Tag = new PRN(30); prn30Box.CheckedChanged += OnPRN; prns.Add(prn30Box);
            prn31Box.Tag = new PRN(31); prn31Box.CheckedChanged += OnPRN; prns.Add(prn31Box);
            prn32Box.Tag = new PRN(32); prn32Box.CheckedChanged += OnPRN; prns.Add(prn32Box);            
        }

        //-----------------------------------------------------------------------------------
        private void InitSlots()
        {
            // As with the PRN boxes: Tag holds the Slot, all boxes share OnSlot, and slots ends up
            // in slot order.
            glo01box.Tag = new Slot(1); glo01box.CheckedChanged += OnSlot; slots.Add(glo01box);
            glo02box.Tag = new Slot(2); glo02box.CheckedChanged += OnSlot; slots.Add(glo02box);
            glo03box.Tag = new Slot(3); glo03box.CheckedChanged += OnSlot; slots.Add(glo03box);
            glo04box.Tag = new Slot(4); glo04box.CheckedChanged += OnSlot; slots.Add(glo04box);
            glo05box.Tag = new Slot(5); glo05box.CheckedChanged += OnSlot; slots.Add(glo05box);
            glo06box.Tag = new Slot(6); glo06box.CheckedChanged += OnSlot; slots.Add(glo06box);
            glo07box.Tag = new Slot(7); glo07box.CheckedChanged += OnSlot; slots.Add(glo07box);
            glo08box.Tag = new Slot(8); glo08box.CheckedChanged += OnSlot; slots.Add(glo08box);
            glo09box.Tag = new Slot(9); glo09box.CheckedChanged += OnSlot; slots.Add(glo09box);
            glo10box.Tag = new Slot(10); glo10box.CheckedChanged += OnSlot; slots.Add(glo10box);
            glo11box.Tag = new Slot(11); glo11box.CheckedChanged += OnSlot; slots.Add(glo11box);
            glo12box.Tag = new Slot(12); glo12box.CheckedChanged += OnSlot; slots.Add(glo12box);
            glo13box.Tag = new Slot(13); glo13box.CheckedChanged += OnSlot; slots.Add(glo13box);
            glo14box.Tag = new Slot(14); glo14box.CheckedChanged += OnSlot; slots.Add(glo14box);
            glo15box.Tag = new Slot(15); glo15box.CheckedChanged += OnSlot; slots.Add(glo15box);
            glo16box.Tag = new Slot(16); glo16box.CheckedChanged += OnSlot; slots.Add(glo16box);
            glo17box.Tag = new Slot(17); glo17box.CheckedChanged += OnSlot; slots.Add(glo17box);
            glo18box.Tag = new Slot(18); glo18box.CheckedChanged += OnSlot; slots.Add(glo18box);
            glo19box.Tag = new Slot(19); glo19box.CheckedChanged += OnSlot; slots.Add(glo19box);
            glo20box.Tag = new Slot(20); glo20box.CheckedChanged += OnSlot; slots.Add(glo20box);
            glo21box.Tag = new Slot(21); glo21box.CheckedChanged += OnSlot; slots.Add(glo21box);
            glo22box.Tag = new Slot(22); glo22box.CheckedChanged += OnSlot; slots.Add(glo22box);
            glo23box.Tag = new Slot(23); glo23box.CheckedChanged += OnSlot; slots.Add(glo23box);
            glo24box.Tag = new Slot(24); glo24box.CheckedChanged += OnSlot; slots.Add(glo24box);

        }
        #endregion // Initialisation


        //==================================================================================
        //
        //
        //                     ACTIONS
        //
        //
        //==================================================================================
        #region Actions


        //-----------------------------------------------------------------------------------
        public void ClearActive()
        {
            // Clears only the GPS choice. The Glonass choice is kept and re-resolved by
            // AlmanacChanged.
            activeGPS = null;
            // A null sender is harmless here, because none of the methods it reaches reads sender.
            AlmanacChanged(null, EventArgs.Empty);
        }

        //-----------------------------------------------------------------------------------
        public void AlmanacChanged(object sender, EventArgs args)
        {
            // Re-resolving comes first, so the box sync below compares against records from the
            // current almanac. For example, if SV 5 was reloaded, activeGPS becomes the new SV 5
            // object before box 5 is checked again.
            AssertCurrentGPSChoice  ();
            AssertCurrentGlonassChoice();
            // The sync then enables boxes for the satellites now present and disables the rest.
            AssertAlmanacGPS(sender, args);
            AssertAlmanacGlonass(sender, args);
            // Requests a repaint so the tables show the refreshed values.
            Invalidate();
        }

        //-----------------------------------------------------------------------------------
        private void AssertCurrentGPSChoice()
        {
            // With no selection there is nothing to re-resolve.
            if(activeGPS == null)
                return;

            PRN currentPRN = activeGPS.PRN;
            // Looks up the selected PRN in almanac.SV and swaps in the record found there. If no
            // record matches, the old reference is kept unchanged.
            foreach(IAlmanacGPSSV sv in almanac.SV)
            {
                if(currentPRN == sv.PRN)
                {
                    // The first match wins, and the search stops there.
                    activeGPS = sv;
                    return;
                }
            }
        }

        //-----------------------------------------------------------------------------------
        private void AssertCurrentGlonassChoice()
        {
            // With no Glonass selection there is nothing to re-resolve.
            if(activeGlonass == null)
                return;

            Slot slot = activeGlonass.Slot;
            // Same lookup as for GPS, but matching on Slot in almanac.GloSV. Without a match the
            // old record stays selected.
            foreach(IAlmanacGlonassSV sv in almanac.GloSV)
            {
                if(slot == sv.Slot)
                {
                    activeGlonass = sv;
                    return;
                }
            }
        }


        //-----------------------------------------------------------------------------------
        private void AssertAlmanacGPS(Object sender, EventArgs args)
        {
            // Makes the boxes mirror the state: a box is enabled only when the almanac contains
            // its PRN, and checked only when its PRN is that of activeGPS.
            foreach(System.Windows.Forms.CheckBox box in prns)
            {
                PRN prn = (PRN)box.Tag;
                box.Enabled = almanac.ContainsGPSSV(prn);
                
                bool boxState  = box.Checked;
                bool chosenState = ((activeGPS != null) && (activeGPS.PRN == prn));
                // Writing Checked only when it differs avoids raising CheckedChanged, and so
                // OnPRN, for boxes already in the right state. When it does differ, OnPRN runs
                // re-entrantly. For a box being unchecked it returns early, because activeGPS
                // names another PRN. For a box being checked it sets activeGPS to the same PRN,
                // syncs again with nothing left to change, and turns UTC and IONO off.
                if(boxState != chosenState)
                    box.Checked = chosenState;
            }
            // Colours are set last, once Checked is final, because the checked state chooses the
            // darker shade.
            UpdateGPSButtonColours();
        }

        //-----------------------------------------------------------------------------------
        private void AssertAlmanacGlonass(Object sender, EventArgs args)
        {
            // Works like AssertAlmanacGPS for the Glonass boxes.
            foreach(System.Windows.Forms.CheckBox box in slots)
            {
                Slot slot               = (Slot)box.Tag;
                box.Enabled             = almanac.ContainsGloSV(slot);
                
                bool boxState           = box.Checked;
                // Slots are compared by their numeric Value, so two Slot objects for the same slot
                // number match.
                bool chosenState        = (activeGlonass != null) && (activeGlonass.Slot.Value == slot.Value);
                if(boxState != chosenState)
                    box.Checked         = chosenState;
            }
            // Recolours after the check states are settled.
            UpdateGlonassButtonColours();
        }

        //-----------------------------------------------------------------------------------
        private void UpdateGPSButtonColours()
        {
            // n is fixed at 32 to match the 32 boxes in prns. i runs from 1 to 32, and prns[i-1]
            // is the box for PRN i.
            int n = 32;
            for(int i = 1; i <= n; i++)
            {
                IAlmanacGPSSV gps = almanac.FindGPSSV(new PRN(i));
                // PRNs with no record are skipped, so their boxes keep whatever BackColor they
                // already had.
                if(gps != null)
                {
                    System.Windows.Forms.CheckBox box = prns[i-1];
                    // Health 0 gives grey, darker when checked. Any other health value gives the
                    // unhealthy tint, or its greyed mix when checked; for example, a checked PRN
                    // with health 3 gets depressedUnhealthyColour.
                    if(gps.Health == 0)
                        box.BackColor = box.CheckState == System.Windows.Forms.CheckState.Checked ? System.Drawing.Color.DarkGray : System.Drawing.Color.LightGray;
                    else
                        box.BackColor = box.CheckState == System.Windows.Forms.CheckState.Checked ? depressedUnhealthyColour.TheColour : unhealthyColour.TheColour;
                }
            }
        }

        //-----------------------------------------------------------------------------------
        private void UpdateGlonassButtonColours()
        {
            // Glonass boxes are coloured by checked state alone; slot health is not consulted.
            int n = slots.Count;
            for(int i = 0; i < n; i++)
            {
                System.Windows.Forms.CheckBox box = slots[i];
                box.BackColor = box.CheckState == System.Windows.Forms.CheckState.Checked ? System.Drawing.Color.DarkGray : System.Drawing.Color.LightGray;
            }
        }

        //-----------------------------------------------------------------------------------
        private void OnPRN(Object sender, EventArgs args)
        {
            // Handles CheckedChanged, which fires for user clicks and also for the Checked writes
            // made by AssertAlmanacGPS and UncheckPRNs.
            System.Windows.Forms.CheckBox box = sender as System.Windows.Forms.CheckBox;
            if(box == null)
                return;
            
            PRN prn = (PRN)box.Tag;
            // An unchecked box matters only if it was the selection. Unchecking any other box
            // returns at once with no side effects; this happens, for example, when the selection
            // moves from PRN 3 to PRN 5 and box 3 is cleared. A checked box becomes the selection
            // through FindGPSSV.
            if(!box.Checked)
            {
                // The user turned off the selected box, so no SV is selected any more.
                if((activeGPS != null) && (activeGPS.PRN == prn))
                    activeGPS = null;
                else
                    return;
            }
            else
                activeGPS = almanac.FindGPSSV(prn);

            // Syncing unchecks the previously selected box, keeping a single GPS selection.
            AssertAlmanacGPS(sender, args);
            // A PRN selection takes over the GPS area, so UTC and IONO are switched off. These
            // writes do not raise their Click handlers.
            utcBox.CheckState  = System.Windows.Forms.CheckState.Unchecked;
            ionoBox.CheckState = System.Windows.Forms.CheckState.Unchecked;
            // Invalidate schedules OnPaint so the new choice is drawn.
            Invalidate();
        }

        //-----------------------------------------------------------------------------------
        private void OnSlot(Object sender, EventArgs args)
        {
            // Same pattern as OnPRN for the Glonass slot boxes.
            System.Windows.Forms.CheckBox box = sender as System.Windows.Forms.CheckBox;
            if(box == null)
                return;

            Slot slot = (Slot)box.Tag;
            // Unchecking a slot other than the selected one, as happens while the selection moves
            // to a new slot, returns without doing anything.
            if(!box.Checked)
            {
                if((activeGlonass != null) && (activeGlonass.Slot.Value == slot.Value))
                    activeGlonass = null;
                else
                    return;
            }
            else
                activeGlonass = almanac.FindGloSV(slot);

            // The sync clears the previously selected slot box and recolours all slot boxes.
            AssertAlmanacGlonass(sender, args);
            Invalidate();
        }

        //-----------------------------------------------------------------------------------
        private void OnIono(Object sender, EventArgs args)
        {
            // Runs after the click has already toggled ionoBox. Turning IONO on switches UTC off
            // and drops the GPS choice, because DrawGPSInfo draws a selected SV ahead of IONO.
            if(ionoBox.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                utcBox.CheckState = System.Windows.Forms.CheckState.Unchecked;
                // activeGPS is cleared before UncheckPRNs so that OnPRN, raised for the box being
                // unchecked, takes its early return. Its full path would switch ionoBox off again.
                activeGPS = null;
            }
            // Runs even when the click turned IONO off, leaving no PRN checked.
            UncheckPRNs();
            Invalidate();
        }

        //-----------------------------------------------------------------------------------
        private void OnUTC(Object sender, EventArgs args)
        {
            // Mirror of OnIono: turning UTC on switches IONO off and drops the GPS choice.
            if(utcBox.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                ionoBox.CheckState = System.Windows.Forms.CheckState.Unchecked;
                // Cleared before UncheckPRNs for the same reason as in OnIono: otherwise OnPRN
                // would switch utcBox off again.
                activeGPS = null;
            }
            // Runs on both toggle directions.
            UncheckPRNs();
            Invalidate();
        }

        //-----------------------------------------------------------------------------------
        private void UncheckPRNs()
        {
            // Each write that changes a box raises OnPRN. With activeGPS already null, those calls
            // return at once.
            foreach(System.Windows.Forms.CheckBox box in prns)
                box.CheckState = System.Windows.Forms.CheckState.Unchecked;
            // Recolour, because the checked shades no longer apply.
            UpdateGPSButtonColours();
        }
        #endregion // Actions


        //==================================================================================
        //
        //
        //                     DRAW STUFF
        //
        //
        //==================================================================================
        #region Draw Stuff

        //-----------------------------------------------------------------------------------
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Base painting runs first; the tables are drawn over it.
            base.OnPaint(e);

            System.Drawing.Graphics g = e.Graphics;
            // GPS first, then Glonass, on the same Graphics. Each draw method undoes its own
            // translation, so the next one starts from the form's origin.
            DrawGPSInfo(g);
            DrawGlonassInfo(g);
        }

        //-----------------------------------------------------------------------------------
        private void DrawGPSInfo(System.Drawing.Graphics g)
        {
            // The header sits 15 pixels under the second PRN row. prn17Box is at y 57 with height
            // 30, so its Bottom is 87, the header is at y 102 and the table starts at y 117.
            System.Drawing.Point headerText = new System.Drawing.Point(100, prn17Box.Bottom + 15);
            float tableDX = 0;
            float tableDY = headerText.Y + 15;

            // Without an SV selection, IONO takes priority over UTC, and UTC over the placeholder
            // text. All three returns happen before any translation, so there is nothing to undo.
            if(activeGPS == null)
            {
                if(ionoBox.CheckState == System.Windows.Forms.CheckState.Checked)
                {
                    DrawIonoInfo(g, headerText, tableDX, tableDY);
                    return;
                }

                if(utcBox.CheckState == System.Windows.Forms.CheckState.Checked)
                {
                    DrawUTCInfo(g, headerText, tableDX, tableDY);
                    return;
                }

                g.DrawString("No Almanac Selected", new System.Drawing.Font("Trebuchet", gpsTextTable.FontSize), System.Drawing.Brushes.Black, headerText);
                return;
            }
            
            // The header is black for health 0 and uses the greyed unhealthy colour otherwise.
            IColour colour = (activeGPS.Health == 0) ? healthyColour : depressedUnhealthyColour;
            g.DrawString(string.Format("GPS Almanac {0} Selected", activeGPS.PRN), new System.Drawing.Font("Trebuchet", gpsTextTable.FontSize), colour.Brush, headerText);
            // Moving the origin lets the table draw from (0, 0). Calculate runs under the moved
            // transform, before any row is drawn.
            g.TranslateTransform(tableDX, tableDY);
            gpsTextTable.Calculate(g);
            // Label pass: twelve names go into column 0, one per row.
            ResetCurrentRow();

            AddEntry(g, gpsTextTable, "ToI"          , 0);
            AddEntry(g, gpsTextTable, "ToA"          , 0);
            AddEntry(g, gpsTextTable, "Health"       , 0);
            AddEntry(g, gpsTextTable, "Eccent"       , 0);
            AddEntry(g, gpsTextTable, "I0"           , 0);
            AddEntry(g, gpsTextTable, "OmegaDot"     , 0);
            AddEntry(g, gpsTextTable, "RootA"        , 0);
            AddEntry(g, gpsTextTable, "Omega0"       , 0);
            AddEntry(g, gpsTextTable, "Omega"        , 0);
            AddEntry(g, gpsTextTable, "M0"           , 0);
            AddEntry(g, gpsTextTable, "Af0"          , 0);
            AddEntry(g, gpsTextTable, "Af1"          , 0);

            // The value pass restarts at row 0 so each value lands beside its label; the two lists
            // must keep the same length and order.
            ResetCurrentRow();
            AddEntry(g, gpsTextTable, activeGPS.ToI.ToString()                              , 1);
            AddEntry(g, gpsTextTable, activeGPS.ToA.ToString()                              , 1);
            // Health is shown as text from GPSEphemeride.HealthToDesc, while the header colour
            // above tests the raw number.
            AddEntry(g, gpsTextTable, GPSEphemeride.HealthToDesc(activeGPS.Health)          , 1);
            // Each numeric field uses the Format string of its matching ICDDefinition entry.
            AddEntry(g, gpsTextTable, string.Format(ICDDefinition.E.Format     , activeGPS.Eccent), 1);
            AddEntry(g, gpsTextTable, string.Format(ICDDefinition.I0.Format    , activeGPS.I0    ), 1);
            AddEntry(g, gpsTextTable, string.Format(ICDDefinition.OmegaDot.Format, activeGPS.OmegaDot), 1);
            AddEntry(g, gpsTextTable, string.Format(ICDDefinition.RootA.Format , activeGPS.RootA ), 1);
            AddEntry(g, gpsTextTable, string.Format(ICDDefinition.Omega0.Format, activeGPS.Omega0), 1);
            AddEntry(g, gpsTextTable, string.Format(ICDDefinition.Omega.Format , activeGPS.Omega ), 1);
            AddEntry(g, gpsTextTable, string.Format(ICDDefinition.M0.Format    , activeGPS.M0    ), 1);
            AddEntry(g, gpsTextTable, string.Format(ICDDefinition.Af0.Format   , activeGPS.Af0   ), 1);
            AddEntry(g, gpsTextTable, string.Format(ICDDefinition.Af1.Format   , activeGPS.Af1   ), 1);

            // Undoes the translation so DrawGlonassInfo starts from the untransformed origin.
            g.TranslateTransform(-tableDX, -tableDY);
        }

        //-----------------------------------------------------------------------------------
        private void DrawIonoInfo(System.Drawing.Graphics g, System.Drawing.Point headerText, float tableDX, float tableDY)
        {
            // Uses the same header position and table as the GPS view, but passes rows 0 to 8
            // directly instead of going through currentRow.
            IColour colour = healthyColour;
            g.DrawString(string.Format("IONO Selected"), new System.Drawing.Font("Trebuchet", gpsTextTable.FontSize), colour.Brush, headerText);
            g.TranslateTransform(tableDX, tableDY);
            gpsTextTable.Calculate(g);

            gpsTextTable.Draw(g, 0, 0, string.Format("ToI"));
            gpsTextTable.Draw(g, 1, 0, string.Format("Alpha0"));
            gpsTextTable.Draw(g, 2, 0, string.Format("Alpha1"));
            gpsTextTable.Draw(g, 3, 0, string.Format("Alpha2"));
            gpsTextTable.Draw(g, 4, 0, string.Format("Alpha3"));
            gpsTextTable.Draw(g, 5, 0, string.Format("Beta0"));
            gpsTextTable.Draw(g, 6, 0, string.Format("Beta1"));
            gpsTextTable.Draw(g, 7, 0, string.Format("Beta2"));
            gpsTextTable.Draw(g, 8, 0, string.Format("Beta3"));

            // The values come from the almanac's Iono block, not from any SV.
            IGPSIono iono = almanac.Iono;
            gpsTextTable.Draw(g, 0, 1, iono.ToI.ToString());
            gpsTextTable.Draw(g, 1, 1, iono.Alpha0        );
            gpsTextTable.Draw(g, 2, 1, iono.Alpha1        );
            gpsTextTable.Draw(g, 3, 1, iono.Alpha2        );
            gpsTextTable.Draw(g, 4, 1, iono.Alpha3        );
            gpsTextTable.Draw(g, 5, 1, iono.Beta0         );
            gpsTextTable.Draw(g, 6, 1, iono.Beta1         );
            gpsTextTable.Draw(g, 7, 1, iono.Beta2         );
            gpsTextTable.Draw(g, 8, 1, iono.Beta3         );

            // Restores the origin for the Glonass drawing that follows.
            g.TranslateTransform(-tableDX, -tableDY);
        }

        //-----------------------------------------------------------------------------------
        private void DrawUTCInfo(System.Drawing.Graphics g, System.Drawing.Point headerText, float tableDX, float tableDY)
        {
            // Same layout as DrawIonoInfo, filled from the almanac's UTC block.
            IColour colour = healthyColour;
            g.DrawString(string.Format("UTC Selected"), new System.Drawing.Font("Trebuchet", gpsTextTable.FontSize), colour.Brush, headerText);
            g.TranslateTransform(tableDX, tableDY);
            gpsTextTable.Calculate(g);

            gpsTextTable.Draw(g, 0, 0, string.Format("ToI"));
            gpsTextTable.Draw(g, 1, 0, string.Format("A0"));
            gpsTextTable.Draw(g, 2, 0, string.Format("A1"));
            gpsTextTable.Draw(g, 3, 0, string.Format("DtLS"));
            gpsTextTable.Draw(g, 4, 0, string.Format("ToT"));
            gpsTextTable.Draw(g, 5, 0, string.Format("WnT"));
            gpsTextTable.Draw(g, 6, 0, string.Format("WnLSF"));
            gpsTextTable.Draw(g, 7, 0, string.Format("Dn"));
            gpsTextTable.Draw(g, 8, 0, string.Format("DtLSF"));

            // Nine labelled rows are matched by nine value rows in the same order.
            UTC utc = almanac.UTC;
            gpsTextTable.Draw(g, 0, 1, utc.ToI.ToString());
            gpsTextTable.Draw(g, 1, 1, utc.A0);
            gpsTextTable.Draw(g, 2, 1, utc.A1);
            gpsTextTable.Draw(g, 3, 1, utc.DtLS);
            gpsTextTable.Draw(g, 4, 1, utc.ToT);
            gpsTextTable.Draw(g, 5, 1, utc.WnT);
            gpsTextTable.Draw(g, 6, 1, utc.WnLSF);
            gpsTextTable.Draw(g, 7, 1, utc.Dn);
            gpsTextTable.Draw(g, 8, 1, utc.DtLSF);

            // Restores the origin before DrawGlonassInfo runs.
            g.TranslateTransform(-tableDX, -tableDY);
        }

        //-----------------------------------------------------------------------------------
        private void DrawGlonassInfo(System.Drawing.Graphics g)
        {
            // glo13box is at y 477 with height 30, so its Bottom is 507, the header is at y 522
            // and the table starts at y 537.
            System.Drawing.Point headerText = new System.Drawing.Point(100, glo13box.Bottom + 15);
            float tableDX = 0;
            float tableDY = headerText.Y + 15;

            // With no slot selected, only the placeholder is drawn, and no translation happens.
            if(activeGlonass == null)
            {
                // The font size is taken from gpsTextTable here too.
                g.DrawString("No Glonass Almanac Selected", new System.Drawing.Font("Trebuchet", gpsTextTable.FontSize), System.Drawing.Brushes.Black, headerText);
                return;
            }
            
            // The Glonass header always uses the healthy colour, whatever the slot's Health value.
            IColour colour = healthyColour;
            g.DrawString(string.Format("Glonass Almanac {0} Selected", activeGlonass.Slot), new System.Drawing.Font("Trebuchet", gpsTextTable.FontSize), colour.Brush, headerText);
            g.TranslateTransform(tableDX, tableDY);
            // The Glonass table is measured under the moved transform, like the GPS one.
            glonassTextTable.Calculate(g);
            ResetCurrentRow();

            AddEntry(g, glonassTextTable, "ToI"          , 0);
            AddEntry(g, glonassTextTable, "Channel"      , 0);
            AddEntry(g, glonassTextTable, "Health"       , 0);
            AddEntry(g, glonassTextTable, "DNA"          , 0);
            AddEntry(g, glonassTextTable, "Lambda"       , 0);
            AddEntry(g, glonassTextTable, "TLambda"      , 0);
            AddEntry(g, glonassTextTable, "Eccent"       , 0);
            AddEntry(g, glonassTextTable, "Perigee"      , 0);
            AddEntry(g, glonassTextTable, "DeltaI"       , 0);
            AddEntry(g, glonassTextTable, "DeltaDrac"    , 0);
            AddEntry(g, glonassTextTable, "DeltaDracDot" , 0);
            AddEntry(g, glonassTextTable, "TauN"         , 0);

            // The value pass must match the twelve labels above row for row.
            ResetCurrentRow();
            AddEntry(g, glonassTextTable, activeGlonass.ToI.ToString()  , 1);
            AddEntry(g, glonassTextTable, string.Format("{0}", activeGlonass.Channel)  , 1);
            AddEntry(g, glonassTextTable, string.Format("{0}", activeGlonass.Health)   , 1);
            AddEntry(g, glonassTextTable, string.Format("{0}", activeGlonass.DNA)      , 1);
            // Each field has a fixed-point format. f4 gives four decimals, so a Lambda of 0.123456
            // shows as 0.1235; TLambda and TauN get an "s" suffix.
            AddEntry(g, glonassTextTable, activeGlonass.Lambda.ToString("f4", null)          , 1);
            AddEntry(g, glonassTextTable, string.Format("{0:f2}s", activeGlonass.TLambda), 1);
            AddEntry(g, glonassTextTable, string.Format("{0:f6}", activeGlonass.Eccent)   , 1);
            AddEntry(g, glonassTextTable, activeGlonass.Perigee.ToString("f2", null)          , 1);
            AddEntry(g, glonassTextTable, activeGlonass.DeltaI.ToString("f4", null)           , 1);
            AddEntry(g, glonassTextTable, string.Format("{0:f3}", activeGlonass.DeltaDrac), 1);
            AddEntry(g, glonassTextTable, string.Format("{0:f5}", activeGlonass.DeltaDracDot), 1);
            AddEntry(g, glonassTextTable, string.Format("{0:f7}s", activeGlonass.TauN), 1);

            // Restores the transform so later drawing on this Graphics is unshifted.
            g.TranslateTransform(-tableDX, -tableDY);
        }


        //-----------------------------------------------------------------------------------
        private void AddEntry(System.Drawing.Graphics g, TextTable table, string toWrite, int col)
        {
            // Draws in the row under the cursor, then advances it, so consecutive calls fill
            // consecutive rows.
            table.Draw(g, currentRow, col, toWrite);
            currentRow++;
        }

        //-----------------------------------------------------------------------------------
        private void ResetCurrentRow()
        {
            // Called before each column pass and in the constructor.
            currentRow = 0;
        }
        #endregion // Draw Stuff


        //==================================================================================
        //
        //
        //                     STUFF FOR THE FORM
        //
        //
        //==================================================================================
        #region Form stuff
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        //---------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal; when disposing is false, the container is left alone.
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }
            // The base Form then disposes its controls and its window.
            base.Dispose(disposing);
        }

        //----------------------------------------------
        private void InitializeComponent()
        //----------------------------------------------
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlmanacViewer));
            this.prn32Box = new System.Windows.Forms.CheckBox();
            this.prn31Box = new System.Windows.Forms.CheckBox();
            this.prn30Box = new System.Windows.Forms.CheckBox();
            this.prn29Box = new System.Windows.Forms.CheckBox();
            this.prn28Box = new System.Windows.Forms.CheckBox();
            this.prn27Box = new System.Windows.Forms.CheckBox();
            this.prn26Box = new System.Windows.Forms.CheckBox();
            this.prn25Box = new System.Windows.Forms.CheckBox();
            this.prn24Box = new System.Windows.Forms.CheckBox();
            this.prn23Box = new System.Windows.Forms.CheckBox();
            this.prn22Box = new System.Windows.Forms.CheckBox();
            this.prn21Box = new System.Windows.Forms.CheckBox();
            this.prn20Box = new System.Windows.Forms.CheckBox();
            this.prn19Box = new System.Windows.Forms.CheckBox();
            this.prn18Box = new System.Windows.Forms.CheckBox();
            this.prn17Box = new System.Windows.Forms.CheckBox();
            this.prn16Box = new System.Windows.Forms.CheckBox();
            this.prn15Box = new System.Windows.Forms.CheckBox();
            this.prn14Box = new System.Windows.Forms.CheckBox();
            this.prn13Box = new System.Windows.Forms.CheckBox();
            this.prn12Box = new System.Windows.Forms.CheckBox();
            this.prn11Box = new System.Windows.Forms.CheckBox();
            this.prn10Box = new System.Windows.Forms.CheckBox();
            this.prn09Box = new System.Windows.Forms.CheckBox();
            this.prn08Box = new System.Windows.Forms.CheckBox();
            this.prn07Box = new System.Windows.Forms.CheckBox();
            this.prn06Box = new System.Windows.Forms.CheckBox();
            this.prn05Box = new System.Windows.Forms.CheckBox();
            this.prn04Box = new System.Windows.Forms.CheckBox();
            this.prn03Box = new System.Windows.Forms.CheckBox();
            this.prn02Box = new System.Windows.Forms.CheckBox();
            this.prn01Box = new System.Windows.Forms.CheckBox();
            this.utcBox = new System.Windows.Forms.CheckBox();
            this.ionoBox = new System.Windows.Forms.CheckBox();
            this.glo01box = new System.Windows.Forms.CheckBox();
            this.glo02box = new System.Windows.Forms.CheckBox();
            this.glo03box = new System.Windows.Forms.CheckBox();
            this.glo04box = new System.Windows.Forms.CheckBox();
            this.glo05box = new System.Windows.Forms.CheckBox();
            this.glo06box = new System.Windows.Forms.CheckBox();
            this.glo07box = new System.Windows.Forms.CheckBox();
            this.glo08box = new System.Windows.Forms.CheckBox();
            this.glo09box = new System.Windows.Forms.CheckBox();
            this.glo10box = new System.Windows.Forms.CheckBox();
            this.glo11box = new System.Windows.Forms.CheckBox();
            this.glo12box = new System.Windows.Forms.CheckBox();
            this.glo13box = new System.Windows.Forms.CheckBox();
            this.glo14box = new System.Windows.Forms.CheckBox();
            this.glo15box = new System.Windows.Forms.CheckBox();
            this.glo16box = new System.Windows.Forms.CheckBox();
            this.glo17box = new System.Windows.Forms.CheckBox();
            this.glo18box = new System.Windows.Forms.CheckBox();
            this.glo19box = new System.Windows.Forms.CheckBox();
            this.glo20box = new System.Windows.Forms.CheckBox();
            this.glo21box = new System.Windows.Forms.CheckBox();
            this.glo22box = new System.Windows.Forms.CheckBox();
            this.glo23box = new System.Windows.Forms.CheckBox();
            this.glo24box = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // prn32Box
            // 
            this.prn32Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn32Box.Location = new System.Drawing.Point(561, 57);
            this.prn32Box.Name = "prn32Box";
            this.prn32Box.Size = new System.Drawing.Size(30, 30);
            this.prn32Box.TabIndex = 63;
            this.prn32Box.Text = "32";
            this.prn32Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn32Box.UseVisualStyleBackColor = true;
            // 
            // prn31Box
            // 
            this.prn31Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn31Box.Location = new System.Drawing.Point(525, 57);
            this.prn31Box.Name = "prn31Box";
            this.prn31Box.Size = new System.Drawing.Size(30, 30);
            this.prn31Box.TabIndex = 62;
            this.prn31Box.Text = "31";
            this.prn31Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn31Box.UseVisualStyleBackColor = true;
            // 
            // prn30Box
            // 
            this.prn30Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn30Box.Location = new System.Drawing.Point(489, 57);
            this.prn30Box.Name = "prn30Box";
            this.prn30Box.Size = new System.Drawing.Size(30, 30);
            this.prn30Box.TabIndex = 61;
            this.prn30Box.Text = "30";
            this.prn30Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn30Box.UseVisualStyleBackColor = true;
            // 
            // prn29Box
            // 
            this.prn29Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn29Box.Location = new System.Drawing.Point(453, 57);
            this.prn29Box.Name = "prn29Box";
            this.prn29Box.Size = new System.Drawing.Size(30, 30);
            this.prn29Box.TabIndex = 60;
            this.prn29Box.Text = "29";
            this.prn29Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn29Box.UseVisualStyleBackColor = true;
            // 
            // prn28Box
            // 
            this.prn28Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn28Box.Location = new System.Drawing.Point(417, 57);
            this.prn28Box.Name = "prn28Box";
            this.prn28Box.Size = new System.Drawing.Size(30, 30);
            this.prn28Box.TabIndex = 59;
            this.prn28Box.Text = "28";
            this.prn28Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn28Box.UseVisualStyleBackColor = true;
            // 
            // prn27Box
            // 
            this.prn27Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn27Box.Location = new System.Drawing.Point(381, 57);
            this.prn27Box.Name = "prn27Box";
            this.prn27Box.Size = new System.Drawing.Size(30, 30);
            this.prn27Box.TabIndex = 58;
            this.prn27Box.Text = "27";
            this.prn27Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn27Box.UseVisualStyleBackColor = true;
            // 
            // prn26Box
            // 
            this.prn26Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn26Box.Location = new System.Drawing.Point(345, 57);
            this.prn26Box.Name = "prn26Box";
            this.prn26Box.Size = new System.Drawing.Size(30, 30);
            this.prn26Box.TabIndex = 57;
            this.prn26Box.Text = "26";
            this.prn26Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn26Box.UseVisualStyleBackColor = true;
            // 
            // prn25Box
            // 
            this.prn25Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn25Box.Location = new System.Drawing.Point(309, 57);
            this.prn25Box.Name = "prn25Box";
            this.prn25Box.Size = new System.Drawing.Size(30, 30);
            this.prn25Box.TabIndex = 56;
            this.prn25Box.Text = "25";
            this.prn25Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn25Box.UseVisualStyleBackColor = true;
            // 
            // prn24Box
            // 
            this.prn24Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn24Box.Location = new System.Drawing.Point(273, 57);
            this.prn24Box.Name = "prn24Box";
            this.prn24Box.Size = new System.Drawing.Size(30, 30);
            this.prn24Box.TabIndex = 55;
            this.prn24Box.Text = "24";
            this.prn24Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn24Box.UseVisualStyleBackColor = true;
            // 
            // prn23Box
            // 
            this.prn23Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn23Box.Location = new System.Drawing.Point(237, 57);
            this.prn23Box.Name = "prn23Box";
            this.prn23Box.Size = new System.Drawing.Size(30, 30);
            this.prn23Box.TabIndex = 54;
            this.prn23Box.Text = "23";
            this.prn23Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn23Box.UseVisualStyleBackColor = true;
            // 
            // prn22Box
            // 
            this.prn22Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn22Box.Location = new System.Drawing.Point(201, 57);
            this.prn22Box.Name = "prn22Box";
            this.prn22Box.Size = new System.Drawing.Size(30, 30);
            this.prn22Box.TabIndex = 53;
            this.prn22Box.Text = "22";
            this.prn22Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn22Box.UseVisualStyleBackColor = true;
            // 
            // prn21Box
            // 
            this.prn21Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn21Box.Location = new System.Drawing.Point(165, 57);
            this.prn21Box.Name = "prn21Box";
            this.prn21Box.Size = new System.Drawing.Size(30, 30);
            this.prn21Box.TabIndex = 52;
            this.prn21Box.Text = "21";
            this.prn21Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn21Box.UseVisualStyleBackColor = true;
            // 
            // prn20Box
            // 
            this.prn20Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn20Box.Location = new System.Drawing.Point(129, 57);
            this.prn20Box.Name = "prn20Box";
            this.prn20Box.Size = new System.Drawing.Size(30, 30);
            this.prn20Box.TabIndex = 51;
            this.prn20Box.Text = "20";
            this.prn20Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn20Box.UseVisualStyleBackColor = true;
            // 
            // prn19Box
            // 
            this.prn19Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn19Box.Location = new System.Drawing.Point(93, 57);
            this.prn19Box.Name = "prn19Box";
            this.prn19Box.Size = new System.Drawing.Size(30, 30);
            this.prn19Box.TabIndex = 50;
            this.prn19Box.Text = "19";
            this.prn19Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn19Box.UseVisualStyleBackColor = true;
            // 
            // prn18Box
            // 
            this.prn18Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn18Box.Location = new System.Drawing.Point(57, 57);
            this.prn18Box.Name = "prn18Box";
            this.prn18Box.Size = new System.Drawing.Size(30, 30);
            this.prn18Box.TabIndex = 49;
            this.prn18Box.Text = "18";
            this.prn18Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn18Box.UseVisualStyleBackColor = true;
            // 
            // prn17Box
            // 
            this.prn17Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn17Box.Location = new System.Drawing.Point(21, 57);
            this.prn17Box.Name = "prn17Box";
            this.prn17Box.Size = new System.Drawing.Size(30, 30);
            this.prn17Box.TabIndex = 48;
            this.prn17Box.Text = "17";
            this.prn17Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn17Box.UseVisualStyleBackColor = true;
            // 
            // prn16Box
            // 
            this.prn16Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn16Box.Location = new System.Drawing.Point(561, 21);
            this.prn16Box.Name = "prn16Box";
            this.prn16Box.Size = new System.Drawing.Size(30, 30);
            this.prn16Box.TabIndex = 47;
            this.prn16Box.Text = "16";
            this.prn16Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn16Box.UseVisualStyleBackColor = true;
            // 
            // prn15Box
            // 
            this.prn15Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn15Box.Location = new System.Drawing.Point(525, 21);
            this.prn15Box.Name = "prn15Box";
            this.prn15Box.Size = new System.Drawing.Size(30, 30);
            this.prn15Box.TabIndex = 46;
            this.prn15Box.Text = "15";
            this.prn15Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn15Box.UseVisualStyleBackColor = true;
            // 
            // prn14Box
            // 
            this.prn14Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn14Box.Location = new System.Drawing.Point(489, 21);
            this.prn14Box.Name = "prn14Box";
            this.prn14Box.Size = new System.Drawing.Size(30, 30);
            this.prn14Box.TabIndex = 45;
            this.prn14Box.Text = "14";
            this.prn14Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn14Box.UseVisualStyleBackColor = true;
            // 
            // prn13Box
            // 
            this.prn13Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn13Box.Location = new System.Drawing.Point(453, 21);
            this.prn13Box.Name = "prn13Box";
            this.prn13Box.Size = new System.Drawing.Size(30, 30);
            this.prn13Box.TabIndex = 44;
            this.prn13Box.Text = "13";
            this.prn13Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn13Box.UseVisualStyleBackColor = true;
            // 
            // prn12Box
            // 
            this.prn12Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn12Box.Location = new System.Drawing.Point(417, 21);
            this.prn12Box.Name = "prn12Box";
            this.prn12Box.Size = new System.Drawing.Size(30, 30);
            this.prn12Box.TabIndex = 43;
            this.prn12Box.Text = "12";
            this.prn12Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn12Box.UseVisualStyleBackColor = true;
            // 
            // prn11Box
            // 
            this.prn11Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn11Box.Location = new System.Drawing.Point(381, 21);
            this.prn11Box.Name = "prn11Box";
            this.prn11Box.Size = new System.Drawing.Size(30, 30);
            this.prn11Box.TabIndex = 42;
            this.prn11Box.Text = "11";
            this.prn11Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn11Box.UseVisualStyleBackColor = true;
            // 
            // prn10Box
            // 
            this.prn10Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn10Box.Location = new System.Drawing.Point(345, 21);
            this.prn10Box.Name = "prn10Box";
            this.prn10Box.Size = new System.Drawing.Size(30, 30);
            this.prn10Box.TabIndex = 41;
            this.prn10Box.Text = "10";
            this.prn10Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn10Box.UseVisualStyleBackColor = true;
            // 
            // prn09Box
            // 
            this.prn09Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn09Box.Location = new System.Drawing.Point(309, 21);
            this.prn09Box.Name = "prn09Box";
            this.prn09Box.Size = new System.Drawing.Size(30, 30);
            this.prn09Box.TabIndex = 40;
            this.prn09Box.Text = "09";
            this.prn09Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn09Box.UseVisualStyleBackColor = true;
            // 
            // prn08Box
            // 
            this.prn08Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn08Box.Location = new System.Drawing.Point(273, 21);
            this.prn08Box.Name = "prn08Box";
            this.prn08Box.Size = new System.Drawing.Size(30, 30);
            this.prn08Box.TabIndex = 39;
            this.prn08Box.Text = "08";
            this.prn08Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn08Box.UseVisualStyleBackColor = true;
            // 
            // prn07Box
            // 
            this.prn07Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn07Box.Location = new System.Drawing.Point(237, 21);
            this.prn07Box.Name = "prn07Box";
            this.prn07Box.Size = new System.Drawing.Size(30, 30);
            this.prn07Box.TabIndex = 38;
            this.prn07Box.Text = "07";
            this.prn07Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn07Box.UseVisualStyleBackColor = true;
            // 
            // prn06Box
            // 
            this.prn06Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn06Box.Location = new System.Drawing.Point(201, 21);
            this.prn06Box.Name = "prn06Box";
            this.prn06Box.Size = new System.Drawing.Size(30, 30);
            this.prn06Box.TabIndex = 37;
            this.prn06Box.Text = "06";
            this.prn06Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn06Box.UseVisualStyleBackColor = true;
            // 
            // prn05Box
            // 
            this.prn05Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn05Box.Location = new System.Drawing.Point(165, 21);
            this.prn05Box.Name = "prn05Box";
            this.prn05Box.Size = new System.Drawing.Size(30, 30);
            this.prn05Box.TabIndex = 36;
            this.prn05Box.Text = "05";
            this.prn05Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn05Box.UseVisualStyleBackColor = true;
            // 
            // prn04Box
            // 
            this.prn04Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn04Box.Location = new System.Drawing.Point(129, 21);
            this.prn04Box.Name = "prn04Box";
            this.prn04Box.Size = new System.Drawing.Size(30, 30);
            this.prn04Box.TabIndex = 35;
            this.prn04Box.Text = "04";
            this.prn04Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn04Box.UseVisualStyleBackColor = true;
            // 
            // prn03Box
            // 
            this.prn03Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn03Box.Location = new System.Drawing.Point(93, 21);
            this.prn03Box.Name = "prn03Box";
            this.prn03Box.Size = new System.Drawing.Size(30, 30);
            this.prn03Box.TabIndex = 34;
            this.prn03Box.Text = "03";
            this.prn03Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn03Box.UseVisualStyleBackColor = true;
            // 
            // prn02Box
            // 
            this.prn02Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn02Box.Location = new System.Drawing.Point(57, 21);
            this.prn02Box.Name = "prn02Box";
            this.prn02Box.Size = new System.Drawing.Size(30, 30);
            this.prn02Box.TabIndex = 33;
            this.prn02Box.Text = "02";
            this.prn02Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn02Box.UseVisualStyleBackColor = true;
            // 
            // prn01Box
            // 
            this.prn01Box.Appearance = System.Windows.Forms.Appearance.Button;
            this.prn01Box.Location = new System.Drawing.Point(21, 21);
            this.prn01Box.Name = "prn01Box";
            this.prn01Box.Size = new System.Drawing.Size(30, 30);
            this.prn01Box.TabIndex = 32;
            this.prn01Box.Text = "01";
            this.prn01Box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.prn01Box.UseVisualStyleBackColor = true;
            // 
            // utcBox
            // 
            this.utcBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.utcBox.Location = new System.Drawing.Point(604, 21);
            this.utcBox.Name = "utcBox";
            this.utcBox.Size = new System.Drawing.Size(47, 30);
            this.utcBox.TabIndex = 88;
            this.utcBox.Text = "UTC";
            this.utcBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.utcBox.UseVisualStyleBackColor = true;
            // 
            // ionoBox
            // 
            this.ionoBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.ionoBox.Location = new System.Drawing.Point(604, 57);
            this.ionoBox.Name = "ionoBox";
            this.ionoBox.Size = new System.Drawing.Size(47, 30);
            this.ionoBox.TabIndex = 89;
            this.ionoBox.Text = "IONO";
            this.ionoBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ionoBox.UseVisualStyleBackColor = true;
            // 
            // glo01box
            // 
            this.glo01box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo01box.Location = new System.Drawing.Point(21, 441);
            this.glo01box.Name = "glo01box";
            this.glo01box.Size = new System.Drawing.Size(47, 30);
            this.glo01box.TabIndex = 64;
            this.glo01box.Text = "G01";
            this.glo01box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo01box.UseVisualStyleBackColor = true;
            // 
            // glo02box
            // 
            this.glo02box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo02box.Location = new System.Drawing.Point(74, 441);
            this.glo02box.Name = "glo02box";
            this.glo02box.Size = new System.Drawing.Size(47, 30);
            this.glo02box.TabIndex = 65;
            this.glo02box.Text = "G02";
            this.glo02box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo02box.UseVisualStyleBackColor = true;
            // 
            // glo03box
            // 
            this.glo03box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo03box.Location = new System.Drawing.Point(127, 441);
            this.glo03box.Name = "glo03box";
            this.glo03box.Size = new System.Drawing.Size(47, 30);
            this.glo03box.TabIndex = 66;
            this.glo03box.Text = "G03";
            this.glo03box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo03box.UseVisualStyleBackColor = true;
            // 
            // glo04box
            // 
            this.glo04box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo04box.Location = new System.Drawing.Point(180, 441);
            this.glo04box.Name = "glo04box";
            this.glo04box.Size = new System.Drawing.Size(47, 30);
            this.glo04box.TabIndex = 67;
            this.glo04box.Text = "G04";
            this.glo04box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo04box.UseVisualStyleBackColor = true;
            // 
            // glo05box
            // 
            this.glo05box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo05box.Location = new System.Drawing.Point(233, 441);
            this.glo05box.Name = "glo05box";
            this.glo05box.Size = new System.Drawing.Size(47, 30);
            this.glo05box.TabIndex = 68;
            this.glo05box.Text = "G05";
            this.glo05box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo05box.UseVisualStyleBackColor = true;
            // 
            // glo06box
            // 
            this.glo06box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo06box.Location = new System.Drawing.Point(286, 441);
            this.glo06box.Name = "glo06box";
            this.glo06box.Size = new System.Drawing.Size(47, 30);
            this.glo06box.TabIndex = 69;
            this.glo06box.Text = "G06";
            this.glo06box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo06box.UseVisualStyleBackColor = true;
            // 
            // glo07box
            // 
            this.glo07box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo07box.Location = new System.Drawing.Point(339, 441);
            this.glo07box.Name = "glo07box";
            this.glo07box.Size = new System.Drawing.Size(47, 30);
            this.glo07box.TabIndex = 70;
            this.glo07box.Text = "G07";
            this.glo07box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo07box.UseVisualStyleBackColor = true;
            // 
            // glo08box
            // 
            this.glo08box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo08box.Location = new System.Drawing.Point(392, 441);
            this.glo08box.Name = "glo08box";
            this.glo08box.Size = new System.Drawing.Size(47, 30);
            this.glo08box.TabIndex = 71;
            this.glo08box.Text = "G08";
            this.glo08box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo08box.UseVisualStyleBackColor = true;
            // 
            // glo09box
            // 
            this.glo09box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo09box.Location = new System.Drawing.Point(445, 441);
            this.glo09box.Name = "glo09box";
            this.glo09box.Size = new System.Drawing.Size(47, 30);
            this.glo09box.TabIndex = 72;
            this.glo09box.Text = "G09";
            this.glo09box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo09box.UseVisualStyleBackColor = true;
            // 
            // glo10box
            // 
            this.glo10box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo10box.Location = new System.Drawing.Point(498, 441);
            this.glo10box.Name = "glo10box";
            this.glo10box.Size = new System.Drawing.Size(47, 30);
            this.glo10box.TabIndex = 73;
            this.glo10box.Text = "G10";
            this.glo10box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo10box.UseVisualStyleBackColor = true;
            // 
            // glo11box
            // 
            this.glo11box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo11box.Location = new System.Drawing.Point(551, 441);
            this.glo11box.Name = "glo11box";
            this.glo11box.Size = new System.Drawing.Size(47, 30);
            this.glo11box.TabIndex = 74;
            this.glo11box.Text = "G11";
            this.glo11box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo11box.UseVisualStyleBackColor = true;
            // 
            // glo12box
            // 
            this.glo12box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo12box.Location = new System.Drawing.Point(604, 441);
            this.glo12box.Name = "glo12box";
            this.glo12box.Size = new System.Drawing.Size(47, 30);
            this.glo12box.TabIndex = 75;
            this.glo12box.Text = "G12";
            this.glo12box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo12box.UseVisualStyleBackColor = true;
            // 
            // glo13box
            // 
            this.glo13box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo13box.Location = new System.Drawing.Point(21, 477);
            this.glo13box.Name = "glo13box";
            this.glo13box.Size = new System.Drawing.Size(47, 30);
            this.glo13box.TabIndex = 76;
            this.glo13box.Text = "G13";
            this.glo13box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo13box.UseVisualStyleBackColor = true;
            // 
            // glo14box
            // 
            this.glo14box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo14box.Location = new System.Drawing.Point(74, 477);
            this.glo14box.Name = "glo14box";
            this.glo14box.Size = new System.Drawing.Size(47, 30);
            this.glo14box.TabIndex = 77;
            this.glo14box.Text = "G14";
            this.glo14box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo14box.UseVisualStyleBackColor = true;
            // 
            // glo15box
            // 
            this.glo15box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo15box.Location = new System.Drawing.Point(127, 477);
            this.glo15box.Name = "glo15box";
            this.glo15box.Size = new System.Drawing.Size(47, 30);
            this.glo15box.TabIndex = 78;
            this.glo15box.Text = "G15";
            this.glo15box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo15box.UseVisualStyleBackColor = true;
            // 
            // glo16box
            // 
            this.glo16box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo16box.Location = new System.Drawing.Point(180, 477);
            this.glo16box.Name = "glo16box";
            this.glo16box.Size = new System.Drawing.Size(47, 30);
            this.glo16box.TabIndex = 79;
            this.glo16box.Text = "G16";
            this.glo16box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo16box.UseVisualStyleBackColor = true;
            // 
            // glo17box
            // 
            this.glo17box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo17box.Location = new System.Drawing.Point(233, 477);
            this.glo17box.Name = "glo17box";
            this.glo17box.Size = new System.Drawing.Size(47, 30);
            this.glo17box.TabIndex = 80;
            this.glo17box.Text = "G17";
            this.glo17box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo17box.UseVisualStyleBackColor = true;
            // 
            // glo18box
            // 
            this.glo18box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo18box.Location = new System.Drawing.Point(286, 477);
            this.glo18box.Name = "glo18box";
            this.glo18box.Size = new System.Drawing.Size(47, 30);
            this.glo18box.TabIndex = 81;
            this.glo18box.Text = "G18";
            this.glo18box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo18box.UseVisualStyleBackColor = true;
            // 
            // glo19box
            // 
            this.glo19box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo19box.Location = new System.Drawing.Point(339, 477);
            this.glo19box.Name = "glo19box";
            this.glo19box.Size = new System.Drawing.Size(47, 30);
            this.glo19box.TabIndex = 82;
            this.glo19box.Text = "G19";
            this.glo19box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo19box.UseVisualStyleBackColor = true;
            // 
            // glo20box
            // 
            this.glo20box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo20box.Location = new System.Drawing.Point(392, 477);
            this.glo20box.Name = "glo20box";
            this.glo20box.Size = new System.Drawing.Size(47, 30);
            this.glo20box.TabIndex = 83;
            this.glo20box.Text = "G20";
            this.glo20box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo20box.UseVisualStyleBackColor = true;
            // 
            // glo21box
            // 
            this.glo21box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo21box.Location = new System.Drawing.Point(445, 477);
            this.glo21box.Name = "glo21box";
            this.glo21box.Size = new System.Drawing.Size(47, 30);
            this.glo21box.TabIndex = 84;
            this.glo21box.Text = "G21";
            this.glo21box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo21box.UseVisualStyleBackColor = true;
            // 
            // glo22box
            // 
            this.glo22box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo22box.Location = new System.Drawing.Point(498, 477);
            this.glo22box.Name = "glo22box";
            this.glo22box.Size = new System.Drawing.Size(47, 30);
            this.glo22box.TabIndex = 85;
            this.glo22box.Text = "G22";
            this.glo22box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo22box.UseVisualStyleBackColor = true;
            // 
            // glo23box
            // 
            this.glo23box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo23box.Location = new System.Drawing.Point(551, 477);
            this.glo23box.Name = "glo23box";
            this.glo23box.Size = new System.Drawing.Size(47, 30);
            this.glo23box.TabIndex = 86;
            this.glo23box.Text = "G23";
            this.glo23box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo23box.UseVisualStyleBackColor = true;
            // 
            // glo24box
            // 
            this.glo24box.Appearance = System.Windows.Forms.Appearance.Button;
            this.glo24box.Location = new System.Drawing.Point(604, 477);
            this.glo24box.Name = "glo24box";
            this.glo24box.Size = new System.Drawing.Size(47, 30);
            this.glo24box.TabIndex = 87;
            this.glo24box.Text = "G24";
            this.glo24box.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.glo24box.UseVisualStyleBackColor = true;
            // 
            // AlmanacViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(712, 521);
            this.Controls.Add(this.ionoBox);
            this.Controls.Add(this.utcBox);
            this.Controls.Add(this.glo24box);
            this.Controls.Add(this.glo23box);
            this.Controls.Add(this.glo22box);
            this.Controls.Add(this.glo21box);
            this.Controls.Add(this.glo20box);
            this.Controls.Add(this.glo19box);
            this.Controls.Add(this.glo18box);
            this.Controls.Add(this.glo17box);
            this.Controls.Add(this.glo16box);
            this.Controls.Add(this.glo15box);
            this.Controls.Add(this.glo14box);
            this.Controls.Add(this.glo13box);
            this.Controls.Add(this.glo12box);
            this.Controls.Add(this.glo11box);
            this.Controls.Add(this.glo10box);
            this.Controls.Add(this.glo09box);
            this.Controls.Add(this.glo08box);
            this.Controls.Add(this.glo07box);
            this.Controls.Add(this.glo06box);
            this.Controls.Add(this.glo05box);
            this.Controls.Add(this.glo04box);
            this.Controls.Add(this.glo03box);
            this.Controls.Add(this.glo02box);
            this.Controls.Add(this.glo01box);
            this.Controls.Add(this.prn32Box);
            this.Controls.Add(this.prn31Box);
            this.Controls.Add(this.prn30Box);
            this.Controls.Add(this.prn29Box);
            this.Controls.Add(this.prn28Box);
            this.Controls.Add(this.prn27Box);
            this.Controls.Add(this.prn26Box);
            this.Controls.Add(this.prn25Box);
            this.Controls.Add(this.prn24Box);
            this.Controls.Add(this.prn23Box);
            this.Controls.Add(this.prn22Box);
            this.Controls.Add(this.prn21Box);
            this.Controls.Add(this.prn20Box);
            this.Controls.Add(this.prn19Box);
            this.Controls.Add(this.prn18Box);
            this.Controls.Add(this.prn17Box);
            this.Controls.Add(this.prn16Box);
            this.Controls.Add(this.prn15Box);
            this.Controls.Add(this.prn14Box);
            this.Controls.Add(this.prn13Box);
            this.Controls.Add(this.prn12Box);
            this.Controls.Add(this.prn11Box);
            this.Controls.Add(this.prn10Box);
            this.Controls.Add(this.prn09Box);
            this.Controls.Add(this.prn08Box);
            this.Controls.Add(this.prn07Box);
            this.Controls.Add(this.prn06Box);
            this.Controls.Add(this.prn05Box);
            this.Controls.Add(this.prn04Box);
            this.Controls.Add(this.prn03Box);
            this.Controls.Add(this.prn02Box);
            this.Controls.Add(this.prn01Box);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AlmanacViewer";
            this.Text = "Almanac Viewer";
            this.ResumeLayout(false);

        }
        //======================================================================
        #endregion // Form stuff
    }
}
