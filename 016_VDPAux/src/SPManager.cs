using System;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.APISupport;

namespace VDPAux
{
	/// <summary>
	/// Collects the solutions of a SuperPosition stream into one PositionSet and emits a telegram
	/// once the whole set has been updated in order.
	/// </summary>
	public class SPManager
	{
		public delegate void PositionTelegram(Telegram telegram);

		public event PositionTelegram OnPositionTelegram;

		public SPManager()
		{
			lastSolution = 0;
			positions = new PositionSet();
			positions.AddFeature(new DOPFeature());
			positions.AddFeature(new UKOOAFeature());
		}

		public void Update(SuperPosition spos)
		{
			int numSol = spos.NmrSolution;
			int solIdent = spos.SolutionIndex;

			// The set is rebuilt only when the solution count changes and the incoming ident is 1;
			// any other ident returns without sending anything.
			if (numSol != positions.NmrPosition)
			{
				// A change in the number number of solutions can occur in one of two situations.
				// (a) When the package has just been started and is in it's startup phase.
				// (b) When a transition has been commanded with the Active ID and is in the transition phase.
				// In case (a) we need to send 'dummy' solutions to VSM/MCS
				// But, in case (b), it is VERY IMPORTANT that VSM/MCS does not see any 'dummy' solutions.
				// The VSM/MCS state machinery does its own lead-in checks on solutions, and if we send 'dummy' ones
				// spuriously as solutions come and go, such nonsense will confuse VSM/MCS's internal state machine badly.
				// 
				// Hence if the number of solutions change but the present solution Id is 0, this means the package is in transition phase.
				// Now we don't want 'dummy' solutions to go the VSM/MCS while this is happening, and 'dummy' solutions let by this algorithm
				// will always have a solution ident of zero.
				// So when solution ident is 0, we disable the invention of any new solutions and just return from this method without sending
				// a solution to VSM/MCS.
				// This means that VSM/MCS will see no solutions, during the time we are in transition phase, exactly what we want.
				// When the unit has completed a transition, the solution ident will be non zero, and actual solutions will start coming out again.

				if (solIdent != 1)
				{
					// We must be in transition phase
					// DO NOT start sending out new 'dummy' solutions
					return;
				}
				// no, we must be in startup phase. Send 'dummy' solutions
				positions.SetToDefault();
				for (int i = 0; i < numSol; ++i)
				{
					Position newPos = new Position();
					newPos.AddFeature(new DOPFeature());
					newPos.AddFeature(new UKOOAFeature());
					newPos.AddFeature(new DiffInfoFeature());
					newPos.AddFeature(new CartesianPositionFeature());
					positions.AddPosition(newPos);
				}
			}

			// Solutions must arrive as 1, 2, ... numSol. Any gap or repeat resets the sequence and
			// drops the record, so a partial set is never sent. Example: with numSol 3, idents
			// 1,2,3 leave lastSolution at 1,2,0.
			if ((lastSolution + 1) != solIdent)
			{
				lastSolution = 0;
				return;
			}
			lastSolution = solIdent % numSol;

			// Idents are 1-based, while positions are indexed from 0.
			Position pos = (Position)positions[solIdent - 1];
			pos.UpdateFeature(new DOPFeature(SPManager.CreateDOP(spos)));
			pos.UpdateFeature(new UKOOAFeature(SPManager.CreateUKOOA(spos)));
			pos.UpdateFeature(new DiffInfoFeature(SPManager.CreateDiffInfo(spos)));
			pos.UpdateFeature(new CartesianPositionFeature(SPManager.CreateCartesianPosition(spos)));

			pos.Ident = solIdent;
			pos.UTCTime = SPManager.CreateUTC(spos);
			pos.Geog = SPManager.CreateGeog(spos);
			pos.Constellation = SPManager.CreateConstellation(spos);
			
			// VERY IMPORTANT! this protects againt the lead to lock feature running
			// on a glonass solution once have we have got at least one glonass SV
			// therefore glonass cannot fail, but only to NOT glonass...See TVDP-889,841 and 851.
			bool usingGlonassSatellites=false;
			// The GLONASS service variants are chosen only if at least one GLONASS SV is actually
			// used in the fix.
			for (int idx=0;idx<pos.Constellation.Glonass.NmrSV;idx++)
			{				
				IGlonassSVInfo sv=pos.Constellation.Glonass.GetSV(idx);
				usingGlonassSatellites|=sv.IsUsed;
			}
			pos.FixInfo = SPManager.CreateFixInfo(spos, usingGlonassSatellites);

			pos.Velocity = SPManager.CreateVelocity(spos);

			if (lastSolution == 0)		// i.e. we cycled round the complete set
				OnSolutionsChanged();
		}

		private void OnSolutionsChanged()
		{
			const int ident = 4;
			const int subIdent = 4;
			Telegram telegram = new Telegram(ident, subIdent, 1);
			telegram.Add(positions.Encode());
			// Throws if nothing subscribes to OnPositionTelegram.
			OnPositionTelegram(telegram);
		}

