/*
 * Client-side correction-device proxy that combines a UHF data-link proxy and a commissioner
 * proxy. All three share one TelegramDevice, which is bound to the underlying Device. The timer
 * given to the constructor drives CycleThis, which cycles the base proxy, both sub-proxies and
 * then the device. Replacing the telegram device is passed on to both sub-proxies, and replacing
 * the device rebinds the shared telegram device.
 */
namespace Lorlerix.Device.PacificADL
{
    using System;
    using Lorlerix.API.CorrectionDevice;
    using Lorlerix.API.Tools;
    using IXMETRA.IO;
    using IXMETRA;

    /// <summary>
    /// I implement an RemoteADL link as the client side of a ServerSide / ClientSide relationship.
    /// </summary>
    public class RemoteADLProxy : CorrectionDeviceProxy
    {
        #region Constructor
        /// <summary>
        /// The host/port form wraps a CheckedClientSocketDevice and delegates to the device
        /// constructor.
        /// </summary>
        public RemoteADLProxy(Timer timer, string host, int port) : this(timer, new CheckedClientSocketDevice(host, port)) { }
        
        public RemoteADLProxy(Timer timer, Device device)
        {
            this.uhfLinkProxy = new UHFDataLinkProxy();
            this.commissionerProxy = new CommissionerProxy();

            // The telegram device must exist before Device is assigned, because the Device setter
            // writes through this.TelegramDevice.Device.
            this.TelegramDevice = new TelegramDevice();
            this.Device = device;

            // Cycling starts as soon as the constructor returns, driven by the timer's cycle
            // callback.
            timer.AddCycle(this.CycleThis);
        }
        #endregion

        #region Trans-API functionality
        public new TelegramDevice TelegramDevice
        {
            get
            {
                return base.TelegramDevice;
            }

            set
            {
                // Assigning the same instance again does nothing. A new one is passed to both
                // sub-proxies so all parts share a single telegram device.
                if (base.TelegramDevice == value)
                {
                    return;
                }

                base.TelegramDevice = value;
                this.uhfLinkProxy.TelegramDevice = value;
                this.commissionerProxy.TelegramDevice = value;
            }
        }

        public Device Device
        {
            get
            {
                return this.device;
            }

            set
            {
                this.device = value;
                // Only the shared telegram device is rebound. The sub-proxies reach the new device
                // through it.
                this.TelegramDevice.Device = value;
            }
        }
        #endregion

        #region API support
        public IUHFDataLinkConfig DataLink
        {
            get { return this.uhfLinkProxy; }
        }

        public ICommissioner Commissioner
        {
            get { return this.commissionerProxy; }
        }
        #endregion

        #region Cycling
        void CycleThis(object sender, EventArgs args)
        {
            // Order per tick: the base proxy cycle, the data-link proxy, the commissioner proxy,
            // and last the device.
            this.Cycle(sender, args);
            this.uhfLinkProxy.Cycle();
            this.commissionerProxy.Cycle();

            this.device.Cycle();
        }
        #endregion

        private UHFDataLinkProxy uhfLinkProxy;
        private CommissionerProxy commissionerProxy;
        private Device device;
    }
}
