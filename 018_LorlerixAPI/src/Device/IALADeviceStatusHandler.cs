namespace Lorlerix.API.Device
{
    using Lorlerix.API;
    using Lorlerix.API.CorrectionDevice;

    /// <summary>
    /// Handler for IALA Beacon devices.
    /// </summary>
    public class IALADeviceStatusHandler : DeviceStatusHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IALADeviceStatusHandler"></see> class.
        /// </summary>
        /// <param name="device">The device to be monitored by this handler.</param>
        public IALADeviceStatusHandler(ICorrectionDevice device)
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
                // These are the same checks as the HF handler: a missing channel or station,
                // station ID -1, or a zero rate each count as an error.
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
