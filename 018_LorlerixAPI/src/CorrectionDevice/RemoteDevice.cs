namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// The first telegram header ID of the remote device family.
    /// </summary>
    public enum RemoteDeviceType
    {
        Lband = 66,
    }

    /// <summary>
    /// The second telegram header ID of each remote part ('U', 'C', 'M', 'D', '3').
    /// </summary>
    public enum RemoteDevice
    {
        Demodulator = 85,
        CorrectionDevice = 67,
        Module = 77,
        DeviceDirect = 68,
        WatchDog = 51,
    }
}
