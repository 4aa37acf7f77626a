using System;
using System.Windows;
using Dravonix.Work;
using IXMETRA.Coord;
using IXMETRA;

namespace Dravonix.Model
{
    /// <summary>
    /// Fills the heading view from the worker's status and user config. Update is meant to be
    /// called again whenever that status changes.
    /// </summary>
    public class HeadingModel : HeadingBase
    {
        #region Variables
        IWorker worker;
        bool hasReceivedHeading;
        ActionCommand dismissErrorState;
        bool hasDismissedError;
        SVOrderRotator rotator;
        IXMETRA.ArrayList<LBandBeamInfo> lastBeams = null;
        private Geog lastPos = null;
        private double trailInterval;
        private int trailLength;
        private double trailRadius;

        #endregion

        #region Constructors
		/// <summary>
		/// Constructor which takes in IWorker and instantiates all the variables
		/// and ActionCommands using them.
		/// </summary>
		/// <param name="worker">
		/// A IWorker that we use to setup/access most other variables
		/// </param>
        public HeadingModel(IWorker worker)
        {
            this.worker = worker;
            // Drives the drawing order of overlapping satellite labels so each one comes to the
            // front in turn.
            rotator = new SVOrderRotator(Timer.UI);

            this.dismissErrorState = new ActionCommand(IXMETRA.Action.Create(OnDismissError));
            // Replaces the base class's empty command with one that clears the error banner.
            this.DismissErrorState = dismissErrorState;

            // Runs once at construction so the view has values before the first status refresh.
            Update();

            if (!worker.LorlerixConfig.DisableSVRotation)
            {
                // Rotates every 1000 ms unless the config disables rotation. When it is disabled
                // the rotator is never started.
                rotator.Start(1000);
            }
        }
        #endregion

        #region Actions
		/// <summary>
		/// Updates hasDismissedError and calls Update().
		/// </summary>
        void OnDismissError()
        {
            // Keeps the loss-of-heading banner hidden until a heading arrives again, which resets
            // this flag.
            this.hasDismissedError = true;
            Update();
        }
        #endregion
        