		public static DateTime CreateUTC(SuperPosition spos)
		{
			int nmrWeek = spos.Epoch.WeekNo;
			double timeOfWeek = spos.Epoch.TimeOfWeek;
			int dtlsChanges = spos.Epoch.DTLS;
			GPSTime gpsTime = new GPSTime(nmrWeek, timeOfWeek);
			// DTLS is subtracted because GPS time runs ahead of UTC by the leap-second count.
			// Example: with DTLS 15, GPS 12:00:15 becomes 12:00:00 UTC.
			DateTime time = gpsTime.DateTime - TimeSpan.FromSeconds(dtlsChanges);
			return time;
		}

		public static Lorlerix.API.FixInfo CreateFixInfo(SuperPosition spos, bool usingGlonassSatellites)
		{
			Lorlerix.API.FixInfo fixInfo = new Lorlerix.API.FixInfo();
			// Fix modes 0 and 1 mean a standalone fix. Otherwise, reference-station data gives CPP
			// for Apex or Ultra and RTK for any other type; without stations the mode is DGPS.
			if (spos.FixMode == 0 || spos.FixMode == 1)
				fixInfo.Mode = Lorlerix.API.PositionMode.StandAlone;
			else if (spos.NmrRefStation >= 1)
				if (spos.SolutionType == DMSolutionClass.Apex
					 || spos.SolutionType == DMSolutionClass.Ultra)
					fixInfo.Mode = Lorlerix.API.PositionMode.Precise;
				else
					fixInfo.Mode = Lorlerix.API.PositionMode.RTK;
			else
				fixInfo.Mode = Lorlerix.API.PositionMode.Differential;

			fixInfo.Constellation = spos.Constellation;

			fixInfo.SetUTC(SPManager.CreateUTC(spos));
			fixInfo.NmrSV = spos.Fix.UsedSVCount;

			DopInfo dop = spos.Fix.DOP;
			fixInfo.SetDOP(dop.HDOP, dop.PDOP);

			switch (spos.SolutionID)
			{
				case DMSolutionID.Standard:
					fixInfo.Service = Lorlerix.API.PositionService.VBS;
					break;
				case DMSolutionID.StandardPlus:
					fixInfo.Service = Lorlerix.API.PositionService.StandardPlus;
					break;
				case DMSolutionID.Ultra:
					if (usingGlonassSatellites)
						fixInfo.Service = Lorlerix.API.PositionService.Ultra2;
					else
						fixInfo.Service = Lorlerix.API.PositionService.Ultra;
					break;
				case DMSolutionID.Apex:
					if (usingGlonassSatellites)
						fixInfo.Service = Lorlerix.API.PositionService.Apex2;
					else
						fixInfo.Service = Lorlerix.API.PositionService.Apex;
					break;
				case DMSolutionID.DGlonass:
					if (usingGlonassSatellites)
						fixInfo.Service = Lorlerix.API.PositionService.Glonass;
					else
						fixInfo.Service = Lorlerix.API.PositionService.VBS;
					break;
				case DMSolutionID.FreeToAir:
					fixInfo.Service = Lorlerix.API.PositionService.FreeToAir;
					break;
				default:
					fixInfo.Service = Lorlerix.API.PositionService.Unknown;
					break;
			}

			// Marks whether this solution is the one the receiver is actively using.
			fixInfo.IsCurrent = spos.SolutionID == spos.ActiveID;
			fixInfo.Mask = (short)spos.ElevMask;

			return fixInfo;
		}

		public static Geog CreateGeog(SuperPosition spos)
		{
			GeogInfo geogInfo = spos.Fix.Geog;
			Latitude lat = new Latitude(new Angle(new Degree(geogInfo.Lat)));
			Longitude lon = new Longitude(new Angle(new Degree(geogInfo.Long)));
			return new Geog(lat, lon, geogInfo.Ellev);
		}

		public static Velocity CreateVelocity(SuperPosition spos)
		{
			VelocityInfo velocity = spos.Fix.Velocity;
			double dx = velocity.VEast;
			double dy = velocity.VSouth;
			double speed = Number.Pythag(dx, dy);
			// North is minus VSouth, so ArcTan(east, north) gives a course measured from north.
			// Example: VEast 1, VSouth -1 gives speed about 1.414 and course 45.
			Angle course = Angle.ArcTan(dx, -dy);
			return new Velocity(speed, course.AsHeading);
		}

