using System.AddIn.Pipeline;

namespace Lorlerix.Device.Contracts
{
    /// <summary>
    /// Contract for GNSS receiver add-ins.
    /// </summary>
    [AddInContract]
    public interface IGPSContract : IDeviceContract
    {
    }
}
