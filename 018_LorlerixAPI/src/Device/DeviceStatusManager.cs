namespace Lorlerix.API.Device
{
    using System.Collections.Generic;

    using Lorlerix.API;
    using Lorlerix.API.CorrectionDevice;
    

    /// <summary>
    /// Organiser for <see cref="DeviceStatusHandler" /> instances.
    /// </summary>
    /// <para>Use an instance of this class to create new instances of <see cref="DeviceStatusHandler"/> using
    /// <see cref="AddHF"/>, <see cref="AddIALA"/>, <see cref="AddLBand"/> and <see cref="AddUHF"/>.</para>
    public class DeviceStatusManager
    {
        /// <summary>
        /// There is one handler per device; adding again for the same device replaces the earlier
        /// entry.
        /// </summary>
        private Dictionary<ICorrectionDevice, DeviceStatusHandler> handlers =
            new Dictionary<ICorrectionDevice, DeviceStatusHandler>();


        /// <summary>
        /// Add a new status handler to the organiser.
        /// </summary>
        /// <param name="device">The device to which the handler applies</param>
        /// <param name="handler">The device status handler</param>
        public void AddStatusHandler(ICorrectionDevice device, DeviceStatusHandler handler)
        {
            // Indexer assignment overwrites any existing handler for the device. The replaced
            // handler keeps its device event subscriptions.
            this.handlers[device] = handler;
        }


        /// <summary>
        /// Get the appropriate handler for a device.
        /// </summary>
        /// <param name="device">The device to find a handler instance for.</param>
        /// <returns>The handler for the device or null if no handler has 
        /// been added for the given device.</returns>
        public DeviceStatusHandler FindStatusHandler(ICorrectionDevice device)
        {
            // A null device throws ArgumentNullException from the dictionary instead of returning
            // null.
            if (this.handlers.ContainsKey(device))
            {
                return this.handlers[device];
            }

            return null;
        }


        /// <summary>
        /// Remove the handler for a device from the organiser.
        /// </summary>
        /// <param name="device">The device to remove.</param>
        public void RemoveStatusHandler(ICorrectionDevice device)
        {
            // Removing a device that was never added does nothing. The removed handler stays
            // subscribed to its device.
            this.handlers.Remove(device);
        }


        /// <summary>
        /// Create an <see cref="LBandDeviceStatusHandler"/> instance for the given
        /// <see cref="IDemodulator"/>.
        /// </summary>
        /// <param name="lband">The demodulator device.</param>
        /// <returns>A new device handler.</returns>
        public LBandDeviceStatusHandler AddLBand(IDemodulator lband)
        {
            // The Add methods always create a new handler, even if one already exists for the
            // device.
            LBandDeviceStatusHandler handler = new LBandDeviceStatusHandler(lband);
            this.AddStatusHandler(lband, handler);
            return handler;
        }


        /// <summary>
        /// Create an <see cref="HFDeviceStatusHandler"/> instance for the given
        /// <see cref="ICorrectionDevice" />.
        /// </summary>
        /// <param name="hf">The HF device.</param>
        /// <returns>A new device handler.</returns>
        public HFDeviceStatusHandler AddHF(ICorrectionDevice hf)
        {
            HFDeviceStatusHandler handler = new HFDeviceStatusHandler(hf);
            this.AddStatusHandler(hf, handler);
            return handler;
        }


        /// <summary>
        /// Create an <see cref="IALADeviceStatusHandler"/> instance for the given
        /// <see cref="ICorrectionDevice"/>.
        /// </summary>
        /// <param name="iala">The IALA device.</param>
        /// <returns>A new device handler.</returns>
        public IALADeviceStatusHandler AddIALA(ICorrectionDevice iala)
        {
            IALADeviceStatusHandler handler = new IALADeviceStatusHandler(iala);
            this.AddStatusHandler(iala, handler);
            return handler;
        }


        /// <summary>
        /// Create an <see cref="UHFDeviceStatusHandler"/> instance for the given
        /// <see cref="ICorrectionDevice"/>.
        /// </summary>
        /// <param name="uhf">The UHF device.</param>
        /// <returns>A new device handler.</returns>
        public UHFDeviceStatusHandler AddUHF(ICorrectionDevice uhf)
        {
            UHFDeviceStatusHandler handler = new UHFDeviceStatusHandler(uhf);
            this.AddStatusHandler(uhf, handler);
            return handler;
        }
    }
}
