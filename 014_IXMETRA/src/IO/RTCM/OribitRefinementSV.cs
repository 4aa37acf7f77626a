namespace IXMETRA.IO.RTCM
{
    /// <summary>
    /// Orbit Refienement for a given SV.
    /// </summary>
    public class OribitRefinementSV
    {
        /// <summary>
        /// 1-based satellite index within the message, not a PRN.
        /// </summary>
        int gnssID;
        int dXRef;
        int dYRef;
        int dZRef;
        int rocXRef;
        int rocYRef;
        int rocZRef;
        /// <summary>
        /// Scale steps are powers of two: sf is 2^-10 m and sfRoC is 2^-6 m/s; each constant
        /// parameter is half its own step.
        /// </summary>
        double sf;
        double sfRoC;
        double constParam;
        double constParamRoC;
        /// <summary>
        /// Constructor by value and sensitivity factor.
        /// </summary>
        /// <param name="_gnssID">Id of the satellite (not PRN).</param>
        /// <param name="_dXRef">X orbital refinement</param>
        /// <param name="_dYRef">Y orbital refinement</param>
        /// <param name="_dZRef">Z orbital refinement</param>
        /// <param name="_rocXRef">X orbital refinement RoC</param>
        /// <param name="_rocYRef">Y orbital refinement RoC</param>
        /// <param name="_rocZRef">Z orbital refinement RoC</param>
        public OribitRefinementSV(int _gnssID, int _dXRef, int _dYRef, int _dZRef, int _rocXRef, int _rocYRef, int _rocZRef)
        {
            Reset();
            gnssID = _gnssID;
            SetRefinement(_dXRef, _dYRef, _dZRef, _rocXRef, _rocYRef, _rocZRef);
        }
        /// <summary>
        /// Reset to zero state.
        /// </summary>
        public void Reset()
        {
            // The constants are restored on every Reset so the getters always decode with the same
            // scale.
            sf = 9.765625E-4;
            sfRoC = 1.52587890625E-2;
            constParam = 4.8828125E-4;
            constParamRoC = 7.62939453125E-3;

            gnssID = 0;
            dXRef = 0;
            dYRef = 0;
            dZRef = 0;
            rocXRef = 0;
            rocYRef = 0;
            rocZRef = 0;
 
        }
        /// <summary>
        /// Gets the id of the satellite to which this refinement belongs.
        /// </summary>
        public int GNSSID { get { return gnssID; } } 
        /// <summary>
        /// Gets the DX reference.
        /// </summary>
        public int DXRef { get { return dXRef; } }
        /// <summary>
        /// Gets the DY reference.
        /// </summary>
        public int DYRef { get { return dYRef; } }
        /// <summary>
        /// Gets the DZ reference.
        /// </summary>
        public int DZRef { get { return dZRef; } }
        /// <summary>
        /// Gets the RoCX reference.
        /// </summary>
        public int RoCXRef { get { return rocXRef; } }
        /// <summary>
        /// Gets the RoCY reference.
        /// </summary>
        public int RoCYRef { get { return rocYRef; } }
        /// <summary>
        /// Gets the RoCZ reference.
        /// </summary>
        public int RoCZRef { get { return rocZRef; } }
        /// <summary>
        /// Gets the DX reference value, in meters.
        /// </summary>
        public double DXRefValue { get { return GetDXRefValue(); }  }
        /// <summary>
        /// Gets the DY reference value, in meters.
        /// </summary>
        public double DYRefValue { get { return GetDYRefValue(); }  }
        /// <summary>
        /// Gets the DZ reference value, in meters.
        /// </summary>
        public double DZRefValue { get { return GetDZRefValue(); }  }
        /// <summary>
        /// Gets the RoCX reference value, in meters per second.
        /// </summary>
        public double RoCXRefValue { get { return GetRoCXRefValue(); }  }
        /// <summary>
        /// Gets the RoCY reference value, in meters per second.
        /// </summary>
        public double RoCYRefValue { get { return GetRoCYRefValue(); }  }
        /// <summary>
        /// Gets the RoCZ reference value, in meters per second.
        /// </summary>
        public double RoCZRefValue { get { return GetRoCZRefValue(); } } 
        /// <summary>
        /// Gets un-encoded value for the orbital correction over X.
        /// </summary>
        private double GetDXRefValue()
        {
            // Encoding is symmetric around zero with no zero code: 0 gives +half a step and -1
            // gives -half a step. For example 0 gives 0.00048828125 m, 2 gives 0.00244140625 m and
            // -1 gives -0.00048828125 m.
            if (dXRef < 0)
            {
                // Adding 1 before scaling maps -1 onto the first negative half step, mirroring
                // code 0 on the positive side.
                return (double)(dXRef + 1) * sf - constParam;
            }
            else
            {
                return (double)(dXRef) * sf + constParam;
            }
        }
        /// <summary>
        /// Gets un-encoded value for the orbital correction over Y.
        /// </summary>
        private double GetDYRefValue()
        {
            // Same half-step offset scheme as X; code 3 gives 3 x 9.765625E-4 + 4.8828125E-4 =
            // 0.00341796875 m.
            if (dYRef < 0)
            {
                return (double)(dYRef + 1) * sf - constParam;
            }
            else
            {
                return (double)(dYRef) * sf + constParam;
            }
        }
        /// <summary>
        /// Gets un-encoded value for the orbital correction over Z.
        /// </summary>
        private double GetDZRefValue()
        {
            // Same half-step offset scheme as X; code -2 gives (-1) x 9.765625E-4 - 4.8828125E-4 =
            // -0.00146484375 m.
            if (dZRef < 0)
            {
                return (double)(dZRef + 1) * sf - constParam;
            }
            else
            {
                return (double)(dZRef) * sf + constParam;
            }
        }
        /// <summary>
        /// Gets un-encoded value for the orbital correction rate over X.
        /// </summary>
        private double GetRoCXRefValue()
        {
            // Rate values use the same half-step scheme with a step of 2^-6 m/s; 0 gives
            // +0.00762939453125 m/s and -1 gives -0.00762939453125 m/s.
            if (rocXRef < 0)
            {
                return (double)(rocXRef + 1) * sfRoC - constParamRoC;
            }
            else
            {
                return (double)(rocXRef) * sfRoC + constParamRoC;
            }
        }
        /// <summary>
        /// Gets un-encoded value for the orbital correction rate over Y.
        /// </summary>
        private double GetRoCYRefValue()
        {
            // Code 1 gives 0.0152587890625 + 0.00762939453125 = 0.02288818359375 m/s.
            if (rocYRef < 0)
            {
                return (double)(rocYRef + 1) * sfRoC - constParamRoC;
            }
            else
            {
                return (double)(rocYRef) * sfRoC + constParamRoC;
            }
        }
        /// <summary>
        /// Gets un-encoded value for the orbital correction rate over Z.
        /// </summary>
        private double GetRoCZRefValue()
        {
            // Code -3 gives (-2) x 0.0152587890625 - 0.00762939453125 = -0.03814697265625 m/s.
            if (rocZRef < 0)
            {
                return (double)(rocZRef + 1) * sfRoC - constParamRoC;
            }
            else
            {
                return (double)(rocZRef) * sfRoC + constParamRoC;
            }
        }
        /// <summary>
        /// Sets the refinement value and sensitivity factor.
        /// </summary>
        /// <param name="_dXRef">X orbital refinement</param>
        /// <param name="_dYRef">Y orbital refinement</param>
        /// <param name="_dZRef">Z orbital refinement</param>
        /// <param name="_rocXRef">X orbital refinement RoC</param>
        /// <param name="_rocYRef">Y orbital refinement RoC</param>
        /// <param name="_rocZRef">Z orbital refinement RoC</param>
        private void SetRefinement(int _dXRef, int _dYRef, int _dZRef, int _rocXRef, int _rocYRef, int _rocZRef)
        {
            // Raw codes are stored as given; the scale is applied only when a Value property is
            // read.
            dXRef = _dXRef;
            dYRef = _dYRef;
            dZRef = _dZRef;
            rocXRef = _rocXRef;
            rocYRef = _rocYRef;
            rocZRef = _rocZRef;
        }
    }
}
