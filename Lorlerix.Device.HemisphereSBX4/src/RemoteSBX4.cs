using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.HemisphereSBX4
{
    /// <summary>
    /// A proxy for an SBX-4 driven by another program: mode, channel and watchdog come over
    /// telegrams from that program's CorrectionDeviceStub.
    /// </summary>
    public class RemoteSBX4 : CorrectionDeviceProxy, ISBX4Proxy
    {
        IXMETRA.IO.Device device;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="timer">The application timer</param>
        /// <param name="host">Address of the server host</param>
        /// <param name="port">Port on which to connect</param>
        public RemoteSBX4(Timer timer, string host, int port)
        {
            TelegramDevice = new TelegramDevice();
            device = new CheckedClientSocketDevice(host, port);
            TelegramDevice.Device = device;

            timer.AddCycle(new EventHandler(CycleDevice));
            timer.AddCycle(new EventHandler(Cycle));
        }

        public ICorrectionDeviceConfig CorrectionDeviceConfig
        {
            get { return this; }
        }

        void CycleDevice(object sender, EventArgs args)
        {
            device.Cycle();
        }
    }
}
