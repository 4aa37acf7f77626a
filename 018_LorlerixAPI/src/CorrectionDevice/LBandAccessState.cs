namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Signals from the LBand controller to get lband state
    /// </summary>
    public enum LBandAccessState
    {
        /// <summary>
        /// Forbidden access
        /// </summary>
        Disabled = 68,
        /// <summary>
        /// Authorised access
        /// </summary>
        Enabled = 69,
        /// <summary>
        /// Invalid access state
        /// </summary>
        Invalid = 73
    }
}
