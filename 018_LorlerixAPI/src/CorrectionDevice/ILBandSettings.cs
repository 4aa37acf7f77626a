using System;
using Lorlerix.API;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Settings defined for LBand
    /// </summary>
    public interface ILBandSettings
    {
        /// <summary>
        /// Device Control Object Identifier
        /// </summary>
        int ControlNmr { get; }
        /// <summary>
        /// Device Control Host
        /// </summary>
        string ControlHost { get; }
        /// <summary>
        /// Device Control Port
        /// </summary>
        string ControlPort { get; }
        /// <summary>
        /// Logging for Device Control
        /// </summary>
        string ControlLogging { get; }
        /// <summary>
        /// Type of Controller
        /// </summary>
        string ControlType { get; }

        /// <summary>
        /// Configuration Threshold for LBand Error age
        /// </summary>
        double LBandErrorAge { get; }
        /// <summary>
        /// Configuration Threshold for LBand Warning age
        /// </summary>
        double LBandWarningAge { get; }

        /// <summary>
        /// Port an Lband Demodulator is connected to.
        /// </summary>
        string LBR1Port { get; }
    }
}
