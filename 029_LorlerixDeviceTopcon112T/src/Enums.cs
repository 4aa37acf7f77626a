namespace Lorlerix.Device.Topcon112T
{
    internal enum ConnectionState
    {
        unKnown,
        gpsSerial,
        gpsTCP
    }

    /// <summary>
    /// Event marker edge, named as the configuration wheel shows it ("low2high" is the receiver's
    /// "rise", "high2low" its "fall").
    /// </summary>
    public enum Polarity
    {
        Low2High,
        High2Low
    }

    internal enum ErrorState
    {
        Good,
        Warning,
        Error
    }
}
