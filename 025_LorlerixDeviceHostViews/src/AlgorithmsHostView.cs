using System.Collections.Generic;
using Lorlerix.API;
using Lorlerix.API.Device;

namespace Lorlerix.Device.HostViews
{
  /// <summary>
  /// Interface for Device add-in UI for virtual Algorithms
  /// </summary>
  public interface AlgorithmsHostView : IDeviceHostView
  {
    /// <summary>
    /// Gets the position mode of the current algorithms.
    /// </summary>
    PositionMode PositionMode { get; }

    /// <summary>
    /// Gets the primary service of the current algorithms.
    /// </summary>
    PositionService PrimaryService { get; }

    /// <summary>
    /// Gets the description of the primary service in use.
    /// </summary>
    string PrimaryServiceDescription { get; }

    /// <summary>
    /// Gets a value indicating whether [supports HF] calculations.
    /// </summary>
    bool HasHF { get; }

    /// <summary>
    /// Gets a value indicating whether [supports INI file] configuration.
    /// </summary>
    bool HasIniFile { get; }

    /// <summary>
    /// Gets the UTC time derived from output.
    /// </summary>
    System.DateTime UTCTime { get; }

    /// <summary>
    /// Sets the state of an external input.
    /// </summary>
    /// <param name="number">Input number, beginning at 1.</param>
    /// <param name="enable">Enable on <c>true</c> else set to disable.</param>
    /// <param name="restartAlgorithms">if set to <c>true</c> restart algorithm module.</param>
    void SetExternalInput(int number, bool enable, bool restartAlgorithms);

    /// <summary>
    /// Gets the specified output numver
    /// </summary>
    /// <param name="number">Output number beginning at 1.</param>
    /// <returns></returns>
    List<string> GetOutput(int number);

    /// <summary>
    /// Gets Position formatted output
    /// </summary>
    /// <param name="number">Output number beginning at 1.</param>
    /// <returns>Formatted outout.</returns>
    string GetAlgorithmsOutput(int number);

    /// <summary>
    /// Gets a list containing all outputs (position and others) of the current instance.
    /// </summary>
    List<string> TheOutputList { get; }

    /// <summary>
    /// Sets the RTCM message types.
    /// </summary>
    /// <param name="types">A list of message types.</param>
    void SetRTCMMessageTypes(List<int> types);
  }
}
