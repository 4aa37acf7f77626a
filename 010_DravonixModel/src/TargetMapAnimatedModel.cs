/*
 * Computes the target-map view once per call to Update. It picks a scale in metres per pixel and
 * pixel offsets so that the vessel and the active target sit sensibly on the panel, then writes
 * the vessel, antenna, target symbols, bubble trail, scale bar, heading and SOG/COG values into
 * base-class properties. CheckScale simulates the layout at a candidate scale, Update steps the
 * scale by 1% until that check passes, and UseNewScale filters the result against a short history.
 * The Has...Changed detectors compare live worker data with snapshot fields and refresh those
 * snapshots as they run, so each is called once per Update.
 */
using System;
using System.Windows;
using Dravonix.Work;
using IXMETRA;
using IXMETRA.Coord;

namespace Dravonix.Model
{
    /// <summary>
    /// Every computed value goes into properties of TargetMapAnimatedBase, such as MapWidthPx,
    /// Targets, Vessel and ScaleText; the worker passed to the constructor supplies all live data
    /// and configuration.
    /// </summary>
    public class TargetMapAnimatedModel : TargetMapAnimatedBase
    {
        /// <summary>
        /// Step values passed to every Number.Bigger10 and Number.Smaller10 call in this class,
        /// when snapping scales, aspect ratios and scale-bar lengths.
        /// </summary>
        private static double[] Levels = new double[] { 1, 2, 4, 5 };

        /// <summary>
        /// Set for the whole of Update and cleared in its finally block; a call that arrives while
        /// it is set returns at once.
        /// </summary>
        private bool isUpdating;
        /// <summary>
        /// Snapshot fields read by the Has...Changed detectors: each detector compares live values
        /// with these and then stores the new values.
        /// </summary>
        private double oldCOG;
        private double oldSOG;
        private ArrivalState oldVTGState;
        private double oldTrailInterval;
        private int oldTrailLength;
        private double oldTrailRadius;
        private double oldXOffset;
        private double oldYOffset;
        private double oldVesLength;
        private double oldVesWidth;
        private double oldAntFwd;
        private double oldAntRight;
        private VesselScaleMode oldVesselScaleMode;
        private double oldScale;
        /// <summary>
        /// Source of all live data (target manager, status, heading, position buffer) and of the
        /// configuration objects read throughout.
        /// </summary>
        private IWorker worker;
        private double oldHeading;
        /// <summary>
        /// Timer.AgeMS stamps of the last heading, SOG/COG and target refresh, used by the 250 ms
        /// and 2000 ms throttles in Update.
        /// </summary>
        private double lastHeadingUpdate;
        private double lastSOGCOGUpdateTimeMS;
        private double lastTargetUpdate;
        /// <summary>
        /// Current map scale in metres per pixel: extents in metres are divided by it to give
        /// pixels. Zero means not yet set; Update then seeds it with CalcScale, and drawing methods
        /// hide or return early while it stays zero.
        /// </summary>
        private double scale;
        private bool isCentred;
        private bool isOnEdge;
        /// <summary>
        /// Grid corner that screen positions are measured from; Update copies the same extent
        /// corner into this and currentTopLeft, and drawing uses currentTopLeft when centred and
        /// topLeft otherwise.
        /// </summary>
        private Grid topLeft;
        private Grid currentTopLeft;
        private double currentEast;
        private double currentSouth;
        /// <summary>
        /// Pixel offsets of the inner extent within the panel, added to every position that
        /// GetScreenPosition produces.
        /// </summary>
        private double xOffset;
        private double yOffset;
        private MapScaleCalc scaleCalc;
        private Point vesselPoint;
        /// <summary>
        /// Centre of the enabled target's symbol and centre of the vessel image from the last drawn
        /// frame; CalcScale tests these two points to decide whether the scale must change.
        /// </summary>
        private Point activeTargetPoint;
        private Point vesselCentrePoint;
        /// <summary>
        /// -1 stands for no active target, so the first Update with no active target reports no
        /// change.
        /// </summary>
        private int prevActiveTarget = -1;
        /// <summary>
        /// Snapshot of the target list, rebuilt by HasTargetsChanged whenever it reports a change.
        /// </summary>
        private ArrayList<ITargetInfo> oldTargets = new ArrayList<ITargetInfo>();
        private Grid oldTopLeft = new Grid();
        /// <summary>
        /// Starts as an empty Geog rather than null, so the first real fix is compared against it;
        /// HasPositionChanged sets it to null when the fix disappears.
        /// </summary>
        private Geog oldPosition = new Geog();
        /// <summary>
        /// Result of the last UpdateVessel call; false shows the not-to-scale warning text.
        /// </summary>
        private bool isToScale = true;
        /// <summary>
        /// Each checker tracks one drawn value; its HasChanged gates writing the matching property,
        /// and the vessel X and Y checkers also supply Previous as the animation start point.
        /// </summary>
        private AnimationValueChecker vesselXAnimationValue = new AnimationValueChecker();
        private AnimationValueChecker vesselYAnimationValue = new AnimationValueChecker();
        private AnimationValueChecker vesselWidthAnimationValue = new AnimationValueChecker();
        private AnimationValueChecker vesselLengthAnimationValue = new AnimationValueChecker();
        private AnimationValueChecker antXAnimationValue = new AnimationValueChecker();
        private AnimationValueChecker antYAnimationValue = new AnimationValueChecker();

        /// <summary>
        /// This class reads the configured animation duration, in seconds, only here.
        /// </summary>
        public TargetMapAnimatedModel(IWorker worker)
            : base()
        {
            this.worker = worker;
            scaleCalc = new MapScaleCalc(5100);
            currentTopLeft = new Grid();
            topLeft = new Grid();

            AnimationDuration = new Duration(TimeSpan.FromSeconds(worker.LorlerixConfig.TargetMapAnimationDuration));
        }

        /// <summary>
        /// Time of the last layout recalculation; once more than 2000 ms have passed, another
        /// recalculation is forced even when no change is detected.
        /// </summary>
        double lastCalcTimeMS = 0;

