/*
 * Adds a monitor for GPGGA sentences from a separate host and port to the base correction-device
 * monitoring, and switches it on only while the device is in Distance mode. StartAll stores the
 * device, subscribes to its mode changes and starts the base monitors before the GGA monitor; Stop
 * removes that subscription.
 */
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// Remote status monitor for the HFMF correction device, including its GGA feed.
    /// </summary>
    public class RemoteHFMFStatusMonitor : RemoteCorrectionDeviceStatusMonitor
    {
        public RemoteHFMFStatusMonitor()
        {
            GGAMonitor = new NMEAMonitor();
            GGAMonitor.StatusName = "Autodist";
            GGAMonitor.Thresholds.Update(30.0, 60.0, 300.0);
            GGAMonitor.MatchOnly("GPGGA");
            // Stays disabled until StartAll applies the device's current mode.
            GGAMonitor.Enabled = false;
            AddMonitor(GGAMonitor);
        }
        public NMEAMonitor GGAMonitor { get; private set; }

        private ICorrectionDevice device;

        public void StartAll(Lorlerix.API.CorrectionDevice.ICorrectionDevice device, Lorlerix.API.Device.IConnectivity connections, string ggaHost, int ggaPort)
        {
            this.device = device;
            device.OperatingModeChanged += EnableGGAAccordingToOperatingMode;
            base.StartAll(device, connections);
            // The event only reports later changes, so the mode at start is applied once here.
            EnableGGAAccordingToOperatingMode();
            GGAMonitor.Start(ggaHost, ggaPort);
        }

        public override void Stop()
        {
            GGAMonitor = null;
            if (device != null)
            {
                // Unsubscribing keeps the device from calling into this monitor after Stop.
                device.OperatingModeChanged -= EnableGGAAccordingToOperatingMode;
            }
            base.Stop();
        }

        public override void Cycle()
        {
            base.Cycle();
            GGAMonitor.Cycle();
        }

        private void EnableGGAAccordingToOperatingMode()
        {
            // Any mode other than Distance disables the GGA monitor.
            GGAMonitor.Enabled = device.OperatingMode == HFMFMode.Distance;
        }
    }
}
