namespace Lorlerix.API.Device
{
    using System;
    using System.Runtime.CompilerServices;

    using Lorlerix.API;
    using Lorlerix.API.CorrectionDevice;
    

    /// <summary>
    /// Keeps track of the status of a correction device and report the
    /// current simple <see cref="DeviceState"/>.
    /// </summary>
    /// <remarks>
    /// This class implements the common handling between all of the device types.
    /// </remarks>
    public abstract class DeviceStatusHandler
    {
        /// <summary>
        /// Event handler callback type.
        /// </summary>
        /// <param name="handler">
        /// The handler.
        /// </param>
        public delegate void DeviceUpdateHandler(DeviceStatusHandler handler);

        private DeviceUpdateHandler deviceStateChanged;

        private ErrorLevelMode currentState;

        private ICorrectionDevice device;

        /// <summary>
        /// Thresholds to be used in the default implementation to indicate whether the SNR is low enough to
        /// indicate whether a demodulator has an error or warning level.
        /// </summary>
        /// <remarks>
        /// Being protected means that derived classes should not change the value unless it makes sense.
        /// </remarks>
        protected Thresholds snrThresholds;

        
        /// <summary>
        /// Raised if the overall device state changes
        /// </summary>
        public event DeviceUpdateHandler DeviceStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.deviceStateChanged += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.deviceStateChanged -= value;
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceStatusHandler"/> class.
        /// </summary>
        /// <param name="_device">A <see cref="ICorrectionDevice"/> to be monitored.</param>
        /// <remarks>Only <see cref="ICorrectionDevice"/> can be checked but this can
        /// be assessible using the <see cref="DeviceStatusManager"/> class.</remarks>
        public DeviceStatusHandler(ICorrectionDevice _device)
        {
            // The state is computed straight away from the device, so a null device is rejected
            // here rather than failing later.
            if (_device == null)
            {
                throw new ArgumentNullException("_device");
            }

            this.Device = _device;

            // This runs inside the base constructor, before any derived constructor body. A
            // derived DeviceSpecificState may run before the derived class has set up its own
            // subscriptions.
            this.RefreshDeviceState(); // Calculate and set up the current device state
        }


        /// <summary>
        /// Gets or sets the device to be evaluated in this handler
        /// </summary>
        /// <remarks>Setting this to a new device causes this handler to work out
        /// the correct state of the new device.</remarks>
        public ICorrectionDevice Device
        {
            get
            {
                return this.device;
            }

            set
            {
                // Unsubscribing from the previous device stops it from triggering refreshes on
                // this handler after it has been replaced.
                if (this.device != null)
                {
                    this.device.ActiveChannelChanged -= this.device_ActiveChannelChanged;
                    this.device.ChannelChanged -= this.device_ChannelChanged;
                }

                // Setting a new device recomputes the state straight away, so DeviceState reflects
                // the new device.
                this.device = value;

                if (this.device != null)
                {
                    this.device.ActiveChannelChanged += this.device_ActiveChannelChanged;
                    this.device.ChannelChanged += this.device_ChannelChanged;
                    this.RefreshDeviceState();
                }
            }
        }


        /// <summary>
        /// Gets or sets the SNR thresholds used to asses whether the quality of the correction device has passed into an Error
        /// or Warning state.
        /// </summary>
        public Thresholds SNRThresholds
        {
            get
            {
                return this.snrThresholds;
            }

            set
            {
                this.snrThresholds = value;
            }
        }


        /// <summary>
        /// Gets the current device state as an <see cref="ErrorLevelMode"/>
        /// </summary>
        public ErrorLevelMode DeviceState
        {
            get
            {
                return this.currentState;
            }
        }


        /// <summary>
        /// Re-evaluate the state of the device and raise the <see cref="DeviceStateChanged"/>
        /// event if it has changed.
        /// </summary>
        protected void RefreshDeviceState()
        {
            ErrorLevelMode state = ErrorLevelMode.Good;

            // Having no active channel is an error whatever the SNR or the device-specific checks
            // would say.
            if (this.device.ActiveChannel == null)
            {
                state = ErrorLevelMode.Error; // no channel being used
            }
            else
            {
                ErrorLevelMode snrState = ErrorLevelMode.Good;

                // Without thresholds the SNR check is skipped and only the device-specific state
                // counts.
                if (this.snrThresholds != null)
                {
                    double snr = this.device.ActiveChannel.SNRatio;

                    // Both comparisons are strict. With Error 3 and Warning 6, an SNR of 3 gives
                    // Warning, 6 gives Good and 2.9 gives Error.
                    if (snr < this.snrThresholds.Error)
                    {
                        snrState = ErrorLevelMode.Error;
                    }
                    else if (snr < this.snrThresholds.Warning)
                    {
                        snrState = ErrorLevelMode.Warning;
                    }
                }

                // The worse of the SNR state and the device-specific state wins, with Error taking
                // precedence over Warning.
                ErrorLevelMode deviceThreshold = this.DeviceSpecificState;

                if (snrState == ErrorLevelMode.Error || deviceThreshold == ErrorLevelMode.Error)
                {
                    state = ErrorLevelMode.Error;
                }
                else if (snrState == ErrorLevelMode.Warning || deviceThreshold == ErrorLevelMode.Warning)
                {
                    state = ErrorLevelMode.Warning;
                }
            }

            // The event fires only on a real change, so repeated refreshes with the same result
            // stay silent.
            bool changed = state != this.currentState;
            this.currentState = state;

            if (changed && this.deviceStateChanged != null)
            {
                this.deviceStateChanged(this);
            }
        }


        /// <summary>
        /// Allows derived classes to provide custom device state determination.
        /// </summary>
        /// <remarks>
        /// This will be called after calculating the device state from the
        /// current SNR exceeding the thresholds. The returned value will be taken
        /// as the most severe state of the two if it is worse than that calculated by the SNR.
        /// </remarks>
        protected virtual ErrorLevelMode DeviceSpecificState
        {
            get
            {
                return ErrorLevelMode.Good;
            }
        }


        /// <summary>
        /// Handles the device active channel being changed.
        /// </summary>
        private void device_ActiveChannelChanged()
        {
            this.RefreshDeviceState();
        }


        /// <summary>
        /// Handles the device active channel being changed.
        /// </summary>
        /// <param name="index">Index of the channel</param>
        private void device_ChannelChanged(int index)
        {
            // A change to any channel other than the active one cannot affect the state, so it is
            // ignored.
            if (index == this.device.ActiveChannelIndex)
            {
                this.RefreshDeviceState();
            }
        }
    }
}
