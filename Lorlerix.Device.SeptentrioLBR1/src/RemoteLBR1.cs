using System;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// Remote proxy for the LBR1 service's demodulator (its telegram port, e.g. 7003).
    /// </summary>
    public class RemoteLBR1 : DemodulatorProxy
    {
        private IXMETRA.IO.Device device;

        public RemoteLBR1(IXMETRA.Timer timer, string host, int port)
            : this(timer, new CheckedClientSocketDevice(host, port))
        {
        }

        public RemoteLBR1(IXMETRA.Timer timer, IXMETRA.IO.Device device)
        {
            TelegramDevice = new TelegramDevice();
            Device = device;
            timer.AddCycle(new EventHandler(CycleDevice));
            timer.AddCycle(new EventHandler(Cycle));
        }

        public IXMETRA.IO.Device Device
        {
            get { return device; }
            set
            {
                device = value;
                TelegramDevice.Device = value;
            }
        }

        private void CycleDevice(object sender, EventArgs args)
        {
            device.Cycle();
        }
    }
}
