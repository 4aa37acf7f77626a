namespace Lorlerix.API.Logging
{
    using Lorlerix.API.CorrectionDevice;

    using IXMETRA;

    /// <summary>
    /// Controller which logs L-Band correction device events.
    /// </summary>
    public class DemodLogger : CorrectionDeviceLogger
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DemodLogger" /> class.
        /// </summary>
        /// <param name="timer">
        /// The timer.
        /// </param>
        public DemodLogger(Timer timer)
            : base(timer)
        {
        }

        /// <summary>
        /// Gets or sets the demodulator to be logged
        /// </summary>
        /// <remarks>
        /// Setting this to null will disable logging, setting it to
        /// a new value will mean that the logger will use this demodulator
        /// instead.
        /// </remarks>
        public IDemodulatorConfig Demodulator
        {
            get
            {
                // The cast throws if the device assigned through the base class is not an
                // IDemodulatorConfig.
                return (IDemodulatorConfig)this.CorrectionDevice;
            }

            set
            {
                // Null is passed on unchanged; the base logger treats it as logging disabled.
                this.CorrectionDevice = value;
            }
        }
    }
}