        /// <summary>
        /// Runs one refresh tick. The layout (scale and offsets) is recomputed only when something
        /// relevant changed or 2 s have passed; after that come the vessel, bubble trail, range
        /// text, targets, SOG/COG and heading, each under its own change test or timer.
        /// </summary>
        public void Update()
        {
            if (isUpdating)
                return;
            
            // Set before the try so that the finally block always clears it, including on the
            // early return below.
            isUpdating = true;

            try
            {
                // A NaN or zero panel size means the view has no usable size yet; all pixel maths
                // below divides by or multiplies with these sizes, so the whole tick is skipped.
                bool hasMapPanelSizeChanged = (double.IsNaN(MapHeightPx) == true || double.IsNaN(MapWidthPx) == true || MapHeightPx == 0 || MapWidthPx == 0);
                if (hasMapPanelSizeChanged == true)
                    return;

                ITargetManager tm = worker.TargetManager;
                ITargetInfo at = tm.ActiveTarget;

                double now = Timer.AgeMS;
                // Milliseconds since the last layout recalculation, whatever the name suggests.
                double isTooLateToCalc = now - lastCalcTimeMS;

                // recalc these things if neccessary

                bool hasPositionChanged = HasPositionChanged();
                // Each detector refreshes its own snapshot as it runs, so a second call in the
                // same tick would report no change; these results are computed once and reused for
                // the rest of Update.
                bool hasTargetsChanged = HasTargetsChanged();
                bool hasVesselChanged = HasVesselChanged();
                bool hasActiveTargetChanged = HasActiveTargetChanged();
                bool isTimeToRecalc = isTooLateToCalc > 2000;

                // change one when an obect has moved out or towards the active target
                // ... or one when the scale is too big or too small.

                if (hasPositionChanged == true || hasTargetsChanged == true || hasVesselChanged == true || hasActiveTargetChanged == true || isTimeToRecalc == true)
                {
                    double newEast;
                    double newSouth;
                    Grid newTopLeft;

                    // Returns false when there is no extent to show; the scale and offsets then
                    // keep their previous values, but lastCalcTimeMS is still stamped below.
                    if (tm.CalculateTotalExtent(out newEast, out newSouth, out newTopLeft) == true)
                    {
                        // Smallest allowed metres per pixel, so that the largest vessel dimension
                        // never exceeds the smaller panel side; it is rounded to 3 decimals and
                        // snapped up with Levels.
                        double minScale = CalculateVesselMinScale(MapWidthPx, MapHeightPx);

                        minScale = Number.Bigger10(Number.Round(minScale, 3), Levels);

                        double oldScale = scale;

                        bool isWithinInner;
                        bool isOutsideMargin;
                        bool canUseNewScale = false;

                        bool toSmall = false;
                        bool toBig = false;

                        // Both tests use rangeValue, which holds the active target's range as
                        // stored at the last tick in which the target list changed, not a fresh
                        // reading.
                        isCentred = IsCentred(rangeValue);
                        isOnEdge = IsOnEdge(rangeValue);

                        // force first calc, after to tracking to calc so that the screen is blank and the target comes in.
                        if (scale == 0)
                            scale = CalcScale(newEast, newSouth, minScale, hasActiveTargetChanged == true || isTimeToRecalc == true || HasTargetConfigChanged() == true);

                        // True only when the active target lies outside the vessel's inner radius
                        // and the vessel stays within the margins; the out values become toSmall
                        // (target too close on screen) and toBig (vessel past the margin or not
                        // placeable).
                        bool isContained = CheckScale(scale, newTopLeft, newEast, newSouth, out toSmall, out toBig);

                        double newAttemptedScale = scale;

                        if (isContained == false)
                        {
                            int count = 0;

                            // The target is too close on screen: metres per pixel shrinks in 1%
                            // steps to spread things out, stopping when the layout passes or when
                            // the vessel first crosses the margin, in which case the previous step
                            // is kept.
                            if (toSmall == true && toBig == false)
                            {
                                // first expand out to see if it wil fit.
                                double currentScale = scale;

                                while (canUseNewScale == false)
                                {
                                    double lastAttempt = currentScale;

                                    // Each step is snapped after the 1% cut; from 2.0 the raw
                                    // value is 1.98 before Number.Smaller10 applies Levels.
                                    currentScale = Number.Smaller10(currentScale * 0.99, Levels);

                                    canUseNewScale = CheckScale(currentScale, newTopLeft, newEast, newSouth, out isWithinInner, out isOutsideMargin);

                                    if (isOutsideMargin == true)
                                    {
                                        // that means that the last value threw it offscreen
                                        // revert to the last known good value.
                                        canUseNewScale = true;
                                        currentScale = lastAttempt;
                                    }


                                    count++;

                                    // The loop is capped at a million iterations, after which
                                    // whatever currentScale holds is accepted.
                                    if (count > 1000000)
                                        canUseNewScale = true;
                                }

                                newAttemptedScale = currentScale;
                            }

                            else if (toBig == true)
                            {
                                // loop until image is small enough
                                double currentScale = scale;

                                // The vessel is past the margin: metres per pixel grows in 1%
                                // steps, snapped up with Levels, until the layout passes or the
                                // target is inside the inner radius while the vessel is within the
                                // margins.
                                count = 0;

                                while (canUseNewScale == false)
                                {
                                    // A zero scale would stay zero under the 1.01 multiplier, so
                                    // it is seeded with 0.001 first.
                                    if (currentScale == 0)
                                        currentScale = 0.001;

                                    currentScale = Number.Bigger10(currentScale * 1.01, Levels);

                                    canUseNewScale = CheckScale(currentScale, newTopLeft, newEast, newSouth, out isWithinInner, out isOutsideMargin);

                                    if (isWithinInner == true && isOutsideMargin == false)
                                    {
                                        canUseNewScale = true;
                                    }

                                    if ((count = count + 1) > 1000000)
                                        canUseNewScale = true;
                                }

                                newAttemptedScale = currentScale;               
                            }
                        }

                        // Whatever the search found is raised to minScale, so the vessel outline
                        // never grows beyond the panel.
                        double proposedScale = newAttemptedScale;

                        if (proposedScale < minScale)
                            proposedScale = minScale;
                        
                        canUseNewScale = CheckScale(proposedScale, newTopLeft, newEast, newSouth, out isWithinInner, out isOutsideMargin);

                        // The proposal goes into UseNewScale's history either way, but it is
                        // applied only when it passes that filter; otherwise the previous scale
                        // stays.
                        if (UseNewScale(proposedScale, now))
                            scale = proposedScale;

                        // Redraws the scale bar from the scale field, which may be unchanged if
                        // the proposal was rejected.
                        UpdateScale();

                        if (scale > 0)
                        {
                            // this is the base size of the display image
                            double innerWidthPx = newEast / scale;
                            // Extent in pixels: for example, 600 m east by 300 m south at 2 m/px
                            // gives an inner area of 300 × 150 px.
                            double innerHeightPx = newSouth / scale;

                            currentEast = newEast;
                            currentSouth = newSouth;

                            // Both corners receive the same extent corner; the drawing methods
                            // choose between them by isCentred.
                            topLeft.Copy(newTopLeft);
                            currentTopLeft.Copy(newTopLeft);

                            InnerWidthPx = innerWidthPx;
                            InnerHeightPx = innerHeightPx;

                            if (at != null)
                            {
                                TrackPlotVisibility = Visibility.Visible;

                                bool above = true;
                                bool right = true;

                                // calculate some displacement so that the target stays in the middle

                                // this'll work out if we have to push it up/down, left/right.
                                if (tm.CalculateTargetGrid(at.Location, out Grid g) == true)
                                {
                                    // The direction flags come from the signs of the target's grid
                                    // position: a negative East sets right, a positive North sets
                                    // above, and with no grid result both stay true.
                                    right = g.East < 0;
                                    above = g.North > 0;
                                }

                                // calculate some displacement so that we can expand out if there is no target on screen
                                double outDifference;

                                if (isCentred == true)
                                {
                                    outDifference = 1;
                                }
                                else
                                {
                                    // Aspect ratio of the extent, clamped to 0.05..20 and then
                                    // snapped. For example, 600 m by 300 m gives 2.0, which is
                                    // rounded to 2, then 0.1 is added to give 2.1 before
                                    // Number.Smaller10; a ratio of exactly 1 is left as it is.
                                    outDifference = newEast / newSouth;

                                    if (outDifference < 0.05)
                                        outDifference = 0.05;
                                    else if (outDifference > 20)
                                        outDifference = 20;

                                    if (outDifference < 1)
                                    {
                                        // Below 1 the ratio is rounded to one decimal and reduced
                                        // by 0.1 before Number.Bigger10, so 0.46 becomes 0.5 and
                                        // then 0.4.
                                        outDifference = Number.Bigger10(Number.Round(outDifference, 1) - 0.1, Levels);
                                    }
                                    else if (outDifference > 1)
                                    {
                                        outDifference = Number.Smaller10(Number.Round(outDifference, 0) + 0.1, Levels);
                                    }
                                }

                                double x1 = 0.0;
                                double y1 = 0.0;

                                if (isCentred == false)
                                {
                                    // offsetValue runs from 0 at the centre range limit to 1 at
                                    // the outer limit, so a farther target pushes the origin
                                    // farther from the middle of the panel.
                                    double offsetValue = GetEdgeOffsetValue(isCentred, isOnEdge);

                                    // this is the percentage of the screen that these values need to be moved

                                    if (outDifference < 1.1)
                                    {
                                        // Fractions of the panel to shift by. With offsetValue 0.5
                                        // and outDifference 1 this gives x1 = 0.1 and y1 = 0.15;
                                        // for wider extents (outDifference 1.1 or more) x1 takes
                                        // the larger shift and y1 shrinks by 1/outDifference.
                                        x1 = 0.2 * offsetValue * outDifference;
                                        y1 = 0.3 * offsetValue;
                                    }
                                    else
                                    {
                                        x1 = 0.3 * offsetValue;
                                        y1 = 0.2 * offsetValue * (1 / outDifference);
                                    }
                                }

                                // do the maths to transform to the right place

                                if (isCentred == true)
                                {
                                    // the display is centred on the origin
                                    double eastOverScale = 0;
                                    double southOverScale = 0;

                                    if (scale != 0)
                                    {
                                        eastOverScale = currentEast / scale;
                                        southOverScale = currentSouth / scale;
                                    }

                                    // Moves the map centre by y1 of the panel height toward the
                                    // side the target is on, then removes the inner size in
                                    // pixels on the below or left side.
                                    if (above == true)
                                        yOffset = MapHeightPx * (0.5 - y1);
                                    else
                                        yOffset = MapHeightPx * (0.5 + y1) - southOverScale;

                                    if (right == true)
                                        xOffset = MapWidthPx * (0.5 - x1);
                                    else
                                        xOffset = MapWidthPx * (0.5 + x1) - eastOverScale;
                                }
                                else
                                {
                                    // Same placement as in the centred case, but using the inner
                                    // pixel size; with panel height 600, y1 0.15 and the target
                                    // above, yOffset = 600 × 0.35 = 210.
                                    if (above == true)
                                        yOffset = MapHeightPx * (0.5 - y1);
                                    else
                                        yOffset = MapHeightPx * (0.5 + y1) - innerHeightPx;

                                    if (right == true)
                                        xOffset = MapWidthPx * (0.5 - x1);
                                    else
                                        xOffset = MapWidthPx * (0.5 + x1) - innerWidthPx;
                                }
                            }
                            else
                            {
                                // no active target so just place at the centre
                                xOffset = (MapWidthPx - innerWidthPx) * 0.5;
                                // With no active target the inner area is centred: a panel 800 px
                                // wide and an extent 300 px wide give xOffset = 250.
                                yOffset = (MapHeightPx - innerHeightPx) * 0.5;

                                TrackPlotVisibility = Visibility.Hidden;
                            }

                            // HasVesselChanged also reads the xOffset and yOffset fields at the
                            // start of the next tick, so a move made here is reported as a vessel
                            // change then.
                            InnerXOffsetPx = xOffset;
                            InnerYOffsetPx = yOffset;
                        }
                    }

                    // Stamped even when CalculateTotalExtent failed, so the 2 s timer restarts
                    // either way.
                    lastCalcTimeMS = now;
                }

                // Everything that depends on a scale stays hidden until a positive scale exists.
                bool hide = !(scale > 0);

                // Called after the layout, so a scale applied in this tick is reported in this
                // same tick.
                bool hasScaleChanged = HasScaleChanged(); 
                bool hasTrackPlotConfigChanged = HasTrackPlotConfigChanged();
                bool hasSOGCOGChanged = HasSOGCOGChanged();

                // Without a valid heading the vessel is laid out but hidden; the warning text
                // cleared here is set again just below from isToScale, so it stays empty only when
                // the vessel is to scale.
                if (worker.Status.HeadingArrival != ArrivalState.OK)
                {       
                    // Passing !hasScaleChanged keeps the previous position as the animation start
                    // only when the scale did not change in this tick.
                    isToScale = UpdateVessel(true, !hasScaleChanged);
                    ScaleWarningText = "";
                }
                else if (hasScaleChanged == true || hasVesselChanged == true || hasPositionChanged == true || hasActiveTargetChanged == true)
                {
                    isToScale = UpdateVessel(hide, !hasScaleChanged);
                }

                if (isToScale == true)
                {
                    ScaleWarningText = "";
                }
                else
                {
                    ScaleWarningText = "Vessel not drawn to scale.";
                }
                if (hasScaleChanged == true || hasPositionChanged == true || hasTrackPlotConfigChanged == true)
                {
                    UpdateBubblePlot(hide);
                }

                if (at == null)
                {
                    Range = "-.-";
                    Bearing = "-.-";
                }
                else if (hasTargetsChanged == true)
                {
                    // rangeValue is refreshed only here, when the target list changed, and the
                    // next layout's IsCentred, IsOnEdge and GetEdgeOffsetValue read it.
                    rangeValue = at.Range;

                    // For example, 1500 m is shown as "1.5 km" and 999.9 m as "999.9 m".
                    if (rangeValue > 999.9)
                    {
                        Range = string.Format("{0:F1} km", rangeValue / 1000);
                    }
                    else
                    {
                        Range = string.Format("{0:F1} m", rangeValue);
                    }

                    Bearing = string.Format("{0:F1}", at.Bearing);
                }

                //
                // do the targets
                //

                double ageMSTarget = now - lastTargetUpdate;

                if (hasScaleChanged == true || hasTargetsChanged == true || hasActiveTargetChanged == true || ageMSTarget > 2000)
                {
                    string positions = "";

                    // Targets are drawn in manager order; UpdateTargetModel skips any index that
                    // has no symbol slot.
                    for (int i = 0; i < tm.Count; i++)
                    {
                        UpdateTargetModel(tm[i], i, hide);

                        // Builds one "T<ident>, range, bearing." entry per target for
                        // TargetPositions.
                        positions += string.Format("T{0}, {1}, {2}. ", tm[i].Ident, tm[i].Range, tm[i].Bearing);
                    }

                    TargetPositions = positions;
                    lastTargetUpdate = now;
                }

                //
                // do the SOG and COG
                //

                double sinceLastSOGCOGCalc = now - lastSOGCOGUpdateTimeMS;

                // Refreshed every 2 s, on every tick while VTG is not OK, and on any detected SOG
                // or COG change.
                if (sinceLastSOGCOGCalc > 2000 || worker.Status.VTG != ArrivalState.OK || hasSOGCOGChanged == true)
                {
                    UpdateSOGCOG();
                }

                //
                // do the heading
                //

                double sinceLastHeadingCalc = now - lastHeadingUpdate;

                // The heading is re-evaluated at most every 250 ms; UpdateHeading itself decides
                // whether anything is written.
                if (sinceLastHeadingCalc > 250)
                {
                    UpdateHeading();
                }

                // Copied on every tick, whether or not it changed.
                int selectedShapeIndex = worker.TargetsConfig.SelectedVesselShape;
                SelectedVesselIndex = selectedShapeIndex;
            }
            finally
            {
                isUpdating = false;
            }
        }

