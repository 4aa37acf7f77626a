using System.IO.Ports;
using System.Xml.XPath;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using IXMETRA.GNSS;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>Message types transmitted by a remote LBand receiver</summary>
    public enum RemoteLBandMessageType
    {
        /// <summary>Message used to transmit the status info</summary>
        StatusInfo = 0,
        /// <summary>Message used to transmit the demodulator info</summary>
        DemodInfo = 1,
        /// <summary>Message used to transmit information about the current channel</summary>
        CurrentChannel = 2,
        /// <summary>Message used to transmit information about a beam</summary>        
        BeamInfo = 3,
        /// <summary>Message used to transmit a list of beams</summary>
        BeamTable = 4,
        /// <summary>Message used to transmit a station list</summary>
        StationList = 5,
        /// <summary>Message used to transmit station access data</summary>
        StationAccess = 6,
        /// <summary>Message used to transmit access code data</summary>
        Access = 7,
    }
}
