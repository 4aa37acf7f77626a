using System;
using Lorlerix.API.Logging;

namespace Lorlerix.API
{
    /// <summary>
    /// One quality check. A change of mode is reported to the event log once InitReporting has
    /// named the check; setting the same mode again reports nothing. A new mode clears the
    /// acknowledgement.
    /// </summary>
    public class ErrorLevel : IErrorLevel
    {
        ErrorLevelMode mode = ErrorLevelMode.Unknown;
        bool acknowledged;
        string name;
        IEventLog log;
        string source;

        public void InitReporting(string name, IEventLog log, string source)
        {
            this.name = name;
            this.log = log;
            this.source = source;
        }

        public void SetGood(string text) { SetMode(ErrorLevelMode.Good, text, EventType.Good); }
        public void SetWarning(string text) { SetMode(ErrorLevelMode.Warning, text, EventType.Warning); }
        public void SetError(string text) { SetMode(ErrorLevelMode.Error, text, EventType.Error); }
        /// <summary>
        /// The text is a format whose {0} takes the limit that was passed.
        /// </summary>
        public void SetWarning(string format, double limit) { SetWarning(string.Format(format, limit)); }
        public void SetError(string format, double limit) { SetError(string.Format(format, limit)); }

        /// <summary>
        /// Back to Unknown without a report.
        /// </summary>
        public void Reset()
        {
            mode = ErrorLevelMode.Unknown;
            acknowledged = false;
        }

        void SetMode(ErrorLevelMode newMode, string text, EventType type)
        {
            if (newMode == mode)
                return;
            mode = newMode;
            acknowledged = false;
            if (log != null && name != null && text != null)
                log.ReportEvent(source, name + text, string.Empty, type);
        }

        public void Acknowledge() { acknowledged = true; }
        public ErrorLevelMode Mode { get { return mode; } }
        public bool IsAcknowledged { get { return acknowledged; } }
        public bool IsDisabled { get { return mode == ErrorLevelMode.Disabled; } }
    }

    /// <summary>
    /// The worst of its members: Error over Warning over Good; Unknown when no member has a mode,
    /// Disabled members are ignored. Acknowledging the set acknowledges every member.
    /// </summary>
    public class ErrorLevelSet : IErrorLevel
    {
        readonly System.Collections.Generic.List<IErrorLevel> levels = new System.Collections.Generic.List<IErrorLevel>();

        public void Add(IErrorLevel level) { levels.Add(level); }

        public ErrorLevelMode Mode
        {
            get
            {
                ErrorLevelMode worst = ErrorLevelMode.Unknown;
                foreach (IErrorLevel level in levels)
                {
                    ErrorLevelMode m = level.Mode;
                    if (m == ErrorLevelMode.Disabled || m == ErrorLevelMode.Unknown)
                        continue;
                    if (worst == ErrorLevelMode.Unknown || m > worst)
                        worst = m;
                }
                return worst;
            }
        }

        public void Acknowledge()
        {
            foreach (IErrorLevel level in levels)
                level.Acknowledge();
        }

        public bool IsAcknowledged
        {
            get
            {
                foreach (IErrorLevel level in levels)
                    if (!level.IsDisabled && !level.IsAcknowledged)
                        return false;
                return true;
            }
        }

        public bool IsDisabled
        {
            get
            {
                foreach (IErrorLevel level in levels)
                    if (!level.IsDisabled)
                        return false;
                return levels.Count > 0;
            }
        }
    }
}
