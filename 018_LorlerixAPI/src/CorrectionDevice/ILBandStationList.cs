using System.Xml.XPath;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Describes the stations supported by the LBand receiver
    /// </summary>
    public interface ILBandStationList : ILBandMessage
    {
        /// <summary>
        /// Gets the number of stations in this list
        /// </summary>
        int NmrStation { get; }

        /// <summary>
        /// Returns the ID of station at index i.
        /// </summary>
        /// <param name="i">An integer between 0 and NmrStation</param>
        int Ident(int i);
    }
}
