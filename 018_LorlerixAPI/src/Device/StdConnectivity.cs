/*
 * A plain mutable IConnectivity that holds a host name, a configuration port and two data ports,
 * with a copy constructor and a compact text form.
 */
namespace Lorlerix.API.Device
{
    /// <summary>
    /// A settable network endpoint: a host with a configuration port and two data ports.
    /// </summary>
    public class StdConnectivity : IConnectivity
    {
        public StdConnectivity()
        {
            // Host starts as an empty string rather than null, and all ports start at 0.
            Host = "";
        }

        public StdConnectivity(string host, int configPort, int primaryDataPort, int secondaryDataPort)
        {
            Host = host;
            ConfigPort = configPort;
            PrimaryDataPort = primaryDataPort;
            SecondaryDataPort = secondaryDataPort;
        }

        /// <summary>
        /// Copies the four values once; later changes to connectivity are not seen here.
        /// </summary>
        public StdConnectivity(IConnectivity connectivity)
            : this(connectivity.Host, connectivity.ConfigPort, connectivity.PrimaryDataPort, connectivity.SecondaryDataPort)
        {
        }

        public string Host { get; set; }
        public int ConfigPort { get; set; }
        public int PrimaryDataPort { get; set; }
        public int SecondaryDataPort { get; set; }

        /// <summary>
        /// For example, host "rx" with ports 3001, 3002 and 3003 gives "rx:3001/3002/3003".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}/{2}/{3}", Host, ConfigPort, PrimaryDataPort, SecondaryDataPort);
        }
    }
}