		/// <summary>
		/// Updates the Heading portion of the display.
		/// </summary>
        public void Update()
        {
            // Present shows the heading. Missing clears the received flag. Past, after a heading
            // had been received, shows the error banner.
            ArrivalState arrival = worker.Status.HeadingArrival;
            if (arrival == ArrivalState.OK)
            {
                double value = 0;
                bool setValue = true;
                HeadingType model = worker.UserConfig.HeadingInputType;
                if (model == HeadingType.HDT)
                {
                    Heading hdtHeading = worker.Status.HeadingHDT;
                    value = hdtHeading.Value;
                }
                else if (model == HeadingType.THS)
                {
                    value = worker.Status.HeadingTHS.Value;
                }
                else
                {
                    // Any other input type leaves value at 0. The offset is still added and
                    // HeadingValue updated, but the text shows "-.-".
                    setValue = false;
                }

                // The correction is added before wrapping, for example 355 + 10 = 365, which
                // becomes 5.
                value += worker.UserConfig.HeadingCorrection;
                value = GetHeadingValue(value);

                // Previous is shifted only while heading is present, so the pair spans the last
                // two received readings.
                HeadingValuePrevious = HeadingValue;
                HeadingValue = value;

                if (setValue)
                {
                    this.Heading = string.Format("{0:F1}°", value);
                    this.VesselVisibility = Visibility.Visible;

                    // A new heading re-arms the banner for the next loss.
                    this.hasDismissedError = false;

                    this.hasReceivedHeading = true;
                }
                else
                {
                    this.Heading = "-.-";
                    this.VesselVisibility = Visibility.Hidden;
                }

            }
            else
            {
                this.Heading = "-.-";
                this.VesselVisibility = Visibility.Hidden;
            }

            //The heading hasn't been updated in too long a time, so it
            //no longer counts as received.
            if (arrival == ArrivalState.NotReceived)
            {
                // Missing means data has aged beyond Past, so the banner stays off until a heading
                // arrives again.
                hasReceivedHeading = false;
            }
            //This state displays the error dialog at the start.
            //We need to make sure we've received the heading before
            //we have any past loss of heading, as this will make it
            //display a loss of heading error at initial load.
            if (hasReceivedHeading && arrival == ArrivalState.TimedOut && !hasDismissedError)
            {
                this.ErrorStateVisibility = Visibility.Visible;
                this.ErrorStateText = "Loss of Heading Data";
            }
            else
            {
                this.ErrorStateVisibility = Visibility.Hidden;
            }


            ArrivalState arrivalCOG = worker.Status.VTG;
            if (arrivalCOG == ArrivalState.OK)
            {
                double sog = worker.Status.SOG;
                // cog is wrapped for the text only. COGValue below keeps the unwrapped value.
                double cog = GetHeadingValue( worker.Status.COG);
                const double size = .8;

                this.COGValue = worker.Status.COG;

                double speedMax = worker.UserConfig.VesselMaxSpeed;
                // Speed is clamped into the range, and anything under the minimum or NaN counts as
                // stopped, for example min 0.5 with sog 0.3 gives 0.
                double speed = sog;
                if (speed > speedMax)
                {
                    speed = speedMax;
                }
                else if( double.IsNaN(speed) || speed < worker.UserConfig.VesselMinSpeed)
                {
                    speed = 0;
                }

                // A maximum of 0 or less cannot scale the arrow, so speed and course show as
                // unknown.
                if (speedMax > 0)
                {
                    // The arrow is at most 0.8 of full size, for example sog 5 and max 10 give
                    // 0.4.
                    double speedRatio = size * (speed / speedMax);
                    if (double.IsNaN(speedRatio) || speedRatio < 0)
                    {
                        this.ArrowVisibility = Visibility.Hidden;
                        this.SOG = "-.-";
                        this.COG = "-.-";
                        this.ArrowLength = 0;
                    }
                    else if (speedRatio == 0)
                    {
                        this.ArrowVisibility = Visibility.Hidden;
                        this.SOG = string.Format("{0:F1}", sog);
                        this.COG = string.Format("{0:F1}°", cog);
                        this.ArrowLength = speedRatio;
                    }
                    else
                    {
                        this.ArrowVisibility = Visibility.Visible;
                        this.SOG = string.Format("{0:F1}", sog);
                        this.COG = string.Format("{0:F1}°", cog);
                        this.ArrowLength = speedRatio;
                    }
                }
                else
                {
                    this.ArrowVisibility = Visibility.Hidden;
                    this.SOG = "-.-";
                    this.COG = "-.-";
                    this.ArrowLength = 0;
                }
            }
            else
            {
                this.SOG = "-.-";
                this.COG = "-.-";
                this.COGValue = 0;
                this.ArrowVisibility = Visibility.Hidden;
                this.ArrowLength = 0;
            }

            // Built with height 0, so a change in height alone does not count as a move.
            bool hasChanged = this.PositionHasChanged(new Geog(new Latitude(worker.Status.Latitude.AsAngle), new Longitude(worker.Status.Longitude.AsAngle), 0));

            Latitude lat = new Latitude(worker.Status.Latitude.AsAngle);
            Longitude lon = new Longitude(worker.Status.Longitude.AsAngle);
            Geog location = new Geog(lat, lon, worker.Status.EllipsoidalHeight);

            // Lists the beams visible from here above 10 degrees. The list is rebuilt only if the
            // position or the beams themselves changed.
            IArray<LBandBeamInfo> beams = worker.LBandBeams.GetVisibleBeams(location, new Degree(10.0));
            if (hasChanged || LBandBeamsHasChanged(beams))
            {
                this.StartEditSVs();
                //We've got all the LBandBeams that correspond to this spot.
                //We need to convert these into SVBases.
                IArray<LBandSVBase> lbandSVs = GetLBandSVs(beams);
                for (int i = 0; i < lbandSVs.Count; ++i)
                {
                    LBandSVBase sv = lbandSVs[i];
                    // Orders are 1-based, so i is offset by one.
                    sv.ZOrder = rotator.GetOrder(i + 1, false);
                    this.AddSV(sv);
                }
                this.EndEditSVs();
            }

            // The trail is rebuilt on a move or when interval, length or radius changes.
            if (hasChanged || BubbleConfigHasChanged())
            {
                this.StartEditBubbles();
                Grid loc;
                IXMETRA.IArray<BubbleBase> bubbleTrail = BubbleTrailCalc.GetBubbleTrail(this.worker, out loc );

                for (int i = 0; i < bubbleTrail.Count; i++)
                {
                    //We need to clone this bubble, as the model still has a reference to it,
                    //and it updates all the time.  Which means we get differing values in the
                    //VM and the model.
                    this.AddBubble(bubbleTrail[i].Clone());
                }
                this.EndEditBubbles();
            }

            double bubbleTrailRadius = worker.UserConfig.BubbleTrailScaleRadius;
            // Radii above 99.9 show with no decimals, for example "150m". Smaller ones show one
            // decimal, for example "50.0m".
            if (bubbleTrailRadius > 99.9)
            {
                this.BubbleViewRadius = string.Format("{0:F0}m", bubbleTrailRadius);
            }
            else
            {
                this.BubbleViewRadius = string.Format("{0:F1}m", bubbleTrailRadius);
            }

            int vesselIndex = worker.TargetsConfig.SelectedVesselShape;
            this.SelectedVesselIndex = vesselIndex;
        }

