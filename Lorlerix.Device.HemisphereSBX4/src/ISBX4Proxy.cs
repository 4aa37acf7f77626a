using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.HemisphereSBX4
{
    /// <summary>
    /// What a program holds of an SBX-4, whether it drives the receiver itself or a remote
    /// instance does.
    /// </summary>
    public interface ISBX4Proxy
    {
        ICorrectionDeviceConfig CorrectionDeviceConfig { get; }

        IWatchDog WatchDog { get; }
    }
}
