/*
 * Publishes a WatchDogMonitor's health as a status monitor: each IsOK change becomes Good or
 * Error, and StatusChange fires if the level actually changed. Nothing fires, and StatusReport
 * reads "Not started", until a Start overload runs and passes a timer and interval to the
 * monitor's Init. Thresholds reaches the monitor only through its Error value, which becomes the
 * watchdog timeout.
 */
using System;
using Lorlerix.API;

namespace Lorlerix.API.Tools.StatusMonitor
{
    /// <summary>
    /// Wrap a status monitor around a WatchDog to publish its status
    /// </summary>
    public class WatchDogStatusMonitor : IStatusMonitorManagement, IStatusMonitor
    {
        /// <summary>
        /// Starts at Error, so the first OK report moves it to Good and fires StatusChange.
        /// </summary>
        private ErrorLevelMode errorLevel = ErrorLevelMode.Error;

        public WatchDogStatusMonitor() :
            this( null )
        {
        }

        /// <summary>
        /// Fires every time a severity changes.
        /// </summary>
        public event MonitorChangeHandler StatusChange;
        public event MonitorChangeHandler EnabledChange;

        /// <summary>
        /// These defaults are not pushed to the monitor; TimeOut changes only when the Thresholds
        /// setter runs.
        /// </summary>
        private Thresholds thresholds = new Thresholds( 30d, 30d, 300d );
        private WatchDogMonitor monitor = new WatchDogMonitor();
        private bool enabled = true;
        private bool started = false;

        public WatchDogStatusMonitor( IWatchDog watchDog )
        {
            monitor.IsOKChanged += OKChanged;

            StatusName = "WatchDog monitor";
            WatchDog = watchDog;
            // Enabled is already true and nothing is started, so this raises no event.
            Enabled = true;
        }

        public string StatusName { get; set; }

        public string StatusReport
        {
            get
            {
                if (started)
                {
                    string result = monitor.WatchStatus;
                    return (result);
                }
                else
                {
                    return ("Not started");
                }
            }
        }

        public ErrorLevelMode ErrorLevel
        {
            get
            {
                return errorLevel;
            }
        }
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // EnabledChange fires only on an actual change, and only after Start.
                bool change = ( enabled != value );
                enabled = value;
                if ( change )
                {
                    FireEvent( EnabledChange );
                }
            }
        }


        public IWatchDog WatchDog
        {
            get
            {
                return monitor.WatchDog;
            }
            set
            {
                monitor.WatchDog = value;
            }
        }

        public Thresholds Thresholds
        {
            get
            {
                return thresholds;
            }
            set
            {
                thresholds = value;
                // Only the Error threshold is used: an Error of 300 gives a 300-second watchdog
                // timeout.
                monitor.TimeOut = TimeSpan.FromSeconds( thresholds.Error );
            }
        }

        public void Start()
        {
            // Defaults to the current timer, polled every second.
            Start( IXMETRA.Timer.Current, TimeSpan.FromSeconds( 1d ));
        }

        public void Start( IXMETRA.Timer timer )
        {
            // Uses the monitor's current timeout as the polling interval as well.
            Start( timer, monitor.TimeOut );
        }

        public void Start( IXMETRA.Timer timer, TimeSpan interval )
        {
            // Set before Init, so events raised during initialisation already pass FireEvent.
            started = true;
            monitor.Init( timer, (int)interval.TotalMilliseconds );
        }

        public void Stop()
        {
            // started stays true, so StatusReport keeps reading the monitor and events still pass
            // FireEvent.
            monitor.Stop();
        }

        private void OKChanged( object sender, EventArgs args )
        {
            NewState( monitor.IsOK ? ErrorLevelMode.Good : ErrorLevelMode.Error );
        }

        private void NewState( ErrorLevelMode newMode )
        {
            if ( errorLevel != newMode )
            {
                errorLevel = newMode;
                FireEvent( StatusChange );
            }
        }

        private void FireEvent( MonitorChangeHandler eventToFire )
        {
            // Every event is suppressed until a Start overload has run.
            if ( started )
            {
                if ( eventToFire != null )
                {
                    eventToFire( this );
                }
            }
        }
    }
}
