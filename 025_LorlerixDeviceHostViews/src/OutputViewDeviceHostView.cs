using System.ComponentModel;

namespace Lorlerix.Device.HostViews
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using API;
    using API.Device;
    using API.Logging;
    using AddInAPIs;
    using Lorlerix.PE;

    #region Host view class

    /// <summary>
    /// Base class for Device add-in UI of type OutputView
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="Lorlerix.Device.HostViews.IDeviceHostView" />
    public abstract class DeviceHostView : UserControl, IDeviceHostView
    {
        #region Public events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public abstract event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when module information item has changed.
        /// </summary>
        public abstract event EventHandler ModuleInformationChanged;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets window title.
        /// </summary>
        public abstract string Title { get; set; }

        /// <summary>
        /// Gets brief description of plugin.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Gets the version of the active plugin.
        /// </summary>
        public abstract Version LorlerixAddinVersion { get; }

        /// <summary>
        /// Gets the version of the active controller instance.
        /// </summary>
        public abstract Version LorlerixControllerVersion { get; }

        /// <summary>
        /// Gets the device manufacturer.
        /// </summary>
        public abstract string Manufacturer { get; }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        public abstract string Model { get; }

        /// <summary>
        /// Gets device type.
        /// </summary>
        public abstract string Type { get; }

        /// <summary>
        /// Gets or sets slot number (zero-based).
        /// </summary>
        public abstract int Slot { get; set; }

        /// <summary>
        /// Gets or sets device type designator.
        /// </summary>
        public abstract string DevType { get; set; }


        /// <summary>
        /// Gets expected filename of commissioning script.
        /// </summary>
        public abstract string CommissioningScriptPath { get; }

        /// <summary>
        /// Gets expected filename of operating mode script.
        /// </summary>
        public abstract string OperatingModeScriptPath { get; }

        /// <summary>
        /// Gets device module information.
        /// </summary>
        public abstract IModuleInformation ModuleInfo { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes the specified host object.
        /// </summary>
        /// <param name="hostObj">The host object.</param>
        public abstract void Initialize(HostObject hostObj);

        /// <summary>
        /// Sends the commissioning script.
        /// </summary>
        /// <param name="fullReset">if set to <c>true</c> perform a full unit reset first.</param>
        public abstract void SendCommissioningScript(bool fullReset);

        /// <summary>
        /// Sends the operating mode script.
        /// </summary>
        /// <param name="fullReset">if set to <c>true</c> perform a full unit reset first.</param>
        /// <param name="mode">Operating mode (abridged).</param>
        public abstract void SendOperatingModeScript(bool fullReset, string mode);
        
        /// <summary>
        /// Sends the card initialisation script.
        /// </summary>
        /// <param name="fullReset">if set to <c>true</c> perform a full unit reset first.</param>
        public abstract void SendCardInitialisationScript(bool fullReset);

        /// <summary>
        /// Performs a GNSS reset request for geodetic algorithms.
        /// </summary>
        public abstract void PerformResetForAlgorithms();

        /// <summary>
        /// Gets the current data logger object.
        /// </summary>
        public abstract ILoggerSet GetDataLogger();

        /// <summary>
        /// Has the add-in write a backup script of its current configuration.
        /// </summary>
        public abstract void GenerateCurrentConfigurationScript();

        /// <summary>
        /// Has the add-in remove its backup configuration script.
        /// </summary>
        public abstract void RemoveCurrentConfigurationScript();

        /// <summary>
        /// Called when theme change is reported from host.
        /// </summary>
        /// <param name="newTheme">The new theme.</param>
        public abstract void ThemeChangeReported(string newTheme);

        /// <summary>
        /// Attempt a GNSS reset request for algorithms (using current position).
        /// </summary>
        /// <returns><c>true</c> if allowed, <c>false</c> otherwise</returns>
        public abstract bool RequestPosition();

        /// <summary>
        /// Sends new position information to algorithms.
        /// </summary>
        /// <param name="latitude">Latitude in degrees.</param>
        /// <param name="longitude">Longitude in degrees.</param>
        public abstract void NewPosition(double latitude, double longitude);

        /// <summary>
        /// Called when opening the window.
        /// </summary>
        public abstract void OpenWindow();

        #endregion
    }

    #endregion

    #region Abstract Host object

    /// <summary>
    /// Base class for Lorlerix host objects exposed to add-ins.
    /// </summary>
    public abstract class HostObject
    {
        /// <summary>
        /// Application requested event handler delegate
        /// </summary>
        public delegate void ApplicationRequestHandler(HostObject host, string appID);

        /// <summary>
        /// UnitID changed event.
        /// </summary>
        public event EventHandler UnitIDChanged;

        /// <summary>
        /// UTCTime changed event.
        /// </summary>
        public event EventHandler UTCTimeChanged;

        /// <summary>
        /// RTCMMessageTypes changed event.
        /// </summary>
        public event EventHandler RTCMMessageTypesChanged;

        /// <summary>
        /// ServiceType changed event.
        /// </summary>
        public event EventHandler ServiceTypeChanged;

        /// <summary>
        /// Application requested
        /// </summary>
        public event ApplicationRequestHandler ApplicationRequested;

        /// <summary>
        /// Gets or sets the Lorlerix version.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Null until the host assigns a value.
        /// </summary>
        private string unitID;

        /// <summary>
        /// UnitID property
        /// </summary>
        public virtual string UnitID
        {
            // Overrides of these virtual properties must raise the matching Changed event
            // themselves or call the base setter, or subscribers will stop being notified.
            get
            {
                return unitID;
            }

            // The event fires on every assignment, even when the new value equals the old one.
            // Handlers should therefore tolerate repeated notifications.
            set
            {
                // The field is stored before the event is raised, so handlers that read UnitID see
                // the new value.
                unitID = value;

                // With no subscribers the assignment still takes effect; only the notification is
                // skipped.
                if (UnitIDChanged != null)
                {
                    UnitIDChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Holds DateTime.MinValue until the host first assigns a time.
        /// </summary>
        private DateTime utcTime;

        /// <summary>
        /// UTCTime property
        /// </summary>
        public virtual DateTime UTCTime
        {
            get
            {
                return utcTime;
            }

            // Handlers run synchronously on the thread that assigns the value. A slow handler
            // delays the setter's caller.
            set
            {
                // The field is stored before notifying, so handlers that read UTCTime get this
                // value.
                utcTime = value;

                if (UTCTimeChanged != null)
                {
                    UTCTimeChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Starts as an empty list, not null, so readers can enumerate it before any value has been
        /// assigned.
        /// </summary>
        private List<int> rtcmMessageTypes = new List<int>();

        /// <summary>
        /// RTCMMessageTypes property
        /// </summary>
        public virtual List<int> RTCMMessageTypes
        {
            // Returns the stored list itself, so a caller holding it shares one instance with
            // every other caller.
            get
            {
                return rtcmMessageTypes;
            }

            // Only assigning a list raises RTCMMessageTypesChanged. Adding to or removing from the
            // list returned by the getter changes what listeners see, but raises no event. A null
            // value is stored as given, and the getter then returns null.
            set
            {
                rtcmMessageTypes = value;

                if (RTCMMessageTypesChanged != null)
                {
                    RTCMMessageTypesChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        private string serviceType;

        /// <summary>
        /// ServiceType property
        /// </summary>
        public virtual string ServiceType
        {
            get
            {
                return serviceType;
            }

            // As with the other properties, the event is raised unconditionally after the store,
            // including for an unchanged or null value.
            set
            {
                serviceType = value;

                if (ServiceTypeChanged != null)
                {
                    ServiceTypeChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the data logger proxy of the host.
        /// </summary>
        public abstract DataLoggerProxy DataLoggerProxy { get; set; }

        /// <summary>
        /// Reports the theme change.
        /// </summary>
        public abstract void ReportThemeChange();

        /// <summary>
        /// Shows the alerts window.
        /// </summary>
        public abstract void ShowAlertsWindow();

        /// <summary>
        /// Gets IP-address for specified device host.
        /// </summary>
        /// <param name="deviceType">Type of the device.</param>
        /// <returns></returns>
        public abstract string GetHost(string deviceType);

        /// <summary>
        /// Gets machine name hosting this service for specified device host.
        /// </summary>
        /// <param name="deviceType">Type of the device.</param>
        /// <returns></returns>
        public abstract string GetServiceMachine(string deviceType);

        /// <summary>
        /// Gets IP-port for specified device host.
        /// </summary>
        /// <param name="deviceType">Type of the device.</param>
        /// <param name="portName">Name of the port.</param>
        /// <returns></returns>
        public abstract int GetPort(string deviceType, string portName);

        /// <summary>
        /// Gets path to mmi folder.
        /// </summary>
        public abstract string MMIPath { get; }

        /// <summary>
        /// Gets path to common folder.
        /// </summary>
        public abstract string CommonPath { get; }

        /// <summary>
        /// Called when add-in requests an external application.
        /// </summary>
        /// <param name="appID">The application ID.</param>
        public virtual void RequestExternalApp(string appID)
        {
           // When nothing is subscribed, the request is dropped with no error or return value, so
           // the add-in cannot tell whether it was handled.
           if (ApplicationRequested != null)
           {
                // The appID is passed through unchecked, and the host object itself is the sender.
                // Handlers are responsible for interpreting or rejecting the ID.
                ApplicationRequested(this, appID);
           }
        }

        /// <summary>
        /// Gets the event log for specified instance
        /// </summary>
        /// <param name="deviceType">Type of the device.</param>
        /// <returns></returns>
        public abstract IEventLog GetEventLog(string deviceType);

        /// <summary>
        /// Gets the module control.
        /// </summary>
        /// <param name="deviceID">The device ID.</param>
        /// <returns></returns>
        public abstract IDeviceModuleControl GetModuleControl(string deviceID);

        /// <summary>
        /// Performs the GNSS reset for algorithms (use current position).
        /// </summary>
        public abstract void RequestGNSSResetForAlgorithms();

        /// <summary>
        /// Requests a Position reset for a GPS card.
        /// </summary>
        /// <param name="slot">The slot.</param>
        public abstract void RequestPosition(int slot);

        /// <summary>
        /// New Position coordinates to be sent to card
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        public abstract void NewPosition(double latitude, double longitude);
    }

    #endregion
}
