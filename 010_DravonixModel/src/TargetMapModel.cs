/*
 * Lays out a bound target map around the vessel and the active target, and is driven by repeated
 * calls to Update. Update polls the worker and runs detectors that each compare a live value with
 * a cached copy and refresh that cache, so each detector runs once per pass and later steps redraw
 * only what changed. The shared fields scale, topLeft/currentTopLeft and xOffset/yOffset are
 * written by the layout block and UpdateScale. GetScreenPosition, UpdateVessel, UpdateTargetModel
 * and UpdateBubblePlot read those fields to turn grid positions into pixels. MapScaleCalc keeps a
 * union of recently reported extents, and that union replaces the single-frame box while a target
 * is active.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

using IXMETRA;
using IXMETRA.Coord;

using Dravonix.Work;

namespace Dravonix.Model
{
    public class TargetMapModel : TargetMapBase
    {
        /// <summary>
        /// A maxAge of 5100 gives the extent window that span in Timer.AgeMS units. currentTopLeft
        /// is created here so that Copy can fill it later; topLeft stays null until
        /// CalculateTotalExtent supplies one.
        /// </summary>
        public TargetMapModel(IWorker worker)
        {
            this.worker = worker;
            scaleCalc = new MapScaleCalc(5100);
            currentTopLeft = new Grid();
        }

        public void Update()
        {
            // A nested call returns at once. The finally block clears the flag on every exit path,
            // including the early return for an unsized map.
            if (isUpdating) { return; }
            isUpdating = true;

            try
            {
                // Before layout the map size can be NaN or 0, and the divisions by
                // MapWidthPx/MapHeightPx in UpdateScale would then give infinite or NaN ratios, so
                // nothing is computed until the map has a real size.
                if (double.IsNaN(MapHeightPx) || double.IsNaN(MapWidthPx) ||
                  MapHeightPx == 0 || MapWidthPx == 0) { return; }

                ITargetManager manager = worker.TargetManager;

                double totalEast;
                double totalSouth;
                ITargetInfo active = manager.ActiveTarget;

                // The three detectors are called before the if rather than inside it, so each one
                // refreshes its cache on this pass even when an earlier one already reported a
                // change.
                bool hasPositionChanged = HasPositionChanged();
                bool hasTargetsChanged = HasTargetsChanged();
                bool hasVesselChanged = HasVesselChanged();

                if (hasPositionChanged || hasTargetsChanged || hasVesselChanged)
                {
                    // On failure nothing below is recomputed, and the previous scale, offsets and
                    // inner size stay in place.
                    if (manager.CalculateTotalExtent(out totalEast, out totalSouth, out topLeft))
                    {
                        // Snapshot of this frame's extent corner, taken before topLeft is replaced
                        // by the windowed corner below. GetScreenPosition measures from it in
                        // centred mode.
                        currentTopLeft.Copy(topLeft);
                        // Example: a 40 by 10 vessel on an 800 by 600 px map gives 40 × 1.5 / 600
                        // = 0.1, before Bigger10Std.
                        double minScale = CalculateVesselMinScale(MapWidthPx, MapHeightPx);
                        minScale = Number.Bigger10Std(minScale);
                        UpdateScale(totalEast, totalSouth, minScale);
                        // scale stays 0 until UpdateScale produces one, and every division by
                        // scale in this block depends on this test.
                        if (scale > 0)
                        {
                            // The extent in pixels: 400 east at 2 per pixel gives 200 px.
                            double innerWidthPx = totalEast / scale;
                            double innerHeightPx = totalSouth / scale;
                            currentEast = totalEast;
                            currentSouth = totalSouth;
                            InnerWidthPx = innerWidthPx;
                            InnerHeightPx = innerHeightPx;

                            if (active != null)
                            {
                                TrackPlotVisibility = Visibility.Visible;

                                bool shouldOffsetUp = true;
                                bool shouldOffsetLeft = true;
                                Grid activeGrid;
                                // The active target's grid position decides the direction of the
                                // shift. When it cannot be computed, both flags keep their default
                                // of true.
                                if (manager.CalculateTargetGrid(active.Location, out activeGrid))
                                {
                                    shouldOffsetLeft = activeGrid.East < 0;
                                    shouldOffsetUp = activeGrid.North > 0;
                                }


                                // Every pass with an active target adds this frame's extent to the
                                // rolling window. The layout below then uses the union of the
                                // window, so the box only shrinks after larger extents age out.
                                scaleCalc.UpdateExtent(topLeft, totalEast, totalSouth);
                                {
                                    // From here topLeft holds the windowed corner, and
                                    // GetScreenPosition (when not centred) and HasVesselChanged
                                    // read that rather than this frame's corner.
                                    topLeft.East = scaleCalc.Left;
                                    topLeft.North = scaleCalc.Top;
                                    totalEast = scaleCalc.EastWest;
                                    totalSouth = scaleCalc.NorthSouth;

                                    // Scale is recomputed from the widened spans, and the inner
                                    // size follows it.
                                    UpdateScale(totalEast, totalSouth, minScale);
                                    innerWidthPx = totalEast / scale;
                                    innerHeightPx = totalSouth / scale;
                                    InnerWidthPx = innerWidthPx;
                                    InnerHeightPx = innerHeightPx;

                                    // Example: spans of 300 east by 100 south give 3, which is
                                    // above 1 and becomes Smaller10Std(3.1). A zero south span
                                    // with a positive east span gives infinity, which the clamp
                                    // turns into 20.
                                    double aspectRatio;
                                    if (isCentred) { aspectRatio = 1; }
                                    else
                                    {
                                        aspectRatio = totalEast / totalSouth;
                                        if (aspectRatio < 0.05) { aspectRatio = 0.05; }
                                        else if (aspectRatio > 20) { aspectRatio = 20; }
                                        if (aspectRatio < 1)
                                        {
                                            aspectRatio = Number.Bigger10Std(Number.Round(aspectRatio, 1) - 0.1);
                                        }
                                        else if (aspectRatio > 1)
                                        {
                                            aspectRatio = Number.Smaller10Std(Number.Round(aspectRatio, 0) + 0.1);
                                        }
                                    }

                                    // The offsets are fractions of the map size that move the
                                    // anchor away from the middle. They are scaled by e, which
                                    // runs from 0 at the centre range limit towards 1 at the outer
                                    // limit. Example: e 0.5 with ratio 0.5 gives x 0.2 × 0.5 × 0.5
                                    // = 0.05 and y 0.3 × 0.5 = 0.15.
                                    double xOffsetAR = 0;
                                    double yOffsetAR = 0;
                                    if (!isCentred)
                                    {
                                        double e = GetEdgeOffsetValue();
                                        if (aspectRatio < 1.1)
                                        {
                                            xOffsetAR = 0.2 * e * aspectRatio;
                                            yOffsetAR = 0.3 * e;
                                        }
                                        else
                                        {
                                            xOffsetAR = 0.3 * e;
                                            yOffsetAR = 0.2 * e * (1.0 / aspectRatio);
                                        }
                                    }

                                    // The centred branch subtracts the span of this frame's raw
                                    // extent, matching GetScreenPosition, which measures from
                                    // currentTopLeft in this mode. The other branch subtracts the
                                    // windowed inner size, which is measured from topLeft.
                                    if (isCentred)
                                    {
                                        double southOffset = 0;
                                        double eastOffset = 0;

                                        if (scale != 0)
                                        {
                                            eastOffset = currentEast / scale;
                                            southOffset = currentSouth / scale;
                                        }

                                        // xOffset/yOffset place the reference corner on screen.
                                        // Example: a 600 px high map with yOffsetAR 0.15 puts it
                                        // 600 × 0.35 = 210 px down. The downward case instead puts
                                        // the box's far edge at (0.5 + yOffsetAR) of the height.
                                        if (shouldOffsetUp)
                                        {
                                            yOffset = MapHeightPx * (0.5 - yOffsetAR);
                                        }
                                        else
                                        {
                                            yOffset = MapHeightPx * (0.5 + yOffsetAR) - southOffset;
                                        }
                                        if (shouldOffsetLeft)
                                        {
                                            xOffset = MapWidthPx * (0.5 - xOffsetAR);
                                        }
                                        else
                                        {
                                            xOffset = (MapWidthPx * (0.5 + xOffsetAR)) - eastOffset;
                                        }
                                    }
                                    else
                                    {
                                        if (shouldOffsetUp)
                                        {
                                            yOffset = MapHeightPx * (0.5 - yOffsetAR);
                                        }
                                        else
                                        {
                                            yOffset = MapHeightPx * (0.5 + yOffsetAR) - innerHeightPx;
                                        }
                                        if (shouldOffsetLeft)
                                        {
                                            xOffset = MapWidthPx * (0.5 - xOffsetAR);
                                        }
                                        else
                                        {
                                            xOffset = (MapWidthPx * (0.5 + xOffsetAR)) - innerWidthPx;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no active target the whole box is centred: a 200 px wide
                                // box on a 600 px map starts at (600 − 200) × 0.5 = 200 px.
                                xOffset = (MapWidthPx - innerWidthPx) * 0.5;
                                yOffset = (MapHeightPx - innerHeightPx) * 0.5;

                                TrackPlotVisibility = Visibility.Hidden;
                            }
                            InnerXOffsetPx = xOffset;
                            InnerYOffsetPx = yOffset;
                        }
                    }
                }

                // A zero scale means no layout exists yet, so every symbol update below is asked
                // to hide its items.
                bool shouldHideStuff = !(scale > 0);

                bool hasScaleChanged = HasScaleChanged();
                bool hasTrackPlotConfigChanged = HasTrackPlotConfigChanged();

                bool hasSOGCOGChanged = HasSOGCOGChanged();

                // Without a valid heading the vessel is always drawn hidden and no scale warning
                // is shown.
                if (worker.Status.HeadingArrival != ArrivalState.OK)
                {
                    isToScale = UpdateVessel(true);
                    ScaleWarningText = "";
                }
                else if (hasScaleChanged || hasVesselChanged || hasPositionChanged)
                {
                    // Redrawn only when the scale, the vessel settings or layout, or the position
                    // changed. The return value says whether the hull is shown at its real size.
                    isToScale = UpdateVessel(shouldHideStuff);
                    if (isToScale)
                    {
                        ScaleWarningText = "";
                    }
                    else
                    {
                        ScaleWarningText = "Vessel not drawn to scale.";
                    }
                }

                // The trail is placed relative to the vessel, so it is rebuilt on scale or
                // position changes as well as on a change to the trail settings.
                if (hasScaleChanged || hasPositionChanged || hasTrackPlotConfigChanged)
                {
                    UpdateBubblePlot(shouldHideStuff);
                }

                // rangeValue changes only here, after UpdateScale has already run, so the centring
                // tests use the range from an earlier pass. With no active target, rangeValue
                // keeps its last value.
                if (active == null)
                {
                    Range = "-.-";
                    Bearing = "-.-";
                }
                else if (hasTargetsChanged)
                {
                    rangeValue = active.Range;
                    // Ranges above 999.9 are shown in km, so 1234.5 prints as "1.2 km" while 999.9
                    // stays "999.9 m".
                    if (rangeValue > 999.9)
                    {
                        Range = string.Format("{0:F1} km", rangeValue / 1000);
                    }
                    else
                    {
                        Range = string.Format("{0:F1} m", rangeValue);
                    }

                    Bearing = string.Format("{0:F1}", active.Bearing);
                }

                // The loop runs over the manager's count, and UpdateTargetModel skips any index
                // that has no symbol in Targets.
                if ((hasScaleChanged || hasTargetsChanged))
                {
                    for (int i = 0; i < manager.Count; i++)
                    {
                        UpdateTargetModel(manager[i], i, shouldHideStuff);
                    }
                }

                // SOG/COG are refreshed on a value or state change, while VTG is not OK, or once
                // more than 2000 Timer.AgeMS units have passed since the last refresh.
                double tDiff = Timer.AgeMS - lastSOGCOGUpdateTimeMS;
                if (tDiff > 2000 || worker.Status.VTG != ArrivalState.OK || hasSOGCOGChanged)
                {
                    UpdateSOGCOG();
                }
                // Called on every pass; UpdateHeading applies its own 250/1000 throttle.
                UpdateHeading();

                int vessIndex = worker.TargetsConfig.SelectedVesselShape;
                SelectedVesselIndex = vessIndex;
            }
            finally
            {
                isUpdating = false;
            }
        }

        /// <summary>
        /// Gives the range's position between the two limits. Example: centre 5, outer 100 and
        /// range 52.5 give (52.5 − 5) / 95 = 0.5. It reads the config values directly, not the
        /// adjusted thresholds from UpdateScale, and returns 0 instead of dividing when the limits
        /// are equal.
        /// </summary>
        private double GetEdgeOffsetValue()
        {
            if (isCentred) { return 0; }
            if (isOnEdge) { return 1; }

            double c = worker.LorlerixConfig.TargetRangeDisplayCentreLimit;
            double o = worker.LorlerixConfig.TargetRangeDisplayOuterLimit;

            double ro = o - c;
            double arv = rangeValue - c;
            if (ro == 0) { return 0; }
            return arv / ro;
        }

        /// <summary>
        /// Returns the smallest scale at which 1.5 times the vessel's larger dimension fits the
        /// shorter map side.
        /// </summary>
        private double CalculateVesselMinScale(double pxWidth, double pxHeight)
        {
            double t = pxWidth;
            if (pxHeight < t) { t = pxHeight; }

            double l = worker.TargetsConfig.VesselLength;
            double w = worker.TargetsConfig.VesselWidth;

            double lw = l;
            if (w > lw) { lw = w; }
            lw = lw * 1.5;
            return lw / t;
        }

        /// <summary>
        /// A change of VTG arrival state counts as a change on its own and is recorded. SOG and the
        /// tidied COG are compared only while the state stays OK; otherwise their caches are left
        /// as they are. Tidying makes 359.97 and 0 compare equal.
        /// </summary>
        private bool HasSOGCOGChanged()
        {
            bool hasSOGCOGChanged = false;

            ArrivalState vtgState = worker.Status.VTG;
            if (oldVTGState != vtgState)
            {
                hasSOGCOGChanged = true;
                oldVTGState = vtgState;
            }
            else if (vtgState == ArrivalState.OK)
            {
                double sogValue = worker.Status.SOG;
                double cogValue = TidyHeadingValue(worker.Status.COG);

                if (sogValue != oldSOG)
                {
                    hasSOGCOGChanged = true;
                    oldSOG = sogValue;
                }
                if (cogValue != oldCOG)
                {
                    hasSOGCOGChanged = true;
                    oldCOG = cogValue;
                }
            }

            return hasSOGCOGChanged;
        }

        /// <summary>
        /// The three settings are stored on every call whatever the result, so a change is reported
        /// on exactly one pass. On the first call the caches are 0, so any non-zero setting reports
        /// a change.
        /// </summary>
        private bool HasTrackPlotConfigChanged()
        {
            double trailInterval = worker.UserConfig.BubbleTrailInterval;
            int trailLength = worker.UserConfig.BubbleTrailLength;
            double radius = worker.UserConfig.BubbleTrailScaleRadius;

            bool result = false;
            if (trailInterval != oldTrailInterval)
            {
                result = true;
            }
            if (trailLength != oldTrailLength)
            {
                result = true;
            }
            if (radius != oldTrailRadius)
            {
                result = true;
            }

            oldTrailInterval = trailInterval;
            oldTrailLength = trailLength;
            oldTrailRadius = radius;

            return result;
        }

        /// <summary>
        /// The local same is set by a count mismatch or by the first entry for which IsTheSameAs
        /// fails. The snapshot is then rebuilt with new TargetInfo entries made from the manager's
        /// current list, so the next comparison runs against this pass's targets.
        /// </summary>
        private bool HasTargetsChanged()
        {
            bool same = false;

            int count = worker.TargetManager.Count;

            if (count != oldTargets.Count)
            {
                same = true;
            }
            else if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!oldTargets[i].IsTheSameAs(worker.TargetManager[i]))
                    {
                        same = true;
                        break;
                    }
                }
            }

            if (!same) { return false; }

            oldTargets.Clear();

            for (int i = 0; i < worker.TargetManager.Count; i++)
            {
                oldTargets.Add(new TargetInfo(worker.TargetManager[i]));
            }

            return true;
        }

        /// <summary>
        /// Compares the hull size, the antenna offsets and the layout offsets with their caches.
        /// xOffset and yOffset are set later in Update, so a shift in the layout shows up on the
        /// following pass.
        /// </summary>
        private bool HasVesselChanged()
        {
            bool changed = false;

            if (worker.TargetsConfig.VesselLength != oldVesLength) { changed = true; ; }
            if (worker.TargetsConfig.VesselWidth != oldVesWidth) { changed = true; ; }
            if (worker.TargetsConfig.AntOffsetForward != oldAntFwd) { changed = true; ; }
            if (worker.TargetsConfig.AntOffsetRight != oldAntRight) { changed = true; ; }

            if (xOffset != oldXOffset) { changed = true; ; }
            if (yOffset != oldYOffset) { changed = true; ; }

            if (topLeft != null && topLeft.IsTheSame(oldTopLeft))
            {
                changed = true;
            }

            if (!changed) { return false; }

            oldVesLength = worker.TargetsConfig.VesselLength;
            oldVesWidth = worker.TargetsConfig.VesselWidth;
            oldXOffset = xOffset;
            oldYOffset = yOffset;
            oldAntFwd = worker.TargetsConfig.AntOffsetForward;
            oldAntRight = worker.TargetsConfig.AntOffsetRight;

            // While topLeft is null the corner cache keeps its earlier value.
            if (topLeft != null)
            {
                oldTopLeft.Copy(topLeft);
            }

            return changed;
        }

        /// <summary>
        /// Uses exact comparison and caches the new value, so it reports true once per change.
        /// Update calls it after UpdateScale so that it sees this pass's scale.
        /// </summary>
        private bool HasScaleChanged()
        {
            if (scale == oldScale) { return false; }

            oldScale = scale;
            return true;
        }

        /// <summary>
        /// Handles a fix that appears or disappears. Null on both sides is no change. Losing the
        /// fix nulls the cache, so the next fix allocates a new one and counts as a change.
        /// </summary>
        private bool HasPositionChanged()
        {
            Geog currPos = worker.PositionBuffer.Current.Geog;
            if (oldPosition == null && currPos == null)
            {
                return false;
            }
            if (oldPosition == null)
            {
                oldPosition = new Geog();
                oldPosition.Copy(currPos);
                return true;
            }
            if (currPos == null)
            {
                oldPosition = null;
                return true;
            }

            if (oldPosition.IsTheSameAs(currPos)) { return false; }
            oldPosition.Copy(currPos);
            return true;
        }

        private void UpdateScale(double east, double south, double minScale)
        {
            // tt is 0.35 of the larger hull dimension; it pads the spans when centred and forces
            // centring in single-threshold mode.
            double vesLength = worker.TargetsConfig.VesselLength;
            double vesWidth = worker.TargetsConfig.VesselWidth;

            double biggestVessDimension = vesLength;
            if (vesWidth > biggestVessDimension) { biggestVessDimension = vesWidth; }
            double tt = biggestVessDimension * 0.35;

            // A south span within 0.001 of zero becomes 0.01, which keeps east / south finite.
            if (south == 0) { south = 0.01; }
            else if (south > -0.001 && south < 0.001) { south = 0.01; }

            // The thresholds are read again on every call. An outer limit below the centre limit
            // is raised to it and switches to single-threshold mode, which changes the padding,
            // the scale formula and the minimum-scale centring below.
            centreRangeThreshold = worker.LorlerixConfig.TargetRangeDisplayCentreLimit;
            outerRangeThreshold = worker.LorlerixConfig.TargetRangeDisplayOuterLimit;
            if (outerRangeThreshold < centreRangeThreshold)
            {
                outerRangeThreshold = centreRangeThreshold;
                useInnerAndOuterRangeThresholds = false;
            }
            else
            {
                useInnerAndOuterRangeThresholds = true;
            }

            double spare = 2.0;
            double eastSouthRatio = east / south;
            if (useInnerAndOuterRangeThresholds)
            {
                if (eastSouthRatio < 1.2 && eastSouthRatio > 0.8)
                {
                    spare = 3.0;
                }
                else if (eastSouthRatio < 0.01)
                {
                    spare = 2.3;
                }
                else if (eastSouthRatio < 0.5 || eastSouthRatio > 2.0)
                {
                    spare = 2.2;
                }
            }
            else
            {
                // In single-threshold mode an extent stretched more than 4:1 either way, such as
                // 500 by 100, gets 1.5 instead of 2.
                if (eastSouthRatio < 0.25) { spare = 1.5; }
                else if (eastSouthRatio > 4) { spare = 1.5; }
            }

            // With centre 5 and outer 100, a range of 3 is centred, 150 is on edge, and 50 is
            // neither.
            if (rangeValue < centreRangeThreshold)
            {
                isCentred = true;
            }
            else
            {
                isCentred = false;
            }

            if (rangeValue >= outerRangeThreshold)
            {
                isOnEdge = true;
            }
            else
            {
                isOnEdge = false;
            }

            double ewRatio = east / MapWidthPx;
            double nsRatio = south / MapHeightPx;

            // Example: a 40 m hull gives tt 14, added to both spans before they are divided by the
            // map size.
            if (useInnerAndOuterRangeThresholds && isCentred)
            {
                ewRatio = (east + tt) / MapWidthPx;
                nsRatio = (south + tt) / MapHeightPx;
            }

            // The fitted scale is recomputed only when CheckForScaleRecalcNeeded finds the current
            // layout unusable; otherwise the earlier scale carries over to this pass.
            bool needsRecalc = CheckForScaleRecalcNeeded();
            if (needsRecalc)
            {

                // The larger ratio wins so that both spans fit: 300 over 600 px (0.5) and 200 over
                // 300 px (0.67) give 0.67, before Bigger10Std and the ×3 or spare factor.
                scale = ewRatio;
                if (nsRatio > scale) { scale = nsRatio; }

                if (useInnerAndOuterRangeThresholds)
                {
                    scale = Number.Bigger10Std(scale * 3);
                }
                else
                {
                    scale = Number.Bigger10Std(scale) * spare;
                }
                if (scale > 0 && scale < 0.05) { scale = 0.05; }
            }

            // The vessel floor applies even when no recalculation happened. In single-threshold
            // mode it also forces centring when both spans would use under 9.5% of the map, or
            // when both spans are shorter than tt.
            if (scale < minScale)
            {
                scale = minScale;

                if (!useInnerAndOuterRangeThresholds)
                {
                    if (ewRatio / scale < 0.095 && nsRatio / scale < 0.095)
                    {
                        isCentred = true;
                    }
                    else if (east < tt && south < tt)
                    {
                        isCentred = true;
                    }
                }
            }

            // The bar aims at 13% of the map width in ground units, is rounded with Smaller10Std,
            // and is turned back into pixels for ScaleBarLength. Example: scale 0.5 on 800 px
            // gives 52 before rounding.
            if (scale > 0)
            {
                double barLen = scale * MapWidthPx * 0.13;
                double sbl = Number.Smaller10Std(barLen);
                double sblOverScale = sbl / scale;
                ScaleBarLength = sblOverScale;

                // Lengths above 999.9 are shown in whole km, so 2000 prints as "2 km".
                if (sbl > 999.9)
                {
                    ScaleUnitsText = "km";
                    ScaleValueText = string.Format("{0:F0}", sbl / 1000);
                    ScaleText = string.Format("{0} {1}", ScaleValueText, ScaleUnitsText);
                }
                else
                {
                    ScaleUnitsText = "m";
                    ScaleValueText = string.Format("{0:F0}", sbl);
                    ScaleText = string.Format("{0} {1}", ScaleValueText, ScaleUnitsText);
                }
            }
        }

        /// <summary>
        /// Uses the screen points recorded on earlier draws. vesselPoint is the hull symbol's
        /// top-left corner, and the test box extends half the larger hull dimension in pixels
        /// around it. A recalculation is needed when the vessel and the active target are closer
        /// than the inner radius, when the box crosses the margin (2.5 margins on the right and
        /// bottom), or when it lies in a corner zone 100 px from a side and 80 px from the top or
        /// bottom.
        /// </summary>
        private bool CheckForScaleRecalcNeeded()
        {
            if (scale == 0) { return true; }   // Any scale is wrong if scale is zero.

            double innerDistPx = worker.LorlerixConfig.TargetMapInnerRadiusPx;

            double dx = vesselPoint.X - activeTargetPoint.X;
            double dy = vesselPoint.Y - activeTargetPoint.Y;

            double distPx = Number.Pythag(dx, dy);

            if (distPx < innerDistPx) { return true; }

            double svl = VesselLengthPx;
            double svw = VesselWidthPx;

            double svb = svl;
            if (svw > svb) { svb = svw; }

            double vesselSizePx = svb * 0.5;
            double outerMarginPx = worker.LorlerixConfig.TargetMapOuterMarginPx;

            double westPoint = vesselPoint.X - vesselSizePx;
            double eastPoint = vesselPoint.X + vesselSizePx;
            double northPoint = vesselPoint.Y - vesselSizePx;
            double southPoint = vesselPoint.Y + vesselSizePx;

            if (westPoint < outerMarginPx) { return true; }
            if (eastPoint > (MapWidthPx - (2.5 * outerMarginPx))) { return true; }
            if (northPoint < outerMarginPx) { return true; }
            if (southPoint > (MapHeightPx - (2.5 * outerMarginPx))) { return true; }

            double minDistWest = 100;
            double minDistNorth = 80;
            if (westPoint < minDistWest && northPoint < minDistNorth) { return true; }
            if (westPoint < minDistWest && southPoint > (MapHeightPx - minDistNorth)) { return true; }
            if (eastPoint > (MapWidthPx - minDistWest) && northPoint < minDistNorth) { return true; }
            if (eastPoint > (MapWidthPx - minDistWest) && southPoint > (MapHeightPx - minDistNorth)) { return true; }

            return false;
        }

        /// <summary>
        /// Nothing happens within 250 units of the last update. An unchanged heading is skipped
        /// until 1000 units have passed, and that skip does not advance lastHeadingUpdate.
        /// </summary>
        private void UpdateHeading()
        {
            double tNow = Timer.AgeMS;
            double tDiff = tNow - lastHeadingUpdate;
            if (tDiff < 250) { return; }

            ArrivalState state = worker.Status.HeadingArrival;
            if (state == ArrivalState.OK)
            {
                double headingValue = 0;
                bool headingValid = true;
                headingValid = GetHeadingValue(out headingValue);

                if (tDiff < 1000 && oldHeading == headingValue) { return; }
                oldHeading = headingValue;

                HeadingValue = headingValue;
                if (headingValid)
                {
                    HeadingText = string.Format("{0:F1}°", headingValue);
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

            lastHeadingUpdate = tNow;
        }

        /// <summary>
        /// Reads HDT or THS according to the user setting; any other type returns false with a base
        /// value of 0. The correction is added in every case and the sum tidied, so 355 + 10
        /// becomes 5.
        /// </summary>
        private bool GetHeadingValue(out double headingValue)
        {
            headingValue = 0;

            bool success = true;
            HeadingType inType = worker.UserConfig.HeadingInputType;
            if (inType == HeadingType.HDT)
            {
                headingValue = worker.Status.HeadingHDT.Value;
            }
            else if (inType == HeadingType.THS)
            {
                headingValue = worker.Status.HeadingTHS.Value;
            }
            else
            {
                success = false;
            }

            headingValue += worker.UserConfig.HeadingCorrection;

            headingValue = TidyHeadingValue(headingValue);

            return success;
        }

        /// <summary>
        /// Speed is capped at the maximum and set to 0 when NaN or below the minimum. Then a = 0.8
        /// × speed / max: negative hides the arrow and shows dashes, zero shows the texts with the
        /// arrow hidden, and positive shows the arrow. Example: max 20 and SOG 10 give 0.4, which
        /// is shown. The texts use the raw SOG, not the capped speed.
        /// </summary>
        private void UpdateSOGCOG()
        {
            ArrivalState state = worker.Status.VTG;
            if (state == ArrivalState.OK)
            {
                double sog = worker.Status.SOG;
                double cog = TidyHeadingValue(worker.Status.COG);
                double fmp = 0.8;

                double maxSpeed = worker.UserConfig.VesselMaxSpeed;

                double speed = sog;
                if (speed > maxSpeed) { speed = maxSpeed; }
                else if (double.IsNaN(speed) || speed < worker.UserConfig.VesselMinSpeed)
                {
                    speed = 0;
                }

                if (maxSpeed > 0)
                {
                    double a = fmp * (speed / maxSpeed);

                    if (double.IsNaN(a) || a < 0)
                    {
                        COGValue = 0;
                        COGVisibility = Visibility.Hidden;
                        SOGText = "-.-";
                        COGText = "-.-";
                    }
                    else if (a == 0)
                    {
                        COGValue = cog;
                        COGVisibility = Visibility.Hidden;
                        SOGText = string.Format("{0:F1}", sog);
                        COGText = string.Format("{0:F1}°", cog);
                    }
                    else
                    {
                        if (cog == 0)
                        {
                            COGValue = 0.001;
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
            // Update's 2000-unit refresh test measures from this stamp.
            lastSOGCOGUpdateTimeMS = Timer.AgeMS;
        }

        /// <summary>
        /// Updates only existing symbols and skips indices beyond Targets. Enabled targets get
        /// ZOrder 1 and 0.9 opacity. Blank targets are hidden and parked at (0, 0). If
        /// GetScreenPosition fails, the symbol keeps its previous position.
        /// </summary>
        private void UpdateTargetModel(ITargetInfo info, int index, bool hide)
        {
            if (Targets.Count < index + 1) { return; }

            TargetMapSymbolBase mvm = Targets[index];

            mvm.Label = string.Format("T{0}", info.Ident);
            if (hide)
            {
                mvm.Visibility = Visibility.Hidden;
            }
            else
            {
                mvm.Visibility = info.Status != TargetState.Blank ? Visibility.Visible
                                                          : Visibility.Hidden;
            }
            if (info.Status == TargetState.Enabled)
            {
                mvm.EnabledVisibility = Visibility.Visible;
                mvm.ZOrder = 1;
            }
            else
            {
                mvm.EnabledVisibility = Visibility.Hidden;
                mvm.ZOrder = 0;
            }
            mvm.Opacity = info.Status == TargetState.Enabled ? 0.9 : 0.5;

            if (info.Status == TargetState.Blank)
            {
                mvm.X = 0;
                mvm.Y = 0;
                return;
            }

            double xValue;
            double yValue;

            Grid s;
            worker.TargetManager.CalculateTargetGrid(info.Location, out s);

            if (GetScreenPosition(s, scale, out xValue, out yValue))
            {
                mvm.X = xValue + xOffset - 15;
                mvm.Y = yValue + yOffset - 15;
                if (info.Status == TargetState.Enabled)
                {
                    // This is read by CheckForScaleRecalcNeeded on the next scale calculation.
                    activeTargetPoint = new Point(mvm.X, mvm.Y);
                }
            }
        }

        /// <summary>
        /// Gives the hull size in pixels at the current scale. A hull shorter than 75 px is
        /// enlarged to 75 with its proportions kept, and false is returned. Example: 30 by 8 at 1
        /// per pixel gives a ratio of 2.5, so 75 by 20 px. With no scale, both sizes are 1 and the
        /// result is false.
        /// </summary>
        private bool ShouldDrawVesselToScale(out double width, out double length)
        {
            width = 1;
            length = 1;

            if (scale == 0) { return false; }

            length = worker.TargetsConfig.VesselLength / scale;
            width = worker.TargetsConfig.VesselWidth / scale;
            double minLenPx = 75;
            if (length < minLenPx)
            {
                double r = minLenPx / length;
                length = minLenPx;
                width = r * width;
                return false;
            }

            return true;
        }

        private bool UpdateVessel(bool hide)
        {
            bool isToScale = true;
            double vesselWidth;
            double vesselLengthPx;
            isToScale = ShouldDrawVesselToScale(out vesselWidth, out vesselLengthPx);

            // The hull lies lengthwise along x, so half the length is the x centre and half the
            // width is the y centre.
            double halfVesselWidth = vesselLengthPx * 0.5;
            double halfVesselHeight = vesselWidth * 0.5;

            VesselLengthPx = vesselLengthPx;
            VesselWidthPx = vesselWidth;

            VesselCentreX = halfVesselWidth;
            VesselCentreY = halfVesselHeight;

            double xValue;
            double yValue;

            double heading;
            GetHeadingValue(out heading);

            // The vessel's grid point is Grid.Origin with the negated right and forward antenna
            // offsets applied at the current heading.
            Offset offset = new Offset(-worker.TargetsConfig.AntOffsetRight,
                                        -worker.TargetsConfig.AntOffsetForward,
                                        0);

            Grid newOffset = Grid.Origin.ApplyOffset(offset, new Heading(heading));
            if (GetScreenPosition(newOffset, scale, out xValue, out yValue))
            {
                // Vessel.X/Y is the symbol's top-left corner, so the half sizes are subtracted
                // here, and MotionArrowX/Y adds them back to get the centre.
                Vessel.X = xValue + xOffset - halfVesselWidth;
                Vessel.Y = yValue + yOffset - halfVesselHeight;

                vesselPoint = new Point(Vessel.X, Vessel.Y);
            }

            MotionArrowX = Vessel.X + VesselCentreX;
            MotionArrowY = Vessel.Y + VesselCentreY;

            // The antenna marker is placed in the hull's own pixels, forward along x and right
            // along y, then shifted 5 px up and left.
            double telX = worker.TargetsConfig.AntOffsetForward / scale;
            double telY = worker.TargetsConfig.AntOffsetRight / scale;

            AntX = telX + halfVesselWidth - 5;
            AntY = telY + halfVesselHeight - 5;

            if (hide)
            {
                Vessel.Visibility = Visibility.Hidden;
                if (!isToScale)
                {
                    AntVisibility = Visibility.Visible;
                }
            }
            else if (scale == 0)
            {
                return isToScale;
            }

            // Traced through: with hide, the antenna marker ends up Visible whether or not the
            // hull is to scale; without hide, it is Visible only when the hull is to scale.
            Visibility vis = Visibility.Visible;
            if (!isToScale) { vis = Visibility.Hidden; }

            if (!isToScale)
            {
                if (hide) { vis = Visibility.Visible; }
            }
            AntVisibility = vis;

            if (hide) { return isToScale; }

            Vessel.Label = "Vessel";
            Vessel.Visibility = Visibility.Visible;
            Vessel.Opacity = 1;
            return isToScale;
        }

        private void UpdateBubblePlot(bool hide)
        {
            // When hidden, the method runs an edit pass with no AddBubble calls.
            if (hide)
            {
                StartEditBubbles();
                EndEditBubbles();
                return;
            }

            if (scale == 0) { return; }

            StartEditBubbles();

            Grid vesselPosition;
            IArray<BubbleBase> bubbles = BubbleTrailCalc.GetBubbleTrail(worker, out vesselPosition);

            double vpx;
            double vpy;
            // If vesselPosition is null, vpx and vpy stay 0.
            GetScreenPosition(vesselPosition, scale, out vpx, out vpy);

            int count = bubbles.Count;
            for (int i = 0; i < count; i++)
            {
                // Works on a Clone of each entry, so the positions written below go to the copy,
                // not to the trail calculation's items.
                BubbleBase b = bubbles[i].Clone();

                double bubScale = worker.UserConfig.BubbleTrailScaleRadius;
                b.Visibility = Visibility.Visible;
                double l = b.X * bubScale / scale;
                double t = b.Y * bubScale / scale;

                // Trail offsets are multiplied by BubbleTrailScaleRadius, divided by scale, and
                // placed relative to the vessel's screen point. Y is negated so that positive Y
                // goes up the screen.
                b.X = l + vpx + xOffset;
                b.Y = -t + vpy + yOffset;

                AddBubble(b);
            }
            EndEditBubbles();
        }

        private bool GetScreenPosition(Grid pos, double scale, out double x, out double y)
        {
            x = 0;
            y = 0;
            if (pos == null) { return false; }

            double ptEast = pos.East;
            double ptSouth = pos.North;

            double xEast;
            double xSouth;
            // Centred mode measures from this frame's corner, and otherwise from the windowed
            // corner. The caller adds xOffset/yOffset.
            if (isCentred)
            {
                xEast = currentTopLeft.East;
                xSouth = currentTopLeft.North;
            }
            else
            {
                xEast = topLeft.East;
                xSouth = topLeft.North;
            }

            double eastDif = ptEast - xEast;
            double southDif = ptSouth - xSouth;
            if (scale == 0) { return false; }
            x = eastDif / scale;
            // North is up: a point 50 north of the corner at 0.5 per pixel gives y = −100, and
            // points further south get larger y.
            y = -southDif / scale;
            return true;
        }

        private static double TidyHeadingValue(double headingValue)
        {
            // Values within 0.05 of 360 snap to 0 so that F1 never prints "360.0". C# % keeps the
            // sign, so a negative remainder is lifted by 360.
            headingValue = headingValue % 360;
            // Example: −370 % 360 is −10, which is lifted to 350.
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

        /// <summary>
        /// Caches used by the detectors; each holds the values seen on an earlier pass.
        /// </summary>
        private Grid oldTopLeft = new Grid();
        private Geog oldPosition = new Geog();
        private bool isToScale = true;

        private bool isUpdating;

        private double oldCOG;
        private double oldSOG;
        private ArrivalState oldVTGState;

        private double oldTrailInterval;
        private int oldTrailLength;
        private double oldTrailRadius;

        private double oldVesLength;
        private double oldVesWidth;
        private double oldXOffset;
        private double oldYOffset;
        private double oldAntFwd;
        private double oldAntRight;

        private ArrayList<ITargetInfo> oldTargets = new ArrayList<ITargetInfo>();
        private double oldScale;

        private double oldHeading;
        private double lastHeadingUpdate;
        private double lastSOGCOGUpdateTimeMS;

        private IWorker worker;
        /// <summary>
        /// The active target's range from the last targets change, read by UpdateScale and
        /// GetEdgeOffsetValue.
        /// </summary>
        private double rangeValue;

        /// <summary>
        /// Ground units per screen pixel. It is 0 until the first layout, which hides symbols and
        /// stops screen placement.
        /// </summary>
        private double scale;
        private bool isCentred;
        private bool isOnEdge;

        /// <summary>
        /// These defaults are replaced from LorlerixConfig on every UpdateScale call.
        /// </summary>
        private double centreRangeThreshold = 5;
        private double outerRangeThreshold = 100;
        private bool useInnerAndOuterRangeThresholds = true;

        /// <summary>
        /// Filled by CalculateTotalExtent and then replaced by the windowed corner while a target
        /// is active.
        /// </summary>
        private Grid topLeft;
        private Grid currentTopLeft;
        private double currentEast;
        private double currentSouth;

        private double xOffset;
        private double yOffset;

        private MapScaleCalc scaleCalc;
        /// <summary>
        /// Screen points from earlier draws, read by CheckForScaleRecalcNeeded; both are (0, 0)
        /// before the first draw.
        /// </summary>
        private Point vesselPoint;
        private Point activeTargetPoint;
    }

    /// <summary>
    /// Keeps the extents reported within the last maxAgeMS and exposes their union through the four
    /// read-only properties.
    /// </summary>
    public class MapScaleCalc
    {
        /// <summary>
        /// The 1000 floor is applied only here; the MaxAgeMS setter stores any value.
        /// </summary>
        public MapScaleCalc(double maxAge)
        {
            maxAgeMS = maxAge;
            if (maxAgeMS < 1000)
            {
                maxAgeMS = 1000;
            }

            extentBuffer = new ArrayList<Extent>();
        }

        /// <summary>
        /// The new extent is stamped with Timer.AgeMS and is never older than the limit, so the
        /// union always has at least one entry after this call.
        /// </summary>
        public void UpdateExtent(Grid topLeft, double ew, double ns)
        {
            Extent extent;
            extent = new Extent(topLeft.North, topLeft.East, ew, ns, Timer.AgeMS);
            extentBuffer.Add(extent);

            RemoveOldExtents();
            UpdateOverallExtent();
        }

        public void Clear()
        {
            extentBuffer.Clear();
        }

        /// <summary>
        /// Takes the largest Top and smallest Left, and the largest Top + NS and Left + EW as the
        /// far edges. Example: (top 10, left 0, EW 50, NS 20) and (top 5, left −10, EW 30, NS 40)
        /// give left −10, right 50 and bottom 45, so EW 60 and NS 35.
        /// </summary>
        private void UpdateOverallExtent()
        {
            double t;
            double l;
            double b;
            double r;

            if (extentBuffer.Count < 1)
            {
                overallExtent = new Extent();
                return;
            }

            overallExtent = extentBuffer[0];


            t = overallExtent.Top;
            l = overallExtent.Left;
            b = t + overallExtent.NS;
            r = l + overallExtent.EW;

            double trueRight;
            double trueBot;
            
            foreach(Extent e in extentBuffer)
            {
                if (e.Top > t) { t = e.Top; }
                if (e.Left < l) { l = e.Left; }

                trueRight = e.Left + e.EW;
                trueBot = e.Top + e.NS;

                if (trueRight > r) { r = trueRight; }
                if (trueBot > b) { b = trueBot; }
            }

            overallExtent = new Extent(t, l, r - l, b - t, Timer.AgeMS);
        }

        /// <summary>
        /// Runs backwards so that RemoveAt does not shift entries that have not yet been checked.
        /// </summary>
        private void RemoveOldExtents()
        {
            int count = extentBuffer.Count;

            double tn = Timer.AgeMS;

            for (int i = count - 1; i > -1; i--)
            {
                double diffMS = tn - extentBuffer[i].AgeMS;
                if (diffMS > maxAgeMS)
                {
                    extentBuffer.List.RemoveAt(i);
                }
            }
        }

        public double Top { get { return overallExtent.Top; } }
        public double Left { get { return overallExtent.Left; } }
        public double EastWest { get { return overallExtent.EW; } }
        public double NorthSouth { get { return overallExtent.NS; } }
        public double MaxAgeMS
        {
            get { return maxAgeMS; }
            set { maxAgeMS = value; }
        }

        /// <summary>
        /// AgeMS is the Timer.AgeMS stamp taken when the extent was added; the window test in
        /// RemoveOldExtents compares against it.
        /// </summary>
        private struct Extent
        {
            public Extent(double top, double left, double ew, double ns, double ageMS)
            {
                this.top = top;
                this.left = left;
                this.ew = ew;
                this.ns = ns;
                this.ageMS = ageMS;
            }

            public double Top
            {
                get { return top; }
                set { top = value; }
            }

            public double Left
            {
                get { return left; }
                set { left = value; }
            }

            public double EW
            {
                get { return ew; }
                set { ew = value; }
            }

            public double NS
            {
                get { return ns; }
                set { ns = value; }
            }

            public double AgeMS
            {
                get { return ageMS; }
                set { ageMS = value; }
            }

            double top;
            double left;
            double ew;
            double ns;
            double ageMS;
        }

        /// <summary>
        /// All zero until the first UpdateExtent call.
        /// </summary>
        Extent overallExtent;
        ArrayList<Extent> extentBuffer;
        double maxAgeMS;
    }
}
