/*
 * Declares what a status monitor exposes: its name, error level, report text, enabled flag and
 * change events.
 */
namespace Lorlerix.API.Tools.StatusMonitor
{
    public interface IStatusMonitor
    {
        event MonitorChangeHandler StatusChange;
        event MonitorChangeHandler EnabledChange;

        string StatusName { get; }
        ErrorLevelMode ErrorLevel { get; }
        string StatusReport { get; }
        bool Enabled { get; }
    }
}
