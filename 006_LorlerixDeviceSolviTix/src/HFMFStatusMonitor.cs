using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// Manages status monitoring for a device. Contains the core monitoring
    /// features of a base-station-only mask together with some HP/XP/HF/MF-
    /// specific monitoring elements.
    /// </summary>
    public class HFMFStatusMonitor : CorrectionDeviceStatusMonitor
    {
        #region Member data

        ICorrectionDevice device;

        #endregion

        #region Constructor

        public HFMFStatusMonitor()
        {
            GGAMonitor = new NMEAMonitor();
            GGAMonitor.StatusName = "Autodist";
            // The GGA monitor starts disabled and is enabled only in Distance mode, where position
            // feeds station selection.
            GGAMonitor.Thresholds.Update(30, 60, 300);
            GGAMonitor.MatchOnly("GPGGA");
            GGAMonitor.Enabled = false;

            AddMonitor(GGAMonitor);
        }

        #endregion

        /// <summary>
        /// The NMEAMonitor for the GGA position
        /// </summary>
        public NMEAMonitor GGAMonitor { get; private set; }

        /// <summary>
        /// Starts the operation of all monitoring devices
        /// </summary>
        /// <param name="device">The correction device controller</param>
        /// <param name="connections">Provides access to the connectivity specification</param>
        /// <param name="ggaHost">The host from which to connect for GGA messages</param>
        /// <param name="ggaPort">The port for the GGA connection</param>
        public void StartAll(ICorrectionDevice device, IConnectivity connections, string ggaHost, int ggaPort)
        {
            this.device = device;
            // The handler is subscribed before base.StartAll, so no mode change is missed. It is
            // applied once more below to catch the current mode.
            device.OperatingModeChanged += EnableGGAAccordingToOperatingMode;

            base.StartAll(device, connections);

            EnableGGAAccordingToOperatingMode();
            GGAMonitor.Start(ggaHost, ggaPort);
        }

        public override void Stop()
        {
            // After Stop, GGAMonitor is null, so Cycle and a late mode event would throw; Stop
            // must come last.
            GGAMonitor = null;

            if (device != null)
                device.OperatingModeChanged -= EnableGGAAccordingToOperatingMode;

            base.Stop();
        }

        public override void Cycle()
        {
            base.Cycle();

            GGAMonitor.Cycle();
        }

        void EnableGGAAccordingToOperatingMode()
        {
            GGAMonitor.Enabled = (device.OperatingMode == HFMFMode.Distance);
        }
    }
}
