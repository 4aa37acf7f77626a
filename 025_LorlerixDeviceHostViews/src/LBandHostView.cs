namespace Lorlerix.Device.HostViews
{

  /// <summary>
  /// Interface for Device add-in UI host object for LBand implementation
  /// </summary>
  public interface LBandHostView : IDeviceHostView
  {
    /// <summary>
    /// Gets unit ID (reinterpretted as service ID).
    /// </summary>
    string UnitID { get; }
  }
}
