/*
 * Lists the host services an add-in can call. These include host, machine and port lookup per
 * device type, shared paths and unit settings, event logs and module control, external
 * applications, GNSS reset requests and position requests and updates.
 */
using System;
using System.AddIn.Contract;
using System.Collections.Generic;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInAPIs;

namespace Lorlerix.Device.Contracts
{
    /// <summary>
    /// Contract through which add-ins call back into the host.
    /// </summary>
    public interface IHostObjectContract : IContract
    {
        void ReportThemeChange();

        void ShowAlertsWindow();

        string GetHost(string deviceType);

        string GetServiceMachine(string deviceType);

        int GetPort(string deviceType, string portName);

        string MMIPath { get; }

        string CommonPath { get; }

        string UnitID { get; set; }

        DateTime UTCTime { get; set; }

        List<int> RTCMMessageTypes { get; set; }

        string ServiceType { get; set; }

        IEventLog GetEventLog(string deviceType);

        /// <summary>
        /// Returns the control of one module, looked up by device ID.
        /// </summary>
        IDeviceModuleControl GetModuleControl(string deviceID);

        void RequestExternalApp(string appID);

        void RequestGNSSResetForAlgorithms();

        /// <summary>
        /// Asks the module in the given slot for a position.
        /// </summary>
        void RequestPosition(int slot);

        void NewPosition(double latitude, double longitude);
    }
}
