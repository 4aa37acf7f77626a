using System;

using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using static IXMETRA.Timer;

using Lorlerix.API.Logging;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.API
{
	/// <summary>
	/// A class that implements IPositionInputData: the current position input and its quality
	/// </summary>
	public class PositionInputData : IPositionInputData
	{
		/// <summary>
		/// The set of positions received
		/// </summary>
		/// <remarks>
		/// To minimise memory allocation and de-allocation, this class
		/// keeps a single, fixed array of IPositionsets; and selects which
		/// particular IPositionset slot is, at any time, the "current" PositionSet
		/// </remarks>
		PositionSet[] positionSets;

		/// <summary>
		/// The index of the active positionSet
		/// </summary>
		int activePositionSetIndex;

		/// <summary>
		/// The current heading information
		/// </summary>
		HeadingInfo currentHeading;

		/// <summary>
		/// Original NMEA data from the GNSS device
		/// </summary>
		NMEAData nmeaData;

		/// <summary>
		/// The set of positions received 
		/// </summary>
		PositionSet positions;

		/// <summary>
		/// The current, primary position report (singular)
		/// </summary>
		IPosition primary;

		/// <summary>
		/// The current overall quality of the position
		/// </summary>
		ErrorLevelSet solutionState;
		/// <summary>
		/// One ErrorLevel per quality check; each is shared by one or more of the aggregate sets
		/// built in the constructor, so a single SetWarning or SetError shows up in every set that
		/// holds it.
		/// </summary>
		ErrorLevel posnState;
		ErrorLevel pdopState;
		ErrorLevel hdopState;
		ErrorLevel svState;
		ErrorLevel snrState;
		ErrorLevel rtcmAgeState;
		ErrorLevel qualityState;
		ErrorLevel targetAlarmState;
		ErrorLevel semiMajorState;
		bool ignoreTargetAlarmState;
		/// <summary>
		/// overallState holds position, DOP, quality, SV, SNR and target levels; arriveState adds
		/// the correction age on top of it. semiMajorState is in neither set, so it is reported
		/// only through SemiMajorErrorLevel.
		/// </summary>
		ErrorLevelSet overallState;
		ErrorLevelSet arriveState;

		/// <summary>
		/// Thresholds used to evaluate positions
		/// </summary>
		Thresholds pdopThresholds;
		/// <summary>
		/// Each Thresholds is built as (warning, error, max) from the settings; the DOP, latency
		/// and semi-major checks fail when the value rises above a limit, while the SV and SNR
		/// checks fail when it drops below one.
		/// </summary>
		Thresholds hdopThresholds;
		Thresholds nGPSSVThresholds;
		Thresholds nGPSGloSVThresholds;
		Thresholds snrThresholds;
		Thresholds dgpsAgeThresholds;
		Thresholds dgpsPPPAgeThresholds;
		Thresholds targetAlarmThresholds;
		Thresholds semiMajorThresholds;
		ITargetSettings targetSettings;
		FlatEarth flatEarth;

		/// <summary>
		/// Timer handler fired when no position has been received
		/// </summary>
		EventHandler noPosn;

		/// <summary>
		/// The value of age that makes data 'caution' state
		/// </summary>
		public static readonly double WarningAge = 6.0;

		/// <summary>
		/// The value of age that makes data fail state
		/// </summary>
		public static readonly double ErrorAge = 10.0;

		/// <summary>
		/// Convenience constructor that logs to the shared event log with an empty source name.
		/// </summary>
		public PositionInputData(IPositionSettings settings, ITargetSettings targetSettings) : this(settings, targetSettings, EventLogger.TheEventLog, "")
		{
		}

		string eventSource = "System" ;

		/// <summary>
		/// Builds the ring of position sets, the error levels and their aggregates, and the
		/// thresholds, then arms the no-position timer. Reporting is only hooked up for the levels
		/// given InitReporting below.
		/// </summary>
		public PositionInputData(IPositionSettings settings, ITargetSettings _targetSettings, IEventLog logger, string source)
		{
			eventSource = source;

			// create an array of PositionSets, each containing a fixed set of feature classes
			positionSets = new PositionSet[5];
			// Each update moves to the next of the five slots, so the set last handed out through
			// Positions stays intact until four more updates have arrived.
			activePositionSetIndex = 0;
			currentHeading = new HeadingInfo();

			for(int i = 0; i < positionSets.Length; i++)
			{
				PositionSet p = new PositionSet();

				// Add information feature classes
				p.AddFeature(new DOPFeature());
				p.AddFeature(new DiffInfoFeature());
				p.AddFeature(new HeadingInfoFeature());
				p.AddFeature(new UKOOAFeature());

				// Every slot must get the same features, because the lookups by feature in the
				// update steps expect them to be present.
				if(settings.IsNMEA)
					p.AddFeature(new NMEADataFeature());

				positionSets[i] = p;
			}

			positions = positionSets[activePositionSetIndex];

			nmeaData = null;

			// create warning/error logging classes
			posnState = new ErrorLevel();
			pdopState = new ErrorLevel();
			hdopState = new ErrorLevel();
			qualityState = new ErrorLevel();
			svState = new ErrorLevel();
			snrState = new ErrorLevel();
			rtcmAgeState = new ErrorLevel();
			semiMajorState = new ErrorLevel();
			targetAlarmState = new ErrorLevel();

			overallState = new ErrorLevelSet();
			overallState.Add(posnState);
			overallState.Add(pdopState);
			overallState.Add(hdopState);
			overallState.Add(qualityState);
			overallState.Add(svState);
			overallState.Add(snrState);
			// targetAlarmState is added even when there are no target settings; in that case it is
			// never set by UpdateTarget and only Reset touches it.
			overallState.Add(targetAlarmState);	
			
			arriveState = new ErrorLevelSet();
			arriveState.Add(overallState);
			arriveState.Add(rtcmAgeState);

			// solutionState covers only the signal-side checks: position, DOP, SV count and SNR.
			// It leaves out quality, latency, semi-major and target.
			solutionState = new ErrorLevelSet();
			solutionState.Add(posnState);
			solutionState.Add(hdopState);
			solutionState.Add(pdopState);
			solutionState.Add(svState);
			solutionState.Add(snrState);
			

			pdopThresholds = new Thresholds( settings.PDOPWarningLimit, settings.PDOPErrorLimit, settings.PDOPMaxLimit);
			hdopThresholds = new Thresholds( settings.HDOPWarningLimit, settings.HDOPErrorLimit, settings.HDOPMaxLimit);
			nGPSSVThresholds = new Thresholds( settings.NmrGPSSVWarningLimit, settings.NmrGPSSVErrorLimit, settings.NmrGPSSVMaxLimit);
			nGPSGloSVThresholds = new Thresholds( settings.NmrGPSGloSVWarningLimit, settings.NmrGPSGloSVErrorLimit, settings.NmrGPSGloSVMaxLimit);
			snrThresholds = new Thresholds( settings.SNRWarningLimit, settings.SNRErrorLimit, settings.SNRMaxLimit );
			dgpsAgeThresholds = new Thresholds( settings.RTCMAgeWarningLimit, settings.RTCMAgeErrorLimit, settings.RTCMAgeMaxLimit );
			dgpsPPPAgeThresholds = new Thresholds( settings.RTCMPPPAgeWarningLimit, settings.RTCMPPPAgeErrorLimit, settings.RTCMPPPAgeMaxLimit );
			semiMajorThresholds = new Thresholds( settings.SemiMajorWarningLimit, settings.SemiMajorErrorLimit, settings.SemiMajorMaxLimit );

			flatEarth = new FlatEarth();

			targetSettings = _targetSettings;
			if (targetSettings!=null)
			{
				// Warning and error both use the alarm distance, so the target alarm has no
				// separate warning band.
				targetAlarmThresholds = new Thresholds(targetSettings.TargetAlarmDistance, targetSettings.TargetAlarmDistance, targetSettings.TargetAlarmDistanceMax);
				ignoreTargetAlarmState = false;
			}
			else
			{
				// With no target settings the alarm is disabled for the life of this object;
				// UpdateTarget is never called and no target reporting is set up.
				targetAlarmThresholds = new Thresholds(0, 0, 0);
				ignoreTargetAlarmState = true;
			}

			// connect error logging to logger
			posnState.InitReporting ( "Position Input", logger, source );
			pdopState.InitReporting ( "PDOP", logger, source );
			hdopState.InitReporting ( "HDOP", logger, source );
			qualityState.InitReporting ( "Quality", logger, source );
			svState.InitReporting ( "Number of SVs", logger, source );
			rtcmAgeState.InitReporting ( "Position Latency", logger, source );
			semiMajorState.InitReporting ( "Semi-Major", logger, source );


			// When SNR alarms are off, snrState is still evaluated and still feeds overallState
			// and solutionState; only its logging is skipped.
			if (settings.SNRAlarmsEnabled)
				snrState.InitReporting ( "SNR", logger, source );

			if (!ignoreTargetAlarmState)
				targetAlarmState.InitReporting( "Target", logger, source );


			noPosn = new EventHandler ( NoPosition );
			// The first check comes 10 seconds after construction; after that UpdatePosition
			// re-arms it at 2 seconds on every report.
			UI.SetToFireAfter ( noPosn, TimeSpan.FromSeconds( 10.0 ) );
		}
		/// <summary>
		/// Clears every individual level and the shared event log. The aggregate sets are built
		/// from these levels, so they are not reset separately.
		/// </summary>
		public virtual void Reset()
		{
			posnState.Reset();
			pdopState.Reset();
			hdopState.Reset();
			qualityState.Reset();
			svState.Reset();
			snrState.Reset();
			rtcmAgeState.Reset();
			semiMajorState.Reset();
			targetAlarmState.Reset();

			EventLogger.TheEventLog.Reset();
		}

		public virtual void Cycle()
		{
		}

		/// <summary>
		/// The set of positions currently available
		/// </summary>
		public virtual IPositionSet Positions
		{
			get { return positions; }
		}
		/// <summary>
		/// The current primary position
		/// </summary>
		public virtual IPosition Position
		{
			get { return primary; }
		}
		public virtual IHeadingInfo Heading
		{
			get { return currentHeading; }
		}

		/// <summary>
		/// The overall solution error level
		/// </summary>
		public virtual IErrorLevel SolutionErrorLevel
		{
			get { return solutionState; }
		}

		/// <summary>
		/// The overall position error level
		/// </summary>
		public virtual IErrorLevel PositionQualityErrorLevel
		{
			get { return overallState; }
		}
		/// <summary>
		/// The error level of the position input
		/// </summary>
		public virtual IErrorLevel PositionErrorLevel
		{
			get { return posnState; }
		}
		/// <summary>
		/// The error level of the PDOP
		/// </summary>
		public virtual IErrorLevel PDOPErrorLevel
		{
			get { return pdopState; }
		}
		/// <summary>
		/// The error level of the HDOP
		/// </summary>
		public virtual IErrorLevel HDOPErrorLevel
		{
			get { return hdopState; }
		}
		/// <summary>
		/// The error level of the SVs
		/// </summary>
		public virtual IErrorLevel SVErrorLevel
		{
			get { return svState; }
		}
		/// <summary>
		/// The error level of the RTCM age
		/// </summary>
		public virtual IErrorLevel RTCMAgeErrorLevel
		{
			get { return rtcmAgeState; }
		}
		/// <summary>
		/// The error level of the position quality
		/// </summary>
		public virtual IErrorLevel QualityErrorLevel
		{
			get { return qualityState; }
		}
		/// <summary>
		/// The error level of the SNR
		/// </summary>
		public virtual IErrorLevel SNRErrorLevel
		{
			get { return snrState; }
		}
		/// <summary>
		/// The error level of the overall solution quality
		/// </summary>
		public virtual IErrorLevel ArriveErrorLevel
		{
			get { return arriveState; }
		}
		/// <summary>
		/// The error level of the semimajor error
		/// </summary>
		public virtual IErrorLevel SemiMajorErrorLevel
		{
			get { return semiMajorState; }
		}
		/// <summary>
		/// The error level of the target alarm
		/// </summary>
		public virtual IErrorLevel TargetErrorLevel
		{
			get { return targetAlarmState; }
		}

		/// <summary>
		/// Threshold limits for position evaluation
		/// </summary>
		public virtual Thresholds PDOPThreshold
		{
			get { return pdopThresholds; }
		}
		/// <summary>
		/// Threshold limits for position evaluation
		/// </summary>
		public virtual Thresholds HDOPThreshold
		{
			get { return hdopThresholds; }
		}
		/// <summary>
		/// Threshold limits for position evaluation
		/// </summary>
		public virtual Thresholds SNRThreshold
		{
			get { return snrThresholds; }
		}
		/// <summary>
		/// Threshold limits for position evaluation
		/// </summary>
		public virtual Thresholds NmrGPSSVThreshold
		{
			get { return nGPSSVThresholds; }
		}
		/// <summary>
		/// Threshold limits for position evaluation
		/// </summary>
		public virtual Thresholds NmrGPSGloSVThreshold
		{
			get { return nGPSGloSVThresholds; }
		}
		/// <summary>
		/// Threshold limits for position evaluation
		/// </summary>
		public virtual Thresholds NmrSVThreshold
		{
			// Chooses the combined-constellation limits for GLONASS or mixed fixes, and for
			// unknown constellations on a GNSS service; in every other case, including when there
			// is no fix, it uses the GPS-only limits.
			get
			{
				if(primary == null)
					return NmrGPSSVThreshold;

				if(primary.FixInfo == null)
					return NmrGPSSVThreshold;

				switch(primary.FixInfo.Constellation)
				{
					case PositionConstellation.GPSOnly : { return NmrGPSSVThreshold; }
					case PositionConstellation.GlonassOnly : { return NmrGPSGloSVThreshold; }
					case PositionConstellation.GPSGlonass : { return NmrGPSGloSVThreshold; }
					default:
					{
						if(primary.FixInfo.Service == PositionService.GNSS)
							return NmrGPSGloSVThreshold;
						else
							return NmrGPSSVThreshold;
					}
				}
			}
		}

		/// <summary>
		/// Threshold limits for position evaluation
		/// </summary>
		public virtual Thresholds RTCMAgeThreshold
		{
			get { return dgpsAgeThresholds; }
		}
		/// <summary>
		/// Threshold limits for position evaluation
		/// </summary>
		public virtual Thresholds SemiMajorThreshold
		{
			get { return semiMajorThresholds; }
		}
		/// <summary>
		/// Threshold limits for position evaluation
		/// </summary>
		public virtual Thresholds RTCMPPPAgeThreshold
		{
			get { return dgpsPPPAgeThresholds; }
		}


		/// <summary>
		/// A position update has been received.
		/// </summary>
		/// <param name="position">The set of position reports</param>
		public virtual void PositionUpdate(IPositionSet position)
		{
			// Advances the ring index, wrapping 4 back to 0, and overwrites that slot with the
			// incoming reports ordered by rank.
			if (++activePositionSetIndex >= positionSets.Length)
				activePositionSetIndex = 0;

			positions = positionSets[activePositionSetIndex];
			positions.RankSort(position);

			// The old primary's rank is taken before UpdatePrimary replaces primary, so a switch
			// in service can be logged. It stays -1 when there was no known previous service,
			// which suppresses logging on the first fix.
			int oldPrimaryRank = -1;
			if(primary != null)
			{
				IFixInfo fixInfo = primary.FixInfo;
				if(fixInfo != null)
				{
					IServiceDesc oldService = ServiceDirectory.GetDesc(fixInfo.Service, fixInfo.Constellation);
					if(oldService != null)
						oldPrimaryRank = oldService.Rank;
				}
			}

			UpdatePrimary();

			// A change is logged only when the rank differs; two reports from services of the same
			// rank count as no change.
			if(oldPrimaryRank != -1)
			{
				if(primary == null)
				{
					EventLogger.TheEventLog.Add(new EventReport("Output Solution", EventType.Warning, eventSource, "No Longer Available"));
				}
				else
				{
					string serviceName = GetCurrectServiceName();
					serviceName = " to " + serviceName;

					IFixInfo fixInfo = primary.FixInfo;
					if(fixInfo != null)
					{
						IServiceDesc newPrimaryService = ServiceDirectory.GetDesc(fixInfo.Service, fixInfo.Constellation);
						if(newPrimaryService != null)
						{
							if(oldPrimaryRank != newPrimaryService.Rank)
							{
								EventLogger.TheEventLog.Add(new EventReport("Output Solution", EventType.Warning, eventSource, String.Format("Changed{0}", serviceName)));
							}
						}
					}
				}

			}
			UpdatePosition();
		}

		public virtual void HeadingUpdate(IXMETRA.Heading _heading)
		{
			currentHeading.SetHeading(_heading);

			if(Position == null)
				return;

			// Gives the current primary position the newest heading straight away, without waiting
			// for its next position update.
			HeadingInfo hdg = Lorlerix.API.Position.FindValue<HeadingInfoFeature, HeadingInfo>(110, this.Position);
			if(hdg != null)
			{
				hdg.Copy(currentHeading);
			}
		}

		#region private functions

		/// <summary>
		/// Responds the an expiration timer, indictating that no
		/// position has been received; and its ok to handle that.
		/// </summary>
		/// <param name="sender">Who sent this response</param>
		/// <param name="args">Any arguments</param>
		public void NoPosition(object sender, EventArgs args)
		{
			// This is a stepped timeout. From Good, the first firing (2 s after the last report)
			// sets a warning and waits 3 more seconds. The next firing (5 s in total) sets an
			// error, clears the positions and stops the timer until a new position arrives.
			switch (posnState.Mode)
			{
				case ErrorLevelMode.Good :
				{
					posnState.SetWarning ( "NOT Received >=2.0 Seconds" );
					UI.SetToFireAfter ( noPosn, TimeSpan.FromSeconds( 3.0 ) );
					break;
				}
				case ErrorLevelMode.Warning :
				{
					posnState.SetError ( "NOT Received >=5.0 Seconds" );
					ClearPositions ();
					UI.Remove ( noPosn );
					break;
				}
				case ErrorLevelMode.Error :
				{
					posnState.SetError ( "NOT Received >=5.0 Seconds" );
					ClearPositions ();
					UI.Remove ( noPosn );
					break;
				}
			}
		}
		/// <summary>
		/// Clears all the position data and resets to defaults
		/// </summary>
		private void ClearPositions()
		{
			// Only the active slot is reset; UpdatePrimary then sees no positions and sets primary
			// to null, assuming SetToDefault empties the set.
			positions.SetToDefault();
			UpdatePrimary();
		}
		/// <summary>
		/// Updates the retrieval of the 'primary' position
		/// </summary>
		public void UpdatePrimary()
		{
			// With an empty set primary is set to null, which tells every update step that there
			// is no position.
			if (positions.NmrPosition == 0)
			{
				// no current positions; silly call
				primary = null;
				return;
			}

			// The first report flagged as current wins; when none carries the flag, the first
			// report in ranked order is used.
			foreach (IPosition pos in positions)
			{
				IFixInfo info = pos.FixInfo;

				if (info != null && info.HasIsCurrent)
				{
					if (info.IsCurrent)
					{
						primary = pos;
						return;
					}
				}
			}

			primary = positions[0];
		}
		/// <summary>
		/// Performs an update based on the contents of the positions
		/// </summary>
		private void UpdatePosition()
		{
			if (Position==null)
				return;

			// Cleared first so that a report with no NMEA feature does not keep data from an
			// earlier one.
			nmeaData = null;
			NMEADataFeature nmea = Lorlerix.API.Position.Find<NMEADataFeature>(109, this.Position);
			if(nmea != null)
			{
				nmeaData = (NMEAData)nmea.Value;
			}


			// UpdateQuality is not called here, so qualityState changes only when UpdateQuality is
			// called directly.
			UpdateDOP();
			UpdateNmrSV();
			UpdateConstellation();
			UpdateLatency();
			UpdateSemiMajor();

			HeadingInfo head = Lorlerix.API.Position.FindValue<HeadingInfoFeature, HeadingInfo>(110, this.Position);
			if(head != null)
			{
				head.Copy(currentHeading);
			}

			if(ignoreTargetAlarmState == false)
				UpdateTarget();
			
			// set the staleness timeout for position
			if (primary!=null)
			{
				UI.SetToFireAfter ( noPosn, TimeSpan.FromSeconds(2.0) );
				posnState.SetGood ( "Cleared" ) ;
			}
		}
		
		void UpdateTarget()
		{
			if (targetSettings==null)
				return;
			
			if (ignoreTargetAlarmState)
				return;
			
			if (Position==null)
				return;

			HeadingInfo head = Lorlerix.API.Position.FindValue<HeadingInfoFeature, HeadingInfo>(110, this.Position);
			if(head == null)
				return;

			if (!targetSettings.TargetEnabled || targetSettings.TargetAlarmMode == TargetAlarmMode.Off)
			{
				targetAlarmState.SetGood("Alarm Off");
				return;
			}
			
			// The target is projected onto a local flat plane with its origin at the current
			// position, so the grid coordinates give the offset from the vessel to the target in
			// metres.
			Geog geogOrigin= new Geog(new Latitude(SAngle.FromDegrees(targetSettings.TargetLatitude)), new Longitude(SAngle.FromDegrees(targetSettings.TargetLongitude)), 0);

			
			Grid target = new Grid();
			flatEarth.SetOrigin(Position.Geog);
			flatEarth.GeogToGrid(geogOrigin, target);	
				
			// potentially on different boats
			double xOff = -targetSettings.CentreOffsetX + targetSettings.AntennaOffsetX;
			double yOff = -targetSettings.CentreOffsetY + targetSettings.AntennaOffsetY;

			Offset antennaOffset = new Offset(xOff, yOff, 0);
			if(head != null && head.IsValid)
				target = target.ApplyOffset(antennaOffset, head.Value);
			else
				target = target.ApplyOffset(antennaOffset, IXMETRA.Heading.North);

			double easting = target.East;
			double northing = target.North;
			// Separation is the horizontal distance only; heights are ignored because the target
			// is placed at height 0.
			double sep = Number.Pythag(easting, northing);

			double alarm = targetSettings.TargetAlarmDistance;
			switch (targetSettings.TargetAlarmMode)
			{
					case TargetAlarmMode.Off:
						break;
					case TargetAlarmMode.Proximity:
						if (sep < alarm)
							targetAlarmState.SetWarning("Proximity alarm");
						else
							targetAlarmState.SetGood("Proximity alarm");
						break;
					case TargetAlarmMode.StationKeeping:
						if (sep > alarm)
							targetAlarmState.SetWarning("Station Keeping alarm");
						else
							targetAlarmState.SetGood("Station Keeping alarm");
						break;			 
			}
		}

		/// <summary>
		/// Updates the error level classes for the constellation data
		/// of the current position report
		/// </summary>
		public void UpdateConstellation()
		{
			//HINT: NOTE TO FUTURE DEVELOPERS:  Please could you keep all the quality-checking
			//      functions (ie aren't Fail functions) here as they're all very similar and
			//      when we swap to different thresholds then we'll only need to change here.
			//      (I started to make the code shorter, but it was making it harder to see
			//      which threshold we were testing.  I kept the CheckDOP and FailDOP functions
			//      as strictly necessary.)

			IConstellation constellation = this.Position.Constellation;

			if(constellation != null)
			{
				// 999 acts as a "not seen" marker. If no satellite reports SNR, the value 999 is
				// passed on and the SNR check clears.
				double minnSNR = 999.0;
				int minSV = -1;
				{
					int num = constellation.GPS.NmrSV;
					for(int i=0;i<num;i+=1)
					{
						IGPSSVInfo svinfo = constellation.GPS.GetSV(i);
						if(svinfo.HasSNR)
						{
							if(svinfo.SNR < minnSNR)
							{
								minnSNR = svinfo.SNR;
								minSV = svinfo.PRN.Value;
							}
						}
					}
				}

				double minnSNRglo = 999.0;
				int minSVglo = -1;
				{
					// GLONASS satellites are skipped for GPS-only fixes. This line reads
					// Position.FixInfo without a null check.
					if(Position.FixInfo.Constellation != PositionConstellation.GPSOnly)
					{
						int num = constellation.Glonass.NmrSV;
						for(int i=0;i<num;i+=1)
						{
							IGlonassSVInfo svinfo = constellation.Glonass.GetSV(i);
							if(svinfo.HasSNR)
							{
								if(svinfo.SNR < minnSNRglo)
								{
									minnSNRglo = svinfo.SNR;
									minSVglo = svinfo.Slot.Value;
								}
							}
						}
					}
				}
				// Only the weakest satellite across both constellations is checked; on a tie the
				// GPS one is reported.
				if(minnSNRglo < minnSNR)
					CheckConstellation(true, minnSNRglo, minSVglo, true ) ;
				else
					CheckConstellation(true, minnSNR, minSV, false ) ;
			}
			else
				FailConstellation () ;
		}
		/// <summary>
		/// Updates the error level classes depending upon the SNR status
		/// of the current position report
		/// </summary>
		private void CheckConstellation(bool received, double value, int id, bool isGlonass )
		{
			string serviceName = GetCurrectServiceName();
			string serviceText = $", Service: {serviceName}";

			if ( received )
			{
				string idText = isGlonass ? $", Slot: {id}" : $", PRN: {id}";

				// A strict "<" is used, so a value equal to the error limit gets only a warning,
				// and a value equal to the warning limit clears.
				if ( value < snrThresholds.Error )
				{
					// The escaped braces leave the literal "{0:0.00}" in the string for the
					// level's own formatting to fill in with the threshold.
					snrState.SetError ( $"< {{0:0.00}}"+idText+serviceText
								,	snrThresholds.Error );
				}
				else if (value < snrThresholds.Warning)
				{
					snrState.SetWarning ( $"< {{0:0.00}}"+idText+serviceText
								,	snrThresholds.Warning );
				}
				else
				{
					snrState.SetGood ( "Cleared"+serviceText );
				}
			}
			else
				snrState.SetError ( "NOT Received"+serviceText ) ;
		}
		/// <summary>
		/// Updates the error level classes depending upon the constellation status
		/// of the current position report
		/// </summary>
		public void UpdateNmrSV()
		{
			FixInfo info = Position.FixInfo;

			if (info!=null)
				CheckNmrSV ( info.HasNmrSV, info.NmrSV ) ;
			else
				FailNmrSV () ;
		}
		/// <summary>
		/// Updates the error level classes depending upon the constellation status
		/// of the current position report
		/// </summary>
		private void CheckNmrSV(bool received, double value)
		{
			// The thresholds depend on the current primary's constellation, so UpdatePrimary must
			// have run before this.
			Thresholds thresholds = NmrSVThreshold;
			string serviceName = GetCurrectServiceName();
			string serviceText = $", Service: {serviceName}";

			if ( received )
			{
				if ( value < thresholds.Error )
				{
					svState.SetError ( "<{0:0}"+serviceText
								,	thresholds.Error );
				}
				else if (value < thresholds.Warning)
				{
					svState.SetWarning ( "<{0:0}"+serviceText
								,	thresholds.Warning );
				}
				else
				{
					svState.SetGood ( "Cleared"+serviceText );
				}
			}
			else
				svState.SetError ( "NOT Received"+serviceText ) ;
		}
		/// <summary>
		/// Updates the error level classes depending upon the DOP status
		/// of the current position report
		/// </summary>
		public void UpdateDOP()
		{
			DOPFeature dop = Lorlerix.API.Position.Find<DOPFeature>(106, this.Position);
			if(dop != null)
			{
				DOP val = dop.Value;
				CheckDOP(val.IsValid, val.HDOP, val.PDOP);
			}
			else
				FailDOP();
		}
		/// <summary>
		/// Updates the error level classes depending upon the DOP status
		/// of the current position report
		/// </summary>
		private void CheckDOP(bool received, double hdop, double pdop)
		{
			string serviceName = GetCurrectServiceName();
			string serviceText = $", Service: {serviceName}";

			if ( received )
			{
				#region hdop

				// Strict ">": a DOP exactly at a limit falls into the milder state.
				if ( hdop > hdopThresholds.Error )
				{
					hdopState.SetError ( ">{0:0.00}"+serviceText
								,	hdopThresholds.Error );
				}
				else if (hdop > hdopThresholds.Warning)
				{
					hdopState.SetWarning ( ">{0:0.00}"+serviceText
								,	hdopThresholds.Warning );
				}
				else
				{
					hdopState.SetGood ( "Cleared"+serviceText );
				}
				#endregion hdop

				#region pdop

				if ( pdop > pdopThresholds.Error )
				{
					pdopState.SetError ( ">{0:0.00}"+serviceText
								,	pdopThresholds.Error );
				}
				else if (pdop > pdopThresholds.Warning)
				{
					pdopState.SetWarning ( ">{0:0.00}"+serviceText
								,	pdopThresholds.Warning );
				}
				else
				{
					pdopState.SetGood ( "Cleared"+serviceText );
				}
				#endregion pdop
			}
			else
			{
				// One missing DOP report turns both HDOP and PDOP to error.
				hdopState.SetError ( "NOT Received"+serviceText ) ;
				pdopState.SetError ( "NOT Received"+serviceText ) ;
			}
		}
		/// <summary>
		/// Updates the error level classes depending upon the DGPS status
		/// of the current position report
		/// </summary>
		public void UpdateLatency()
		{
			DiffInfoFeature prop = Lorlerix.API.Position.Find<DiffInfoFeature>(108, this.Position);

			if (prop!=null)
			{
				TimeSpan age = prop.Value.GPSLatency;
				CheckLatency ( true, age ) ;
			}
			else
				FailLatency () ;
		}
		/// <summary>
		/// Updates the error level classes depending upon the DGPS status
		/// of the current position report
		/// </summary>
		private void CheckLatency(bool received, TimeSpan age)
		{
			string serviceName = GetCurrectServiceName();
			string serviceText = $", Service: {serviceName}";

			if ( received )
			{
				double secs = age.TotalSeconds;
				Thresholds rangeLimits = RTCMAgeThreshold;

				if(primary!=null)
				{
					// DGPS and VBS services are checked against the RTCMPPPAge limits; every other
					// service uses the RTCMAge limits. This line assumes primary.FixInfo is not
					// null.
					if(primary.FixInfo.Service == PositionService.DGPS || 
						primary.FixInfo.Service == PositionService.VBS )
						rangeLimits = RTCMPPPAgeThreshold;
				}

				if ( secs > rangeLimits.Error )
				{
					rtcmAgeState.SetError ( ">{0:0.00}"+serviceText
								,	rangeLimits.Error );
				}
				else if (secs > rangeLimits.Warning)
				{
					rtcmAgeState.SetWarning ( ">{0:0.00}"+serviceText
								,	rangeLimits.Warning );
				}
				else
				{
					rtcmAgeState.SetGood ( "Cleared"+serviceText );
				}
			}
			else
				rtcmAgeState.SetError ( "NOT Received"+serviceText ) ;
		}

		/// <summary>
		/// Updates the error level classes depending upon the semimajor status
		/// of the current position report
		/// </summary>
		public void UpdateSemiMajor()
		{
			UKOOAStatistics stats = Lorlerix.API.Position.FindValue<UKOOAFeature, UKOOAStatistics>(107, this.Position);

			if (stats!=null)
			{	
				// A missing UKOOA feature is reported as "NOT Received", in the same way as the
				// other checks.
				CheckSemiMajor ( true, stats.ErrorEllipse.SemiMajor ) ;
			}
			else
				CheckSemiMajor(false, 0);
		}
		/// <summary>
		/// Updates the error level classes depending upon the semimajor status
		/// of the current position report
		/// </summary>
		private void CheckSemiMajor(bool received, double value)
		{
			string serviceName = GetCurrectServiceName();
			string serviceText = $", Service: {serviceName}";

			if ( received )
			{
				if ( value > SemiMajorThreshold.Error )
				{
					semiMajorState.SetError ( ">{0:0.00}"+serviceText
								,	SemiMajorThreshold.Error );
				}
				else if (value > SemiMajorThreshold.Warning)
				{
					semiMajorState.SetWarning ( ">{0:0.00}"+serviceText
								,	SemiMajorThreshold.Warning );
				}
				else
				{
					semiMajorState.SetGood ( "Cleared"+serviceText );
				}
			}
			else
				semiMajorState.SetError ( "NOT Received"+serviceText ) ;
		}

		/// <summary>
		/// Updates the error level classes depending upon the overall status
		/// of the current position report
		/// </summary>
		public void UpdateQuality()
		{
			// Assumes a position with fix info is present; unlike UpdatePosition, it has no null
			// guard.
			CheckQuality ( true, this.Position.FixInfo.Mode );
		}
		/// <summary>
		/// Updates the error level classes depending upon the GPS Ok status
		/// of the current position report
		/// </summary>
		private void CheckQuality(bool received, PositionMode mode)
		{
			if ( received )
			{
				switch ( mode )
				{
					// Only a differential fix counts as good; standalone, SBAS and maximum-quality
					// modes give warnings, and any other mode gives an error.
					case PositionMode.StandAlone :
					{
						qualityState.SetWarning ( "Standalone Position" );
						break;
					}
					case PositionMode.Differential : 
					{
						qualityState.SetGood ( "Differential Position" );
						break;
					}
					case PositionMode.SBAS :
					{
						qualityState.SetWarning ( "Position Quality" );
						break;
					}
					case PositionMode.Precise :
					{
						qualityState.SetWarning ( "Unknown Position Quality" );
						break;
					}
					default:
					{
						qualityState.SetError ( "No Position" );
						break;
					}
				}
			}
			else
				qualityState.SetError ( "No Position Quality Received" );
		}

		/// <summary>
		/// Updates the error level classes depending upon the failed DOP status
		/// </summary>
		private void FailDOP()
		{
			CheckDOP(false, 0.0, 0.0);
		}
		/// <summary>
		/// Updates the error level classes depending upon the failed SNR status
		/// </summary>
		private void FailConstellation()
		{
			CheckConstellation(false, 0, -1, false );
		}
		/// <summary>
		/// Updates the error level classes depending upon the failed status
		/// </summary>
		private void FailNmrSV()
		{
			CheckNmrSV(false, 0);
		}
		/// <summary>
		/// Updates the error level classes depending upon the failed status
		/// </summary>
		private void FailLatency()
		{
			CheckLatency(false, TimeSpan.Zero);
		}
		/// <summary>
		/// Updates the error level classes depending upon the failed Ok status
		/// </summary>
		private void FailQuality()
		{
			CheckQuality(false, PositionMode.NoPosition );
		}


		/// <summary>
		/// Returns an empty string when there is no primary or no known service, so messages end
		/// with "Service: ".
		/// </summary>
		private string GetCurrectServiceName()
		{
			if(primary != null)
			{
				IServiceDesc service = ServiceDirectory.GetDesc(primary);

				if(service != null)
				{
					return service.Name;
				}
			}

			return string.Empty;
		}

		#endregion
	}
}
