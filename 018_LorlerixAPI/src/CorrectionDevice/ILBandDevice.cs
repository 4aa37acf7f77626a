namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// An L-band device as a host add-in sees it: the demodulator it controls.
    /// </summary>
    public interface ILBandDevice
    {
        IDemodulatorConfig Controller { get; }
    }
}
