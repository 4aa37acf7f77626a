namespace Lorlerix.Device.HostViews
{
  /// <summary>
  /// Interface for Device add-in UI host object for GPS implementation
  /// </summary>
  public interface GPSHostView : IDeviceHostView
  {
  }
}
