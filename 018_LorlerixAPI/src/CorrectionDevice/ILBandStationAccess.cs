using System;
using System.Xml.XPath;
using Lorlerix.API.Device;
using Lorlerix.API;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Describes station access rights received from the LBand receiver
    /// </summary>
    public interface ILBandStationAccess : ILBandMessage
    {
        /// <summary>Gets whether or not code allows access to all stations</summary>
        bool AllStationsSelected { get; }

        /// <summary>Gets whether or not code allows access to any stations</summary>
        bool NoStationsSelected { get; }

        /// <summary>Gets the ID for the stream that this list concerns</summary>
        String StreamID { get; }

        /// <summary>Gets the number of stations in this list</summary>
        int NmrStation { get; }

        /// <summary>
        /// Returns the ID of station at index i.
        /// </summary>
        /// <param name="i">An integer between 0 and NmrStation</param>
        int Ident(int i);

        /// <summary>
        /// Returns indication of whether station at index i is enabled.
        /// </summary>
        /// <param name="i">An integer between 0 and NmrStation</param>
        bool Selected(int i);
    }
}
