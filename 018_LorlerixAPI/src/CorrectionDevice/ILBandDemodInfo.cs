using System;
using System.Text;
using System.Xml.XPath;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Describes the configurable information for the LBand Receiver
    /// </summary>
    public interface ILBandDemodInfo : ILBandMessage
    {
        /// <summary>Gets the device's Serial Number</summary>
        String SerialNumber { get; }

        /// <summary>Gets the device's Decoder Version</summary>
        String DecoderVersion { get; }

        /// <summary>Gets the device's Firmware Version</summary>
        String FirmwareVersion { get; }

        /// <summary>Gets the device's Bootloader Version</summary>
        String BootloaderVersion { get; }
    }
}
