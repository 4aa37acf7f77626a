/*
 * Holds the bindable state of an animated target map: six labelled target symbols, a vessel symbol
 * with current and previous size, centre and position values, range, bearing, course, speed and
 * heading readouts, scale-bar text and length, map and inner-area sizes, a bubble list and an
 * animation duration. Each settable property writes its backing field through a base-class update
 * helper, passing the property's own name as a string. No property here computes another, so
 * paired values such as VesselCentreX, VesselCentreY and the VesselCentre string must be set
 * together by the caller. Bubbles are replaced by calling StartEditBubbles, then AddBubble for
 * each bubble, then EndEditBubbles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXMETRA.Coord;
using IXMETRA;
using System.Windows.Media.Animation;

namespace Dravonix.Model
{
    /// <summary>
    /// View model for the animated target map.
    /// </summary>
    public class TargetMapAnimatedBase : BaseViewModel
    {
        #region Attributes
        /// <summary>
        /// Holds the six target symbols in the order T1 to T6. It is filled once in the constructor
        /// and exposed without a setter through Targets.
        /// </summary>
        private ArrayList<TargetMapSymbolBase> targets;
        /// <summary>
        /// These six fields start out as the same objects as the list entries. A Target setter
        /// replaces only its field, so after such a set the Targets list still holds the symbol
        /// created in the constructor.
        /// </summary>
        private TargetMapSymbolBase target1;
        private TargetMapSymbolBase target2;
        private TargetMapSymbolBase target3;
        private TargetMapSymbolBase target4;
        private TargetMapSymbolBase target5;
        private TargetMapSymbolBase target6;
        /// <summary>
        /// Not assigned in the constructor, so it stays null until set. It is stored independently
        /// of the target symbols and is not rebuilt when they change.
        /// </summary>
        private string targetPositions;
        private int selectedVesselIndex;
        private TargetMapSymbolBase vessel;
        /// <summary>
        /// The previous-value fields start at 0. Nothing in this class copies a current value into
        /// them; only their setters change them.
        /// </summary>
        private double prevVesselX;
        private double prevVesselY;
        private string vesselTransform;
        private double antX;
        private double antY;
        private string antPosition;
        private Visibility antVisibility;
        private string range;
        private string bearing;
        private string cogText;
        private string sogText;
        private string headingText;
        private double headingValue;
        private Visibility trackPlotVisibility;
        private double motionArrowX;
        private double motionArrowY;
        private string motionArrowPosition;
        /// <summary>
        /// Exposed through Bubbles and changed only by StartEditBubbles and AddBubble.
        /// </summary>
        private ArrayList<BubbleBase> bubbles;
        private string scaleText;
        private string scaleValueText;
        private string scaleUnitsText;
        private double scaleBarLength;
        private string scaleWarningText;
        /// <summary>
        /// The defaults set in the constructor are 22 for the width and 60 for the length; the
        /// centre fields default to half of these.
        /// </summary>
        private double vesselWidthPx;
        private double vesselLengthPx;
        private double previousVesselLengthPx;
        private double previousVesselWidthPx;
        private string vesselSize;
        private double vesselCentreX;
        private double vesselCentreY;
        private double previousVesselCentreX;
        private double previousVesselCentreY;
        private string vesselCentre;
        private double mapWidthPx;
        private double mapHeightPx;
        private double cogValue;
        private Visibility cogVisibility;
        private double innerWidthPx;
        private double innerHeightPx;
        private double innerXOffsetPx;
        private double innerYOffsetPx;
        /// <summary>
        /// Read and written only through AnimationDuration; the constructor gives it half a second.
        /// </summary>
        private Duration animationDuration;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the TargetMapAnimatedBase class.
        /// </summary>
        public TargetMapAnimatedBase()
            : base()
        {
            // The list is created before the symbols so that each symbol can be appended right
            // after it is labelled. The labels T1 to T6 match the field numbers.
            targets = new ArrayList<TargetMapSymbolBase>();
            target1 = new TargetMapSymbolBase();
            target1.Label = "T1";
            target2 = new TargetMapSymbolBase();
            target2.Label = "T2";
            target3 = new TargetMapSymbolBase();
            target3.Label = "T3";
            target4 = new TargetMapSymbolBase();
            target4.Label = "T4";
            target5 = new TargetMapSymbolBase();
            target5.Label = "T5";
            target6 = new TargetMapSymbolBase();
            target6.Label = "T6";
            // The order of these calls fixes the list positions: target1 is at index 0 and target6
            // is at index 5.
            targets.Add(target1);
            targets.Add(target2);
            targets.Add(target3);
            targets.Add(target4);
            targets.Add(target5);
            targets.Add(target6);

            selectedVesselIndex = 0;
            vessel = new TargetMapSymbolBase();
            // The antenna starts at (20, 6) and is visible. AntPosition is left null, so any value
            // that depends on it has to be set separately.
            antX = 20;
            antY = 6;
            antVisibility = Visibility.Visible;
            // These are placeholder readouts shown until real values are assigned. The numeric
            // COGValue and HeadingValue stay at 0 and are not linked to these strings.
            range = "-.-m";
            bearing = "-.-°";
            cogText = "-.-";
            sogText = "-.-";
            headingText = "-.-";
            trackPlotVisibility = Visibility.Hidden;
            motionArrowX = 0;
            motionArrowY = 0;
            bubbles = new ArrayList<BubbleBase>();

            cogValue = 0;
            cogVisibility = Visibility.Hidden;

            // The map size starts at zero, so any layout that divides by these values needs them
            // set first.
            mapWidthPx = 0;
            mapHeightPx = 0;
            scaleText = "--m";
            scaleBarLength = 100;
            // The centre defaults are half of the size defaults: 60 / 2 = 30 for X and 22 / 2 = 11
            // for Y. They stay consistent only as long as the caller updates both pairs together.
            vesselLengthPx = 60;
            vesselWidthPx = 22;
            vesselCentreX = 30;
            vesselCentreY = 11;
            // The inner area starts as a 100 by 100 region at offset (100, 100). These are plain
            // starting values that callers overwrite.
            innerWidthPx = 100;
            innerHeightPx = 100;
            innerXOffsetPx = 100;
            innerYOffsetPx = 100;
            scaleWarningText = "";

            // This gives 0.5 seconds. It is a WPF Duration rather than a TimeSpan, so it can be
            // assigned straight to animation timelines.
            animationDuration = new Duration(TimeSpan.FromSeconds(0.5));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets selected vessel index.
        /// </summary>
        public int SelectedVesselIndex
        {
            get { return selectedVesselIndex; }
            // Value-type properties go through UpdateStruct, and each call receives the property's
            // exact name as a string. When renaming a property, the string has to be renamed with
            // it.
            set { UpdateStruct(ref selectedVesselIndex, value, "SelectedVesselIndex"); }
        }

        /// <summary>
        /// Gets or sets vessel for animation.
        /// </summary>
        public TargetMapSymbolBase Vessel
        {
            get { return vessel; }
            // Reference-typed symbol properties use UpdateNoCheck instead of UpdateStruct.
            set { UpdateNoCheck(ref vessel, value, "Vessel"); }
        }

        /// <summary>
        /// These previous-position values are kept alongside the current position so both are
        /// available at once. The caller must set them before overwriting the current values.
        /// </summary>
        public double PreviousVesselX
        {
            get { return prevVesselX; }
            set { UpdateStruct(ref this.prevVesselX, value, "PreviousVesselX"); }
        }

        public double PreviousVesselY
        {
            get { return prevVesselY; }
            set { UpdateStruct(ref this.prevVesselY, value, "PreviousVesselY"); }
        }

        /// <summary>
        /// Starts as null, because the constructor never assigns it.
        /// </summary>
        public string VesselTransform
        {
            get { return vesselTransform; }
            set { UpdateString(ref vesselTransform, value, "VesselTransform"); }
        }
    
        public double AntX
        {
            get { return antX; }
            set { UpdateStruct(ref this.antX, value, "AntX"); }
        }

        public double AntY
        {
            get { return antY; }
            set { UpdateStruct(ref this.antY, value, "AntY"); }
        }

        /// <summary>
        /// This string is stored separately from AntX and AntY; setting the coordinates does not
        /// update it.
        /// </summary>
        public string AntPosition
        {
            get { return antPosition; }
            set { UpdateString(ref this.antPosition, value, "AntPosition"); }
        }

        public Visibility AntVisibility
        {
            get { return antVisibility; }
            set { UpdateStruct(ref this.antVisibility, value, "AntVisibility"); }
        }

        /// <summary>
        /// Returns the internal list itself as IArray, with no copy made and no setter offered.
        /// </summary>
        public IArray<TargetMapSymbolBase> Targets
        {
            get { return targets; }
        }

        public TargetMapSymbolBase Target1
        {
            get { return target1; }
            // Replacing Target1 here does not replace entry 0 of Targets.
            set { UpdateNoCheck(ref target1, value, "Target1"); }
        }

        public TargetMapSymbolBase Target2
        {
            get { return target2; }
            set { UpdateNoCheck(ref target2, value, "Target2"); }
        }

        public TargetMapSymbolBase Target3
        {
            get { return target3; }
            set { UpdateNoCheck(ref target3, value, "Target3"); }
        }

        public TargetMapSymbolBase Target4
        {
            get { return target4; }
            set { UpdateNoCheck(ref target4, value, "Target4"); }
        }

        public TargetMapSymbolBase Target5
        {
            get { return target5; }
            set { UpdateNoCheck(ref target5, value, "Target5"); }
        }

        public TargetMapSymbolBase Target6
        {
            get { return target6; }
            set { UpdateNoCheck(ref target6, value, "Target6"); }
        }

        /// <summary>
        /// Gets or sets target points.
        /// </summary>
        public string TargetPositions
        {
            get { return targetPositions; }
            set { UpdateString(ref targetPositions, value, "TargetPositions"); }
        }

        /// <summary>
        /// Starts as the placeholder "-.-m"; Bearing below starts as "-.-°".
        /// </summary>
        public string Range
        {
            get { return range; }
            set { UpdateString(ref range, value, "Range"); }
        }

        public string Bearing
        {
            get { return bearing; }
            set { UpdateString(ref bearing, value, "Bearing"); }
        }

        /// <summary>
        /// The numeric course value is independent of COGText and COGVisibility. It starts at 0 and
        /// the course display starts hidden.
        /// </summary>
        public double COGValue
        {
            get { return cogValue; }
            set { UpdateStruct(ref cogValue, value, "COGValue"); }
        }

        public Visibility COGVisibility
        {
            get { return cogVisibility; }
            // The Visibility properties are written either through UpdateEnum, as here and in
            // TrackPlotVisibility, or through UpdateStruct, as in AntVisibility.
            set { UpdateEnum(ref cogVisibility, value, "COGVisibility"); }
        }

        public string COGText
        {
            get { return cogText; }
            set { UpdateString(ref cogText, value, "COGText"); }
        }

        public string SOGText
        {
            get { return sogText; }
            set { UpdateString(ref sogText, value, "SOGText"); }
        }

        public double HeadingValue
        {
            get { return headingValue; }
            set { UpdateStruct(ref headingValue, value, "HeadingValue"); }
        }

        public string HeadingText
        {
            get { return headingText; }
            set { UpdateString(ref headingText, value, "HeadingText"); }
        }

        /// <summary>
        /// Starts at 100 and is independent of ScaleText, ScaleValueText and ScaleUnitsText, so the
        /// bar length and its labels must be set together.
        /// </summary>
        public double ScaleBarLength
        {
            get { return scaleBarLength; }
            set { UpdateStruct(ref scaleBarLength, value, "ScaleBarLength"); }
        }

        public string ScaleText
        {
            get { return scaleText; }
            set { UpdateString(ref scaleText, value, "ScaleText"); }
        }
        /// <summary>
        /// ScaleValueText and ScaleUnitsText start null. ScaleText starts as "--m" and
        /// ScaleWarningText starts as an empty string.
        /// </summary>
        public string ScaleValueText
        {
            get { return scaleValueText; }
            set { UpdateString(ref scaleValueText, value, "ScaleValueText"); }
        }
        public string ScaleUnitsText
        {
            get { return scaleUnitsText; }
            set { UpdateString(ref scaleUnitsText, value, "ScaleUnitsText"); }
        }
        public string ScaleWarningText
        {
            get { return scaleWarningText; }
            set { UpdateString(ref scaleWarningText, value, "ScaleWarningText"); }
        }

        public double VesselLengthPx
        {
            get { return vesselLengthPx; }
            set { UpdateStruct(ref vesselLengthPx, value, "VesselLengthPx"); }
        }

        public double VesselWidthPx
        {
            get { return vesselWidthPx; }
            set { UpdateStruct(ref vesselWidthPx, value, "VesselWidthPx"); }
        }
        /// <summary>
        /// The previous vessel size and centre start at 0. Until they are set, any use of them as a
        /// starting size or centre begins from zero.
        /// </summary>
        public double PreviousVesselLengthPx
        {
            get { return previousVesselLengthPx; }
            set { UpdateStruct(ref previousVesselLengthPx, value, "PreviousVesselLengthPx"); }
        }

        public double PreviousVesselWidthPx
        {
            get { return previousVesselWidthPx; }
            set { UpdateStruct(ref previousVesselWidthPx, value, "PreviousVesselWidthPx"); }
        }
        public string VesselSize
        {
            get { return vesselSize; }
            set { UpdateString(ref vesselSize, value, "VesselSize"); }
        }
        public double VesselCentreX
        {
            get { return vesselCentreX; }
            set { UpdateStruct(ref vesselCentreX, value, "VesselCentreX"); }
        }

        public double VesselCentreY
        {
            get { return vesselCentreY; }
            set { UpdateStruct(ref vesselCentreY, value, "VesselCentreY"); }
        }

        public double PreviousVesselCentreX
        {
            get { return previousVesselCentreX; }
            set { UpdateStruct(ref previousVesselCentreX, value, "PreviousVesselCentreX"); }
        }

        public double PreviousVesselCentreY
        {
            get { return previousVesselCentreY; }
            set { UpdateStruct(ref previousVesselCentreY, value, "PreviousVesselCentreY"); }
        }
               
        /// <summary>
        /// This string is stored separately from VesselCentreX and VesselCentreY. VesselSize
        /// likewise stands apart from the pixel length and width.
        /// </summary>
        public string VesselCentre
        {
            get { return vesselCentre; }
            set { UpdateString(ref vesselCentre, value, "VesselCentre"); }
        }

        public Visibility TrackPlotVisibility
        {
            get { return trackPlotVisibility; }
            set { UpdateEnum(ref trackPlotVisibility, value, "TrackPlotVisibility"); }
        }

        public double MotionArrowX
        {
            get { return motionArrowX; }
            set { UpdateStruct(ref motionArrowX, value, "MotionArrowX"); }
        }

        public double MotionArrowY
        {
            get { return motionArrowY; }
            set { UpdateStruct(ref motionArrowY, value, "MotionArrowY"); }
        }

        /// <summary>
        /// Starts null, while MotionArrowX and MotionArrowY start at 0.
        /// </summary>
        public string MotionArrowPosition
        {
            get { return motionArrowPosition; }
            set { UpdateString(ref motionArrowPosition, value, "MotionArrowPosition"); }
        }

        /// <summary>
        /// Returns the live list. Changes made through StartEditBubbles and AddBubble are visible
        /// through it immediately, before EndEditBubbles runs.
        /// </summary>
        public IArray<BubbleBase> Bubbles
        {
            get { return bubbles; }
        }

        /// <summary>
        /// Starts a replacement pass by emptying the list. It raises no change itself, so
        /// EndEditBubbles must follow the adds.
        /// </summary>
        public void StartEditBubbles()
        {
            bubbles.Clear();
        }

        /// <summary>
        /// Appends to the list without any null or duplicate check and without firing a change.
        /// Adding the same bubble twice stores it twice.
        /// </summary>
        public void AddBubble(BubbleBase bubble)
        {
            bubbles.Add(bubble);
        }        

        /// <summary>
        /// The only place where a "Bubbles" change is fired. Skipping this call leaves the new
        /// contents unannounced.
        /// </summary>
        public void EndEditBubbles()
        {
            FireChange("Bubbles");
        }

        /// <summary>
        /// The map width and height start at 0 and are stored exactly as given.
        /// </summary>
        public double MapWidthPx
        {
            get { return mapWidthPx; }
            set { UpdateStruct(ref mapWidthPx, value, "MapWidthPx"); }
        }

        public double MapHeightPx
        {
            get { return mapHeightPx; }
            set { UpdateStruct(ref mapHeightPx, value, "MapHeightPx"); }
        }

        public double InnerWidthPx
        {
            get { return innerWidthPx; }
            set { UpdateStruct(ref innerWidthPx, value, "InnerWidthPx"); }
        }

        public double InnerHeightPx
        {
            get { return innerHeightPx; }
            set { UpdateStruct(ref innerHeightPx, value, "InnerHeightPx"); }
        }

        /// <summary>
        /// The inner-area offsets are stored independently of the inner width and height, and
        /// nothing here keeps the area inside the map size.
        /// </summary>
        public double InnerXOffsetPx
        {
            get { return innerXOffsetPx; }
            set { UpdateStruct(ref innerXOffsetPx, value, "InnerXOffsetPx"); }
        }

        public double InnerYOffsetPx
        {
            get { return innerYOffsetPx; }
            set { UpdateStruct(ref innerYOffsetPx, value, "InnerYOffsetPx"); }
        }

        /// <summary>
        /// Set through UpdateStruct like the other value-type properties.
        /// </summary>
        public Duration AnimationDuration
        {
            get { return animationDuration; }
            set { UpdateStruct(ref animationDuration, value, "AnimationDuration"); }
        }
        #endregion

    }
}
