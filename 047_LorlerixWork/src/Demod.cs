/*
 * Builds the Windows Forms pages that show and drive L-band demodulator controllers. A front page
 * holds one button per controller in a controller set, and each button opens a hub page for that
 * controller. From the hub, buttons lead to child pages for beams, stations, firmware info, access
 * code and status. Every page follows the same base-class cycle: Calculate positions child
 * controls, wraps instruction text for a given size and sets SplitterLimit, then Draw paints text
 * from what Calculate stored. Data reaches pages through OnDataEvent or through handlers appended
 * to a controller's LBandDataChanged delegate, which store the newest message and call SetRedraw,
 * often with NeedsCalculation so the layout runs again. Buttons carry their target page, beam or
 * station in Tag, and click handlers either navigate with ChangePageTo or ask the controller for a
 * change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DayNightColour=IXMETRA.DayNightColour;
using static Lorlerix.API.Scaler;
using LorlerixColours=Lorlerix.API.LorlerixColours;
using Beam=Lorlerix.API.CorrectionDevice.Beam;
using BeamList=Lorlerix.API.CorrectionDevice.BeamList;
using IDemodulatorConfig=Lorlerix.API.CorrectionDevice.IDemodulatorConfig;
using ILBandAccess=Lorlerix.API.CorrectionDevice.ILBandAccess;
using ILBandBeamInfo=Lorlerix.API.CorrectionDevice.ILBandBeamInfo;
using ILBandController=Lorlerix.API.CorrectionDevice.ILBandController;
using ILBandControllerSet=Lorlerix.API.CorrectionDevice.ILBandControllerSet;
using ILBandCurrentChannel=Lorlerix.API.CorrectionDevice.ILBandCurrentChannel;
using ILBandDemodInfo=Lorlerix.API.CorrectionDevice.ILBandDemodInfo;
using ILBandInputData=Lorlerix.API.CorrectionDevice.ILBandInputData;
using ILBandInputDataHandler=Lorlerix.API.CorrectionDevice.ILBandInputDataHandler;
using ILBandMessage=Lorlerix.API.CorrectionDevice.ILBandMessage;
using ILBandStationList=Lorlerix.API.CorrectionDevice.ILBandStationList;
using ILBandStatus=Lorlerix.API.CorrectionDevice.ILBandStatus;
using StdStation=Lorlerix.API.CorrectionDevice.StdStation;
using IChannel=Lorlerix.API.CorrectionDevice.IChannel;
using ILBandStationAccess=Lorlerix.API.CorrectionDevice.ILBandStationAccess;
using IStation=Lorlerix.API.CorrectionDevice.IStation;
using StationList=Lorlerix.API.CorrectionDevice.StationList;
using Number=IXMETRA.Number;
using ResxReader=IXMETRA.ResxReader;
using Timer=IXMETRA.Timer;
using Utility=IXMETRA.Utility;
using Button=System.Windows.Forms.Button;
using Label=System.Windows.Forms.Label;
using TextBox=System.Windows.Forms.TextBox;
using Delegate=System.Delegate;

namespace Lorlerix.Work
{
    /// <summary>
    /// Groups the demodulator pages as nested classes; the outer class itself holds no state and
    /// its constructor does nothing.
    /// </summary>
    public class Demod
    {
        public Demod()
        {
        }

        /// <summary>
        /// Landing page with one button per controller in the set; each button's Tag holds that
        /// controller's hub Page, so a click navigates straight to it.
        /// </summary>
        public class FrontPage : Lorlerix.Work.Page
        {
            private ILBandControllerSet lBandControl;
            /// <summary>
            /// Lines of the instruction sentence as wrapped by Calculate for the current width; it
            /// stays null until Calculate has run, and Draw reads it, so Calculate must come first.
            /// </summary>
            private List<string> instructions;
            /// <summary>
            /// One hub Page per controller: index 0 is built from Primary and index i from
            /// controller i, so pages[i], lBandControl[i] and ctrlButtons[i] share an index
            /// everywhere in this class.
            /// </summary>
            private List<Lorlerix.Work.Page> pages;
            /// <summary>
            /// Rebuilt wholesale by UpdateButtons; Calculate later sets their text, size and
            /// position.
            /// </summary>
            private List<Button> ctrlButtons;

            /// <summary>
            /// If any step throws, the partly built control is disposed before the exception is
            /// passed on, so a caller never gets back a half-initialised page.
            /// </summary>
            public FrontPage(int threadID, ILBandControllerSet controller, IPageChanger changer, NavBar navBar, [MarshalAs(UnmanagedType.U1)] bool showConfig) : base (threadID, changer, navBar)
            {
                try
                {
                    lBandControl = controller;
                    pages=new List<Lorlerix.Work.Page>();

                    // The primary controller always becomes page 0, which PrimaryPage returns; the
                    // loop below starts at 1 so that index 0 is covered only by Primary.
                    pages.Add(new Page(threadID, lBandControl, lBandControl.Primary, changer, navBar, this, showConfig));
                    // For a set of Length 3 the pages are Primary, [1] and [2]; with Length 1 the
                    // loop body never runs and only the primary hub exists.
                    for (int i=1,c=controller.Length;i<c;++i)
                        pages.Add(new Page(threadID, lBandControl, lBandControl[i], changer, navBar, this, showConfig));


                    // Buttons are created only after pages is complete, because each new button
                    // takes pages[i] as its Tag.
                    UpdateButtons();
                }
                catch
                {
                    Dispose(true);
                    throw;
                }
            }

            /// <summary>
            /// After the base resize handling the page asks for a repaint, so content is redrawn at
            /// the new size.
            /// </summary>
            protected override void OnResize(EventArgs e)
            {
                base.OnResize (e);
                SetRedraw();
            }

            /// <summary>
            /// Lays out the wrapped instruction text and, below it, a grid of equal-width
            /// controller buttons, then sets SplitterLimit just under the last row; the available
            /// size is returned unchanged.
            /// </summary>
            public override System.Drawing.Size Calculate(System.Drawing.Graphics g, System.Drawing.Size available)
            {
                SuspendLayout();

                int y;
                int x;
                int i;

                System.Drawing.Font font=Standard.ButtonFont;
                // Button height is 1.25 font heights and the gap half a font height; with a 20 px
                // font that is 25 px and 10 px.
                int buttonHeight=(int)(1.25*font.Height);
                int buttonWidth=Standard.TheValue*3;

                System.Drawing.Font smaller;
                int buttonGap=(int)(0.5*font.Height);

                x=StandardX;
                y=TopLine+buttonGap;

                int nmrButtons=ctrlButtons.Count;
                int buttonsAcross=0;

                if (nmrButtons<10) buttonsAcross=3;
                else if (nmrButtons<20) buttonsAcross=3;
                if (nmrButtons<100) buttonsAcross=4;

                i=0;

                string txt="Press a button below to access the demodulator settings page.";

                // The instruction font is half the button font's pixel height; Draw builds the
                // same font, so the lines wrapped here fit what is drawn.
                smaller=new System.Drawing.Font(font.Name, 0.5f*(float)font.Height, font.Style, System.Drawing.GraphicsUnit.Pixel);
                // Wraps to the available width minus 1.1 times StandardX; 800 px wide with
                // StandardX at 20 gives lines up to 778 px.
                instructions=Utility.TextSplit(g, txt, (int)(available.Width-1.1*StandardX), smaller);

                // Reserves one more gap plus every wrapped line above the buttons; three lines at
                // 10 px push the first row 30 px lower than with no text.
                y+=buttonGap;
                y+=smaller.Height*instructions.Count;

                double maxLen=0.0;
                // Finds the widest controller name in the button font and refreshes each button's
                // text from the controller, so a name changed since UpdateButtons shows on the
                // next layout.
                for (int a=0; a<nmrButtons; ++a)
                {
                    System.Drawing.SizeF size=Utility.MeasureString(g, lBandControl[a].Name, font);
                    if (size.Width>maxLen) maxLen=size.Width;
                    ctrlButtons[a].Text=lBandControl[a].Name;
                }

                // All buttons share one width, 25% wider than the widest name rounded to an
                // integer; a 120 px name gives 150 px buttons.
                buttonWidth=(int)(1.25 * Number.ClosestInt(maxLen));

                // Fills rows left to right, buttonsAcross per row, until every button has a place;
                // with 4 across, 7 buttons end up in rows of 4 and 3.
                for (int row=0;row<nmrButtons && i<nmrButtons;++row)
                {
                    x=StandardX;

                    for (int col=0; col<buttonsAcross && i<nmrButtons; ++col)
                    {
                        Button button=ctrlButtons[i];
                        button.Location=new System.Drawing.Point(x, y);
                        button.Size=new System.Drawing.Size(buttonWidth, buttonHeight);
                        ++i;
                        x+=buttonWidth;
                    }
                    y+=buttonHeight;
                }

                // Half a button height of space is left below the last row.
                SplitterLimit=y+(int)(0.5*buttonHeight);

                ResumeLayout();

                return available;
            }

            /// <summary>
            /// Paints only the wrapped instruction lines from the last Calculate; the controller
            /// buttons are child controls and are not drawn here.
            /// </summary>
            public override void Draw(System.Drawing.Graphics g)
            {
                System.Drawing.Font font=Standard.ButtonFont;
                int x;
                int y;
                System.Drawing.Font smaller=new System.Drawing.Font(font.Name, 0.5f*(float)font.Height, font.Style, System.Drawing.GraphicsUnit.Pixel);

                int i, c;

                int buttonGap=(int)(0.5*font.Height);

                y=TopLine+buttonGap;

                x=StandardX;
                c=instructions.Count;

                for (i=0;i<c;++i)
                {
                    g.DrawString(instructions[i], smaller, LorlerixColours.TheColours.Foreground.Brush, x, y);
                    y+=smaller.Height;
                }
            }

            /// <summary>
            /// Shared click handler for every controller button: the clicked button's Tag holds its
            /// hub Page, and a null Tag leaves the current page showing.
            /// </summary>
            public void OnButton(object sender, EventArgs args)
            {
                Lorlerix.Work.Page page=(Lorlerix.Work.Page)((Button)sender).Tag;
                if (page!=null) ChangePageTo(page);
            }

            /// <summary>
            /// Hub page of the set's Primary controller, always stored at index 0.
            /// </summary>
            public Lorlerix.Work.Page PrimaryPage
            {
                get
                {
                    return pages[0];
                }
            }

            /// <summary>
            /// Number of hub pages, which equals the set's Length; the hub uses it to choose
            /// between a generic and a per-controller nav bar label.
            /// </summary>
            public int NmrControllers
            {
                get
                {
                    return pages.Count;
                }
            }

            /// <summary>
            /// Replaces all controller buttons: old ones are detached from Controls, then one
            /// button per page is made with the matching controller's name as text and the page as
            /// Tag, and UpdateFont runs once the new buttons are children.
            /// </summary>
            private void UpdateButtons()
            {
                SuspendLayout();

                // The first call, from the constructor, creates the list; later calls first detach
                // the existing buttons from this page.
                if (ctrlButtons==null) ctrlButtons=new List<Button>();
                else foreach (Button button in ctrlButtons)
                {
                        Controls.Remove(button);
                }


                ctrlButtons.Clear();

                int c=pages.Count;

                for (int i=0;i<c;++i)
                {
                    Button b = new Button();
                    b.Text=lBandControl[i].Name;
                    b.Tag=pages[i];
                    b.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
                    b.Click+=new EventHandler(OnButton);

                    ctrlButtons.Add(b);
                    Controls.Add(b);
                }

                UpdateFont();

                ResumeLayout();

            }
        }

        /// <summary>
        /// Hub for a single controller: its navigation buttons lead to child pages that are created
        /// once in the constructor and reused each time the user returns.
        /// </summary>
        public class Page : Lorlerix.Work.Page
        {
            /// <summary>
            /// True when the last Calculate saw a width under 850 px; it selects the tighter
            /// factors used for wrapping instruction text.
            /// </summary>
            private bool smallScreen;

            private Lorlerix.Work.Page infoPage;
            private Lorlerix.Work.Page beamPage;
            private Lorlerix.Work.Page stnPage;
            private Lorlerix.Work.Page accessPage;
            private Lorlerix.Work.Page statusPage;

            /// <summary>
            /// Page that owns this hub; when it is a FrontPage, its controller count decides the
            /// nav bar label.
            /// </summary>
            private Lorlerix.Work.Page parent;

            /// <summary>
            /// Size given to the last Calculate; Draw takes its width to place the right-hand text
            /// column, so Draw relies on Calculate having run.
            /// </summary>
            private System.Drawing.Size size;

            private Button beamSelect;
            private Button stationSelect;
            private Button infoSelect;
            private Button accessSelect;
            private Button statusSelect;

            private List<string> beamInstructions;
            private List<string> stationInstructions;
            private List<string> infoInstructions;
            private List<string> accessInstructions;
            private List<string> statusInstructions;

            private ILBandController lBandControl;
            private ILBandControllerSet lBandControllerSet;

            /// <summary>
            /// Both the controller set and this controller are passed to every child page; the info
            /// and station pages need the set to read PrimaryAPIConfig.
            /// </summary>
            public Page(int threadID, ILBandControllerSet controllerSet, ILBandController controller, IPageChanger changer, NavBar navBar, Lorlerix.Work.Page parent, [MarshalAs(UnmanagedType.U1)] bool showConfig) : base (threadID, changer, navBar)
            {
                try
                {
                    smallScreen = false;

                    lBandControllerSet=controllerSet;

                    lBandControl=controller;

                    // Building the child pages here means the info, access and status pages attach
                    // their LBandDataChanged handlers as soon as the hub exists, not when they are
                    // first shown.
                    infoPage=new InfoPage(threadID, lBandControllerSet, controller, changer, navBar, showConfig);
                    beamPage=new BeamPage(threadID, lBandControllerSet, controller, changer, navBar, showConfig);
                    stnPage=new StationPage(threadID, lBandControllerSet, controller, changer, navBar, showConfig);
                    accessPage=new AccessPage(threadID, lBandControllerSet, controller, changer, navBar, showConfig);
                    statusPage=new StatusPage(threadID, lBandControllerSet, controller, changer, navBar, showConfig);

                    this.parent=parent;

                    SuspendLayout();

                    beamSelect=new Button();
                    beamSelect.Text="Beam";
                    beamSelect.Click+=new EventHandler(OnBeamSelect);
                    stationSelect=new Button();
                    stationSelect.Text="Station";
                    stationSelect.Click+=new EventHandler(OnStationSelect);
                    infoSelect=new Button();
                    infoSelect.Text="Info";
                    infoSelect.Click+=new EventHandler(OnInfoSelect);
                    accessSelect=new Button();
                    accessSelect.Text="Access";
                    accessSelect.Click+=new EventHandler(OnAccessSelect);
                    statusSelect=new Button();
                    statusSelect.Text="Status";
                    statusSelect.Click+=new EventHandler(OnStatusSelect);

                    Controls.Add(beamSelect);
                    Controls.Add(stationSelect);
                    Controls.Add(infoSelect);
                    Controls.Add(statusSelect);

                    ResumeLayout();
                }
                catch
                {
                    Dispose(true);
                    throw;
                }
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize (e);
                SetRedraw();
            }

            /// <summary>
            /// Lays out the navigation buttons in two columns with instruction text under each,
            /// walking startY down in steps that Draw repeats exactly; any spacing change here has
            /// to be copied into Draw, or the text and the buttons drift apart.
            /// </summary>
            public override System.Drawing.Size Calculate(System.Drawing.Graphics g, System.Drawing.Size available)
            {
                // Below 850 px wide, tighter wrap factors are used for all instruction texts.
                if (available.Width<850) smallScreen=true;
                else smallScreen=false;

                SuspendLayout();

                size=available;

                int buttonHeight;

                System.Drawing.Size s;
                System.Drawing.Point l;

                System.Drawing.Font font=Standard.ButtonFont;
                buttonHeight=(int)(1.25*font.Height);;
                int buttonWidth=Standard.TheValue*4;

                int indentX=font.Height;

                // Determine the right hand column of buttons
                int rightX=(int)(indentX+0.5*size.Width);

                int startY;
                int textWidth=0;
                System.Drawing.Font smaller;
                smaller=new System.Drawing.Font(font.FontFamily, 0.5f*(float)font.Height, font.Style, System.Drawing.GraphicsUnit.Pixel);

                // Starts a quarter button height below TopLine, the same first y that Draw uses
                // for the title line.
                startY=(int)(TopLine+0.25*buttonHeight);

                string select="Click to view available beams, and/or change the selected beam.";
                string stn="Click to view available stations, and/or change the selected stations.";
                string info="Click to view firmware information.";
                string access="";
                string status="Click to view status information.";

                // Determine where to break the instruction strings

                if (smallScreen) textWidth=(int)(available.Width-0.9*(font.Height+buttonWidth));
                else textWidth=(int)(available.Width-1.1*(font.Height+buttonWidth));

                // The beam text spans the width minus the button column: 1200 px wide, a 20 px
                // font and 240 px buttons on a large screen gives 1200 - 1.1 * 260 = 914 px lines.
                beamInstructions=Utility.TextSplit(g, select, textWidth, smaller);

                // The other texts share half the width because they sit in two columns; 0.5 * 1200
                // - 1.5 * 240 gives 240 px on a large screen, and 0.5 * 800 - 1.2 * 240 gives 112
                // px on a small one.
                if (smallScreen) textWidth=(int)(0.5*available.Width-1.2*buttonWidth);
                else textWidth=(int)(0.5*available.Width-1.5*buttonWidth);

                stationInstructions=Utility.TextSplit(g, stn, textWidth, smaller);
                infoInstructions=Utility.TextSplit(g, info, textWidth, smaller);
                accessInstructions=Utility.TextSplit(g, access, textWidth, smaller);
                statusInstructions=Utility.TextSplit(g, status, textWidth, smaller);

                // Position the beam select button and find out where the text is
                l=new System.Drawing.Point(indentX, startY);
                beamSelect.Location=l;
                s=new System.Drawing.Size(buttonWidth, buttonHeight);
                beamSelect.Size=s;

                startY+=buttonHeight; // Move down button height
                startY+=smaller.Height*2; // Allow for title 
                startY=(int)(startY+0.125*buttonHeight); // Allow for top spacing
                // A fourth wrapped line of beam text pushes the next row of buttons down by one
                // small-font line, so longer text does not run into it; Draw applies the same
                // rule.
                if (beamInstructions.Count>3) startY+=smaller.Height;

                // Position the station select button and find out where the text is
                l=new System.Drawing.Point(indentX, startY);
                // The station button starts the left column of this row and the status button sits
                // at rightX on the same y.
                stationSelect.Location=l;
                s=new System.Drawing.Size(buttonWidth, buttonHeight);
                stationSelect.Size=s;
                
                // Position the status select  button next to the station select button and find out where the text is
                l=new System.Drawing.Point(rightX, startY);
                statusSelect.Location=l;
                s=new System.Drawing.Size(buttonWidth, buttonHeight);
                statusSelect.Size=s;

                startY+=buttonHeight; // Move down button height
                startY+=smaller.Height*2; // Allow for title 
                startY=(int)(startY+0.125*buttonHeight); // Allow for top spacing
                if (stationInstructions.Count>3 || accessInstructions.Count>3) startY+=smaller.Height;

                // The info and access row is pulled up by 0.35 of a button height, and Draw shifts
                // its text by the same amount.
                startY=(int)(startY-0.35*buttonHeight);

                // Position the info select button and find out where the text is
                l=new System.Drawing.Point(indentX, startY);
                infoSelect.Location=l;
                s=new System.Drawing.Size(buttonWidth, buttonHeight);
                infoSelect.Size=s;
               
                // Position the access select  button next to the info select button and find out where the text is
                l=new System.Drawing.Point(rightX, startY);
                accessSelect.Location=l;
                s=new System.Drawing.Size(buttonWidth, buttonHeight);
                accessSelect.Size=s;

                startY+=buttonHeight; // Move down button height
                startY+=smaller.Height*2; // Allow for title 
                startY=(int)(startY+0.125*buttonHeight); // Allow for top spacing

                if (infoInstructions.Count>3 || statusInstructions.Count>3) startY+=smaller.Height;

                // The split sits at the final startY, just below the last row's text allowance.
                SplitterLimit=startY;

                ResumeLayout();

                return available;
            }

            /// <summary>
            /// Paints the current-beam title and the instruction text under each button,
            /// recomputing y with the same increments Calculate used; it reads size and the
            /// instruction lists stored by the last Calculate.
            /// </summary>
            public override void Draw(System.Drawing.Graphics g)
            {
                System.Drawing.Font font=Standard.ButtonFont;
                int y, i;
                System.Drawing.Font smaller;

                int yHold, x;

                int buttonHeight, buttonWidth, indentX, rightX;

                string title;

                buttonHeight=(int)(1.25*font.Height);
                buttonWidth=Standard.TheValue*4;

                // Determine the x limits of the two columns
                indentX=font.Height+buttonWidth;
                // Text columns start one button width to the right of where Calculate put the
                // buttons, so the text sits beside them, and the right column is offset by half
                // the stored width.
                rightX=(int)(indentX+0.5*size.Width);

                y=(int)(TopLine+0.25*buttonHeight);

                // Write out title line at top of control page
                title="Current Beam is ";
                System.Drawing.SizeF fontSize=g.MeasureString(title, font);
                g.DrawString(title, font, LorlerixColours.TheColours.Foreground.Brush, indentX, y);
                // CurrentBeam is null until the controller has one, and Unknown is then shown in
                // the same error colour that a real beam name would use.
                if (lBandControl.CurrentBeam==null)
                {
                    g.DrawString("Unknown", font, LorlerixColours.TheColours.Error.Brush, (float)indentX+fontSize.Width, y);
                }
                else
                {
                    g.DrawString(lBandControl.CurrentBeam.Name, font, LorlerixColours.TheColours.Error.Brush, (float)indentX+fontSize.Width, y);
                }

                smaller=new System.Drawing.Font(font.FontFamily, 0.5f*(float)font.Height, font.Style, System.Drawing.GraphicsUnit.Pixel);

                i=beamInstructions.Count;
                yHold=y;
                for (x=0;x<i;++x)
                {
                    // Beam instructions start 0.75 of a button height below the title line, beside
                    // the beam button.
                    g.DrawString(beamInstructions[x], smaller, LorlerixColours.TheColours.Foreground.Brush, indentX, yHold+0.75f*buttonHeight);
                    yHold+=smaller.Height;
                }

                y+=buttonHeight;
                y+=smaller.Height*2;
                y=(int)(y+0.125*buttonHeight);

                if (beamInstructions.Count>3) y+=smaller.Height;

                // Station text fills the left column and status text the right, both starting at
                // the same y.
                i=stationInstructions.Count;
                yHold=y;
                for (x=0;x<i;++x)
                {
                    g.DrawString(stationInstructions[x], smaller, LorlerixColours.TheColours.Foreground.Brush, indentX, yHold);
                    yHold+=smaller.Height;
                }

                i=statusInstructions.Count;
                yHold=y;
                for (x=0;x<i;++x)
                {
                    g.DrawString(statusInstructions[x], smaller, LorlerixColours.TheColours.Foreground.Brush, rightX, yHold);
                    yHold+=smaller.Height;
                }

                y+=buttonHeight;
                y+=smaller.Height*2;
                y=(int)(y+0.125*buttonHeight);

                if (stationInstructions.Count>3 || accessInstructions.Count>3) y+=smaller.Height;

                // Same 0.35 button-height pull-up as in Calculate, keeping the info and access
                // text level with their buttons.
                y=(int)(y-0.35*buttonHeight);

                i=infoInstructions.Count;
                yHold=y;
                for (x=0;x<i;++x)
                {
                    g.DrawString(infoInstructions[x], smaller, LorlerixColours.TheColours.Foreground.Brush, indentX, yHold);
                    yHold+=smaller.Height;
                }

                i=accessInstructions.Count;
                yHold=y;
                for (x=0;x<i;++x)
                {
                    g.DrawString(accessInstructions[x], smaller, LorlerixColours.TheColours.Foreground.Brush, rightX, yHold);
                    yHold+=smaller.Height;
                }
            }

            /// <summary>
            /// Uses the generic label when the hub is not under a FrontPage or the set has fewer
            /// than two controllers; with two or more it uses the controller's name so the hubs can
            /// be told apart in the nav bar.
            /// </summary>
            public override void UpdateNavBar()
            {
                FrontPage pg=parent as FrontPage;
                if (pg==null) TheNavBar.AddItem(new NavBar.Item("Demodulator", this));
                else if (pg.NmrControllers<2) TheNavBar.AddItem(new NavBar.Item("Demodulator", this));
                else TheNavBar.AddItem(new NavBar.Item(lBandControl.Name, this));
            }

            /// <summary>
            /// Repaints on a current-channel, beam-info or Beam update, since the title shows
            /// CurrentBeam; any other data is ignored.
            /// </summary>
            public override void OnDataEvent(object data)
            {
                ILBandCurrentChannel currentChannel=data as ILBandCurrentChannel;
                ILBandBeamInfo beamInfo=data as ILBandBeamInfo;
                Beam beam=data as Beam;

                if (currentChannel!=null)
                {
                    SetRedraw();
                }

                if (beamInfo!=null)
                {
                    SetRedraw();
                }

                if (beam!=null)
                {
                    SetRedraw();
                }
            }

            public void OnBeamSelect (object sender, EventArgs args)
            {
                ChangePageTo(beamPage);
            }

            /// <summary>
            /// Asks the controller for its station list before switching to the station page.
            /// </summary>
            public void OnStationSelect (object sender, EventArgs args)
            {
                lBandControl.RequestStationList();
                ChangePageTo(stnPage);
            }

            public void OnInfoSelect (object sender, EventArgs args)
            {
                ChangePageTo(infoPage);
            }

            public void OnAccessSelect (object sender, EventArgs args)
            {
                ChangePageTo(accessPage);
            }

            public void OnStatusSelect (object sender, EventArgs args)
            {
                ChangePageTo(statusPage);
            }

            /// <summary>
            /// On entry it calls AssertCurrentChannel only when the controller reports itself
            /// initialised; otherwise entering does nothing.
            /// </summary>
            public override void Entering()
            {
                if (lBandControl.IsInitialised)
                {
                    lBandControl.AssertCurrentChannel();
                }
            }
        }

        /// <summary>
        /// Shows demodulator information once it is available; demod info arrives through the
        /// controller's LBandDataChanged delegate, and Draw asks for it while neither that info nor
        /// the primary config is held.
        /// </summary>
        public class InfoPage : Lorlerix.Work.Page
        {
            /// <summary>
            /// LBandInfoCount of the last input handled; an input with the same count is treated as
            /// already seen.
            /// </summary>
            private int lBandInfoCount;
            private ILBandDemodInfo demodInfo;
            private ILBandController lBandControl;

            private IDemodulatorConfig demodulator;

            private ILBandControllerSet lBandControllerSet;

            public InfoPage(int threadID, ILBandControllerSet controllerSet, ILBandController controller, IPageChanger changer, NavBar navBar, [MarshalAs(UnmanagedType.U1)] bool showConfig) : base (threadID, changer, navBar)
            {
                try
                {
                    lBandControl=controller;
                    // Delegate.Combine appends this page's handler to the existing delegate, so
                    // handlers added by the other pages on the same controller keep firing.
                    lBandControl.LBandDataChanged=(ILBandInputDataHandler)Delegate.Combine(lBandControl.LBandDataChanged, new ILBandInputDataHandler(OnLBandInputData));

                    lBandInfoCount=0;
                    lBandControllerSet=controllerSet;
                }

                catch
                {
                    Dispose(true);
                    throw;
                }
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize (e);
                SetRedraw();
            }

            /// <summary>
            /// This page has no child controls; only SplitterLimit is set, at 1.5 font heights
            /// below TopLine.
            /// </summary>
            public override System.Drawing.Size Calculate(System.Drawing.Graphics g, System.Drawing.Size available)
            {
                int fontHeight=Standard.ButtonFont.Height;

                int textTop=TopLine+fontHeight;
                SplitterLimit=(int)(textTop+0.5 * fontHeight);

                return available;
            }

            /// <summary>
            /// While nothing is known it asks the controller for demod info instead of drawing; the
            /// reply passes through OnLBandInputData to OnDemodInfo, which stores it and asks for a
            /// repaint.
            /// </summary>
            public override void Draw(System.Drawing.Graphics g)
            {
                if (demodulator==null && demodInfo==null)
                {
                    lBandControl.RequestDemodInfo();
                }

                else
                {

                    System.Drawing.Font font=Standard.ButtonFont;
                    int x;
                    int y;
                    int dY;
                    int maxLength;
                    int gutter;
                    string value;
                    gutter =Standard.TheValue;
                    dY=font.Height;

                    x=font.Height;
                    y=TopLine+dY;
                    maxLength=0;
                    System.Drawing.SizeF size;
                    // The label is drawn only after Entering has picked up PrimaryAPIConfig, and
                    // its width is measured so values can line up to its right.
                    if (demodulator!=null)
                    {
                        value="Access Code:";
                        g.DrawString(value, font, LorlerixColours.TheColours.Foreground.Brush, (float)x, (float)y);
                        y += dY;
                        size = g.MeasureString(value, font);
                        int length = (int)size.Width;
                        if (maxLength < length) maxLength = length;
                    }

                    x=x+(maxLength+gutter);
                    y=TopLine+dY;
                }
            }

            public override void UpdateNavBar()
            {
                TheNavBar.AddItem(new NavBar.Item("Information", this));
            }

            /// <summary>
            /// Reads the set's primary API config each time the page is shown; without a controller
            /// set the previous value is kept.
            /// </summary>
            public override void Entering()
            {
                if (lBandControllerSet==null) return;
                demodulator=lBandControllerSet.PrimaryAPIConfig;
            }

            /// <summary>
            /// Skips null input and any input whose LBandInfoCount equals the last one handled; a
            /// sequence of counts 5, 5, 6 processes 5 once and then 6.
            /// </summary>
            public void OnLBandInputData(ILBandInputData lBandData)
            {
                if (lBandData==null || lBandData.LBandInfoCount==lBandInfoCount) return;

                lBandInfoCount=lBandData.LBandInfoCount;

                if (lBandData.HasLBand) OnLBand(lBandData.LBandMessage);
            }

            /// <summary>
            /// Only demod-info messages matter on this page; every other L-band message type is
            /// dropped.
            /// </summary>
            private void OnLBand(ILBandMessage info)
            {
                ILBandDemodInfo demodInfo=info as ILBandDemodInfo;
                if (demodInfo!=null) OnDemodInfo(demodInfo);
            }

            /// <summary>
            /// Limits updates to one per second by message timestamp: with a stored stamp of 10.0
            /// s, info stamped 10.6 s is dropped and info at 11.0 s replaces it. The first info is
            /// always taken, and an older timestamp gives a negative gap and is dropped too.
            /// </summary>
            private void OnDemodInfo(ILBandDemodInfo info)
            {
                if (demodInfo!=null)
                {
                    DateTime holdTime;
                    TimeSpan deltaTime=TimeSpan.FromSeconds(1.0);

                    holdTime=demodInfo.TimeStamp;
                    if (info.TimeStamp-holdTime<deltaTime) return;
                }

                demodInfo=info;
                SetRedraw();
            }
        }

        /// <summary>
        /// Shows unit code, access code and enabled state from the controller's access info; with
        /// showConfig it also offers a text box and hex keypad for entering a four-character code
        /// and sending it to the demodulator.
        /// </summary>
        public class AccessPage : Lorlerix.Work.Page
        {
            /// <summary>
            /// Fixed at construction; when false, the new-code row, keypad, Send and Delete buttons
            /// are never created or added, and the code that touches them is guarded by this flag.
            /// </summary>
            private bool showConfig;
            private int lBandInfoCount;

            private Label unitCodeLabel;
            private Label unitCode;
            private Label accessCodeLabel;
            private Label accessCode;
            private Label verificationLabel;
            private Label verification;

            private Label newAccessCodeLabel;
            /// <summary>
            /// Created even without showConfig, because Cycle reads its focus, but added to
            /// Controls only with showConfig.
            /// </summary>
            TextBox newAccessCode;
            /// <summary>
            /// Captured in Cycle; a keypad click moves focus onto the clicked button, so the keypad
            /// handlers rely on this earlier reading to know whether the user was editing inside
            /// the box.
            /// </summary>
            private bool hasFocus;

            /// <summary>
            /// Latest access info; null until the first one arrives, and while it is null every
            /// Calculate asks the controller again.
            /// </summary>
            private ILBandAccess access;

            private Button sendAccess;
            private Button bDelete;

            /// <summary>
            /// One keypad button per hex digit; each button's Text is exactly the character it
            /// inserts.
            /// </summary>
            private Button b0;
            private Button b1;
            private Button b2;
            private Button b3;
            private Button b4;
            private Button b5;
            private Button b6;
            private Button b7;
            private Button b8;
            private Button b9;
            private Button bA;
            private Button bB;
            private Button bC;
            private Button bD;
            private Button bE;
            private Button bF;

            private ILBandController lBandControl;

            /// <summary>
            /// Registers for L-band input before any control exists, so access info arriving early
            /// is still stored and laid out on the next Calculate.
            /// </summary>
            public AccessPage(int threadID, ILBandControllerSet controllerSet, ILBandController controller, IPageChanger changer, NavBar navBar, [MarshalAs(UnmanagedType.U1)] bool _showConfig) : base (threadID, changer, navBar)
            {
                try
                {
                    SuspendLayout();
                    showConfig=_showConfig;
                    lBandControl=controller;
                    lBandControl.LBandDataChanged=(ILBandInputDataHandler)Delegate.Combine(lBandControl.LBandDataChanged, new ILBandInputDataHandler(OnLBandInputData));

                    unitCodeLabel=new Label();
                    unitCodeLabel.Text="Unit Code:";
                    unitCodeLabel.AutoSize=true;
                    unitCode=new Label();
                    unitCode.Text="";
                    unitCode.AutoSize=true;
                    accessCodeLabel=new Label();
                    accessCodeLabel.Text="Access Code:";
                    accessCodeLabel.AutoSize=true;
                    accessCode=new Label();
                    accessCode.Text="";
                    accessCode.AutoSize=true;
                    verificationLabel=new Label();
                    verificationLabel.Text="Verification:";
                    verificationLabel.AutoSize=true;
                    verification=new Label();
                    verification.Text="";
                    verification.AutoSize=true;

                    newAccessCodeLabel=new Label();
                    newAccessCodeLabel.Text="New Code:";
                    newAccessCodeLabel.AutoSize=true;

                    newAccessCode=new TextBox();
                    newAccessCode.TextAlign=HorizontalAlignment.Center;
                    newAccessCode.KeyPress+=new KeyPressEventHandler(OnKeyPress);
                    lBandInfoCount=0;

                    Controls.Add(unitCodeLabel);
                    Controls.Add(unitCode);
                    Controls.Add(accessCodeLabel);
                    Controls.Add(accessCode);
                    Controls.Add(verificationLabel);
                    Controls.Add(verification);

                    // The new-code row and the keypad exist only in config mode.
                    if (showConfig)
                    {
                        Controls.Add(newAccessCodeLabel);
                        Controls.Add(newAccessCode);
                        InitKeyboard();
                    }

                    ResumeLayout();
                }
                catch
                {
                    Dispose(true);
                    throw;
                }
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize (e);
                SetRedraw();
            }

            /// <summary>
            /// Places the three labels in a column with their values to the right of the label
            /// column, and in config mode adds the new-code row and the keypad further right. The
            /// value texts are refreshed here from access, which is why every change to access sets
            /// NeedsCalculation.
            /// </summary>
            public override System.Drawing.Size Calculate(System.Drawing.Graphics g, System.Drawing.Size available)
            {
                SuspendLayout();

                System.Drawing.Font font=Standard.ButtonFont;

                int gutter =Standard.TheValue;
                int dY=font.Height;  // Vertical spacing

                // Position unit code
                int y=TopLine+font.Height;
                int x=font.Height;

                int yHold=y;

                System.Drawing.Point location=new System.Drawing.Point(x, y);
                unitCodeLabel.Location=location;
                y += dY;

                // Position access code
                location=new System.Drawing.Point(x, y);
                accessCodeLabel.Location=location;
                y += dY;

                // Position verification
                location=new System.Drawing.Point(x, y);
                verificationLabel.Location=location;
                y += dY;



                // The value column starts one gutter past the Access Code label's width, which is
                // taken as the width of the whole label column.
                System.Drawing.SizeF size=Utility.MeasureString(g, accessCodeLabel.Text, accessCodeLabel.Font);


                x=(int)(x+(size.Width+gutter));

                y=yHold;

                // Position access code
                if (access!=null)
                {
                    // With access info present the three values are placed one row apart, filled
                    // in and shown.
                    location=new System.Drawing.Point(x, y);
                    unitCode.Location=location;
                    y += dY;

                    location=new System.Drawing.Point(x, y);
                    accessCode.Location=location;
                    y += dY;

                    location=new System.Drawing.Point(x, y);
                    verification.Location=location;
                    y += dY;

                    // ServiceCode fills the Unit Code value, NewFormatCode the Access Code value,
                    // and AccessEnabled chooses between Enabled and Disabled.
                    unitCode.Text=access.ServiceCode;
                    accessCode.Text=access.NewFormatCode;
                    verification.Text=access.AccessEnabled ? "Enabled" : "Disabled";
                    unitCode.Visible=true;
                    accessCode.Visible=true;
                    verification.Visible=true;
                }
                else
                {
                    // Without access info the values are hidden and the controller is asked again,
                    // while y still advances three rows so the new-code row lands in the same
                    // place either way.
                    lBandControl.RequestAccessInfo();
                    unitCode.Visible=false;

                    y += dY;
                    accessCode.Visible=false;
                    y += dY;
                    verification.Visible=false;
                    y += dY;
                }

                if (showConfig)
                {

                    // Position new access code
                    x=font.Height;
                    // One blank row separates the values from the new-code row.
                    y += dY;
                    location=new System.Drawing.Point(x, y);
                    newAccessCodeLabel.Location=location;
                    x=(int)(x+(size.Width+gutter));

                    // The text box is 3.5 font heights wide, and Send sits directly to its right
                    // on the same row.
                    int w=(int)(3.5 * font.Height);

                    location=new System.Drawing.Point(x, y);
                    newAccessCode.Location=location;
                    System.Drawing.Size s=new System.Drawing.Size(w, font.Height);
                    newAccessCode.Size=s;

                    location=new System.Drawing.Point(x+w, y);
                    sendAccess.Location=location;
                    y += dY;

                    SplitterLimit=(int)(y+1.5*font.Height);

                    System.Drawing.Size unitSize=unitCode.Size;
                    // w1 is the right edge of the value column, the margin and label width plus
                    // gutter and the unit code's current width plus one more font height; w2 is
                    // the Send button's right edge. The keypad starts at the larger of the two,
                    // back on the top row, e.g. w1 = 330 and w2 = 300 put it at x = 330.
                    int w1=(int)(font.Height*2+size.Width+gutter+unitSize.Width);

                    location=sendAccess.Location;
                    System.Drawing.Size sendSize=sendAccess.Size;
                    int w2=location.X+sendSize.Width;

                    double maxX=0.0;

                    yHold=TopLine+font.Height;

                    Number.UpdateMax(ref maxX, w1);
                    Number.UpdateMax(ref maxX, w2);

                    location=new System.Drawing.Point(((int)maxX), yHold);
                    // UpdateKeyboard returns the y below its sixth row, and since the keypad is
                    // the tallest element that y sets the split.
                    y=UpdateKeyboard(location);

                    SplitterLimit=(int)(y+0.5*font.Height);
                }

                ResumeLayout();

                return available;
            }

            public override void Draw(System.Drawing.Graphics g) {
            }

            public override void UpdateNavBar()
            {
                TheNavBar.AddItem(new NavBar.Item("Access Code", this));
            }

            public void OnLBandInputData(ILBandInputData lBandData)
            {
                if (lBandData==null || lBandData.LBandInfoCount==lBandInfoCount) return;

                lBandInfoCount=lBandData.LBandInfoCount;

                if (lBandData.HasLBand) OnLBand(lBandData.LBandMessage);
            }

            /// <summary>
            /// In config mode it makes every child button a square 1.25 font heights wide, then
            /// widens Delete to two squares; UpdateKeyboard steps its grid by b0's size, so the
            /// keypad spacing follows what is set here.
            /// </summary>
            public override void UpdateFont()
            {
                base.UpdateFont ();

                if (!showConfig) return;

                System.Drawing.Font font=Standard.ButtonFont;

                foreach (object obj in Controls)
                {
                    Button button=obj as Button;
                    if (button!=null)
                    {
                        button.Font=font;
                        System.Drawing.Size s=new System.Drawing.Size((int)(1.25*font.Height), (int)(1.25*font.Height));
                        button.Size=s;
                    }
                }

                // size for delete button
                System.Drawing.Size sz=new System.Drawing.Size((int)(2.5*font.Height), (int)(1.25*font.Height));
                bDelete.Size=sz;
            }

            /// <summary>
            /// Records whether the text box has focus before any keypad click can move it, and in
            /// config mode enables Send only while exactly four characters are entered.
            /// </summary>
            public override void Cycle()
            {
                hasFocus=newAccessCode.Focused;
                if (!showConfig) return;
                sendAccess.Enabled=(newAccessCode.Text.Length==4);
            }

            /// <summary>
            /// Inserts the clicked key's text relative to the caret. With SelectionStart 0 (focus
            /// -1) it goes in front when the box had focus and at the end otherwise. With
            /// SelectionStart 2 in 1A2B the result is 1A, the key, then 2B. The caret then moves
            /// one past the inserted key, capped at 4.
            /// </summary>
            public void OnKeyboard (object sender, EventArgs args)
            {
                string strHold=((Button)sender).Text;
                string textValue=newAccessCode.Text;
                int focus=newAccessCode.SelectionStart-1;

                if (focus<0)
                {
                    if (hasFocus) newAccessCode.Text=strHold+textValue;
                    else newAccessCode.Text=textValue+strHold;
                }
                else
                {
                    newAccessCode.Text=textValue.Substring(0, focus+1)+strHold+textValue.Substring(focus+1);
                }

                // Runs before the caret is restored, so a five-character result is already cut
                // back to four.
                ValidateAccessCode();

                if (hasFocus)
                {
                    newAccessCode.Focus();
                    int newFocus;
                    focus=focus+2;
                    if (focus>4) newFocus=4;
                    else newFocus=focus;
                    newAccessCode.SelectionStart=newFocus;
                    newAccessCode.SelectionLength=0;
                }

            }

            /// <summary>
            /// Filters keys typed into the text box: backspace always passes, nothing else passes
            /// once four characters are present, hex digits pass with a to f turned into capitals,
            /// and every other key is swallowed by setting Handled.
            /// </summary>
            public void OnKeyPress(object sender, KeyPressEventArgs args)
            {
                // The cast to sbyte makes characters above 127 negative, so they fail every range
                // test and reach the final branch.
                sbyte keyValue=(sbyte)args.KeyChar;

                if (keyValue==8)
                {
                    // It's the back space so just let it pass
                }
                else if (newAccessCode.Text.Length==4)
                {
                    // no more input required
                    args.Handled=true;
                }
                else if (keyValue>='A' && keyValue<='F')
                {
                    // OK 
                }
                else if (keyValue>='a' && keyValue<='f')
                {
                    // convert to capitals
                    args.KeyChar=(char)(keyValue-'a'+'A');
                }
                else if (keyValue>='0' && keyValue<='9')
                {
                    // OK
                }
                else args.Handled=true;
            }

            public void OnSend (object sender, EventArgs args)
            {
                // The typed code goes to the demodulator, which checks it; the page is laid out
                // and redrawn again.
                IDemodulatorConfig demodulator=lBandControl as IDemodulatorConfig;
                // Only a controller that also implements IDemodulatorConfig receives the message;
                // the code travels as the ASCII bytes of the text, so 1A2B goes as four bytes.
                if (demodulator!=null) demodulator.SendMessage(new Lorlerix.API.Device.StdMessage("Access code", System.Text.Encoding.ASCII.GetBytes(newAccessCode.Text)));
                NeedsCalculation=true;
                SetRedraw();
            }

            /// <summary>
            /// Removes the character before the caret: with SelectionStart 3 in 1A2B, focus is 2
            /// and the result is 1AB, with the caret left after 1A. At SelectionStart 0 it trims
            /// the last character only when the box lacked focus, since a focused caret at the
            /// start has nothing before it.
            /// </summary>
            public void OnDelete(object sender, EventArgs args)
            {
                int focus;
                string currentValue=newAccessCode.Text;
                int length=currentValue.Length;
                focus=newAccessCode.SelectionStart-1;
                if (focus<0)
                {
                    // An empty box with no focus is left unchanged rather than trimmed.
                    if (!hasFocus && length>0)
                    {
                        newAccessCode.Text=currentValue.Substring(0, length-1);
                    }
                }
                else
                {
                    newAccessCode.Text=currentValue.Substring(0, focus)+currentValue.Substring(focus+1);
                }

                if (hasFocus)
                {
                    newAccessCode.Focus();
                    int newFocus;

                    if (focus>-1) newFocus=focus;
                    else newFocus=0;
                    newAccessCode.SelectionStart=newFocus;
                    newAccessCode.SelectionLength=0;
                }
            }

            /// <summary>
            /// Access info can arrive either as a general data event or through the L-band input
            /// handler, and both paths end in OnAccessInfo.
            /// </summary>
            public override void OnDataEvent(object data)
            {

                ILBandAccess access=data as ILBandAccess;
                if (access!=null) OnAccessInfo(access);
            }

            private void OnLBand(ILBandMessage info)
            {
                ILBandAccess access=info as ILBandAccess;
                if (access!=null) OnAccessInfo(access);
            }

            /// <summary>
            /// Stores the newest access info with no time check and forces a layout pass, because
            /// the label texts are only set in Calculate.
            /// </summary>
            private void OnAccessInfo (ILBandAccess access)
            {
                if (access==null) return;

                this.access=access;

                NeedsCalculation=true;
                SetRedraw();
            }

            /// <summary>
            /// Creates Send, Delete and the sixteen digit buttons, and wires OnKeyboard by looping
            /// over Controls before Send and Delete are added, so those two do not insert text.
            /// </summary>
            private void InitKeyboard()
            {
                SuspendLayout();

                sendAccess=new Button();
                sendAccess.Text="Send";
                sendAccess.AutoSize=true;
                sendAccess.Click+=new EventHandler(OnSend);
                // Send starts disabled; Cycle enables it once four characters are entered.
                sendAccess.Enabled=false;

                bDelete=new Button();
                bDelete.Text="Delete";
                bDelete.Click+=new EventHandler(OnDelete);

                b0=new Button();
                b1=new Button();
                b2=new Button();
                b3=new Button();
                b4=new Button();
                b5=new Button();
                b6=new Button();
                b7=new Button();
                b8=new Button();
                b9=new Button();
                bA=new Button();
                bB=new Button();
                bC=new Button();
                bD=new Button();
                bE=new Button();
                bF=new Button();

                b0.Text="0";
                b1.Text="1";
                b2.Text="2";
                b3.Text="3";
                b4.Text="4";
                b5.Text="5";
                b6.Text="6";
                b7.Text="7";
                b8.Text="8";
                b9.Text="9";
                bA.Text="A";
                bB.Text="B";
                bC.Text="C";
                bD.Text="D";
                bE.Text="E";
                bF.Text="F";

                Controls.Add(b0);
                Controls.Add(b1);
                Controls.Add(b2);
                Controls.Add(b3);
                Controls.Add(b4);
                Controls.Add(b5);
                Controls.Add(b6);
                Controls.Add(b7);
                Controls.Add(b8);
                Controls.Add(b9);
                Controls.Add(bA);
                Controls.Add(bB);
                Controls.Add(bC);
                Controls.Add(bD);
                Controls.Add(bE);
                Controls.Add(bF);
                // Every Button among the children at this point gets OnKeyboard, on top of any
                // handler it already has.
                foreach (object obj in Controls)
                {
                    Button button=obj as Button;
                    if (button!=null) button.Click+=new EventHandler(OnKeyboard);
                }
                Controls.Add(sendAccess);
                Controls.Add(bDelete);

                ResumeLayout();
            }

            /// <summary>
            /// Lays the keypad out as a three-wide grid of b0-sized cells from locn: D E F, A B C,
            /// 7 8 9, 4 5 6, 1 2 3, then 0 and Delete. It returns the y below the sixth row, so
            /// with 25 px keys starting at y 40 the rows sit at 40 to 165 and 190 is returned.
            /// </summary>
            private int UpdateKeyboard(System.Drawing.Point locn)
            {
                SuspendLayout();

                int x;
                int y;

                System.Drawing.Size size=b0.Size;
                x=size.Width;

                size=b0.Size;
                y=size.Height;

                System.Drawing.Point pt=new System.Drawing.Point(locn.X+(0)*x, locn.Y+(0)*y);
                bD.Location=pt;

                pt=new System.Drawing.Point(locn.X+(1)*x, locn.Y+(0)*y);
                bE.Location=pt;

                pt=new System.Drawing.Point(locn.X+(2)*x, locn.Y+(0)*y);
                bF.Location=pt;

                pt=new System.Drawing.Point(locn.X+(0)*x, locn.Y+(1)*y);
                bA.Location=pt;

                pt=new System.Drawing.Point(locn.X+(1)*x, locn.Y+(1)*y);
                bB.Location=pt;

                pt=new System.Drawing.Point(locn.X+(2)*x, locn.Y+(1)*y);
                bC.Location=pt;

                pt=new System.Drawing.Point(locn.X+(0)*x, locn.Y+(2)*y);
                b7.Location=pt;

                pt=new System.Drawing.Point(locn.X+(1)*x, locn.Y+(2)*y);
                b8.Location=pt;

                pt=new System.Drawing.Point(locn.X+(2)*x, locn.Y+(2)*y);
                b9.Location=pt;

                pt=new System.Drawing.Point(locn.X+(0)*x, locn.Y+(3)*y);
                b4.Location=pt;

                pt=new System.Drawing.Point(locn.X+(1)*x, locn.Y+(3)*y);
                b5.Location=pt;

                pt=new System.Drawing.Point(locn.X+(2)*x, locn.Y+(3)*y);
                b6.Location=pt;

                pt=new System.Drawing.Point(locn.X+(0)*x, locn.Y+(4)*y);
                b1.Location=pt;

                pt=new System.Drawing.Point(locn.X+(1)*x, locn.Y+(4)*y);
                b2.Location=pt;

                pt=new System.Drawing.Point(locn.X+(2)*x, locn.Y+(4)*y);
                b3.Location=pt;

                pt=new System.Drawing.Point(locn.X+(0)*x, locn.Y+(5)*y);
                b0.Location=pt;

                pt=new System.Drawing.Point(locn.X+(1)*x, locn.Y+(5)*y);
                bDelete.Location=pt;

                // Send button is within new line and is generated in a different place


                ResumeLayout();

                return locn.Y+(6)*y;
            }

            /// <summary>
            /// Cuts a code that has grown to exactly five characters back to four by dropping the
            /// last one; an empty box is left alone.
            /// </summary>
            private void ValidateAccessCode()
            {
                int length;
                string end=newAccessCode.Text;

                length=end.Length;
                if (length<1) return;

                // The last character is dropped, not the newly inserted one: a keypad press of C
                // at the front of 1A2B gives C1A2B and ends as C1A2.
                if (length==5)
                {
                    newAccessCode.Text=end.Substring(0, 4);
                }
            }
        }

        /// <summary>
        /// Keeps the controller's latest L-band status, accepting at most one change per second,
        /// and repaints once a second from a UI timer; tick and cross bitmaps are loaded at
        /// construction and reloaded whenever the day or night colour scheme changes.
        /// </summary>
        public class StatusPage : Lorlerix.Work.Page
        {
            private int lBandInfoCount;
            /// <summary>
            /// Underlined copy of the button font, rebuilt each time UpdateFont runs.
            /// </summary>
            private Font underlined;

            private ILBandStatus status;

            private ILBandController lBandControl;
            /// <summary>
            /// Starts as the controller's current input and is replaced by every new input the
            /// handler accepts.
            /// </summary>
            private ILBandInputData lBandData;

            private Bitmap tick;
            private Bitmap cross;

            public StatusPage(int threadID, ILBandControllerSet controllerSet, ILBandController controller, IPageChanger changer, NavBar navBar, [MarshalAs(UnmanagedType.U1)] bool showConfig) : base (threadID, changer, navBar)
            {
                try
                {
                    lBandControl=controller;
                    lBandData=lBandControl.LBandData;

                    lBandControl.LBandDataChanged=(ILBandInputDataHandler)Delegate.Combine(lBandControl.LBandDataChanged, new ILBandInputDataHandler(OnLBandInputData));

                    lBandInfoCount=0;

                    UpdateImages();

                    // Colour scheme changes reload the bitmaps through UpdateImages.
                    DayNightColour.Application.ColoursChanged+=new EventHandler(OnColourModeChange);
                    // OnRedraw fires every 1000 ms, so the page repaints each second even when no
                    // new data arrives.
                    Timer.UI.AddRepeat(1000, new EventHandler(OnRedraw));
                }
                catch
                {
                    Dispose(true);
                    throw;
                }
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize (e);
                SetRedraw();
            }

            /// <summary>
            /// Asks for status while none is held, calls CheckSize, then walks y down by a top gap,
            /// one text line and five ButtonHeight rows to set the split. With TopLine 40, a 20 px
            /// font and ButtonHeight 30: 50, then 80, then 85, then 235, giving SplitterLimit 245.
            /// </summary>
            public override System.Drawing.Size Calculate(System.Drawing.Graphics g, System.Drawing.Size available)
            {
                SuspendLayout();

                // The request repeats on every layout pass until a status arrives.
                if (status==null) lBandControl.RequestStatusInfo();

                CheckSize(g);

                int y;

                System.Drawing.Font font=Standard.ButtonFont;

                int dY=(int)(0.5*font.Height);  // Vertical spacing

                // Position the top line
                y=TopLine;

                // Put in an extra space after the top command button
                y=y+dY;

                y=y+font.Height+dY;

                // Centres the text line within a button-height row by adding half the height
                // difference.
                y=(int)(y+0.5*(ButtonHeight-font.Height));
                y=y+ButtonHeight;
                y=y+ButtonHeight;
                y=y+ButtonHeight;
                y=y+ButtonHeight;
                y=y+ButtonHeight;

                SplitterLimit=(int)(y+0.5*font.Height);

                ResumeLayout();

                return available;
            }

            public override void UpdateNavBar()
            {
                TheNavBar.AddItem(new NavBar.Item("L-Band Status", this));
            }

            /// <summary>
            /// Same duplicate filter as the other pages, but the accepted input is also kept in
            /// lBandData.
            /// </summary>
            public void OnLBandInputData(ILBandInputData lBandData)
            {
                if (lBandData==null || lBandData.LBandInfoCount==lBandInfoCount) return;
                this.lBandData=lBandData;
                lBandInfoCount=this.lBandData.LBandInfoCount;

                if (this.lBandData.HasLBand) OnLBand(this.lBandData.LBandMessage);
            }

            public override void UpdateFont()
            {
                base.UpdateFont ();

                System.Drawing.Font font=Standard.ButtonFont;

                underlined=new System.Drawing.Font(font, FontStyle.Underline);
            }

            /// <summary>
            /// Loads the tick and cross bitmaps through ResxReader from the Regular set and always
            /// returns true.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            public override bool UpdateImages()
            {

                string suffix="";

                tick=ResxReader.ReadBitmap("Regular", string.Format("Tick_Green{0:}", suffix));
                cross=ResxReader.ReadBitmap("Regular", string.Format("Cross_Red{0:}", suffix));

                return true;
            }

            public void OnColourModeChange(object sender, EventArgs args)
            {
                UpdateImages();
            }

            public void OnRedraw(object sender, EventArgs args)
            {
                SetRedraw();
            }

            private void OnLBand(ILBandMessage info)
            {
                ILBandStatus status=info as ILBandStatus;
                if (status!=null) OnStatus(status);
            }

            /// <summary>
            /// Ignores a null status, then applies the one-second timestamp limit: a new status
            /// under a second after the stored one, or older than it, is dropped; the first is
            /// always taken.
            /// </summary>
            private void OnStatus(ILBandStatus status)
            {
                if (status==null) return;

                // The stored status is replaced only when the gap reaches one second, so a burst
                // of updates repaints at most once per second from this path.
                if (this.status!=null)
                {
                    DateTime holdTime;
                    TimeSpan deltaTime=TimeSpan.FromSeconds(1.0);

                    holdTime=this.status.TimeStamp;
                    if (status.TimeStamp-holdTime<deltaTime) return;
                }

                this.status=status;
                SetRedraw();
            }
        }

        /// <summary>
        /// Lists every beam the controller knows as a button; a click asks the controller to switch
        /// to that beam, and the current beam appears in the title and in the error colour on its
        /// button.
        /// </summary>
        public class BeamPage : Lorlerix.Work.Page
        {
            private bool showConfig;
            private List<Button> beamButtons;
            private List<string> instructions;

            ILBandController lBandControl;

            public BeamPage(int threadID, ILBandControllerSet controllerSet, ILBandController controller, IPageChanger changer, NavBar navBar, [MarshalAs(UnmanagedType.U1)] bool _showConfig) : base (threadID, changer, navBar)
            {
                try
                {
                    SuspendLayout();
                    showConfig = _showConfig;
                    lBandControl = controller;

                    beamButtons=new List<Button>();
                    instructions=new List<string>();

                    UpdateBeams();
                }
                catch
                {
                    Dispose(true);
                    throw;
                }
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize (e);
                SetRedraw();
            }

            /// <summary>
            /// Draws the title and instruction lines; instructions starts as an empty list, so a
            /// Draw before the first Calculate shows only the title.
            /// </summary>
            public override void Draw(System.Drawing.Graphics g)
            {
                int y;
                int x;
                int c;
                System.Drawing.Font font;
                System.Drawing.Font smaller;

                string title="Current Beam is ";

                font=Standard.ButtonFont;
                int fontGap=(int)(0.5*font.Height);
                x=StandardX;
                y=TopLine+fontGap;

                // Write out the current beam
                System.Drawing.SizeF size=g.MeasureString(title, font);
                g.DrawString(title, font, LorlerixColours.TheColours.Foreground.Brush, x, y);
                if (lBandControl.CurrentBeam==null)
                {
                    g.DrawString("Unknown", font, LorlerixColours.TheColours.Error.Brush, (float)x+size.Width, y);
                }
                else
                {
                    g.DrawString(lBandControl.CurrentBeam.Name, font, LorlerixColours.TheColours.Error.Brush, (float)x+size.Width, y);
                }
                // Two half-font gaps move the text one font height below the title line.
                y+=fontGap;
                y+=fontGap;

                x=font.Height;
                smaller=new System.Drawing.Font(font.Name, 0.5f*(float)font.Height, font.Style, System.Drawing.GraphicsUnit.Pixel);

                c=instructions.Count;
                for (int i=0;i<c;++i)
                {
                    g.DrawString(instructions[i], smaller, LorlerixColours.TheColours.Foreground.Brush, x, y);
                    y+=smaller.Height;
                }
            }

            /// <summary>
            /// Sizes all beam buttons to the widest label plus 35% and places them in rows,
            /// colouring the button whose beam ChannelID matches the current beam's.
            /// </summary>
            public override System.Drawing.Size Calculate(System.Drawing.Graphics g, System.Drawing.Size available)
            {
                SuspendLayout();

                System.Drawing.Font font=Standard.ButtonFont;
                Button button;
                int x, y, row;
                int height=(int)(1.25*font.Height);
                int fontGap=(int)(0.5*font.Height);

                int buttonWidth;

                System.Drawing.Font smaller;

                int columns, i, c;
                System.Drawing.Size s;
                System.Drawing.Point l;
                string txt, label, currentID;

                // Determine how many rows and columns to try and end up with
                c=beamButtons.Count;
                // Under 10 beams there are 3 per row, otherwise 4; 14 beams give rows of 4, 4, 4
                // and 2.
                if (c<10) columns=3;
                else columns=4;

                i=0;

                if (lBandControl.CurrentBeam==null) currentID="";
                else currentID=lBandControl.CurrentBeam.ChannelID;

                x=StandardX;
                y=TopLine+fontGap;

                txt="Press a button below to change beam. The beam label will change to red once the confirmation of the change is received.";

                buttonWidth=0;

                for (row=0;row<c;++row)
                {
                    label=beamButtons[row].Text;
                    System.Drawing.SizeF size=Utility.MeasureString(g, label, font);
                    if (buttonWidth<size.Width) buttonWidth=(int)(size.Width);
                }
                // A widest label of 80 px gives 108 px buttons.
                buttonWidth=(int)(buttonWidth*1.35);

                smaller=new System.Drawing.Font(font.Name, 0.5f*(float)font.Height, font.Style, System.Drawing.GraphicsUnit.Pixel);

                // Wraps the text to the width minus two font heights.
                instructions=Utility.TextSplit(g, txt, available.Width-(font.Height*2), smaller);

                y+=smaller.Height*instructions.Count;

                for (int nmrRows=0; nmrRows<c && i<c; ++nmrRows)
                {
                    x=StandardX;

                    // y moves down before each row, so the first row starts one button height
                    // below the text, and the split adds 1.5 heights to clear the last row plus
                    // half a gap.
                    y+=height;

                    for (int nmrCols=0; nmrCols<columns && i<c; ++nmrCols)
                    {
                        button=beamButtons[i];
                        l=new System.Drawing.Point(x, y);
                        button.Location=l;
                        s=new System.Drawing.Size(buttonWidth, height);
                        button.Size=s;
                        // Highlight the selected one
                        Beam beam=(Beam)button.Tag;
                        if (currentID==beam.ChannelID) button.ForeColor=LorlerixColours.TheColours.Error.TheColour;
                        else button.ForeColor=LorlerixColours.TheColours.ButtonFore.TheColour;
                        button.BackColor=LorlerixColours.TheColours.ButtonBack.TheColour;
                        ++i;
                        x+=buttonWidth;
                    }
                }

                SplitterLimit=(int)(y+1.5 * height);

                ResumeLayout();

                return available;
            }

            public override void UpdateNavBar()
            {
                TheNavBar.AddItem(new NavBar.Item("Beam Select", this));
            }

            /// <summary>
            /// Each of the three data kinds rebuilds the beam buttons from AllBeams and repaints;
            /// an object matching more than one kind triggers the rebuild once per match.
            /// </summary>
            public override void OnDataEvent(object data)
            {
                ILBandCurrentChannel currentChannel=data as ILBandCurrentChannel;
                ILBandBeamInfo beamInfo=data as ILBandBeamInfo;
                Beam beam=data as Beam;

                if (currentChannel!=null)
                {
                    UpdateBeams();
                    SetRedraw();
                }

                if (beam!=null)
                {
                    UpdateBeams();
                    SetRedraw();
                }

                if (beamInfo!=null)
                {
                    UpdateBeams();
                    SetRedraw();
                }
            }

            /// <summary>
            /// Sends the Beam held in the clicked button's Tag to the controller; without
            /// showConfig the buttons are disabled, so this only runs in config mode.
            /// </summary>
            public void OnBeam(object sender, EventArgs args)
            {
                Beam beam=(Beam)((Button)sender).Tag;

                lBandControl.RequestBeamChange(beam);
            }

            /// <summary>
            /// Removes and disposes the old buttons, then creates one per entry of AllBeams in list
            /// order with the beam as Tag, showing Unknown for a null or empty name, and finally
            /// calls UpdateFont.
            /// </summary>
            public void UpdateBeams()
            {
                SuspendLayout();

                Button button;
                int i, c;
                Beam beam;
                BeamList beamTable;

                // Old buttons are disposed as well as removed, since each rebuild replaces them
                // with new ones.
                foreach (Button savedButton in beamButtons)
                {
                    Controls.Remove(savedButton);
                    savedButton.Dispose();
                }

                beamButtons.Clear();

                beamTable=lBandControl.AllBeams;

                c=beamTable.Count;

                for (i=0;i<c;++i)
                {
                    beam=beamTable[i];

                    button=new Button();
                    if (!showConfig) button.Enabled=false;

                    // A beam without a name still gets a button so it can be selected.
                    if (string.IsNullOrEmpty(beam.Name)) button.Text="Unknown";
                    else button.Text=beam.Name;
                    button.Tag=beam;
                    button.Click+=new EventHandler(OnBeam);

                    beamButtons.Add(button);
                    Controls.Add(button);
                }

                UpdateFont();

                ResumeLayout();
            }

            /// <summary>
            /// Calls AssertCurrentChannel on every entry, with no initialisation check as the hub
            /// page has.
            /// </summary>
            public override void Entering()
            {
                lBandControl.AssertCurrentChannel();
            }
        }

        /// <summary>
        /// Shows one button per station of the active channel, or of the current beam when no
        /// channel is active, sorted by StationID; buttons are reused across refreshes, shown green
        /// when selected, and a click asks the controller to change that station.
        /// </summary>
        public class StationPage : Lorlerix.Work.Page
        {
            private bool showConfig;

            private List<Button> stationButtons;
            private List<string> instructions;

            /// <summary>
            /// Orders buttons by the StationID of the IStation in their Tag, ascending; IDs 12, 3
            /// and 7 sort to 3, 7, 12.
            /// </summary>
            public class ButtonComparer : IComparer<Button>
            {
                public virtual int Compare(Button one, Button two)
                {
                    int result;

                    if (one==null) result=-1;
                    else if (two==null) result=-1;
                    else
                    {
                        IStation stn1=one.Tag as IStation;
                        IStation stn2=two.Tag as IStation;

                        if (stn1!=null && stn2!=null)
                        {
                            int stn;

                            int v1=stn1.StationID;
                            int v2=stn2.StationID;

                            stn=v1;
                            int v=v2;

                            if (stn==v) result=0;
                            else if (stn<v) result=-1;
                            else result=1;
                        }
                        else result=-1;
                    }

                    return result;
                }
            }

            private ButtonComparer buttonComparer;
            /// <summary>
            /// Scratch list filled during UpdateStations with the buttons for the new station set,
            /// then moved into stationButtons and cleared, so it is empty between calls.
            /// </summary>
            private List<Button> stationButtonsToKeep;

            ILBandController lBandControl;
            private ILBandControllerSet lBandControllerSet;
            /// <summary>
            /// Primary API config picked up in Entering; its change events drive UpdateStations,
            /// and while it is null UpdateStations only detaches the buttons.
            /// </summary>
            private IDemodulatorConfig demodulator;
            /// <summary>
            /// True while a mouse button is held on a station button, so UpdateStations will not
            /// swap buttons under the pointer; a refresh that arrives then is dropped, not queued.
            /// </summary>
            private bool mouseIsDown;

            public StationPage(int threadID, ILBandControllerSet controllerSet, ILBandController controller, IPageChanger changer, NavBar navBar, [MarshalAs(UnmanagedType.U1)] bool _showConfig) : base (threadID, changer, navBar)
            {
                try
                {
                    SuspendLayout();

                    buttonComparer=new ButtonComparer();

                    showConfig = _showConfig;
                    lBandControl = controller;
                    lBandControllerSet=controllerSet;

                    stationButtons=new List<Button>();
                    instructions=new List<string>();

                    stationButtonsToKeep=new List<Button>();
                    stationButtonsToKeep.Capacity=100;

                    mouseIsDown=false;

                    // demodulator is still null here, so this first call returns without creating
                    // any buttons; they appear after Entering.
                    UpdateStations();
                }
                catch
                {
                    Dispose(true);
                    throw;
                }
            }

            public void OnButtonDown(object sender, MouseEventArgs e)
            {
                // Ignore eventargs

                mouseIsDown=true;
            }

            public void OnButtonUp(object sender, MouseEventArgs e)
            {
                // Ignore eventargs

                mouseIsDown=false;
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize (e);
                SetRedraw();
            }

            /// <summary>
            /// Draws the wrapped instruction lines, stepping half a button-font height per line,
            /// about one small-font line.
            /// </summary>
            public override void Draw(System.Drawing.Graphics g)
            {
                System.Drawing.Font font=Standard.ButtonFont;
                int x, y;

                font=Standard.ButtonFont;
                int fontGap=(int)(0.5*font.Height);
                x=StandardX;
                y=TopLine+fontGap;

                System.Drawing.Font smaller;
                smaller=new System.Drawing.Font(font.Name, 0.5f*(float)font.Height, font.Style, System.Drawing.GraphicsUnit.Pixel);

                x=font.Height;
                fontGap=(int)(0.5*font.Height);

                int i=instructions.Count;
                for (int a=0;a<i;++a)
                {
                    g.DrawString(instructions[a], smaller, LorlerixColours.TheColours.Foreground.Brush, x, y);
                    y+=fontGap;
                }
            }

            /// <summary>
            /// Places station buttons in fixed-width cells, two TheValue units wide on screens
            /// under 850 px and three otherwise, row by row below the instruction text.
            /// </summary>
            public override System.Drawing.Size Calculate(System.Drawing.Graphics g, System.Drawing.Size available)
            {
                bool smallScreen=false;
                if (available.Width<850) smallScreen=true;

                SuspendLayout();

                System.Drawing.Font font=Standard.ButtonFont;
                Button button;

                int height=(int)(1.25*font.Height);

                int ctrlWidth;

                // Cell width is fixed rather than measured, since labels are only station numbers.
                if (smallScreen) ctrlWidth=Standard.TheValue*2;
                else ctrlWidth=Standard.TheValue*3;

                System.Drawing.Font smaller;

                int fontGap=(int)(0.5*font.Height);

                int x=StandardX;
                int y=TopLine+fontGap;

                int buttonsAcross=0;

                int nmrButtons=stationButtons.Count;
                if (nmrButtons<10) buttonsAcross=3;
                else if (nmrButtons<20) buttonsAcross=4;
                if (nmrButtons<100) buttonsAcross=5;

                System.Drawing.Size s;
                System.Drawing.Point l;

                string txt="Press a button below to select or deselect a station. Stations in green are currently switched on.";
                smaller=new System.Drawing.Font(font.Name, 0.5f*(float)font.Height, font.Style, System.Drawing.GraphicsUnit.Pixel);
                instructions=Utility.TextSplit(g, txt, available.Width-(font.Height*2), smaller);

                y+=fontGap;
                // Reserves one more gap plus all wrapped lines above the first row of buttons.
                y+=smaller.Height*instructions.Count;

                int i=0;
                for (int row=0;row<nmrButtons && i<nmrButtons;++row)
                {
                    x=StandardX;
                    for (int col=0; col<buttonsAcross && i<nmrButtons; ++col)
                    {
                        button=stationButtons[i];
                        l=new System.Drawing.Point(x, y);
                        button.Location=l;
                        s=new System.Drawing.Size(ctrlWidth, height);
                        button.Size=s;

                        IStation stn=(IStation)button.Tag;
                        ++i;
                        x+=ctrlWidth;
                    }
                    y+=height;
                }

                SplitterLimit=(int)(y+0.5*height);

                ResumeLayout();

                return available;
            }

            public override void UpdateNavBar()
            {
                TheNavBar.AddItem(new NavBar.Item("Station Select", this));
            }

            public override void OnDataEvent(object data)
            {
                ILBandCurrentChannel currentChannel=data as ILBandCurrentChannel;
                ILBandStationList lBandStationList=data as ILBandStationList;
                StationList stationList=data as StationList;
                ILBandStationAccess stationAccess=data as ILBandStationAccess;
                IStation station=data as IStation;
            }

            /// <summary>
            /// Moves the event subscriptions to the set's current PrimaryAPIConfig: handlers come
            /// off the previous config first and then go on the new one, so entering the page again
            /// never leaves two subscriptions on one config. Removing with a new delegate instance
            /// works because delegates compare by target and method. The buttons are then rebuilt.
            /// </summary>
            public override void Entering()
            {
                if (lBandControllerSet==null) return;
                if (demodulator!=null)
                {
                    // First remove the event types we want to receive

                    demodulator.ActiveChannelChanged-=new API.DataUpdateHandler(OnActiveChannelChanged);
                    demodulator.ChannelChanged-=new API.IndexedDataUpdateHandler(OnChannelChanged);

                    demodulator.StationChanged-=new API.KeyedDataUpdateHandler<string>(OnStationChanged);
                }

                // A different primary config may be current on each entry, which is why it is
                // fetched again every time.
                demodulator=lBandControllerSet.PrimaryAPIConfig;

                if (demodulator!=null)
                {
                    // Then add in the event types we want to receive

                    demodulator.ActiveChannelChanged+=new API.DataUpdateHandler(OnActiveChannelChanged);
                    demodulator.ChannelChanged+=new API.IndexedDataUpdateHandler(OnChannelChanged);

                    demodulator.StationChanged+=new API.KeyedDataUpdateHandler<string>(OnStationChanged);
                }

                UpdateStations();
            }

            /// <summary>
            /// Sends the station in the clicked button's Tag to the controller; disabled buttons
            /// without showConfig make this config-only.
            /// </summary>
            public void OnStation(object sender, EventArgs args)
            {
                IStation station=(IStation)((Button)sender).Tag;
                lBandControl.RequestStationChange(station);
            }

            /// <summary>
            /// Rebuilds the visible buttons while reusing existing ones: all buttons are detached,
            /// those whose Tag is the same IStation object as an available station are kept, new
            /// ones are made for the rest, and the combined list is sorted, re-added and laid out
            /// again.
            /// </summary>
            public void UpdateStations()
            {
                // Skipped entirely while a button is held down; the next station or channel event
                // rebuilds the list.
                if (mouseIsDown) return;

                SuspendLayout();

                Button button;

                foreach (Button savButton in stationButtons)
                {
                    Controls.Remove(savButton);
                }

                // Without a config the buttons stay detached and the old list is kept.
                if (demodulator == null)
                {
                    ResumeLayout();
                    return;
                }

                IChannel channel=demodulator.ActiveChannel;

                Beam beam=lBandControl.CurrentBeam;
                ICollection<IStation> availableStations=null;

                // The active channel's stations win, the current beam's are the fallback, and with
                // neither the page shows no stations.
                if (channel!=null) availableStations=channel.AllStations;
                else if (beam!=null) availableStations=beam.AllStations;
                else
                {
                    ResumeLayout();
                    return;
                }

                // Matching uses reference equality on the Tag, so a station replaced by an equal
                // new object gets a new button.
                foreach (IStation station in availableStations)
                {
                    foreach (Button btn in stationButtons)
                    {
                        if (station == btn.Tag)
                        {
                            stationButtonsToKeep.Add(btn);
                        }
                    }
                }

                stationButtons.Clear();

                // Add the new buttons that are required
                foreach (IStation station in availableStations)
                {
                    StdStation stn= new StdStation(new StdStation(station));

                    // The selected flag for the named stream decides the colours below.
                    bool isSelected=stn.SelectionForStream("RTCMa");

                    bool removeButton;
                    removeButton=false;

                    Button keptButton=null;
                    // A kept button is re-tagged and recoloured instead of recreated, then the
                    // loop moves on; its click and mouse handlers are already attached.
                    foreach (Button btn in stationButtonsToKeep)
                    {
                        if (station == btn.Tag)
                        {
                            removeButton=true;
                            keptButton=btn;
                        }
                    }

                    if (removeButton)
                    {
                        if (!showConfig) keptButton.Enabled=false;
                        keptButton.Tag=station;

                        if (isSelected)
                        {
                            keptButton.BackColor=LorlerixColours.TheColours.Good.TheColour;
                            keptButton.ForeColor=LorlerixColours.TheColours.Background.TheColour;
                        }
                        else
                        {
                            keptButton.BackColor=LorlerixColours.TheColours.ButtonBack.TheColour;
                            keptButton.ForeColor=LorlerixColours.TheColours.ButtonFore.TheColour;
                        }

                        continue;
                    }

                    button=new Button();
                    if (!showConfig)
                        button.Enabled=false;

                    // The label is the StationID in default number format, e.g. 12.
                    button.Text=string.Format("{0:}", station.StationID);
                    button.Tag=station;
                    button.Click+=new EventHandler(OnStation);
                    // Mouse down and up toggle mouseIsDown, so a refresh cannot replace this
                    // button in the middle of a click.
                    button.MouseDown+=new MouseEventHandler(OnButtonDown);
                    button.MouseUp+=new MouseEventHandler(OnButtonUp);

                    if (isSelected)
                    {
                        button.BackColor=LorlerixColours.TheColours.Good.TheColour;
                        button.ForeColor=LorlerixColours.TheColours.Background.TheColour;
                    }
                    else
                    {
                        button.BackColor=LorlerixColours.TheColours.ButtonBack.TheColour;
                        button.ForeColor=LorlerixColours.TheColours.ButtonFore.TheColour;
                    }

                    // New buttons join the same list as kept ones, so one sort orders them all
                    // together.
                    stationButtonsToKeep.Add(button);
                }

                // Sort the new buttons into the order in which they will appear.

                stationButtons.AddRange(stationButtonsToKeep);
                // After sorting, Controls gets the buttons in ascending StationID order, which is
                // also the order Calculate places them in.
                stationButtons.Sort(buttonComparer);

                foreach (Button savButton in stationButtons)
                {
                    Controls.Add(savButton);
                }

                stationButtonsToKeep.Clear();

                UpdateFont();

                NeedsCalculation=true;
                SetRedraw();

                ResumeLayout();
            }

            /// <summary>
            /// The id is not used; any single-station change rebuilds the whole list.
            /// </summary>
            public void UpdateStation(int id)
            {
                UpdateStations();
            }

            /// <summary>
            /// Only a change at the active channel's index triggers a rebuild; changes to other
            /// channels are ignored.
            /// </summary>
            private void OnChannelChanged(int index)
            {
                if (demodulator==null)
                    return;

                if (index==demodulator.ActiveChannelIndex)
                    UpdateStations();
            }

            /// <summary>
            /// Station changes and active-channel changes both rebuild the whole list, subject to
            /// the mouse-down skip.
            /// </summary>
            private void OnStationChanged(string key)
            {
                UpdateStations();
            }

            private void OnActiveChannelChanged()
            {
                UpdateStations();
            }
        }
    }
}
