/*
 * Holds the display state for a heading view: formatted heading, course and speed text, numeric
 * heading and course values, visibilities for the vessel, arrow and error banner, and two lists of
 * L-band satellite markers and bubble-trail items. HeadingModel fills it on each Update. Scalar
 * values go through the property setters. Each list is rebuilt by calling its Start, Add and End
 * methods in that order. The lists are exposed as the same instances that are cleared and
 * refilled, and FireChange for a list is called only from its End method.
 */
using System;
using System.Windows;
using System.Windows.Input;
using IXMETRA.Coord;
using IXMETRA;

namespace Dravonix.Model
{
    public class HeadingBase : BaseViewModel
    {
        #region Variables
        private int selectedVesselIndex;
        private ArrayList<LBandSVBase> beams;
        private String cog;
        private String sog;
        private String heading;
        private String bubbleViewRadius;
        /// <summary>
        /// HeadingModel copies HeadingValue here before writing the new value, so after updates
        /// that give 10 and then 12, this holds 10.
        /// </summary>
        private double headingValuePrevious;
        /// <summary>
        /// HeadingModel stores headings here after correction and after wrapping them into [0,
        /// 360). The constructor's -1 lies outside that range, so it can be told apart from a real
        /// heading.
        /// </summary>
        private double headingValue;
        private Visibility vesselVisibility;

        private Visibility errorStateVisibility;
        private String errorStateText;

        private double cogValue;
        private Visibility arrowVisibility;
        /// <summary>
        /// HeadingModel sets this to 0.8 times the speed divided by the configured maximum speed,
        /// which keeps it between 0 and 0.8. For example, a speed of 5 with a maximum of 10 gives
        /// 0.4.
        /// </summary>
        private double arrowLength;

        private ArrayList<BubbleBase> bubbles;
        private ICommand dismissErrorState;
        #endregion

        #region Constructors
        public HeadingBase()
        {
            this.selectedVesselIndex = 0;
            this.beams = new ArrayList<LBandSVBase>();
            this.cog = "";
            this.sog = "";
            this.heading = "";
            this.bubbleViewRadius = "";
            this.headingValuePrevious = -1;
            this.headingValue = -1;
            this.vesselVisibility = Visibility.Hidden;

            this.errorStateVisibility = Visibility.Hidden;

            this.cogValue = 0;
            this.arrowVisibility = Visibility.Hidden;
            this.arrowLength = 0;
            this.bubbles = new ArrayList<BubbleBase>();
            // This command carries no action. HeadingModel assigns its own dismiss command through
            // the DismissErrorState setter.
            this.dismissErrorState = new ActionCommand();
        }
        #endregion

        #region Properties
        /// <summary>
        /// HeadingModel copies this from TargetsConfig.SelectedVesselShape on every update.
        /// </summary>
        public int SelectedVesselIndex
        {
            get { return selectedVesselIndex; }
            set { UpdateStruct(ref selectedVesselIndex, value, "SelectedVesselIndex"); }
        }

        /// <summary>
        /// Returns the backing list itself, not a copy, so its contents change in place between
        /// StartEditSVs and EndEditSVs.
        /// </summary>
        public IArray<LBandSVBase> Beams
        {
            get
            {
                return beams;
            }
        }

        public String COG
        {
            get { return cog; }

            set
            {
                UpdateString(ref cog, value, "COG");
            }
        }

        public String SOG
        {
            get { return sog; }

            set
            {
                UpdateString(ref sog, value, "SOG");
            }
        }

        public String Heading
        {
            get { return heading; }

            set
            {
                UpdateString(ref heading, value, "Heading");
            }
        }

        /// <summary>
        /// HeadingModel formats this as text such as "150m" for radii above 99.9, or "12.5m" for
        /// smaller radii.
        /// </summary>
        public String BubbleViewRadius
        {
            get { return bubbleViewRadius; }

            set
            {
                UpdateString(ref bubbleViewRadius, value, "BubbleViewRadius");
            }
        }

        public double HeadingValuePrevious
        {
            get { return headingValuePrevious; }

            set
            {
                UpdateStruct(ref headingValuePrevious, value, "HeadingValuePrevious");
            }
        }

        public double HeadingValue
        {
            get { return headingValue; }

            set
            {
                UpdateStruct(ref headingValue, value, "HeadingValue");
            }
        }

        public Visibility VesselVisibility
        {
            get { return vesselVisibility; }

            set
            {
                UpdateStruct(ref vesselVisibility, value, "VesselVisibility");
            }
        }

        public Visibility ErrorStateVisibility
        {
            get { return errorStateVisibility; }

            set
            {
                UpdateStruct(ref errorStateVisibility, value, "ErrorStateVisibility");
            }
        }

        public String ErrorStateText
        {
            get { return errorStateText; }
            set { UpdateString(ref errorStateText, value, "ErrorStateText"); }
        }

        public ICommand DismissErrorState
        {
            get { return this.dismissErrorState; }
            set
            {
                UpdateNoCheck(ref dismissErrorState, value, "DismissErrorState");
            }
        }

        /// <summary>
        /// Empties the list without any notification. Callers follow with one AddSV per satellite
        /// and then EndEditSVs.
        /// </summary>
        public void StartEditSVs()
        {
            this.beams.Clear();
        }

        public void AddSV(LBandSVBase lbandSV)
        {
            this.beams.Add(lbandSV);
        }

        public void EndEditSVs()
        {
            FireChange("Beams");
        }

        /// <summary>
        /// Holds the raw course from status. The COG text is formatted only after the course is
        /// wrapped into [0, 360), so the two can differ, for example 365 here and "5.0°" in COG.
        /// </summary>
        public double COGValue
        {
            get { return cogValue; }

            set
            {
                UpdateStruct(ref cogValue, value, "COGValue");
            }
        }

        public Visibility ArrowVisibility
        {
            get { return arrowVisibility; }

            set
            {
                UpdateStruct(ref arrowVisibility, value, "ArrowVisibility");
            }
        }

        public double ArrowLength
        {
            get { return arrowLength; }

            set
            {
                UpdateStruct(ref arrowLength, value, "ArrowLength");
            }
        }

        public IArray<BubbleBase> Bubbles
        {
            get { return this.bubbles; }
        }

        /// <summary>
        /// Follows the same call order as the satellite list: StartEditBubbles, then AddBubble for
        /// each item, then EndEditBubbles, which is the only place FireChange("Bubbles") runs.
        /// </summary>
        public void StartEditBubbles()
        {
            this.bubbles.Clear();
        }

        public void AddBubble(BubbleBase bubble)
        {
            this.bubbles.Add(bubble);
        }

        public void EndEditBubbles()
        {
            FireChange("Bubbles");
        }
        #endregion
    }
}
