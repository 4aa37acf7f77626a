namespace Lorlerix.API.Tools.StatusMonitor
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Lorlerix.API;
    using Lorlerix.API.Logging;

    /// <summary>
    /// Describes a set of status monitors.
    /// </summary>
    public class StatusMonitorSet : IStatusMonitorManagement
    {
        /// <summary>
        /// Dictionary to convert the error level to a rating
        /// </summary>
        private static Dictionary<ErrorLevelMode, int> toRating;

        /// <summary>
        /// Dictionary to convert the rating to an error level
        /// </summary>
        private static Dictionary<int, ErrorLevelMode> toMode;

        /// <summary>
        /// Event fired when the status of a monitor changes.
        /// </summary>
        private MonitorChangeHandler statusChange;

        /// <summary>
        /// Event fired when the enabled state of a monitor changes.
        /// </summary>
        private MonitorChangeHandler enabledChange;
        

        /// <summary>
        /// Overall error level of the set.
        /// </summary>
        private ErrorLevelMode errorLevel = ErrorLevelMode.Error;

        /// <summary>
        /// Monitors managed in this set.
        /// </summary>
        private List<IStatusMonitorManagement> monitors =
            new List<IStatusMonitorManagement>();


        /// <summary>
        /// Initializes static members of the <see cref="StatusMonitorSet"></see> class.
        /// Mode rating lookups.
        /// </summary>
        static StatusMonitorSet()
        {
            // The ratings order severity, and UpdateLevel keeps the highest. Disabled ranks above
            // Error, so a monitor reporting Disabled while enabled dominates the whole set.
            toRating = new Dictionary<ErrorLevelMode, int>();
            toRating[ErrorLevelMode.Good] = 0;
            toRating[ErrorLevelMode.Unknown] = 1;
            toRating[ErrorLevelMode.Warning] = 2;
            toRating[ErrorLevelMode.Error] = 3;
            toRating[ErrorLevelMode.Disabled] = 4;

            // This must stay the exact inverse of toRating, because UpdateLevel looks up the
            // maximum rating here.
            toMode = new Dictionary<int, ErrorLevelMode>();
            toMode[0] = ErrorLevelMode.Good;
            toMode[1] = ErrorLevelMode.Unknown;
            toMode[2] = ErrorLevelMode.Warning;
            toMode[3] = ErrorLevelMode.Error;
            toMode[4] = ErrorLevelMode.Disabled;
        }


        /// <summary>
        /// Whenever the overall state of the monitors changes this event is fired.
        /// </summary>
        public event MonitorChangeHandler StatusChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.statusChange += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.statusChange -= value;
            }
        }


        /// <summary>
        /// Whenever the overall enabled condition changes this event is fired.
        /// </summary>
        public event MonitorChangeHandler EnabledChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.enabledChange += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.enabledChange -= value;
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="StatusMonitorSet"></see> class.
        /// </summary>
        public StatusMonitorSet()
        {
            // The set starts at Error, not Good, until a monitor is added or changes.
            this.StatusName = "Status monitor set";            
        }        


        #region IStatusMonitorManagement
        /// <summary>
        /// Stop this monitor set
        /// </summary>
        public virtual void Stop()
        {
            // Handlers are detached before each monitor is stopped, so events raised during Stop
            // do not reach this set.
            foreach (IStatusMonitorManagement monitor in this.monitors)
            {
                monitor.StatusChange -= this.OnStatusChanged;
                monitor.EnabledChange -= this.OnEnabledChanged;
                monitor.Stop();
            }

            // The overall level is not recomputed here and keeps its last value after all monitors
            // are removed.
            this.monitors.Clear();
        }
        #endregion

        /// <summary>
        /// Gets the set of monitors being managed in this set
        /// </summary>
        public ICollection<IStatusMonitorManagement> Monitors
        {
            get
            {
                // The live list is returned. Adding to it directly skips the event subscriptions
                // and the level update that AddMonitor does.
                return this.monitors;
            }
        }
        

        /// <summary>
        /// Gets the status monitor with the specified index
        /// </summary>
        /// <param name="index">index to retrieve</param>
        /// <returns>specified monitor</returns>
        public IStatusMonitor this[int index]
        {
            get
            {
                return this.monitors[index];
            }
        }


        /// <summary>
        /// Add a monitor to this set
        /// </summary>
        /// <param name="monitor">monitor to add to the set</param>
        public void AddMonitor(IStatusMonitorManagement monitor)
        {
            // Duplicate adds are ignored, so a monitor is never subscribed twice.
            if (!this.monitors.Contains(monitor))
            {
                this.monitors.Add(monitor);
                monitor.StatusChange += this.OnStatusChanged;
                monitor.EnabledChange += this.OnEnabledChanged;

                this.UpdateLevel(monitor); // the new monitor might change the overall level
            }
        }


        /// <summary>
        /// Remove a given monitor from the set
        /// </summary>
        /// <param name="monitor">monitor to remove</param>
        public void RemoveMonitor(IStatusMonitorManagement monitor)
        {
            if (this.monitors.Contains(monitor))
            {
                monitor.StatusChange -= this.OnStatusChanged;
                monitor.EnabledChange -= this.OnEnabledChanged;
                this.monitors.Remove(monitor);

                // The level is recomputed without the removed monitor. The argument is not used in
                // that calculation.
                this.UpdateLevel(monitor); // since a monitor is being removed we should see if the state changes
            }
        }
        

        #region IStatusMonitor
        /// <summary>
        /// Gets or sets the EventLogger 
        /// </summary>
        public IEventLog Logger { get; set; }


        /// <summary>
        /// Gets or sets the Status name.
        /// </summary>
        public string StatusName { get; set; }


        /// <summary>
        /// Gets the status report
        /// </summary>
        public string StatusReport
        {
            get
            {
                string report = this.StatusName + " report: ";

                foreach (IStatusMonitor monitor in this.monitors)
                {
                    report += "\r\n" + monitor.StatusName + " - " + monitor.StatusReport;
                }

                return report;
            }
        }


        /// <summary>
        /// Gets the overall Error level
        /// </summary>
        public ErrorLevelMode ErrorLevel
        {
            get
            {
                return this.errorLevel;
            }
        }


        /// <summary>
        /// Gets the whether any monitor enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                bool enabled = false;
                // The loop stops at the first enabled monitor, and an empty set counts as
                // disabled.
                for (int i = 0; !enabled && i < this.monitors.Count; i++)
                {
                    enabled = enabled || this.monitors[i].Enabled;
                }

                return enabled;
            }
        }
        #endregion

        /// <summary>
        /// Update the overall state based on the information passed from a monitor.
        /// </summary>
        /// <param name="updated">monitor what has caused the potential update</param>
        private void UpdateLevel(IStatusMonitor updated)
        {
            // Get the starting point
            int newRating = toRating[ErrorLevelMode.Good];
            int rating;
            foreach (IStatusMonitor monitor in this.monitors)
            {
                // Disabled monitors take no part. With none enabled, the level falls to Good
                // rather than Unknown.
                if (monitor.Enabled)
                {
                    // Each monitor's level is mapped to its rating and the highest one is kept.
                    // For example, Good, Warning and Unknown give ratings 0, 2 and 1, so the set
                    // is Warning.
                    rating = toRating[monitor.ErrorLevel];
                    if (newRating < rating)
                    {
                        newRating = rating;
                    }
                }
            }

            // Now get the associated mode
            ErrorLevelMode newLevel = toMode[newRating];

            // Update if necessary ...
            if (newLevel != this.errorLevel)
            {
                this.errorLevel = newLevel;
                this.Log("Status change", "Overall status now " + this.errorLevel.ToString(), this.errorLevel);
                this.FireEvent(this.statusChange);
            }
        }


        /// <summary>
        /// Send log events
        /// </summary>
        /// <param name="message">the message</param>
        /// <param name="details">associated details</param>
        /// <param name="newMode">reported new mode</param>
        protected void Log(string message, string details, ErrorLevelMode newMode)
        {
            if (this.Logger == null)
            {
                return;
            }

            EventType type = Utils.ModeToType(newMode);
            this.Logger.Add(new EventReport(message, type, this.StatusName, details));
        }


        /// <summary>
        /// Receive events from a monitor indicating it has changed its state.
        /// </summary>
        /// <param name="monitor">monitor that has notified this event</param>
        private void OnStatusChanged(IStatusMonitor monitor)
        {
            // A per-monitor change is logged only when the monitor is enabled, but the overall
            // level is recomputed either way.
            if (monitor.Enabled)
            {
                this.Log(
                    "Status change",
                    monitor.StatusName + " now " + monitor.ErrorLevel.ToString(),
                    monitor.ErrorLevel);
            }

            this.UpdateLevel(monitor);
        }


        /// <summary>
        /// Receive events from a monitor indicating a change in the enabled
        /// state.
        /// </summary>
        /// <param name="monitor">monitor that has notified this event</param>
        private void OnEnabledChanged(IStatusMonitor monitor)
        {
            // The level is recomputed before the enabled event fires, so listeners see the updated
            // ErrorLevel.
            this.UpdateLevel(monitor);
            this.FireEvent(this.enabledChange);
        }


        /// <summary>
        /// Fire the requested event object with the correct lock state
        /// </summary>
        /// <param name="eventToFire">event handler to fire</param>
        private void FireEvent(MonitorChangeHandler eventToFire)
        {
            MonitorChangeHandler handler = eventToFire;

            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