        // these features allow for the "zoom" jump to change to a smooth zoom and remove / reduce "jumping" of zoom value
        int previousScaleIndex = 0;
        /// <summary>
        /// Ring of the last 50 proposed scales: X holds the scale and Y its Timer.AgeMS stamp.
        /// </summary>
        Point[] previousScales = new Point[50];

        /// <summary>
        /// Accepts a proposed scale only when it is consistent with the recent history: strictly
        /// below every entry from the last 5 s, strictly above every entry from the last 1 s, or
        /// equal to every entry from the last 5 s.
        /// </summary>
        private bool UseNewScale(double newScale, double now)
        {
            bool used = false;

            bool allSame = true;
            bool allLarger = true;
            bool allSameOrLarger = true;

            foreach (var ps in previousScales)
            {
                // An X of 0 marks an unused slot and is skipped.
                if (ps.X != 0)
                {
                    double age = now - ps.Y;

                    // Entries older than 5000 ms are ignored, so with no recent history all three
                    // flags stay true and the scale is accepted.
                    if (age > 5000)
                        continue;

                    // allSame stays true only if newScale is strictly below every recent entry,
                    // whatever the name suggests.
                    if (newScale >= ps.X)
                        allSame = false;

                    if (newScale != ps.X)
                        allSameOrLarger = false;

                    // Only entries from the last 1000 ms can clear allLarger, which stays true
                    // when newScale is strictly above each of them.
                    if (age <= 1000)
                    {
                        if (newScale <= ps.X)
                            allLarger = false;
                    }
                }
            }

            // The index advances before the write, so the first entry lands in slot 1 and slot 0
            // is reused only after wrapping.
            previousScaleIndex++;

            if (previousScaleIndex > previousScales.Length - 1)
                previousScaleIndex = 0;

            // Recorded after the tests, so the new value never votes on itself.
            previousScales[previousScaleIndex] = new Point(newScale, now);

            if (used == true)
            {
                return false;
            }

            // Example: recent entries 2 and 4, both under 1 s old. A proposal of 1 is accepted as
            // smaller than both, 5 as larger than both, and 3 is rejected; repeated identical
            // proposals are accepted through allSameOrLarger.
            if (allSame == true || allLarger == true)
            {
                return true;
            }
            else if (allSameOrLarger == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Simulates the layout Update would produce at newScale without writing any field, and
        /// reports whether the active target falls within the vessel's inner radius and whether the
        /// vessel crosses the panel margin; it returns true only when neither happens.
        /// </summary>
        private bool CheckScale(double newScale, Grid theTopLeft, double east, double south, out bool isWithinInner, out bool isOutsideMargin)
        {
            //
            // get position of the active target as if it was using the supplied scale
            //

            double xx = 0;
            double yy = 0;

            bool isAbove = true;
            bool isRight = true;

            ITargetInfo at = worker.TargetManager.ActiveTarget;

            if (at != null && worker.TargetManager.CalculateTargetGrid(at.Location, out Grid g) == true)
            {
                // xx and yy stay 0 when there is no active target or no grid for it, so the
                // inner-radius test then measures from the offset origin.
                GetScreenPosition(g, theTopLeft, newScale, out xx, out yy);

                isRight = g.East < 0;
                isAbove = g.North > 0;
            }

            //
            // get the amount to offset the origin by
            //

            double theRange = at == null ? rangeValue : at.Range;

            // Uses the live target range when there is an active target, so this can differ from
            // isCentred in Update, which uses the stored rangeValue.
            bool isNewCentred = IsCentred(theRange);
            bool isNewOnEdge = IsOnEdge(theRange);

            double outDifference;

            // This block repeats Update's offset maths step for step; a change to one must be made
            // to the other, or the tested layout and the drawn layout will differ.
            if (isNewCentred == true)
            {
                outDifference = 1;
            }
            else
            {
                outDifference = east / south;

                if (outDifference < 0.05)
                    outDifference = 0.05;
                else if (outDifference > 20)
                    outDifference = 20;

                if (outDifference < 1)
                {
                    outDifference = Number.Bigger10(Number.Round(outDifference, 1) - 0.1, Levels);
                }
                else if (outDifference > 1)
                {
                    outDifference = Number.Smaller10(Number.Round(outDifference, 0) + 0.1, Levels);
                }
            }

            double x1 = 0.0;
            double y1 = 0.0;

            double offsetValue;

            if (isNewCentred == false)
            {
                offsetValue = GetEdgeOffsetValue(isNewCentred, isNewOnEdge);

                // this is the percentage of the screen that these values need to be moved

                if (outDifference < 1.1)
                {
                    x1 = 0.2 * offsetValue * outDifference;
                    y1 = 0.3 * offsetValue;
                }
                else
                {
                    x1 = 0.3 * offsetValue;
                    y1 = 0.2 * offsetValue * (1 / outDifference);
                }
            }

            //
            // transform to the right place
            //

            double newXOffset, newYOffset;

            if (isNewCentred == true)
            {
                // the display is centred on the origin
                double eastOverScale = 0;
                double southOverScale = 0;

                if (newScale != 0)
                {
                    eastOverScale = east / newScale;
                    southOverScale = south / newScale;
                }

                // As in Update, the inner size is removed only on the below or left side, so the
                // tested position matches the drawn one.
                if (isAbove == true)
                    newYOffset = MapHeightPx * (0.5 - y1);
                else
                    newYOffset = MapHeightPx * (0.5 + y1) - southOverScale;

                if (isRight == true)
                    newXOffset = MapWidthPx * (0.5 - x1);
                else
                    newXOffset = MapWidthPx * (0.5 + x1) - eastOverScale;
            }
            else
            {
                // the display has the origin somewhere else
                double innerWidthPx = east / newScale;
                double innerHeightPx = south / newScale;

                if (isAbove == true)
                    newYOffset = MapHeightPx * (0.5 - y1);
                else
                    newYOffset = MapHeightPx * (0.5 + y1) - innerHeightPx;

                if (isRight == true)
                    newXOffset = MapWidthPx * (0.5 - x1);
                else
                    newXOffset = MapWidthPx * (0.5 + x1) - innerWidthPx;
            }

            // check if the vessel routine will work with this

            double vesselWidth;
            double vesselLength;

            // The out values bind by position: CheckVesselScale's first out is its width and its
            // second is its length.
            CheckVesselScale(newScale, out vesselLength, out vesselWidth);

            double vesselWidthPx = vesselWidth * 0.5;
            double vesselLengthPx = vesselLength * 0.5;

            //
            // position the active target and check to see if it is inside the inner zone or outside the margin
            //

            // initially move the vessel onto the full sized display
            double vcpx = vesselWidthPx;
            double vcpy = vesselLengthPx;

            double theLarger = vesselWidth;

            if (vesselLength > theLarger)
                theLarger = vesselLength;

            theLarger = theLarger * 0.5 + worker.LorlerixConfig.TargetMapOuterMarginPx;

            isOutsideMargin = false;

            double vesselHeading = worker.Heading.Value;
            vesselHeading += worker.UserConfig.HeadingCorrection;

            // Vessel reference point: the grid origin moved by the negated antenna offsets and
            // rotated by the corrected heading, built the same way as in UpdateVessel.
            Grid v = Grid.Origin.ApplyOffset(new Offset(-worker.TargetsConfig.AntOffsetRight, -worker.TargetsConfig.AntOffsetForward, 0), new Heading(vesselHeading));

            // If the point cannot be placed, for example at zero scale, the vessel counts as
            // outside the margin and this scale fails.
            if (GetScreenPosition(v, theTopLeft, newScale, out double vesselX, out double vesselY) == true)
            {
                double vx = vesselX + newXOffset;
                double vy = vesselY + newYOffset;

                vcpx = vesselX;
                vcpy = vesselY;

                isOutsideMargin = IsOutsideMargin(vesselWidth, vesselLength, new Point(vx, vy));
            }
            else
            {
                isOutsideMargin = true;
            }

            // it is centred as well, not onscreen either.
            isWithinInner = IsWithinInnerRadius(vesselWidth, vesselLength, new Point(xx + newXOffset, yy + newYOffset), new Point(vcpx + newXOffset, vcpy + newYOffset));

            // Either condition fails the candidate scale.
            if (isWithinInner == true || isOutsideMargin == true)
                return false;

            return true;
        }

        /// <summary>
        /// Compares the active target's Ident, or -1 for none, with the stored value and stores the
        /// new one, so each switch is reported once.
        /// </summary>
        private bool HasActiveTargetChanged()
        {
            ITargetManager tm = worker.TargetManager;

            ITargetInfo at = tm.ActiveTarget;
            int index = -1;

            if (at != null)
                index = at.Ident;

            if (index == prevActiveTarget)
            {
                return false;
            }

            prevActiveTarget = index;

            return true;
        }

        /// <summary>
        /// Maps rangeValue onto 0..1 between the centre and outer range limits: limits of 100 and
        /// 500 with a range of 300 give 0.5. It always reads the rangeValue field, even when called
        /// from CheckScale with a different range.
        /// </summary>
        private double GetEdgeOffsetValue(bool centred, bool onEdge)
        {
            if (centred == true)
            {
                return 0;
            }

            if (onEdge == true)
            {
                return 1;
            }

            double innerR = worker.LorlerixConfig.TargetRangeDisplayCentreLimit;
            double outerR = worker.LorlerixConfig.TargetRangeDisplayOuterLimit;

            double difference = outerR - innerR;

            double offSet = rangeValue - innerR;

            // safety
            if (difference == 0)
                return 0;

            double proportion = offSet / difference;

            return proportion;
        }

        /// <summary>
        /// Metres per pixel at which the largest vessel dimension just spans the smaller panel
        /// side: a 50 m vessel on an 800 × 600 panel gives 50 / 600 ≈ 0.083 m/px.
        /// </summary>
        private double CalculateVesselMinScale(double pxWidth, double pxHeight)
        {
            double smallSide = pxWidth;

            if (pxHeight < smallSide)
                smallSide = pxHeight;

            double length = worker.TargetsConfig.VesselLength;
            double width = worker.TargetsConfig.VesselWidth;

            double largest = length;

            if (width > largest)
                largest = width;

            double minScale = largest / smallSide;

            return minScale;
        }

        /// <summary>
        /// A change in VTG arrival state counts by itself; only while VTG is OK are SOG and the
        /// tidied COG compared with the snapshot and stored.
        /// </summary>
        private bool HasSOGCOGChanged()
        {
            bool hasSOGCOGChanged = false;
            ArrivalState vtgArrival = worker.Status.VTG;

            if (oldVTGState != vtgArrival)
            {
                hasSOGCOGChanged = true;
                oldVTGState = vtgArrival;
            }
            else if (vtgArrival == ArrivalState.OK)
            {
                double SOG = worker.Status.SOG;
                // COG is tidied before the comparison, so 360 and 0 compare equal.
                double COG = TidyHeadingValue(worker.Status.COG);

                if (SOG != oldSOG)
                {
                    hasSOGCOGChanged = true;
                    oldSOG = SOG;
                }

                if (COG != oldCOG)
                {
                    hasSOGCOGChanged = true;
                    oldCOG = COG;
                }
            }

            return hasSOGCOGChanged;
        }

        /// <summary>
        /// Stores the three values on every call, unlike the other detectors; the first call
        /// reports a change unless all three are zero.
        /// </summary>
        private bool HasTrackPlotConfigChanged()
        {
            double interval = worker.UserConfig.BubbleTrailInterval;
            int length = worker.UserConfig.BubbleTrailLength;
            double radius = worker.UserConfig.BubbleTrailScaleRadius;

            bool hasChanged = false;

            if (interval != oldTrailInterval)
                hasChanged = true;

            if (length != oldTrailLength)
                hasChanged = true;

            if (radius != oldTrailRadius)
                hasChanged = true;

            oldTrailInterval = interval;
            oldTrailLength = length;
            oldTrailRadius = radius;

            return hasChanged;
        }

        /// <summary>
        /// Always reports no change, so in the first-scale CalcScale call only an active-target
        /// change or the 2 s timer forces a recalculation.
        /// </summary>
        private bool HasTargetConfigChanged()
        {
            return false;
        }

        /// <summary>
        /// Compares the count first, then each target by index with IsTheSameAs, and stops at the
        /// first difference.
        /// </summary>
        private bool HasTargetsChanged()
        {
            bool hasTargetsChanged = false;

            int count = worker.TargetManager.Count;

            if (count != oldTargets.Count)
            {
                hasTargetsChanged = true;
            }
            else
            {
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (oldTargets[i].IsTheSameAs(worker.TargetManager[i]) == false)
                        {
                            hasTargetsChanged = true;
                            break;
                        }
                    }
                }
            }

            // reset
            if (hasTargetsChanged == false)
                return false;

            // The snapshot is rebuilt in full from new TargetInfo objects built from the current
            // targets.
            oldTargets.Clear();

            for (int i = 0; i < worker.TargetManager.Count; i++)
            {
                ITargetInfo nc = new TargetInfo(worker.TargetManager[i]);
                oldTargets.Add(nc);
            }

            return true;
        }

