using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Describes a group of messages sent from the LBand Controller.
    /// </summary>
    public interface ILBandMessage : ICheckedMessage
    {
        // empty
    }
}
