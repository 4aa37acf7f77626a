namespace Lorlerix.API.Device
{
    using Lorlerix.API;
    using Lorlerix.API.CorrectionDevice;

    /// <summary>
    /// Simple device handler for UHF devices
    /// </summary>
    /// <remarks>
    /// Checks for a non-zero transmission rate.
    /// </remarks>
    public class UHFDeviceStatusHandler : DeviceStatusHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UHFDeviceStatusHandler" /> class.
        /// </summary>
        /// <param name="device">The device to be monitored by this handler.</param>
        public UHFDeviceStatusHandler(ICorrectionDevice device)
            : base(device)
        {
        }


        /// <summary>
        /// Validates the transmission rate is non-zero.
        /// </summary>
        protected override ErrorLevelMode DeviceSpecificState
        {
            get
            {
                // Only the transmission rate is checked, with no station or signal checks.
                if (this.Device.ActiveChannel == null ||
                    this.Device.ActiveChannel.TransmissionRate == 0)
                {
                    return ErrorLevelMode.Error;
                }

                return ErrorLevelMode.Good;
            }
        }
    }
}
