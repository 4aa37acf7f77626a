namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// A demodulator that can be configured, with the station database it looks stations up in.
    /// </summary>
    public interface IDemodulatorConfig : IDemodulator, ICorrectionDeviceConfig
    {
        IStationDatabase StationsDB { get; set; }
    }
}
