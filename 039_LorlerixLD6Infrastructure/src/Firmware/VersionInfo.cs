namespace Lorlerix.LD6.Infrastructure.Firmware
{
    /// <summary>
    /// The firmware details reported by one card.
    /// </summary>
    public class VersionInfo
    {
        public string cardType;
        public string cardName;
        public string currentFirmwareVersion;
        public string currentDecoderVersion;
    }
}
