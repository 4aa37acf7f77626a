using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Describes the beam table received from the LBand receiver.
    /// </summary>
    public interface ILBandBeamTable : ILBandMessage
    {
        /// <summary>Gets the list of beams available through this hardware</summary>
        List<BeamTableEntry> BeamTable { get; }

        /// <summary>
        /// Checks whether the given beam exist in the LBand Beam table.
        /// </summary>
        /// <param name="channelId">The channel ID</param>
        /// <returns>True if the beam exists</returns>
        bool BeamExists(String channelId);
    }
}
