/*
 * Adds a comms monitor named "Device Monitor" to the base set of correction-device status
 * monitors. StartAll starts it against the host's secondary data port after the base monitors
 * start, and Cycle drives it after the base cycle. Stop drops the monitor and then stops the base.
 * RemotePCADLStatusMonitor only forwards to this behaviour.
 */
namespace Lorlerix.Device.PacificADL
{
    using Lorlerix.API.CorrectionDevice;
    using Lorlerix.API.Device;
    using Lorlerix.API.Tools.StatusMonitor;

    /// <summary>
    /// I am a device status monitor.
    /// </summary>
    public class PCADLStatusMonitor : CorrectionDeviceStatusMonitorBase
    {
        public PCADLStatusMonitor()
        {
            //  Debug monitor
            this.DebugMonitor = new CommsMonitor();
            this.DebugMonitor.StatusName = "Device Monitor";
            // The three thresholds are passed as given to the monitor's threshold set.
            this.DebugMonitor.Thresholds.Update(20.0, 30.0, 60.0);
            this.DebugMonitor.Enabled = true;
            this.AddMonitor(this.DebugMonitor);
        }

        public override void Stop()
        {
            // After Stop the property is null. StartAll and Cycle both dereference it, so neither
            // may be called on this instance afterwards.
            this.DebugMonitor = null;
            base.Stop();
        }


        public CommsMonitor DebugMonitor
        {
            get;
            private set;
        }

        public override void StartAll(ICorrectionDevice device, IConnectivity connections)
        {
            base.StartAll(device, connections);
            // The base monitors start first, then the debug monitor connects to connections.Host
            // on connections.SecondaryDataPort.
            this.DebugMonitor.Start(connections.Host, connections.SecondaryDataPort);
        }

        public override void Cycle()
        {
            base.Cycle();

            this.DebugMonitor.Cycle();
        }
    }

    /// <summary>
    /// I am a device status monitor with additional support for remote monitors.
    /// </summary>
    public class RemotePCADLStatusMonitor : PCADLStatusMonitor
    {
        public RemotePCADLStatusMonitor()
        {
        }

        /// <summary>
        /// Both overrides only call the base, so the remote variant currently behaves exactly like
        /// PCADLStatusMonitor.
        /// </summary>
        public override void StartAll(ICorrectionDevice device, IConnectivity connections)
        {
            base.StartAll(device, connections);
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}
