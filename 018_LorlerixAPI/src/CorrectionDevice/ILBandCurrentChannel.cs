using System;
using System.Xml.XPath;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Describes the current setting for LBand Channnel on the Demodulator
    /// </summary>
    public interface ILBandCurrentChannel : ILBandMessage
    {
        /// <summary>Gets the current string pattern for the LBand Channel</summary>
        String Channel { get; }
    }
}
