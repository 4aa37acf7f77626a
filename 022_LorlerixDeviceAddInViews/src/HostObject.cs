using System;
using Lorlerix.API;
using System.Collections.Generic;
using Lorlerix.API.Logging;
using Lorlerix.Device.AddInAPIs;

namespace Lorlerix.Device.AddInViews
{
    /// <summary>
    /// Defines the interface to the host for reporting customer events and getting user and
    /// process details.
    /// </summary>
    public abstract class HostObject
    {
        /// <summary>
        /// Report theme change.
        /// </summary>
        public abstract void ReportThemeChange();

        /// <summary>
        /// Show the MGR alerts window.
        /// </summary>
        public abstract void ShowAlertsWindow();

        /// <summary>
        /// Gets an identifier for the MMI path of the host application.
        /// </summary>
        public abstract String MMIPath
        {
            // Read-only, so add-ins can read the host path but cannot redirect it.
            get;
        }

        /// <summary>
        /// Gets an identifier for the common path of the add-ins.
        /// </summary>
        public abstract String CommonPath
        {
            // Read-only; the host supplies this path, and add-ins cannot change it through this
            // view.
            get;
        }

        /// <summary>
        /// Gets or sets the unit ID.
        /// </summary>
        public abstract String UnitID
        {
            // Both get and set are abstract, so add-ins may write the unit ID as well as read it.
            get;
            set;
        }

        /// <summary>
        /// Settable from the add-in side, so add-ins can push a time to the host as well as read
        /// it.
        /// </summary>
        public abstract DateTime UTCTime
        {
            get;
            set;
        }

        /// <summary>
        /// Settable list through which the requested RTCM message types pass between host and
        /// add-ins.
        /// </summary>
        public abstract List<int> RTCMMessageTypes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets an event log, and information about the parent process.
        /// </summary>
        /// <param name="deviceType">The device type (L-Band, etc).</param>
        public abstract IEventLog GetEventLog(String deviceType);
        /// <summary>
        /// Looks up a module control by device ID, unlike GetEventLog, which takes a device type.
        /// </summary>
        public abstract IDeviceModuleControl GetModuleControl(string deviceID);

        /// <summary>
        /// Requests to start the algorithms for the channel.
        /// </summary>
        public abstract void RequestPosition(Int32 slot);

        /// <summary>
        /// Sets the position of the host.
        /// </summary>
        public abstract void NewPosition(double latitude, double longitude);

        /// <summary>
        /// Gets or sets the type of the position service in use.
        /// </summary>
        public abstract String ServiceType
        {
            get;
            set;
        }

        /// <summary>
        /// Requests external application from host.
        /// </summary>
        public abstract void RequestExternalApp(string appID);

        /// <summary>
        /// Gets the ip of the service machine that embeds the given device.
        /// </summary>
        public abstract String GetHost(string deviceType);

        /// <summary>
        /// Gets the service machine ip that embeds the device.
        /// </summary>
        /// <return> servicemachine ip for the device. </return>
        public abstract String GetServiceMachine(string deviceType);

        /// <summary>
        /// Requests a GNSS reset for the algorithms.
        /// </summary>
        public abstract void RequestGNSSResetForAlgorithms();

        /// <summary>
        /// Gets the port that the device connects to, typically the core/manual device connectivity port on the service machine.
        /// </summary>
        public abstract Int32 GetPort(String deviceType, String portName);
    }
}
