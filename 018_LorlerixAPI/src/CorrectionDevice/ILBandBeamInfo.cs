using System;
using System.Xml.XPath;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Describes a single row from the available beam list on the Demodulator
    /// </summary>
    public interface ILBandBeamInfo : ILBandMessage
    {
        /// <summary>Gets the index in the beam list</summary>
        String Index { get; }

        /// <summary>Gets the name of the beam</summary>
        String Name { get; }

        /// <summary>Gets the region ID of the beam</summary>
        byte RegionID { get; }

        /// <summary>Gets the center frequency of the beam</summary>
        int Frequency { get; }

        /// <summary>Gets the data rate of the beam</summary>
        int DataRate { get; }

        /// <summary>Gets if the beam is enabled/disabled</summary>
        bool Enabled { get; }
    }
}
