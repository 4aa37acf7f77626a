using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    /// <summary>
    /// Callback that receives one event report.
    /// </summary>
    public delegate void EventReportHandler(IEventReport report);

 
}
