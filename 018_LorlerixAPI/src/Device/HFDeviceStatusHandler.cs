namespace Lorlerix.API.Device
{
    using Lorlerix.API;
    using Lorlerix.API.CorrectionDevice;

    /// <summary>
    /// Handler for HF devices.
    /// </summary>
    public class HFDeviceStatusHandler : DeviceStatusHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HFDeviceStatusHandler"></see> class.
        /// </summary>
        /// <param name="device">The device to be monitored by this handler. HF support is not limited to just HF
        /// correction devices, any cogo path-based correction device can work with this.</param>
        public HFDeviceStatusHandler(ICorrectionDevice device)
            : base(device)
        {
        }


        /// <summary>
        /// Checks the active channel is using a reference station with a valid ID and has a non-zero transmission rate.
        /// </summary>
        protected override ErrorLevelMode DeviceSpecificState
        {
            get
            {
                // A station ID of -1 is treated as no valid station assigned.
                if (this.Device.ActiveChannel == null ||
                    this.Device.ActiveChannel.ReferenceStation == null ||
                    this.Device.ActiveChannel.ReferenceStation.StationID == -1 ||
                    this.Device.ActiveChannel.TransmissionRate == 0)
                {
                    return ErrorLevelMode.Error;
                }

                return ErrorLevelMode.Good;
            }
        }
    }
}
