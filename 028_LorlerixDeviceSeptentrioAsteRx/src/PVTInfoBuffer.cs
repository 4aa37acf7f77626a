/*
 * Collects the separate PVT-related blocks the receiver reports (Cartesian PVT, covariance, DOP,
 * residuals, RAIM, base vector, end marker) and merges them into one Position with attached
 * features. Block properties are filled in as blocks arrive. GeneratePosition returns null until a
 * PVT block with a position is present. Reset clears every block but keeps the RAIM probability
 * levels set through UpdateRAIMLevels, which feed the residual statistics. The hasEnd and
 * prevHadEnd flags record whether an end-of-PVT block was seen before the current block set was
 * started.
 */
using System;

using IXMETRA.Coord;

using Lorlerix.API;
using IXMETRA.GNSS;
using IXMETRA.LinearAlgebra;
using static IXMETRA.Coord.Grid;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	public class PVTInfoBuffer
	{
		public PVTInfoBuffer()
		{
			// Created once here and never cleared by Reset, so RAIM levels survive between resets;
			// hasEnd is set false first so Reset copies false into prevHadEnd.
			raimLevels = new RAIMLevels();
			hasEnd = false;
			Reset();
		}
		public void Reset()
		{
			pvt = null;
			posCov = null;
			dop = null;
			resids = null;
			raim = null;
			endOf = null;
			baseVector = null;
			// Remembers whether the block set being cleared had received its end block, then
			// clears the flag for the next set.
			prevHadEnd = hasEnd;
			hasEnd = false;
		}
		public int PVTMask { get; set; }
		public Position GeneratePosition()
		{
			if (pvt == null) { return null; }
			Position position = pvt.GetPosition();
			if (position == null) { return null; }
			Position newPosition = new Position(position);
			newPosition.AddFeature(new DiffInfoFeature());  //add this to new position as Cartesian position doesn't send ref station info
			newPosition.AddFeature(new DOPFeature());
			newPosition.AddFeature(new UKOOAFeature());
			newPosition.AddFeature(new HeadingInfoFeature()); 
			newPosition.AddFeature(new CartesianPositionFeature());
			newPosition.FixInfo.IsCurrent = true;
			// Mask comes from PVTMask narrowed to short, so only its low 16 bits are kept.
			newPosition.FixInfo.Mask = (short)PVTMask;
			UKOOAFeature feature = new UKOOAFeature();
			UKOOAStatistics stats = new UKOOAStatistics();
			CartesianPositionFeature cartPosFeat = new CartesianPositionFeature();
			CartesianPosition cartPos = new CartesianPosition();
			cartPos.X = pvt.X;
			cartPos.Y = pvt.Y;
			cartPos.Z = pvt.Z;
			cartPosFeat.SetValue(cartPos);			
			newPosition.UpdateFeature(cartPosFeat);
			if (dop != null)
			{
				DOPFeature dopFeature = new DOPFeature();
				dopFeature.DOP.Set(0.0, dop.PDOP, dop.HDOP, dop.VDOP, dop.TDOP);
				newPosition.UpdateFeature(dopFeature);
				newPosition.FixInfo.SetDOP(dop.HDOP, dop.PDOP);
			}
            if (resids != null)
            {
                // Only sub-blocks carrying pseudorange data produce a residual entry; the others
                // are skipped.
                foreach (PVTResiduals.Type1SubBlock info in resids.Resids)
                {
                    if (info.HasPseudoRange)
                    {
                        UKOOAStatistics.Resid resid = CreateUKOOAResid(0, info);
                        double e_i = info.PseudoRange.E_i;
                        double w_i = info.PseudoRange.W_i;
                        double MBD = info.PseudoRange.MBD;
                        resid.wStat = w_i;
                        resid.mde = info.PseudoRange.MBD;
                        resid.resid = e_i;
                        // -1 marks the normalised residual as unavailable when w_i is zero,
                        // avoiding a division by zero; e.g. e_i = -2.0 and w_i = 4.0 give 0.5.
                        double residSDNor = -1.0;
                        if (w_i != 0.0)
                        {
                            residSDNor = Math.Abs(e_i) / w_i;
                        }
                        resid.residSD = residSDNor;
                        // Depends only on the stored RAIM levels, so it is the same for every
                        // residual in the loop.
                        double nonCentralityParam = RootNonCentralityParam(raimLevels.Pfa, raimLevels.Pmd);
                        if (nonCentralityParam > 0.0)
                        {
                            // Left at its default when the levels give a non-positive parameter;
                            // e.g. MBD 10, parameter 5 and normalised residual 0.5 give sqrt(1.0)
                            // = 1.0.
                            resid.sd = Math.Sqrt((MBD / nonCentralityParam) * residSDNor);                           
                        }
                        stats.Resids.Add(resid);
                    }
                }
            }
			//Note: The N1 coefficient described in the AsteRx3 user manual (section 6.8.2) assumes a spherical earth model while the
			//N2 coefficient assumes an ellipsoidal earth model. The MBD value has to be converted into a horizontal deviation in the
		    //local datum using either the N1 or N2 (more accurate) coefficients. Currently the code assume an ellipsoidal model is 
			//used as the horizontal error is converted from the position covariance matrix.
            if (posCov != null)
            {
                // Rotates the Cartesian covariance into north, east and height at the fix position
                // before filling the standard deviations and the error ellipse.
                Covar covar = CartesianToGeodeticCovarTransform(posCov);
                stats.SD.SetFrom(covar);
                // This takes the square root of the sum of the X and Y variances themselves.
                stats.RMS = Math.Sqrt(posCov.XX + posCov.YY);             
                covar.GetENEllipse(stats.ErrorEllipse);
            }
			if (raim != null)
			{
				stats.ExtRel2D = new ExtRel(raim.HERLPosition, raim.VERLPosition, raim.HERLVelocity, raim.VERLVelocity);
				// Integrity values other than the three listed leave FTest unchanged.
				switch (raim.Integrity)
				{
					case RAIMIntegrity.NotAvailable: stats.FTest = FTest.Unknown; break;
					case RAIMIntegrity.Successful: stats.FTest = FTest.Success; break;
					case RAIMIntegrity.Failed: stats.FTest = FTest.Failed; break;
				}
			}
			// Differential info is built when a base vector block arrived or the fix is RTK; RTK
			// takes precedence and reports a single station from the PVT block even if a base
			// vector is also present.
			if ((baseVector != null) || (newPosition.FixInfo.Mode == PositionMode.RTK))
			{
				DiffInfoFeature diffInfoFeature = new DiffInfoFeature();
				diffInfoFeature.Value.GPSLatency = TimeSpan.FromSeconds(pvt.MeanCorrAge);
				if (newPosition.FixInfo.Mode == PositionMode.RTK)
				{
					diffInfoFeature.Value.NmrUsed = 1;
					IXMETRA.GNSS.DiffInfo.Station station = new IXMETRA.GNSS.DiffInfo.Station();
					station.Ident = (int)pvt.ReferenceID;
					station.GpsLatency = diffInfoFeature.Value.GPSLatency;
					diffInfoFeature.Value.Stations.Add(station);
				}
				else
				{
					// One DiffInfo station per base-vector station, in the same order.
					diffInfoFeature.Value.NmrUsed = baseVector.Stations.Count;
					foreach (BaseVectorCart.Station asterxStation in baseVector.Stations)
					{
						IXMETRA.GNSS.DiffInfo.Station diffInfoStation = new IXMETRA.GNSS.DiffInfo.Station();
						// Euclidean length of (dx, dy, dz) scaled by 0.001; e.g. 3000, 4000, 0
						// gives 5.0.
						diffInfoStation.BaselineKM = 0.001 * Math.Sqrt(asterxStation.dx * asterxStation.dx + asterxStation.dy * asterxStation.dy + asterxStation.dz * asterxStation.dz);
						diffInfoStation.GpsLatency = TimeSpan.FromSeconds(asterxStation.corrAge);
						diffInfoStation.Ident = (int)asterxStation.referenceID;
						diffInfoStation.NmrSV = (int)asterxStation.nrSV;
						diffInfoStation.IsValid = true;
						diffInfoFeature.Value.Stations.Add(diffInfoStation);
					}
				}
				// Counts whichever station list was built, so it is 1 in the RTK branch.
				stats.NmrRefStation = diffInfoFeature.Value.Stations.Count;
				newPosition.UpdateFeature(diffInfoFeature);
			}
			feature.Value = stats;
			newPosition.UpdateFeature(feature);
            return newPosition;
        }        
        //Calculation of the noncentrality parameter. The PfaPmd enum in the AsteRx3 received codified the exponent (e.g -5)
		//as a positive number (e.g correctly -5 is coded as 5).
        public static double RootNonCentralityParam(int _pfa, int _pmd)
        {
			// Turns each positive exponent into a probability, e.g. _pfa = 5 gives 1e-5; smaller
			// probabilities push the ErfInv arguments toward 1 and make the returned parameter
			// larger.
			double pfa = Math.Pow(10.0, -(double)_pfa);
			double pmd = Math.Pow(10.0, -(double)_pmd);
			double sqrt2 = Math.Sqrt(2.0);
            return sqrt2 * (ErfInvCalc.ErfInv(1.0 - pfa) + ErfInvCalc.ErfInv(1.0 - 2.0 * pmd));            
        }
        private Covar CartesianToGeodeticCovarTransform(PosCovCartesian _posCov)
        {
            // Builds the 3x3 symmetric covariance from its six distinct terms, setting the upper
            // triangle only.
            SymmetricData cartCovar = new SymmetricData(3);
            cartCovar.SetUpperValue(0, 0, _posCov.XX);
            cartCovar.SetUpperValue(0, 1, _posCov.XY);
            cartCovar.SetUpperValue(0, 2, _posCov.XZ);
            cartCovar.SetUpperValue(1, 1, _posCov.YY);
            cartCovar.SetUpperValue(1, 2, _posCov.YZ);
            cartCovar.SetUpperValue(2, 2, _posCov.ZZ);
            IPosition pos = pvt.GetPosition();
            // Returns null when the PVT block yields no position, since the FlatEarth frame needs
            // a geographic origin.
            if (pos == null) { return null; }
            Geog geogOrig = pos.Geog;
            FlatEarth TF = new FlatEarth(geogOrig);
            Matrix cartMatrix = new Matrix(cartCovar);
            Matrix geodecCovar = cartMatrix.TransformBy(TF.Transform);
            Covar result = new IXMETRA.Coord.Grid.Covar();
            // The transformed matrix puts north at index 0, east at 1 and height at 2, so
            // east/north reads (0,1) and east/height reads (1,2).
            result.eastVar = geodecCovar.GetValue(1, 1);
            result.eastNorthCovar = geodecCovar.GetValue(0, 1);
            result.eastHeightCovar = geodecCovar.GetValue(1, 2);
            result.northVar = geodecCovar.GetValue(0, 0);
            result.northHeightCovar = geodecCovar.GetValue(0, 2);
            result.heightVar = geodecCovar.GetValue(2, 2);
            return result;
        }
		private UKOOAStatistics.Resid CreateUKOOAResid(int id, PVTResiduals.Type1SubBlock info)
		{
			UKOOAStatistics.Resid ukaResid = new UKOOAStatistics.Resid();
			// GPS signals identify the satellite by SVID as a PRN and GLONASS signals by FreqNr as
			// a Slot; any other signal type leaves desc unset.
			switch ((SignalType)info.SignalNumber)
			{
				case SignalType.GPS_L1CA:
					ukaResid.desc = new UKOOAStatistics.Desc(id, new PRN(info.SVID)); break;
				case SignalType.GPS_L1PY:
					ukaResid.desc = new UKOOAStatistics.Desc(id, new PRN(info.SVID)); break;
				case SignalType.GPS_L2PY:
					ukaResid.desc = new UKOOAStatistics.Desc(id, new PRN(info.SVID)); break;
				case SignalType.GPS_L2C:
					ukaResid.desc = new UKOOAStatistics.Desc(id, new PRN(info.SVID)); break;
				case SignalType.GPS_L5:
					ukaResid.desc = new UKOOAStatistics.Desc(id, new PRN(info.SVID)); break;
				case SignalType.GLO_L1CA:
					ukaResid.desc = new UKOOAStatistics.Desc(id, new Slot((int)info.FreqNr)); break;
				case SignalType.GLO_L1P:
					ukaResid.desc = new UKOOAStatistics.Desc(id, new Slot((int)info.FreqNr)); break;
				case SignalType.GLO_L2P:
					ukaResid.desc = new UKOOAStatistics.Desc(id, new Slot((int)info.FreqNr)); break;
				case SignalType.GLO_L2CA:
					ukaResid.desc = new UKOOAStatistics.Desc(id, new Slot((int)info.FreqNr)); break;
			}
			return ukaResid;
        }
        public void UpdateRAIMLevels(int pfa, int pmd, int reliability)
        {
            // GeneratePosition reads only Pfa and Pmd from these levels, and they persist across
            // Reset.
            raimLevels.Set(pfa, pmd, reliability);
        }
		public bool HasEnd { get { return hasEnd; } }
		public bool PreviousHadEnd { get { return prevHadEnd; } }
		public PVTCartesian PVT { get { return pvt; } set { SetPVT(value); } }
		/// <summary>
		/// Setting PVT also snapshots hasEnd into prevHadEnd, as Reset does, so PreviousHadEnd
		/// reflects the end flag as it stood when this PVT arrived.
		/// </summary>
		private void SetPVT(PVTCartesian value) { pvt = value; prevHadEnd = hasEnd; }
		public PosCovCartesian PosCov { get { return posCov; } set { posCov = value; } }
		public DOP DOP { get { return dop; } set { dop = value; } }
		public PVTResiduals Resids { get { return resids; } set { resids = value; } }
		public RAIMStatistics Raim { get { return raim; } set { raim = value; } }
		public BaseVectorCart BaseVector { get { return baseVector; } set { baseVector = value; } }
		public EndOfPVT EndOf { get { return endOf; } set { SetEnd(value); } }
		/// <summary>
		/// Any end block assignment, even null, marks the buffer as ended until the next Reset.
		/// </summary>
		private void SetEnd(EndOfPVT value) { endOf = value; hasEnd = true; }
		private bool prevHadEnd;
		private bool hasEnd;

		private PVTCartesian pvt;
		private PosCovCartesian posCov;
		private DOP dop;
		private PVTResiduals resids;
		private RAIMStatistics raim;
		private EndOfPVT endOf;
		private BaseVectorCart baseVector;
        private RAIMLevels raimLevels;
	} // class PVTInfoBuffer
}
