using System.IO.Ports;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    /// <summary>
    /// Controller interface for Positioning data and settings
    /// </summary>
    public interface IPositionController
    {
        /// <summary>Settings for Position data</summary>
        IPositionSettings PositionSettings { get; }
        /// <summary>Commit Position settings</summary>
        void SaveSettings();

        /// <summary>Stores Position data</summary>
        IPositionInputData PositionData { get; }
        /// <summary>Event that fires when position data has changed</summary>
        event IPositionInputDataHandler PositionDataChanged;
    }
}
