using Lorlerix.API.Device;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Health of a GNSS receiver seen through its proxy: replies on the control link, positions,
    /// NMEA on the primary data port, raw data on the secondary data port, and the number of
    /// satellites, which the owner sets.
    /// </summary>
    public class RemoteGNSSStatusMonitor : StatusMonitorSet
    {
        public RemoteGNSSStatusMonitor()
        {
            ControlMonitor = new DeviceDirectMonitor();
            ControlMonitor.StatusName = "Config Port";
            AddMonitor(ControlMonitor);

            PositionMonitor = new PositionMonitor();
            PositionMonitor.StatusName = "Position";
            AddMonitor(PositionMonitor);

            NMEAMonitor = new NMEAMonitor();
            NMEAMonitor.StatusName = "NMEA";
            AddMonitor(NMEAMonitor);

            RawMonitor = new CommsMonitor();
            RawMonitor.StatusName = "Raw";
            AddMonitor(RawMonitor);

            SVCountMonitor = new RangedValueMonitor();
            SVCountMonitor.StatusName = "No of satellites";
            AddMonitor(SVCountMonitor);
        }

        public DeviceDirectMonitor ControlMonitor { get; private set; }
        public PositionMonitor PositionMonitor { get; private set; }
        public NMEAMonitor NMEAMonitor { get; private set; }
        public CommsMonitor RawMonitor { get; private set; }
        public RangedValueMonitor SVCountMonitor { get; private set; }

        /// <summary>
        /// Watches the device's control link and positions, and opens sockets of its own to the
        /// host's primary (NMEA) and secondary (raw) data ports.
        /// </summary>
        public void StartAll(IGNSSDevice device, IConnectivity connections)
        {
            ControlMonitor.Device = device.Control.Device as IDeviceDirect;
            ControlMonitor.Start();
            PositionMonitor.Observation = device.Observation;
            PositionMonitor.Start();
            NMEAMonitor.Start(connections.Host, connections.PrimaryDataPort);
            RawMonitor.Start(connections.Host, connections.SecondaryDataPort);
            SVCountMonitor.Start(0);
        }

        /// <summary>
        /// Reads the two data sockets; to be called on every tick.
        /// </summary>
        public void Cycle()
        {
            NMEAMonitor.Cycle();
            RawMonitor.Cycle();
        }
    }
}