		public static Constellation CreateConstellation(SuperPosition spos)
		{
			Constellation constellation = new Constellation();

			for (int i = 0, nmr = spos.NmrSV; i < nmr; ++i)
			{
				SVInfo sv = spos.GetSV(i);
				Angle azimuth = new Angle(new Heading(sv.Azimth));
				Angle elevation = new Angle(new Degree(sv.Elevation));
				double snrL1 = sv.SNR.L1;
				double snrL2 = sv.SNR.L2;

				// Status code 4 clears all flags. Codes below 4 also mark the SV as used in RTK,
				// and codes 9 to 22 each add their own flag.
				SVInfoFlags flags = SVInfoFlags.UsedInPositionFix;
				if (sv.SS < 4)
					flags |= SVInfoFlags.UsedInRTK;

	
				if (sv.SS == 4)
					flags = SVInfoFlags.None;
				else
				{
					switch (sv.SS)
					{
						case 9:
						case 10:
							flags |= SVInfoFlags.IsDBEEstimated;
							break;
						case 16:
							flags |= SVInfoFlags.IsRangeBoosted;
							break;
						case 13:
						case 14:
						case 15:
						case 19:
						case 22:
							flags |= SVInfoFlags.IsUsedIn3DFix;
							break;
					}
				}

				// PRNs up to 32 count as GPS or QZSS; higher numbers map to GLONASS slot PRN minus
				// 37.
				if (sv.PRN <= 32) // it's a GPS or QZSS
				{
					PRN prn = new PRN(sv.PRN);
					if (sv.SS < 4)
						constellation.AddSV(prn, elevation, azimuth, snrL1, snrL2, flags);
					else if (sv.SS == 4)
						constellation.AddSV(prn, elevation, azimuth, flags);
					else
						constellation.AddSV(prn, elevation, azimuth, snrL1, flags);
				}
				else // it's a glonass
				{
					Slot slot = new Slot(sv.PRN - 37);
					if (sv.SS < 4)
						constellation.AddSV(slot, elevation, azimuth, snrL1, snrL2, flags);
					else if (sv.SS == 4)
						constellation.AddSV(slot, elevation, azimuth, flags);
					else
						constellation.AddSV(slot, elevation, azimuth, snrL1, flags);
				}
			}
			return constellation;
		}

		public static DOP CreateDOP(SuperPosition spos)
		{
			DOP transferDOP = new DOP();
			DopInfo dop = spos.Fix.DOP;
			transferDOP.Set(dop.GDOP, dop.PDOP, dop.HDOP, dop.VDOP, dop.TDOP);
			return transferDOP;
		}

		public static UKOOAStatistics CreateUKOOA(SuperPosition spos)
		{
			UKOOAStatistics ukooa = new UKOOAStatistics();
			ukooa.Confidence = LLSqConfidence.Confidence95;
			ukooa.Power = LLSqPower.Power80;
			ukooa.DegreesOfFreedom = spos.DegreesOfFreedom;

			FixInfo fixInfo = spos.Fix;
			ukooa.UnitVariance = fixInfo.GStat;
			if (fixInfo.GTest == 1)
				ukooa.FTest = FTest.RejectNull;
			else
				ukooa.FTest = FTest.AcceptNull;

			ukooa.RMS = fixInfo.DRMS;
			Grid.Covar variance = new Grid.Covar();
			// M holds the upper triangle of the north-east-height covariance in the order N, EN,
			// NH, E, EH, H.
			variance.northVar = fixInfo.M[0];
			variance.eastNorthCovar = fixInfo.M[1];
			variance.northHeightCovar = fixInfo.M[2];
			variance.eastVar = fixInfo.M[3];
			variance.eastHeightCovar = fixInfo.M[4];
			variance.heightVar = fixInfo.M[5];
			ukooa.SD = new Grid.SD(variance);

			Ellipse ellipse = new Ellipse(fixInfo.Ellipse.SemiMajor, fixInfo.Ellipse.SemiMinor,
				new Angle(new Heading((double)fixInfo.Ellipse.Direction)), Ellipse.Percent.Percent50);
			ellipse.SetPercent(Ellipse.Percent.Percent95);
			ukooa.ErrorEllipse = ellipse;
			ukooa.NmrRefStation = spos.NmrRefStation;

			UKOOAStatistics.Resid resid = new UKOOAStatistics.Resid();
			// A single empty residual is added, so the residual list always holds exactly one
			// entry.
			ukooa.Resids.Add(resid.Clone());

			return ukooa;
		}

		public static DiffInfo CreateDiffInfo(SuperPosition spos)
		{
			DiffInfo diffInfo = new DiffInfo();
			diffInfo.GPSLatency = TimeSpan.FromSeconds(spos.Fix.Latency);
			diffInfo.NmrUsed = spos.NmrRefStation;
			// Every reported reference station is marked valid. The station count also feeds
			// NmrRefStation in the UKOOA statistics.
			for (int i = 0; i < diffInfo.NmrUsed; ++i)
			{
				RefStationInfo info = spos.GetRefStn(i);
				DiffInfo.Station sta = new DiffInfo.Station();
				sta.BaselineKM = info.StnRange;
				sta.GpsLatency = TimeSpan.FromSeconds(info.T01Age);
				sta.Ident = (int)info.StnID;
				sta.NmrSV = (int)info.NmrSV_T01;
				sta.RtcmID = (int)info.StreamID;
				sta.IsValid = true;
				diffInfo.Stations.Add(sta);
			}
			return diffInfo;
		}

		public static CartesianPosition CreateCartesianPosition(SuperPosition spos)
		{
			CartesianPosition cartesianPosition = new CartesianPosition();
			cartesianPosition.X = spos.Fix.Position.X;
			cartesianPosition.Y = spos.Fix.Position.Y;
			cartesianPosition.Z = spos.Fix.Position.Z;
			return cartesianPosition;
		}

		//var
		private int lastSolution;
		private PositionSet positions;
	}
}
