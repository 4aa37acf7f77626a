namespace Lorlerix.API.Device
{
    using Lorlerix.API;
    using Lorlerix.API.CorrectionDevice;

    /// <summary>
    /// Special version for L-Band demodulators
    /// </summary>
    /// <remarks>
    /// <para>L-Band device monitor handling checks the demodulator has signal lock, frame sync, GeoGating and a virtual
    /// RTCM service assigned.</para>
    /// </remarks>
    public class LBandDeviceStatusHandler : DeviceStatusHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LBandDeviceStatusHandler"></see> class.
        /// </summary>
        /// <param name="device">An existing demodulator to monitor.</param>
        public LBandDeviceStatusHandler(IDemodulator device)
            : base(device)
        {
            // The base constructor already stored the device, so this assignment is what adds the
            // lock and sync subscriptions. It first removes handlers that were never added, which
            // has no effect.
            this.Demodulator = device;
        }


        /// <summary>
        /// Gets and sets the demodulator being watched.
        /// </summary>
        public IDemodulator Demodulator
        {
            get
            {
                return this.Device as IDemodulator;
            }

            set
            {
                // Unsubscribe from the current demodulator before the base Device setter swaps it
                // out, otherwise the old one would still trigger refreshes.
                IDemodulator demodulator = this.Device as IDemodulator;
                if (demodulator != null)
                {
                    demodulator.SignalLockChanged -= this.RefreshDeviceState;
                    demodulator.FrameSyncChanged -= this.RefreshDeviceState;
                }

                this.Device = value;

                if (value != null)
                {
                    value.SignalLockChanged += this.RefreshDeviceState;
                    value.FrameSyncChanged += this.RefreshDeviceState;
                }
            }
        }


        /// <summary>
        /// Check the state of the demodulator - signal lock and frame sync and GeoGating must be true and there must be a
        /// non-zero transmission rate.
        /// </summary>
        protected override ErrorLevelMode DeviceSpecificState
        {
            get
            {
                // A channel with no rate or no stations is already an error, and the demodulator
                // flags below are not read.
                if (this.Device.ActiveChannel == null ||
                    this.Device.ActiveChannel.TransmissionRate == 0 ||
                    this.Device.ActiveChannel.AllStations.Count == 0)
                {
                    return ErrorLevelMode.Error;
                }

                // The as-cast gives null for a device that is not an IDemodulator, and the
                // property reads below then throw.
                var d = this.Device as IDemodulator;
                // With no geo-gating configured this stays true. Otherwise it is true only while
                // the status is not GeoGating.
                var geoScrubOcurring = true;
                if (d.GeoGatingStatus != GeoGatingStatus.NoGeoGating)
                {
                    geoScrubOcurring = d.GeoGatingStatus != GeoGatingStatus.GeoGating;
                }

                if (!d.SignalLock || !d.FrameSync || !geoScrubOcurring)
                {
                    return ErrorLevelMode.Error;
                }

                return ErrorLevelMode.Good;
            }
        }
    }
}
