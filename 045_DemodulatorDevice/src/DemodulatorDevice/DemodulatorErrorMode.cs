/*
 * Overall error mode of a demodulator unit, as reported by IDemodulatorStatus.ErrorMode, rising
 * from Good to Error.
 */
#region ============================================================================================ //


namespace DemodulatorDevice
{
    /// <summary>
    /// Demodulator controller error mode enum.
    /// </summary>
    public enum DemodulatorErrorMode
    {
        /// <summary>
        /// Implicitly 0, so it is the default for any unset field of this type.
        /// </summary>
        Good,
        Warning,
        Error
    }
}
#endregion ======================================================================================= //