        /// <summary>
        /// A vessel-config change returns at once and leaves the offset and top-left snapshots as
        /// they were, so those differences can also be reported on the following call.
        /// </summary>
        private bool HasVesselChanged()
        {
            if (HasVesselConfigChanged() == true)
                return true;

            bool hasVesselPixelPositionChanged = false;

            if (xOffset != oldXOffset)
                hasVesselPixelPositionChanged = true;

            if (yOffset != oldYOffset)
                hasVesselPixelPositionChanged = true;

            // This sets the flag when the top-left grid differs from the last copy.
            if (topLeft != null && topLeft.IsTheSame(oldTopLeft) == false)
                hasVesselPixelPositionChanged = true;

            if (hasVesselPixelPositionChanged == false)
                return false;

            oldXOffset = xOffset;
            oldYOffset = yOffset;

            if (topLeft != null)
                oldTopLeft.Copy(topLeft);

            return hasVesselPixelPositionChanged;
        }

        /// <summary>
        /// Compares vessel length, width and both antenna offsets with the snapshot, and stores all
        /// four only when one differs.
        /// </summary>
        private bool HasVesselConfigChanged()
        {
            bool hasVesselChanged = false;

            if (worker.TargetsConfig.VesselLength != oldVesLength)
                hasVesselChanged = true;

            if (worker.TargetsConfig.VesselWidth != oldVesWidth)
                hasVesselChanged = true;

            if (worker.TargetsConfig.AntOffsetForward != oldAntFwd)
                hasVesselChanged = true;

            if (worker.TargetsConfig.AntOffsetRight != oldAntRight)
                hasVesselChanged = true;

            // reset
            if (hasVesselChanged == false)
                return false;

            oldVesLength = worker.TargetsConfig.VesselLength;
            oldVesWidth = worker.TargetsConfig.VesselWidth;
            oldAntFwd = worker.TargetsConfig.AntOffsetForward;
            oldAntRight = worker.TargetsConfig.AntOffsetRight;

            return hasVesselChanged;
        }

