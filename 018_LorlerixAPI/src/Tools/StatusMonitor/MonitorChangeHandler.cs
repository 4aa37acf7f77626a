/*
 * Callback signature that receives the status monitor whose state changed.
 */
namespace Lorlerix.API.Tools.StatusMonitor
{
    public delegate void MonitorChangeHandler(IStatusMonitor monitor);

}
