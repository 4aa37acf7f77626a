/*
 * Wraps a device connection in a GNSS proxy driven by a shared timer. Each timer cycle first runs
 * the underlying device and then the proxy's own cycle. The host-and-port constructor connects
 * through a checked client socket.
 */
using System;
using IXMETRA.IO;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Remote Proxy for a Welterex receiver.
    /// </summary>
    public class RemoteOem6 : GNSSDeviceProxy
    {
        private IXMETRA.IO.Device device;

        public RemoteOem6(IXMETRA.Timer timer, string host, int port) 
            : this(timer, new CheckedClientSocketDevice(host, port))
        {
        }

        public RemoteOem6(IXMETRA.Timer timer, IXMETRA.IO.Device device)
            : base(timer)
        {
            // Must come before Device is assigned, because the Device setter writes through
            // TelegramDevice.
            this.TelegramDevice = new TelegramDevice();
            this.Device = device;
            // Registered before Cycle, so device I/O runs first on each tick.
            timer.AddCycle(new EventHandler(this.CycleDevice));
            timer.AddCycle(new EventHandler(this.Cycle));
        }

        public IXMETRA.IO.Device Device
        {
            get { return device; }
            set
            {
                // Keeps the telegram layer on the same device as the one cycled here.
                device = value;
                this.TelegramDevice.Device = value;
            }
        }

        void CycleDevice(object sender, EventArgs args)
        {
            device.Cycle();
        }
    }
}
