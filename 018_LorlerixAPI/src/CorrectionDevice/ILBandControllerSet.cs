using System.Collections.Generic;
using System.Xml.XPath;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using Lorlerix.API;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Controller interface for redundant sets of LBand Controllers
    /// </summary>
    public interface ILBandControllerSet : IEnumerable<ILBandController>
    {
        #region Properties
        /// <summary>
        /// Gets the number of LBand Components in this Set
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Gets the LBand Controller at the specified index
        /// </summary>
        ILBandController this[int i] { get; }

        /// <summary>Gets the Primary controller</summary>
        ILBandController Primary { get; }

        /// <summary>Gets the configuration of the Primary controller</summary>
        IDemodulatorConfig PrimaryAPIConfig { get; }
        #endregion

    }
}
