namespace Lorlerix.Device.HostViews
{
    using System;
    using System.ComponentModel;
    using API.Logging;

    /// <summary>
    /// Interface for Device add-in UI
    /// </summary>
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    public interface IDeviceHostView
  {
    #region Public events

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    event PropertyChangedEventHandler PropertyChanged;

    #endregion

    /// <summary>
    /// Occurs when module information item has changed.
    /// </summary>
    event EventHandler ModuleInformationChanged;

    /// <summary>
    /// Called when opening the view.
    /// </summary>
    void OpenWindow();

    /// <summary>
    /// Gets or sets window title set by controller.
    /// </summary>
    string Title { get; set; }

    /// <summary>
    /// Gets brief description of plugin.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gets the version of the active Lorlerix addin.
    /// </summary>
    Version LorlerixAddinVersion { get; }

    /// <summary>
    /// Gets the version of the active Lorlerix.Device.Controller
    /// </summary>
    Version LorlerixControllerVersion { get; }

    /// <summary>
    /// Gets the device manufacturer.
    /// </summary>
    string Manufacturer { get; }

    /// <summary>
    /// Gets the device model.
    /// </summary>
    string Model { get; }

    /// <summary>
    /// Gets device type.
    /// </summary>
    string Type { get; }

    /// <summary>
    /// Gets or sets slot number (zero-based).
    /// </summary>
    int Slot { get; set; }

    /// <summary>
    /// Gets or sets device type designator.
    /// </summary>
    string DevType { get; set; }

    /// <summary>
    /// Gets commissioning script expected filename.
    /// </summary>
    string CommissioningScriptPath { get; }

    /// <summary>
    /// Gets operating mode script expected file name.
    /// </summary>
    string OperatingModeScriptPath { get; }

    /// <summary>
    /// Initializes the specified host object.
    /// </summary>
    /// <param name="hostObj">The host object.</param>
    void Initialize(HostObject hostObj);

    /// <summary>
    /// Sends the commissioning script.
    /// </summary>
    /// <param name="fullReset">if set to <c>true</c> perform a full unit reset first.</param>
    void SendCommissioningScript(bool fullReset);

    /// <summary>
    /// Sends the operating mode script.
    /// </summary>
    /// <param name="fullReset">if set to <c>true</c> perform a full unit reset first.</param>
    /// <param name="mode">Operating mode (abridged).</param>
    void SendOperatingModeScript(bool fullReset, string mode);

    /// <summary>
    /// Sends the card initialisation script.
    /// </summary>
    /// <param name="fullReset">if set to <c>true</c> perform a full unit reset first.</param>
    void SendCardInitialisationScript(bool fullReset);

    /// <summary>
    /// Performs a GNSS reset request for algorithms.
    /// </summary>
    void PerformResetForAlgorithms();

    /// <summary>
    /// Gets the current data logger object.
    /// </summary>
    ILoggerSet GetDataLogger();

    /// <summary>
    /// Called when theme change is reported from host.
    /// </summary>
    /// <param name="newTheme">The new theme.</param>
    void ThemeChangeReported(string newTheme);
  }
}
