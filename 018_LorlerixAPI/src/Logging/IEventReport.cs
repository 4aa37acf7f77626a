using System;
using IXMETRA;

namespace Lorlerix.API.Logging
{
    /// <summary>
    /// One logged event. Tag is a local marker and is not sent with the report.
    /// </summary>
    public interface IEventReport : IFlattenable
    {
        string Desc { get; }
        DateTime When { get; }
        EventType Type { get; }
        string Source { get; }
        /// <summary>
        /// The program or device that raised the event: its Source, never null.
        /// </summary>
        string App { get; }
        string Param { get; }
        string Tag { get; set; }
        IConfigChange ConfigChange { get; }
        ISubsystemError SubsystemError { get; }
    }

    /// <summary>
    /// Who changed a setting, from what and to what.
    /// </summary>
    public interface IConfigChange : IFlattenable
    {
        string User { get; }
        string OldValue { get; }
        string NewValue { get; }
    }

    /// <summary>
    /// An error reported by a subsystem with its own code.
    /// </summary>
    public interface ISubsystemError : IFlattenable
    {
        string Type { get; }
        int ErrorCode { get; }
        string Message { get; }
        DateTime TimeStamp { get; }
    }

    /// <summary>
    /// Newest-first list of reports, bounded by HistoryLimit.
    /// </summary>
    public interface IEventHistory : IArray<IEventReport>, IFlattenable
    {
        int HistoryLimit { get; set; }
    }

    /// <summary>
    /// A place events are reported to.
    /// </summary>
    public interface IEventLog
    {
        event EventReportHandler NewEvent;
        void Add(IEventReport report);
        void ReportEvent(string desc, EventType type);
        void ReportEvent(string desc, string param, EventType type);
        void ReportEvent(string source, string desc, string param, EventType type);
        int Count { get; }
        IEventHistory History { get; }
        IEventReport this[int i] { get; }
    }

    /// <summary>
    /// Sources used by reports that name no device.
    /// </summary>
    public static class LogEventCategories
    {
        public const string System = "System";
    }
}
