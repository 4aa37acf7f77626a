namespace IXMETRA.IO.RTCM
{
    /// <summary>
    /// Data structure holding a phase bias value.
    /// </summary>
    public class PhaseBias
    {
        /// <summary>
        /// 1-based satellite index within the message, not a PRN.
        /// </summary>
        int gnssID;
        /// <summary>
        /// Stored as received; no scale factor is applied.
        /// </summary>
        int bias;
        int dc;
        int intState;
        /// <summary>
        /// Constructor by value, discontinuity counter and integer state.
        /// </summary>
        /// <param name="_gnssID">Id of the satellite (not PRN).</param>
        /// <param name="_bias">Original Encoded Bias value.</param>
        /// <param name="_dc">DC value.</param>
        /// <param name="_intState">Integer state.</param>
        public PhaseBias(int _gnssID, int _bias, int _dc, int _intState)
        {
            // Reset leaves dc unchanged, but SetBias right after it overwrites dc, so every
            // constructed instance holds all three given values.
            Reset();
            gnssID = _gnssID;
            SetBias(_bias, _dc, _intState);
        }
        /// <summary>
        /// Reset to zero state.
        /// </summary>
        public void Reset()
        {
            bias = 0;
            gnssID = 0;
            intState = 0;
        }
        /// <summary>
        /// Gets the id of the satellite to which this bias belongs.
        /// </summary>
        public int GNSSID { get { return gnssID; } } 
        /// <summary>
        /// Gets the value of phase bias, in cycles.
        /// </summary>
        public int Bias { get { return bias; } }
        /// <summary>
        /// Gets the discontinuity Counter.
        /// </summary>
        public int DC { get { return dc; } }
        /// <summary>
        /// Gets the Integer State.
        /// </summary>
        public int IntState { get { return intState; } }
        /// <summary>
        /// Sets the bias value, discontinuity counter and integer state.
        /// </summary>
        /// <param name="_bias">Original Encoded Bias value.</param>
        /// <param name="_dc">DC value.</param>
        /// <param name="_intState">Integer state.</param>
        private void SetBias(int _bias, int _dc, int _intState)
        {
            bias = _bias;
            dc = _dc;
            intState = _intState;
        }
    }
}
