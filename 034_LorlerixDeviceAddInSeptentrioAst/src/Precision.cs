namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// NMEA precision setting of the AsteRx (Control.Precision): at Rtk the receiver puts out GGX
    /// in place of GGA.
    /// </summary>
    public enum Precision { Rtk = 2 }
}
