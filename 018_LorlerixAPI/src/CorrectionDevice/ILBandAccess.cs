using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Describes access rights received from the LBand receiver
    /// </summary>
    public interface ILBandAccess : ILBandMessage
    {
        /// <summary>Gets whether the code allows LBand access</summary>
        bool AccessEnabled { get; }

        /// <summary>Gets the service code returned from the L-band device</summary>
        String ServiceCode { get; }

        /// <summary>Gets the new format service code</summary>
        String NewFormatCode { get; }

        /// <summary>Gets a list of the enabled message types</summary>
        List<int> RTCMMessageTypes { get; }
    }
}
