namespace Lorlerix.Device.Topcon112T
{
    internal enum ConnectionState
    {
        unKnown,
        gpsSerial,
        gpsTCP
    }

    internal enum ErrorState
    {
        Good,
        Warning,
        Error
    }
}
