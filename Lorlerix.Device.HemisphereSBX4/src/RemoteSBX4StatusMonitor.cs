using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.Device.HemisphereSBX4
{
    /// <summary>
    /// Remote status monitor for the SBX-4, including the GGA feed that the distance mode
    /// follows.
    /// </summary>
    public class RemoteSBX4StatusMonitor : RemoteCorrectionDeviceStatusMonitor
    {
        ICorrectionDevice device;

        public RemoteSBX4StatusMonitor()
        {
            // The feed only counts in distance mode, so the monitor starts disabled until the
            // receiver's mode is known.
            GGAMonitor = new NMEAMonitor();
            GGAMonitor.StatusName = "Autodist";
            GGAMonitor.Thresholds.Update(30.0, 60.0, 300.0);
            GGAMonitor.MatchOnly("GPGGA");
            GGAMonitor.Enabled = false;
            AddMonitor(GGAMonitor);
        }

        public NMEAMonitor GGAMonitor { get; private set; }

        public void StartAll(ICorrectionDevice device, IConnectivity connections, string ggaHost, int ggaPort)
        {
            this.device = device;
            device.OperatingModeChanged += EnableGGAAccordingToOperatingMode;
            base.StartAll(device, connections);
            EnableGGAAccordingToOperatingMode();
            GGAMonitor.Start(ggaHost, ggaPort);
        }

        public override void Stop()
        {
            GGAMonitor = null;
            if (device != null)
            {
                device.OperatingModeChanged -= EnableGGAAccordingToOperatingMode;
            }
            base.Stop();
        }

        public override void Cycle()
        {
            base.Cycle();
            GGAMonitor.Cycle();
        }

        void EnableGGAAccordingToOperatingMode()
        {
            GGAMonitor.Enabled = device.OperatingMode == SBX4Mode.Distance;
        }
    }
}