        /// <summary>
        /// returns whether the beam info differs from the last stored beam info
        /// </summary>
        /// <param name="beams">a list of LBandBeamInfo to compare</param>
        /// <returns>whether the lists differ</returns>
        bool LBandBeamsHasChanged(IXMETRA.IArray<LBandBeamInfo> beams)
        {
            if (beams == null && lastBeams == null) //if neither exist,
                return false; //nothing has changed

            if( beams == null) // the beams have gone away
            {
                lastBeams = null; // so all further detections are the same
                return true; // but this one is a change
            }

            if (lastBeams == null)
            {
                lastBeams = new ArrayList<LBandBeamInfo>();
                foreach (LBandBeamInfo info in beams)
                    lastBeams.Add(new LBandBeamInfo(info.Definition, info.Elevation, info.Azimuth));
                return true;
            }
            else
            {
                bool anyUpdated = false;
                if (lastBeams.Count != beams.Count)
                {
                    anyUpdated = true;
                }
                else
                {
                    // Compared by position in the list, so the same beams in another order count
                    // as a change.
                    for (int i = 0; i < beams.Count; ++i)
                        if (!beams[i].IsTheSameAs(lastBeams[i]))
                            anyUpdated = true;
                }

                // There's a change, so update the stored internals
                if (anyUpdated == true)
                {
                    lastBeams.Clear();

                    foreach (LBandBeamInfo info in beams)
                        lastBeams.Add(new LBandBeamInfo(info.Definition, info.Elevation, info.Azimuth));
                }
                return anyUpdated;
            }
        }

        /// <summary>
        /// Records the current settings every call, so a change is reported only once.
        /// </summary>
        bool BubbleConfigHasChanged()
        {
            double interval = worker.UserConfig.BubbleTrailInterval;
            int length = worker.UserConfig.BubbleTrailLength;
            double radius = worker.UserConfig.BubbleTrailScaleRadius;
            bool hasChanged = false;

            if (interval != trailInterval)
                hasChanged = true;
            if ( length != trailLength )
                hasChanged = true;
            if ( radius != trailRadius )
                hasChanged = true;

            trailInterval = interval;
            trailLength = length;
            trailRadius = radius;

            return hasChanged;
        }

        /// <summary>
        /// returns whether the position differs from the last stored position
        /// </summary>
        /// <param name="pos">the present Geog position</param>
        /// <returns>whether the current position differs from the last one</returns>
        bool PositionHasChanged(Geog pos)
        {
            if (pos == null && lastPos == null) //if neither exist,
                return false; //nothing has changed

            if (pos == null) // the position has gone away
            {
                this.lastPos = null; // so all further detections are the same
                return true; // but this one is a change
            }

            if (lastPos == null)
            {
                this.lastPos = new Geog();
                this.lastPos.Copy(pos);
                return true;
            }
            else
            {
                if( !this.lastPos.IsTheSameAs(pos) )
                {
                    lastPos.Copy(pos);
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Takes in a list of LBandBeamInfos, converts them into LBandSVBases and returns them.
		/// </summary>
		/// <param name="beamInfos">
		/// The LBandBeamInfos that we want to convert
		/// </param>
		/// <returns>
		/// An array of LBandSVBases containing the SVs that would be within the field
		/// of view of the stuff defined in beamInfos.
		/// </returns>
        private IArray<LBandSVBase> GetLBandSVs(IArray<LBandBeamInfo> beamInfos)
        {
            ILBandBeams lbandBeams = worker.LBandBeams;

            ArrayList<LBandSVBase> lbandSVs = new ArrayList<LBandSVBase>();
            LBandSVBase lbandSV = null;
            double r = 0;

            foreach (LBandBeamInfo info in beamInfos)
            {
                lbandSV = new LBandSVBase();
                lbandSV.Label = info.Definition.Name;
                lbandSV.Visibility = Visibility.Visible;

                // A unit radius puts every beam label on the rim of the plot. Only azimuth sets
                // where it appears.
                r = 1;
                // Sin on X and Cos on Y make 0 degrees point up and 90 degrees point right, as on
                // a compass.
                lbandSV.X = info.Azimuth.Sin * r;
                lbandSV.Y = info.Azimuth.Cos * r;

                lbandSVs.Add(lbandSV);
            }

            return lbandSVs;
        }

		/// <summary>
		/// Takes in a double representing heading in degrees, and will cycle it on
		/// [0..360].  Values that would display as 360.0 are returned as 0.
		/// </summary>
		/// <param name="headingValue">
		/// double representing a heading
		/// </param>
		/// <returns>
		/// double in [0..360]
		/// </returns>
        private double GetHeadingValue(double headingValue)
        {
            // C# % keeps the sign, so a negative remainder is lifted by 360. 359.95 and above
            // would print as "360.0" with F1, so those return 0.
            headingValue %= 360;
            if (headingValue < 0)
                headingValue += 360;
            if (headingValue >= 359.95)
                return 0;
            else
                return headingValue;
        }
    }
}