        /// <summary>
        /// Reports a change once per new scale value and stores it.
        /// </summary>
        private bool HasScaleChanged()
        {
            if (scale == oldScale)
                return false;

            oldScale = scale;
            return true;
        }

        /// <summary>
        /// Active target range in metres as last stored by Update; it stays 0 until the target list
        /// first changes while a target is active.
        /// </summary>
        private double rangeValue = 0;

        /// <summary>
        /// Null stands for no fix on either side: a fix appearing or disappearing reports a change,
        /// and a moved fix is copied into oldPosition.
        /// </summary>
        private bool HasPositionChanged()
        {
            var gps = worker.PositionBuffer.Current;

            Geog nextPos = (gps == null) ? null : gps.Geog;

            if (oldPosition == null && nextPos == null)
                return false;

            if (oldPosition == null)
            {
                oldPosition = new Geog();
                oldPosition.Copy(nextPos);
                return true;
            }
            else if (nextPos == null)
            {
                oldPosition = null;
                return true;
            }
            else if (oldPosition.IsTheSameAs(nextPos) == false)
            {
                oldPosition.Copy(nextPos);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strictly below the centre limit: with a limit of 200, a range of 199.9 is centred and
        /// 200 is not.
        /// </summary>
        private bool IsCentred(double theRange)
        {
            double innerRange = worker.LorlerixConfig.TargetRangeDisplayCentreLimit;

            if (theRange < innerRange)
                return true;

            return false;
        }

        /// <summary>
        /// The outer limit is raised to the centre limit if it is configured below it, so a range
        /// is never both centred and on the edge.
        /// </summary>
        private bool IsOnEdge(double theRange)
        {
            double innerRange = worker.LorlerixConfig.TargetRangeDisplayCentreLimit;
            double outRange = worker.LorlerixConfig.TargetRangeDisplayOuterLimit;

            if (outRange < innerRange)
                outRange = innerRange;

            if (theRange >= outRange)
                return true;

            return false;
        }

        /// <summary>
        /// Proposes a first scale from the extent and from the vessel and target points drawn last;
        /// in this class it runs only while scale is 0.
        /// </summary>
        private double CalcScale(double east, double south, double minScale, bool forceRecalc)
        {
            double newScale = scale;

            double length = worker.TargetsConfig.VesselLength;
            double width = worker.TargetsConfig.VesselWidth;

            double largest = length;

            if (width > largest)
                largest = width;

            // A south extent within ±0.001, including 0, is replaced by 0.01 m.
            if (south == 0)
            {
                south = 0.01;
            }
            else if (south > -0.001 && south < 0.001)
            {
                south = 0.01;
            }

            // check how this relates to the map image

            double x = east / MapWidthPx;
            // x and y are the metres per pixel needed for the extent to fill the panel width or
            // height; 400 m across 800 px gives 0.5. When centred, the largest vessel dimension is
            // added to each extent.
            double y = south / MapHeightPx;

            if (isCentred == true)
            {
                x = (east + largest) / MapWidthPx;
                y = (south + largest) / MapHeightPx;
            }
            
            CheckVesselScale(scale, out double vesselLength, out double vesselWidth);

            // do the checks
            bool requiresNewScale;
            // These use the sizes and points stored by the last UpdateVessel and
            // UpdateTargetModel; before anything has been drawn they see default values.
            bool vesselTooSmall = IsWithinInnerRadius(VesselLengthPx, VesselWidthPx, activeTargetPoint, vesselCentrePoint);
            bool vesselTooBig = IsOutsideMargin(VesselLengthPx, VesselWidthPx, vesselCentrePoint);

            if (forceRecalc == true)
                requiresNewScale = true;
            else
                requiresNewScale = vesselTooSmall || vesselTooBig;


            // With no required change singularScale stays at scale, which is 0 on the first call,
            // and the minScale clamp below then decides the result.
            double singularScale = scale;

            if (requiresNewScale == true)
            {
                singularScale = x;

                if (y > singularScale)
                    singularScale = y;

                // now make the scale complete whole circle so that you see all of the vessel
                if (forceRecalc == true)
                {
                    // The scale is doubled before snapping, so 0.5 m/px becomes 1.0 before
                    // Number.Bigger10.
                    singularScale = Number.Bigger10(singularScale * 2, Levels);
                }
                else
                {
                    if (vesselTooSmall == true && vesselTooBig == true)
                    {
                        singularScale = Number.Bigger10(singularScale * 2, Levels);
                    }
                    else if (vesselTooSmall == true)
                    {
                        singularScale = Number.Smaller10(scale - 0.01, Levels);
                    }
                    else if (vesselTooBig == true)
                    {
                        singularScale = Number.Bigger10(singularScale * 2, Levels);
                        // If doubling and snapping land back on the current scale, tripling is
                        // tried so that the scale still grows.
                        if (singularScale == scale)
                            singularScale = Number.Bigger10(singularScale * 3, Levels);
                    }
                }

                // Any positive proposal is kept at 0.05 m/px or more.
                if (singularScale > 0 && singularScale < 0.05)
                    singularScale = 0.05;
            }

            // All three branches take singularScale, so the result is singularScale raised to
            // minScale.
            if (vesselTooSmall == true && singularScale < scale)
            {
                newScale = singularScale;
            }
            else if (vesselTooBig == true && singularScale > scale)
            {
                newScale = singularScale;
            }
            else
            {
                newScale = singularScale;
            }

            if (newScale < minScale)
                newScale = minScale;

            return newScale;
        }

        /// <summary>
        /// The scale bar aims at 13% of the panel width: at 2 m/px on a 1000 px panel that is 260 m
        /// before Number.Smaller10 snaps it down, and the bar is drawn as the snapped metres
        /// divided by scale. Nothing is written while scale is 0.
        /// </summary>
        private void UpdateScale()
        {
            if (scale > 0)
            {
                double targetSize = scale * MapWidthPx * 0.13;

                double scaleBarLengthM = Number.Smaller10(targetSize, Levels);
                double scaleBarLengthPx = scaleBarLengthM / scale;

                ScaleBarLength = scaleBarLengthPx;

                // Above 999.9 m the bar is labelled in whole kilometres, so 2000 m shows as "2
                // km"; otherwise it is labelled in whole metres.
                if (scaleBarLengthM > 999.9)
                {
                    ScaleUnitsText = "km";
                    ScaleValueText = string.Format("{0:F0}", scaleBarLengthM / 1000);
                    ScaleText = string.Format("{0} {1}", ScaleValueText, ScaleUnitsText);
                }
                else
                {
                    ScaleUnitsText = "m";
                    ScaleValueText = string.Format("{0:F0}", scaleBarLengthM);
                    ScaleText = string.Format("{0} {1}", ScaleValueText, ScaleUnitsText);
                }
            }
        }

        /// <summary>
        /// Measures the distance from the vessel centre to the active target, minus half the
        /// vessel's larger pixel dimension, against TargetMapInnerRadiusPx. Each corner variable
        /// below is set from the centre, so the four tests all measure that same distance. Example:
        /// centre (400, 300) and target (430, 340) are 50 px apart; minus r = 40 for an 80 px
        /// vessel this gives 10, which is inside a 20 px radius.
        /// </summary>
        private bool IsWithinInnerRadius(double vesselLengthPx, double vesselWidthPx, Point activeTarget, Point vesselCentre)
        {
            double activeTargetMinDistancePx = worker.LorlerixConfig.TargetMapInnerRadiusPx;

            double length = vesselLengthPx;
            double width = vesselWidthPx;

            double largest = length;

            if (width > largest)
                largest = width;

            double r = (largest * 0.5);
            double r2 = r;

            double r1Cx = vesselCentre.X;
            double r1RightBottom = r1Cx;
            double r1TopLeft = vesselCentre.Y;
            double r1BottomRight = vesselCentre.Y;

            double x = r1Cx - activeTarget.X;
            double y = r1TopLeft - activeTarget.Y;

            double d = Number.Pythag(x, y) - r2;

            if (d < activeTargetMinDistancePx)
            {
                return true;
            }

            x = r1Cx - activeTarget.X;
            y = r1BottomRight - activeTarget.Y;

            d = Number.Pythag(x, y) - r2;

            if (d < activeTargetMinDistancePx)
            {
                return true;
            }

            x = r1RightBottom - activeTarget.X;
            y = r1BottomRight - activeTarget.Y;

            d = Number.Pythag(x, y) - r2;

            if (d < activeTargetMinDistancePx)
            {
                return true;
            }

            x = r1RightBottom - activeTarget.X;
            y = r1TopLeft - activeTarget.Y;

            d = Number.Pythag(x, y) - r2;

            if (d < activeTargetMinDistancePx)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Treats the vessel as a circle whose radius is half its larger pixel dimension, and fails
        /// it if any extreme point comes within TargetMapOuterMarginPx of a panel edge. On an 800
        /// px wide panel with a 10 px margin, a 60 px circle centred at x = 775 reaches 805 and
        /// fails.
        /// </summary>
        private bool IsOutsideMargin(double vesselLengthPx, double vesselWidthPx, Point vesselCentre)
        {
            double length = vesselLengthPx;
            double width = vesselWidthPx;

            double largest = length;

            if (width > largest)
                largest = width;

            double r = largest * 0.5;

            double outOfBoundMargin = worker.LorlerixConfig.TargetMapOuterMarginPx;

            // the centre of each circle
            // check the leftmost point
            double centrePixelX = vesselCentre.X;
            double centrePixelY = vesselCentre.Y;

            double testX = centrePixelX - r;
            double testY = centrePixelY;

            if (testX < outOfBoundMargin)
                return true;

            // check the rightmost point
            testX = centrePixelX + r;
            testY = centrePixelY;

            if (testX > MapWidthPx - outOfBoundMargin)
                return true;

            // check the topmost point
            testX = centrePixelX;
            testY = centrePixelY - r;

            if (testY < outOfBoundMargin)
                return true;
   
            // check the bottommost point
            testX = centrePixelX;
            testY = centrePixelY + r;

            if (testY > MapHeightPx - outOfBoundMargin)
                return true;

            // check the points of the screen to determine if the vessel is inside the cutouts
            double innerRectX = 120.0;
            // Fixed corner cut-outs of 120 × 100 px, with the bottom-left one reaching 15 px
            // farther right; a vessel circle that overlaps any of them counts as outside.
            double innerRectY = 100.0;

            if (centrePixelX - r < innerRectX && centrePixelY - r < innerRectY)
                return true;

            if (centrePixelX - r < innerRectX + 15 && centrePixelY + r > MapHeightPx - innerRectY)
                return true;

            if (centrePixelX + r > MapWidthPx - innerRectX && centrePixelY - r < innerRectY)
                return true;

            if (centrePixelX + r > MapWidthPx - innerRectX && centrePixelY + r > MapHeightPx - innerRectY)
                return true;

            return false;
        }

        /// <summary>
        /// Chooses the heading source by HeadingInputType (HDT, THS, or worker.Heading otherwise),
        /// adds the user correction and folds the result into 0..360 before writing it.
        /// </summary>
        private void UpdateHeading()
        {
            double now = Timer.AgeMS;
            double sinceLastHeading = now - lastHeadingUpdate;

            ArrivalState headingArrival = worker.Status.HeadingArrival;

            if (headingArrival == ArrivalState.OK)
            {
                double hdg = 0;

                bool gpsHeadingRequired = worker.HeadingState == ArrivalState.OK;

                HeadingType type = worker.UserConfig.HeadingInputType;

                hdg = worker.Heading.Value;

                if (type == HeadingType.HDT)
                {
                    hdg = worker.Status.HeadingHDT.Value;
                }
                else if (type == HeadingType.THS)
                {
                    hdg = worker.Status.HeadingTHS.Value;
                }

                hdg += worker.UserConfig.HeadingCorrection;
                hdg = TidyHeadingValue(hdg);

                // Within 1000 ms an unchanged heading returns before lastHeadingUpdate is stamped,
                // so the 250 ms throttle in Update stays open and this runs again on the next
                // tick. After 1500 ms HeadingValue is first set to -1, so it differs just before
                // the real value is written; between 1000 and 1500 ms neither branch applies.
                if (sinceLastHeading < 1000)
                {
                    if (oldHeading == hdg)
                    {
                        return;
                    }
                }
                else if (sinceLastHeading > 1500)
                {
                    HeadingValue = -1;
                }

                oldHeading = hdg;

                HeadingValue = hdg;

                // The vessel image is shown only while worker.HeadingState is OK, but HeadingValue
                // has already been written either way.
                if (gpsHeadingRequired)
                {
                    HeadingText = string.Format("{0:F1}°", hdg);
                    Vessel.Visibility = Visibility.Visible;
                }
                else
                {
                    HeadingText = "-.-";
                    Vessel.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                HeadingText = "-.-";
                Vessel.Visibility = Visibility.Hidden;
            }

            lastHeadingUpdate = now;
        }

        /// <summary>
        /// SOG is limited to VesselMaxSpeed, and set to zero when NaN or below VesselMinSpeed.
        /// theta only classifies the arrow: a maximum of 20 and a SOG of 10 give 0.4, so the COG
        /// arrow shows, while a zeroed SOG gives 0, which keeps the arrow hidden but still shows
        /// the texts.
        /// </summary>
        private void UpdateSOGCOG()
        {
            double now = Timer.AgeMS;
            double sinceLastSOGCOG = now - lastSOGCOGUpdateTimeMS;

            // update SOG / COG with Location and measure speed
            ArrivalState vtgArrival = worker.Status.VTG;

            if (vtgArrival == ArrivalState.OK)
            {
                double sog = worker.Status.SOG;
                double cog = TidyHeadingValue(worker.Status.COG);

                double maxRotation = 0.8;
                double maxArrowSpeed = worker.UserConfig.VesselMaxSpeed;

                double newSog = sog;

                if (newSog > maxArrowSpeed)
                    newSog = maxArrowSpeed;
                else if (double.IsNaN(newSog) == true || newSog < worker.UserConfig.VesselMinSpeed)
                    newSog = 0;

                // With a zero or negative VesselMaxSpeed only the texts are blanked; COGValue and
                // COGVisibility keep their earlier values.
                if (maxArrowSpeed > 0)
                {
                    double theta = maxRotation * (newSog / maxArrowSpeed);

                    if (double.IsNaN(theta) == true || theta < 0)
                    {
                        COGValue = 0;
                        COGVisibility = Visibility.Hidden;
                        SOGText = "-.-";
                        COGText = "-.-";
                    }
                    else if (theta == 0)
                    {
                        COGValue = cog;
                        COGVisibility = Visibility.Hidden;

                        SOGText = string.Format("{0:F1}", sog);
                        COGText = string.Format("{0:F1}°", cog);
                    }
                    else
                    {
                        // As with the heading, after 1500 ms COGValue is set to -1 just before the
                        // real course is written.
                        if (sinceLastSOGCOG > 1500)
                        {
                            COGValue = -1;
                        }

                        COGValue = cog;
                        COGVisibility = Visibility.Visible;

                        SOGText = string.Format("{0:F1}", sog);
                        COGText = string.Format("{0:F1}°", cog);
                    }
                }
                else
                {
                    SOGText = "-.-";
                    COGText = "-.-";
                }
            }
            else
            {
                SOGText = "-.-";
                COGText = "-.-";
                COGValue = 0;
                COGVisibility = Visibility.Hidden;
            }

            // Stamped with a fresh Timer.AgeMS reading rather than the now taken at the start of
            // the method.
            lastSOGCOGUpdateTimeMS = Timer.AgeMS;
        }

        /// <summary>
        /// Writes one target's symbol: label, visibility, z-order, opacity and position. An index
        /// with no slot in Targets is left untouched.
        /// </summary>
        private void UpdateTargetModel(ITargetInfo info, int index, bool hide)
        {
            if (Targets.Count < index + 1)
                return;

            TargetMapSymbolBase t = Targets[index];

            t.Label = string.Format("T{0}", info.Ident);

            if (hide == true)
            {
                t.Visibility = Visibility.Hidden;
            }
            else
            {
                t.Visibility = info.Status == TargetState.Blank ? Visibility.Hidden : Visibility.Visible;
            }

            // Enabled targets are drawn above the others at opacity 0.9; all other targets get
            // opacity 0.5.
            if (info.Status == TargetState.Enabled)
            {
                t.EnabledVisibility = Visibility.Visible;
                t.ZOrder = 1;
            }
            else
            {
                t.EnabledVisibility = Visibility.Hidden;
                t.ZOrder = 0;
            }

            t.Opacity = info.Status == TargetState.Enabled ? 0.9 : 0.5;

            // Blank targets are parked at 0, 0 and not mapped.
            if (info.Status == TargetState.Blank)
            {
                t.X = 0;
                t.Y = 0;
                return;
            }

            worker.TargetManager.CalculateTargetGrid(info.Location, out Grid loc);

            double x, y;

            Grid topLeftToUse = isCentred == true ? currentTopLeft : topLeft;

            // If no screen position can be produced, for example at zero scale, the symbol keeps
            // its previous X and Y.
            if (GetScreenPosition(loc, topLeftToUse, scale, out x, out y) == true)
            {
                // Symbols are placed 15 px up and left of the mapped point, and the enabled
                // target's point adds those 15 px back, so activeTargetPoint is the mapped point
                // itself; if several targets are Enabled, the last one in order wins.
                t.X = x + xOffset - 15;
                t.Y = y + yOffset - 15;

                if (info.Status == TargetState.Enabled)
                    activeTargetPoint = new Point(t.X + 15, t.Y + 15);
            }
        }

        /// <summary>
        /// Checks the scaling of the vessel, is it correct?
        /// </summary>
        private bool CheckVesselScale(double theScale, out double width, out double length)
        {
            // for safety the code will output 1 and 1 if they are not set
            width = 1;
            length = 1;

            // the scale has not been set so don't start the calc.
            if (scale == 0)
                return false;

            bool canBeScaled = false;

            double stretch;

            // Pixel size at theScale; the zero test above reads the scale field, not theScale.
            double vesselLength = worker.TargetsConfig.VesselLength / theScale;
            double vesselWidth = worker.TargetsConfig.VesselWidth / theScale;

            bool isSwapped = false;

            if (vesselLength < vesselWidth)
            {
                // swap
                isSwapped = true;

                stretch = vesselLength;
                vesselLength = vesselWidth;
                vesselWidth = stretch;
            }

            // The longer side is kept at 75 px or more and the shorter side is scaled by the same
            // factor. A 30 m × 10 m vessel at 1 m/px gives 30 × 10 px and a multiple of 2.5, so 75
            // × 25 px and a false (not to scale) result; at 0.2 m/px it gives 150 × 50 px and
            // true.
            double minLength = 75;

            if (vesselLength < minLength || canBeScaled == true)
            {
                double multiple = minLength / vesselLength;

                vesselLength = minLength;
                vesselWidth = multiple * vesselWidth;

                canBeScaled = false;
            }
            else
            {
                canBeScaled = true;
            }

            // now unswap, if required
            if (isSwapped == true)
            {
                // the "small" side of the marker pic should be overlaid on the "large" side of the vessel
                width = vesselLength;
                // When the configured width exceeds the length, the swap is undone here, so width
                // receives the longer side.
                length = vesselWidth;
            }
            else
            {
                width = vesselWidth;
                length = vesselLength;
            }

            return canBeScaled;
        }

        /// <summary>
        /// Sizes, places and shows or hides the vessel image and antenna marker from the current
        /// scale, offsets and heading. It stores the vessel centre that CalcScale tests later and
        /// returns whether the vessel is drawn to scale.
        /// </summary>
        private bool UpdateVessel(bool hide, bool setPreviousAnimationValues)
        {
            bool canBeScaled = true;

            // zoom on vessel image, size is based upon the image, should be ok
            canBeScaled = CheckVesselScale(scale, out double width, out double length);
            
            // work out the centre of the vessel pic
            double widthPx = length * 0.5;
            // Half sizes locate the image centre; they are paired crosswise, widthPx from length
            // and lengthPx from width, and that pairing is used by every position below.
            double lengthPx = width * 0.5;

            #region setting the vessel width and length

            vesselWidthAnimationValue.Update(width);
            vesselLengthAnimationValue.Update(length);

            bool vesselSizeChanged = false;

            if (vesselWidthAnimationValue.HasChanged == true)
            {
                VesselWidthPx = width;
                vesselSizeChanged = true;
            }
            if (vesselLengthAnimationValue.HasChanged == true)
            {
                VesselLengthPx = length;
                vesselSizeChanged = true;
            }

            if (vesselSizeChanged == true)
                VesselSize = string.Format("{0:F1} {1:F1}", width, length);

            #endregion

            #region Setting the vessel centre

            // The previous centre is kept before the new centre is written.
            PreviousVesselCentreX = VesselCentreX;
            PreviousVesselCentreY = VesselCentreY;

            VesselCentreX = widthPx;
            VesselCentreY = lengthPx;

            VesselCentre = string.Format("{0}, {1}", widthPx, lengthPx);

            #endregion

            #region Place the vessel image in the centre of the screen or apply the tracking offsets

            Grid topLeftToUse = isCentred == true ? currentTopLeft : topLeft;

            double vesselHeading = worker.Heading.Value;

            vesselHeading += worker.UserConfig.HeadingCorrection;

            // Same reference-point construction as in CheckScale, so the drawn position matches
            // the tested one.
            Grid v = Grid.Origin.ApplyOffset(new Offset(-worker.TargetsConfig.AntOffsetRight, -worker.TargetsConfig.AntOffsetForward, 0), new Heading(vesselHeading));

            // set vessel on map
            if (GetScreenPosition(v, topLeftToUse, scale, out double vesselX, out double vesselY) == true)
            {
                // offset origin, so that the it is drawn at the origin
                double vx = vesselX + xOffset - widthPx;
                // Subtracting the half sizes puts the centre of the image, not its corner, on the
                // vessel point.
                double vy = vesselY + yOffset - lengthPx;

                // Positions outside 0..MapWidthPx or 0..MapHeightPx are not passed to the
                // checkers; Vessel.X and Vessel.Y are written only when a checker reports a
                // change.
                if (IsXOffscreen(vx) == false)
                {
                    vesselXAnimationValue.Update(vx);
                }
                if (IsYOffscreen(vy) == false)
                {
                    vesselYAnimationValue.Update(vy);
                }

                bool hasPositionChanged = false; 

                if (vesselXAnimationValue.HasChanged == true)
                {
                    if (setPreviousAnimationValues == true)
                    {
                        // The checker's previous value becomes the animation start only when the
                        // scale did not change in this tick.
                        PreviousVesselX = vesselXAnimationValue.Previous;
                    }

                    Vessel.X = vx;
                    hasPositionChanged = true;
                }

                if (vesselYAnimationValue.HasChanged == true)
                {
                    if (setPreviousAnimationValues == true)
                    {
                        PreviousVesselY = vesselYAnimationValue.Previous;
                    }

                    Vessel.Y = vy;
                    hasPositionChanged = true;
                }

                vesselPoint = new Point(Vessel.X, Vessel.Y);

                // force update so it looks correct at first position
                if (hasPositionChanged == true)
                {
                    VesselTransform = vesselPoint.ToString();
                }
            }

            #endregion

            // When Vessel.X and Vessel.Y were written in this call, image corner plus centre
            // offset gives back the vessel point; CalcScale reads vesselCentrePoint on its next
            // run.
            MotionArrowX = Vessel.X + VesselCentreX;
            MotionArrowY = Vessel.Y + VesselCentreY;

            vesselCentrePoint = new Point(MotionArrowX, MotionArrowY);

            MotionArrowPosition = string.Format("{0:F1}, {1:F1}", MotionArrowX, MotionArrowY);

            // Antenna offsets in metres become pixels by dividing by scale: the forward offset
            // goes on X, the right offset on Y, and 5 px is taken off each.
            double antennaX = worker.TargetsConfig.AntOffsetForward / scale;
            double antennaY = worker.TargetsConfig.AntOffsetRight / scale;
            double aX = antennaX + widthPx - 5;
            double aY = antennaY + lengthPx - 5;

            antXAnimationValue.Update(aX);
            antYAnimationValue.Update(aY);

            bool hasAntennaPositionChanged = false;

            if (antXAnimationValue.HasChanged == true)
            {
                AntX = aX;
                hasAntennaPositionChanged = true;
            }
            if (antYAnimationValue.HasChanged == true)
            {
                AntY = aY;
                hasAntennaPositionChanged = true;
            }
            if (hasAntennaPositionChanged == true)
            {
                AntPosition = string.Format("{0}, {1}", aX, aY);
            }

            // hide the vessel on request
            if (hide == true)
            {
                // A hidden vessel still shows its antenna marker when it is not to scale.
                Vessel.Visibility = Visibility.Hidden;

                if (canBeScaled == false)
                    AntVisibility = Visibility.Visible;
            }
            else
            {
                // vessel is too small, its out of scale
                if (scale == 0)
                {
                    return canBeScaled;
                }
            }

            // Net effect: the antenna marker is visible when the vessel is to scale or when the
            // vessel is hidden, and hidden only for a visible vessel that is not to scale.
            Visibility antVisible = Visibility.Visible;

            if (canBeScaled == false)
                antVisible = Visibility.Hidden;

            if (canBeScaled == false)
            {
                if (hide == true)
                    antVisible = Visibility.Visible;
            }

            AntVisibility = antVisible;

            if (hide == true)
            {
                return canBeScaled;
            }

            Vessel.Label = "Vessel";
            Vessel.Visibility = Visibility.Visible;
            Vessel.Opacity = 1;

            return canBeScaled;
        }

        /// <summary>
        /// Inclusive bounds: 0 and MapWidthPx themselves count as on screen.
        /// </summary>
        private bool IsXOffscreen(double vesselX)
        {
            if (vesselX < 0)
                return true;

            if (vesselX > MapWidthPx)
                return true;

            return false;
        }

        private bool IsYOffscreen(double vesselY)
        {
            if (vesselY < 0)
                return true;

            if (vesselY > MapHeightPx)
                return true;

            return false;
        }

        /// <summary>
        /// When hidden, an edit pass runs with no bubbles added; with no scale nothing is touched.
        /// Otherwise the trail is rebuilt in one StartEditBubbles/EndEditBubbles pass.
        /// </summary>
        private void UpdateBubblePlot(bool hide)
        {
            if (hide == true)
            {
                StartEditBubbles();
                EndEditBubbles();
                return;
            }

            if (scale == 0)
                return;

            StartEditBubbles();

            var bubbleTrail = BubbleTrailCalc.GetBubbleTrail(worker, out Grid vp);

            double x, y;

            Grid topLeftToUse = isCentred == true ? currentTopLeft : topLeft;

            // vp is the trail's reference point; its screen position anchors every bubble.
            GetScreenPosition(vp, topLeftToUse, scale, out x, out y);

            int count = bubbleTrail.Count;

            for (int i = 0; i < count; i++)
            {
                BubbleBase b = bubbleTrail[i].Clone();

                double r = worker.UserConfig.BubbleTrailScaleRadius;

                b.Visibility = Visibility.Visible;

                // Bubble coordinates are multiplied by BubbleTrailScaleRadius and divided by
                // scale, so b.X of 1 with a 10 m radius at 2 m/px gives 5 px. Y is negated because
                // screen Y grows downward.
                double xx = b.X * r / scale;
                double yy = b.Y * r / scale;

                b.X = xx + x + xOffset;
                b.Y = -yy + y + yOffset;

                AddBubble(b);
            }

            EndEditBubbles();
        }

        /// <summary>
        /// Converts a grid point to pixels from the top-left corner: x = (East − corner East) /
        /// scale and y = −(North − corner North) / scale. A corner at East −100, North 50 with a
        /// point at 0, 0 and scale 2 gives x = 50, y = 25. A null point or a zero scale returns
        /// false with 0, 0.
        /// </summary>
        private static bool GetScreenPosition(Grid pos, Grid theTopLeft, double scale, out double x, out double y)
        {
            x = 0;
            y = 0;

            if (pos == null)
                return false;

            double posEast = pos.East;
            double posSouth = pos.North;

            double topEast = theTopLeft.East;
            double topSouth = theTopLeft.North;

            double eastDiff = posEast - topEast;
            double southDiff = posSouth - topSouth;

            if (scale == 0)
                return false;

            x = eastDiff / scale;
            y = - southDiff / scale;

            return true;
        }

        /// <summary>
        /// Folds a heading into 0..360 and returns 359.95 or more as 0, so a displayed "360.0" does
        /// not occur.
        /// </summary>
        private static double TidyHeadingValue(double headingValue)
        {
            // -10 stays -10 under the remainder and becomes 350; 719.97 becomes 359.97 and is then
            // returned as 0.
            headingValue %= 360;
            if (headingValue < 0)
            {
                headingValue += 360;
            }

            if (headingValue >= 359.95)
            {
                return 0;
            }

            return headingValue;
        }
    }
}
