using System.AddIn.Pipeline;

namespace Lorlerix.Device.Contracts
{
    /// <summary>
    /// Contract for L-band receiver add-ins.
    /// </summary>
    [AddInContract]
    public interface ILBandContract : IDeviceContract
    {
        string UnitId { get; }
    }
}
