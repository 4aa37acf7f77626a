/*
 * Extends a status monitor with a Stop operation for management.
 */
namespace Lorlerix.API.Tools.StatusMonitor
{
    public interface IStatusMonitorManagement : IStatusMonitor
    {
        void Stop();
    }
}
