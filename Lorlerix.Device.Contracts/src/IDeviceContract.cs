/*
 * Defines what the host can read and call on any device add-in. This covers identity and version
 * details, slot and type, commissioning and operating-mode scripts, resets for the algorithms, the
 * data logger, theme changes and position exchange. Property changes and module information
 * changes are reported through the two events.
 */
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.ComponentModel;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.Contracts
{
    /// <summary>
    /// Contract between the host and a device add-in.
    /// </summary>
    [AddInContract]
    public interface IDeviceContract : IContract
    {
        event PropertyChangedEventHandler PropertyChanged;

        event EventHandler ModuleInformationChanged;

        string Title { get; set; }

        string Description { get; }

        Version LorlerixAddinVersion { get; }

        Version LorlerixControllerVersion { get; }

        string Manufacturer { get; }

        string Model { get; }

        string Type { get; }

        int Slot { get; set; }

        string DevType { get; set; }

        string CommissioningScriptPath { get; }

        string OperatingModeScriptPath { get; }

        IModuleInformation ModuleInfo { get; }

        void OpenWindow();

        /// <summary>
        /// The add-in receives the host contract here, which is what it later calls back through.
        /// </summary>
        void Initialize(IHostObjectContract host);

        /// <summary>
        /// The flag chooses a full reset as part of sending the script.
        /// </summary>
        void SendCommissioningScript(bool fullReset);

        void SendOperatingModeScript(bool fullReset, string mode);

        void SendCardInitialisationScript(bool fullReset);

        void PerformResetForAlgorithms();

        ILoggerSet GetDataLogger();

        void GenerateCurrentConfigurationScript();

        void RemoveCurrentConfigurationScript();

        void ThemeChangeReported(string newTheme);

        bool RequestPosition();

        /// <summary>
        /// The host passes a new latitude and longitude to the add-in.
        /// </summary>
        void NewPosition(double latitude, double longitude);
    }
}
