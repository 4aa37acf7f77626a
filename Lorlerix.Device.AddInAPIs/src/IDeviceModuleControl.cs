using System;
using System.Collections.Generic;
using Lorlerix.API.Tools;

namespace Lorlerix.Device.AddInAPIs
{
    /// <summary>
    /// Control of one LD6 module (slot) as handed to add-ins by the host.
    /// </summary>
    public interface IDeviceModuleControl
    {
        /// <summary>
        /// Gets the device type of the module.
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Gets the device model of the module.
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Gets the slot the module is fitted in.
        /// </summary>
        int Slot { get; }

        /// <summary>
        /// Gets whether the antenna bias is on.
        /// </summary>
        bool IsAntennaBiasSet { get; }

        /// <summary>
        /// Gets the software versions known for each hardware version.
        /// </summary>
        Dictionary<string, List<Version>> HardwareSoftwareVersions { get; }

        /// <summary>
        /// Switches the antenna bias on or off.
        /// </summary>
        void SetAntennaBias(bool on);

        /// <summary>
        /// Resets and power-cycles the module.
        /// </summary>
        void PerformReset();

        /// <summary>
        /// Resets the module and commissions it again through the monitor.
        /// </summary>
        void PerformFactoryReset(ICommissioningMonitor monitor);
    }
}
