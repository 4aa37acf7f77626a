using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// A proxy for a HF/MF correction device. Provides a local environment
    /// capable of viewing status and configuration from a remote
    /// controller.
    /// </summary>
    public class RemoteHFMF : CorrectionDeviceProxy
    {
        #region Fields

        IXMETRA.IO.Device device;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="timer">The application timer</param>
        /// <param name="host">Address of the server host</param>
        /// <param name="port">Port on which to connect</param>
        public RemoteHFMF(Timer timer, string host, int port) : this(timer, new CheckedClientSocketDevice(host, port))
        {
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="timer">The application timer</param>
        /// <param name="device">A device over which to communicate</param>
        public RemoteHFMF(Timer timer, IXMETRA.IO.Device device)
        {
            // The telegram device must exist before Device is assigned, because the setter sets
            // its Device.
            TelegramDevice = new TelegramDevice();
            Device = device;

            // The transport cycles before the proxy on each timer tick, in the order they were
            // added.
            timer.AddCycle(new EventHandler(CycleDevice));
            timer.AddCycle(new EventHandler(Cycle));
        }

        #endregion

        public IXMETRA.IO.Device Device
        {
            get { return device; }

            // Changing Device also moves the telegram layer onto the new transport.
            set
            {
                device = value;
                TelegramDevice.Device = value;
            }
        }

        void CycleDevice(object sender, EventArgs args)
        {
            device.Cycle();
        }
    }
}
