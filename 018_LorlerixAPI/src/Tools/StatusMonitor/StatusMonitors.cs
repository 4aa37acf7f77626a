using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using IXMETRA.IO.NMEA;
using IXMETRA.Sharp;
using IMessage = Lorlerix.API.Device.IMessage;

namespace Lorlerix.API.Tools.StatusMonitor
{
    internal static class Utils
    {
        public static EventType ModeToType( ErrorLevelMode mode )
        {
            switch (mode)
            {
                // Disabled reports as a warning rather than as information, so a switched-off
                // monitor stays visible in the log.
                case ErrorLevelMode.Error:
                    return EventType.Error;

                case ErrorLevelMode.Unknown:
                    return EventType.Unknown;

                case ErrorLevelMode.Disabled:
                case ErrorLevelMode.Warning:
                    return EventType.Warning;

                // Covers Good and any other value.
                default:
                    return EventType.Information;
            }
        }
    }

    /// <summary>
    /// Monitor class for a boolean value
    /// </summary>
    /// <remarks>
    /// Supports monitoring a value that can be taken as true or false.
    /// </remarks>
    public class BooleanStatusMonitor : IStatusMonitorManagement
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BooleanStatusMonitor() : this(false)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public BooleanStatusMonitor( bool initialValue )
        {
            // Set directly, bypassing the property, so no level is computed and no event fires at
            // construction.
            monitoredValue = initialValue;
            Enabled = true;
            StatusName = "Boolean value monitor";
        }

        /// <summary>
        /// Method to start.
        /// </summary>
        public void Start(bool initialValue)
        {
            // The value is set before started becomes true, so the start does not fire
            // StatusChange; the level is still updated.
            MonitoredValue = initialValue;
            started = true;
        }

        /// <summary>
        /// Method to stop
        /// </summary>
        public void Stop()
        {
            // Disabling comes before clearing started so the EnabledChange event still fires.
            Enabled = false;

            started = false;
        }

        #region IStatusMonitor Members

        /// <summary>
        /// Property to return the current boolean value
        /// </summary>
        public bool MonitoredValue
        {
            get
            {
                return monitoredValue;
            }
            set
            {
                monitoredValue = value;

                //Establish update
                ErrorLevelMode oldMode = errorLevel;
                // Only an exact match with ErrorValue is an error; it defaults to false, so a
                // false reading counts as an error.
                errorLevel = (monitoredValue == ErrorValue) ? ErrorLevelMode.Error : ErrorLevelMode.Good;

                // Events fire only on a change of level, not on every write.
                if (errorLevel != oldMode)
                {
                    FireEvent(StatusChange);
                }
            }
        }

        /// <summary>
        /// Single event to fire when the status monitor status changes.
        /// </summary>
        public event MonitorChangeHandler StatusChange;

        /// <summary>
        /// Event to fire when the enable status of the monitor changes.
        /// </summary>
        public event MonitorChangeHandler EnabledChange;

        /// <summary>
        /// Name for the status monitor per class - read/write
        /// </summary>
        public string StatusName { get; set; }

        /// <summary>
        /// Error value for the monitor - read/write
        /// </summary>
        public bool ErrorValue { get; set; }

        /// <summary>
        /// Current error level for the status monitor
        /// </summary>
        public ErrorLevelMode ErrorLevel
        {
            get
            {
                return errorLevel;
            }
        }

        /// <summary>
        /// Human readable report on the threshold values for this monitor
        /// </summary>
        public string StatusReport
        {
            get
            {
                if ( started )
                {
                    return monitoredValue.ToString();
                }
                return "Not started";
            }
        }

        /// <summary>
        /// Enable or disable the monitor
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                bool fireEvent = enabled != value;
                enabled = value;
                if ( fireEvent )
                {
                    FireEvent(EnabledChange);
                }
            }
        }
        #endregion Methods to implement IStatusMonitor

        private void FireEvent(MonitorChangeHandler eventToFire)
        {
            // Events are suppressed until Start and after Stop.
            if ( started && eventToFire != null )
            {
                eventToFire(this);
            }
        }

        private bool enabled = true;
        /// <summary>
        /// The initial level is Error, so a monitor is not Good until a value is written.
        /// </summary>
        private ErrorLevelMode errorLevel = ErrorLevelMode.Error;

        private bool monitoredValue;
        private bool started;
    }

    public class RangedValueMonitor : IStatusMonitorManagement
    {
        private delegate ErrorLevelMode LevelCalculator( double newValue );

        /// <summary>
        /// Constructor
        /// </summary>
        public RangedValueMonitor()
        {
            Enabled = true;
            StatusName = "Ranged value monitor";
            // Thresholds here are 30, 60 and 120. With error if high, 45 gives Warning and 150
            // gives Error.
            Thresholds = new Lorlerix.API.Thresholds(30.0, 60.0, 120.0);
            calculator = new LevelCalculator(ErrorIsHigh);
        }

        public void Start( double initialValue )
        {
            MonitoredValue = initialValue;
            started = true;
        }

        public void Stop()
        {
            Enabled = false;
            started = false;
        }

        #region IStatusMonitor Members

        /// <summary>
        /// Event to fire when the status monitor status changes.
        /// </summary>
        public event MonitorChangeHandler StatusChange;

        /// <summary>
        /// Event to fire when the enable status of the monitor changes.
        /// </summary>
        public event MonitorChangeHandler EnabledChange;

        /// <summary>
        /// Name for the status monitor per class - read/write
        /// </summary>
        public string StatusName { get; set; }

        /// <summary>
        /// Current error level for the status monitor
        /// </summary>
        public ErrorLevelMode ErrorLevel
        {
            get
            {
                return errorLevel;
            }
        }

        /// <summary>
        /// Human readable report on the threshold values for this monitor
        /// </summary>
        public string StatusReport
        {
            get
            {
                if ( started )
                {
                    return monitoredValue.ToString();
                }
                return "Not started";
            }
        }

        /// <summary>
        /// Enable or disable the monitor
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                bool fireEvent = enabled != value;
                enabled = value;
                if ( fireEvent )
                {
                    FireEvent(EnabledChange);
                }
            }
        }

        #endregion

        /// <summary>
        /// The thresholds to use when calculating the status
        /// </summary>
        public Thresholds Thresholds
        {
            get;
            set;
        }

        /// <summary>
        /// Property to indict if the monitored value is taken as an error if high
        /// and good if low (true) or if high number is a good threshold (false)
        /// </summary>
        public bool HighErrorLowGood
        {
            get
            {
                // A new delegate compares equal when it has the same target and method, so this
                // tests which calculator is set.
                return calculator == new LevelCalculator(ErrorIsHigh);
            }
            set
            {
                // Changing the direction does not recompute the level; that waits for the next
                // value write.
                calculator = value ? (new LevelCalculator(ErrorIsHigh)) : (new LevelCalculator(ErrorIsLow));
            }
        }

        /// <summary>
        /// Property to return the current value
        /// </summary>
        public double MonitoredValue
        {
            get
            {
                return monitoredValue;
            }
            set
            {
                // The field is assigned first because the calculators read monitoredValue, not
                // their argument.
                monitoredValue = value;

                //Establish update
                ErrorLevelMode oldMode = errorLevel;
                errorLevel = calculator( value );

                if (oldMode != errorLevel)
                {
                    FireEvent(StatusChange);
                }
            }
        }

        private ErrorLevelMode ErrorIsHigh( double value )
        {
            // The comparisons are strict, so a value equal to a threshold falls into the milder
            // level.
            if (monitoredValue > Thresholds.Error)
            {
                return ErrorLevelMode.Error;
            }
            else if (monitoredValue > Thresholds.Warning)
            {
                return ErrorLevelMode.Warning;
            }
            return ErrorLevelMode.Good;
        }

        private ErrorLevelMode ErrorIsLow( double value )
        {
            // With error if low, a value below Error is an error. With 30 and 60, 20 gives Error
            // and 45 gives Warning.
            if (monitoredValue < Thresholds.Error)
            {
                return ErrorLevelMode.Error;
            }
            else if (monitoredValue < Thresholds.Warning)
            {
                return ErrorLevelMode.Warning;
            }
            return ErrorLevelMode.Good;
        }

        private void FireEvent(MonitorChangeHandler eventToFire)
        {
            if ( started && eventToFire != null )
            {
                eventToFire(this);
            }
        }

        private bool enabled = true;
        private ErrorLevelMode errorLevel = ErrorLevelMode.Error;
        
        private LevelCalculator calculator;
        private double monitoredValue;
        private bool started;
    }
    /// <summary>
    /// Class to hold a Timed event monitor.
    /// </summary>
    public class TimedEventMonitor : IStatusMonitorManagement
    {
        /// <summary>
        /// Default constructor
        /// <remarks>
        /// Thresholds default to 30/60/120 seconds.
        /// </remarks>
        /// </summary>
        public TimedEventMonitor()
        {
            Enabled = true;
            StatusName = "Timed monitor";
            // A null timer marks the monitor as not started; StatusReport and FireEvent both test
            // it.
            timer = null;
        }

        /// <summary>
        /// Virtual method to stop the monitor.
        /// </summary>
        public virtual void Stop()
        {
            if ( timer != null )
            {
                // Stop leaves Enabled and the last level unchanged, unlike the other monitors.
                timer.Remove(new EventHandler(UpdateElapsedTime));
                timer = null;
            }
        }

        #region Methods to implement IStatusMonitor

        public event MonitorChangeHandler StatusChange;
        public event MonitorChangeHandler EnabledChange;

        /// <summary>
        /// Name for the status monitor per class - read/write
        /// </summary>
        public string StatusName { get; set; }

        /// <summary>
        /// Human readable report on the threshold values for this monitor
        /// </summary>
        public string StatusReport
        {
            get
            {
                if (timer != null)
                {
                    string sInput = "";
                    switch (errorLevel)
                    {
                        case ErrorLevelMode.Error:
                            // Large gaps are capped in the text, e.g. 412.0 seconds shows as ">
                            // 300s".
                            if (sinceLastInput.TotalSeconds > 300.0)
                            {
                                return "> 300s";
                            }
                            return sinceLastInput.TotalSeconds.ToString("0.0") + "s" + sInput;
                        case ErrorLevelMode.Unknown:
                            return "> " + sinceLastInput.TotalSeconds.ToString("0.0") + "s" + sInput;
                        case ErrorLevelMode.Good:
                        case ErrorLevelMode.Warning:
                            return sinceLastInput.TotalSeconds.ToString("0.0") + "s" + sInput;
                        case ErrorLevelMode.Disabled:
                            return "n/a" + sInput;
                        default:
                            return "???" + sInput;
                    }
                }
                return "Not started";
            }
        }

        /// <summary>
        /// Current error level for the status monitor
        /// </summary>
        public ErrorLevelMode ErrorLevel
        {
            get
            {
                return errorLevel;
            }
        }

        /// <summary>
        /// Thresholds for the status monitor to create a new error level - read/write
        /// </summary>
        public Thresholds Thresholds
        {
            get
            {
                return thresholds;
            }

            set
            {
                thresholds = value;
            }
        }

        /// <summary>
        /// Enable or disable the monitor
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                bool fireEvent = enabled != value;
                enabled = value;
                if (fireEvent)
                {
                    FireEvent(EnabledChange);
                }
            }
        }

        #endregion Methods to implement IStatusMonitor

        /// <summary>
        /// Method to start the monitor
        /// </summary>
        public void Start()
        {
            Start(IXMETRA.Timer.Current, checkingInterval);
        }

        /// <summary>
        /// Method to start the monitor
        /// </summary>
        /// <param name="timer">Timer to use.</param>
        public void Start(IXMETRA.Timer timer)
        {
            Start(timer, checkingInterval);
        }

        /// <summary>
        /// Method to start the monitor
        /// </summary>
        /// <param name="timer">Timer to use.</param>
        /// <param name="interval">Interval to check.</param>
        public void Start(IXMETRA.Timer timer, TimeSpan interval)
        {
            if (this.timer != null)
            {
                // A second Start without a Stop throws, so the timer never gets a duplicate
                // handler.
                throw new InvalidOperationException("Monitor '" + StatusName + "' already started");
            }
            this.timer = timer;
            this.checkingInterval = interval;
            // The elapsed time is reset, but waitingForFirstInput is not, so the monitor stays in
            // Error until the first input after its first start.
            sinceLastInput = TimeSpan.Zero;
            // Elapsed time grows in whole intervals: with 1 second ticks, 61 ticks without input
            // gives 61 seconds, above the 60 second default warning limit.
            timer.FireEvery(checkingInterval, new EventHandler(UpdateElapsedTime));
        }

        /// <summary>
        /// Method to make the monitor aware of the fact that input has arrived.
        /// </summary>
        public void NewInputArrived()
        {
            waitingForFirstInput = false;
            sinceLastInput = TimeSpan.Zero;
            CheckInput();
        }

        private void UpdateElapsedTime( object sender, EventArgs args )
        {
            // Counting assumes the timer fires once per interval; missed ticks make the measured
            // gap shorter than the real one.
            sinceLastInput += checkingInterval;
            CheckInput();
        }

        private void NewState(ErrorLevelMode newMode)
        {
            if (errorLevel != newMode)
            {
                errorLevel = newMode;
                FireEvent(this.StatusChange);
            }
        }

        private void CheckInput()
        {
            double totalTime = sinceLastInput.TotalSeconds;

            // Until the first input arrives, the level stays Error whatever the elapsed time.
            if (waitingForFirstInput || totalTime > thresholds.Error)
            {
                NewState(ErrorLevelMode.Error);
            }
            else if (totalTime > thresholds.Warning)
            {
                NewState(ErrorLevelMode.Warning);
            }
            else
            {
                NewState(ErrorLevelMode.Good);
            }
        }

        private void FireEvent(MonitorChangeHandler eventToFire)
        {
            if (timer != null && eventToFire != null)
            {
                eventToFire(this);
            }
        }

        IXMETRA.Timer timer;
        TimeSpan checkingInterval = TimeSpan.FromSeconds(1);
        TimeSpan sinceLastInput = TimeSpan.Zero;
        bool waitingForFirstInput = true;
        bool enabled = true;
        ErrorLevelMode errorLevel = ErrorLevelMode.Error;
        Thresholds thresholds = new Thresholds(30d, 60d, 120d);
    }
    /// <summary>
    /// Class to monitor a raw communications port.
    /// <remarks>
    /// The status monitor does not parse the raw bytes received.
    /// </remarks>
    /// </summary>
    public class CommsMonitor : IStatusMonitorManagement, IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <remarks>
        /// No monitoring takes place until Start is called
        /// </remarks>
        public CommsMonitor()
        {
            Enabled = true;
            StatusName = "Raw comms monitor";
        }

        /// <summary>
        /// Virtual method to start the monitor given connection details.
        /// </summary>
        /// <param name="host">IP address to open a comms link to.</param>
        /// <param name="port">Port to open.</param>
        public virtual void Start( string host, int port )
        {
            // Only sockets created here are owned and closed on Stop; a device passed in by the
            // caller is left open.
            deviceOwned = true;
            Start(new CheckedClientSocketDevice(host, port));
        }

        /// <summary>
        /// Virtual method to start the monitor given a serial device.
        /// </summary>
        /// <param name="device">IXMETRA IO Device to use for the port.</param>
        public virtual void Start( IXMETRA.IO.Device device )
        {
            if ( this.device != null )
            {
                throw new InvalidOperationException("Monitor '" + StatusName + "' already started");
            }
            this.device = device;

            // Subscribed before timing starts, so no byte arrives unseen once the clock runs.
            device.OnBytes += new BytesHandler(OnBytesIn);

            timingMonitor.Start();
        }

        /// <summary>
        /// Virtual method to stop event monitor.
        /// </summary>
        public virtual void Stop()
        {
            timingMonitor.Stop();
            // Stop is also the dispose path. After it, the monitor can be started again, since
            // device is cleared and the timer is removed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Device being monitored
        /// </summary>
        public IXMETRA.IO.Device Device
        {
            get
            {
                return device;
            }
        }

        /// <summary>
        /// Virtual method to cycle the monitor.
        /// </summary>
        public virtual void Cycle()
        {
            if ( device != null )
            {
                // Polls the device for input; without it, OnBytes never fires.
                device.Cycle();
            }
        }

        #region Monitor of an actual device

        /// <summary>
        /// Virtual method called when some actual input arrives.
        /// </summary>
        /// <param name="bytesIn">Bytes carried by the event.</param>
        protected virtual void OnBytesIn(Bytes bytesIn)
        {
            //Tell the timing monitor that something has been seen
            NewInputArrived();
        }

        /// <summary>
        /// Method to tell the timing monitor that input has arrived.
        /// </summary>
        protected void NewInputArrived()
        {
            timingMonitor.NewInputArrived();
        }

        #endregion Monitor of an actual device

        #region IStatusMonitor Methods

        /// <summary>
        /// Event to fire on a status change.
        /// </summary>
        public event MonitorChangeHandler StatusChange
        {
            add
            {
                // Events, name, thresholds and enabled state all delegate to the inner timing
                // monitor, so they share its rules.
                timingMonitor.StatusChange += value;
            }
            remove
            {
                timingMonitor.StatusChange -= value;
            }
        }

        /// <summary>
        /// Event to fire when the status monitor is enabled or disabled.
        /// </summary>
        public event MonitorChangeHandler EnabledChange
        {
            add
            {
                timingMonitor.EnabledChange += value;
            }
            remove
            {
                timingMonitor.EnabledChange -= value;
            }
        }

        /// <summary>
        /// Name for the status monitor per class - read/write
        /// </summary>
        public string StatusName
        {
            get
            {
                return timingMonitor.StatusName;
            }
            set
            {
                timingMonitor.StatusName = value;
            }
        }

        /// <summary>
        /// Current error level for the status monitor
        /// </summary>
        public ErrorLevelMode ErrorLevel
        {
            get
            {
                return timingMonitor.ErrorLevel;
            }
        }

        /// <summary>
        /// Human readable report on the threshold values for this monitor
        /// </summary>
        public virtual string StatusReport
        {
            get
            {
                return timingMonitor.StatusReport;
            }
        }

        /// <summary>
        /// Thresholds for the status monitor to create a new error level - read/write
        /// </summary>
         public Thresholds Thresholds
         {
             get
             {
                 return timingMonitor.Thresholds;
             }
             set
             {
                 timingMonitor.Thresholds = value;
             }
         }

        /// <summary>
        /// Enable or disable the monitor
        /// </summary>
        public bool Enabled
        {
            get
            {
                return timingMonitor.Enabled;
            }
            set
            {
                timingMonitor.Enabled = value;
            }
        }

        #endregion IStatusMonitor Methods

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            Stop();
        }

        #endregion

        /// <summary>
        /// Overridable method to dispose of data
        /// </summary>
        /// <param name="disposing">>True if we are explicitly disposing, false if by the garbage collector.</param>
        public virtual void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if (device != null)
                {
                    // The handler is detached before closing, so no bytes arrive during teardown.
                    device.OnBytes -= new BytesHandler(OnBytesIn);
                    if (deviceOwned)
                    {
                        device.Close();
                    }
                }
                device = null;
                deviceOwned = false;
            }
        }

        bool deviceOwned;
        IXMETRA.IO.Device device;
        TimedEventMonitor timingMonitor = new TimedEventMonitor();
    }

    /// <summary>
    /// Class to monitor a messages from a message parser
    /// </summary>
    /// <remarks>
    /// Parsers are used for NMEA and RTCM messages for example
    /// </remarks>
    public class ParsedCommsMonitor : CommsMonitor
    {
        /// <summary>
        /// Parser used to parse the arriving stream.
        /// </summary>
        protected IMessageParser parser;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parser">Message parser to use to parse the arriving stream.</param>
        /// <exception cref="ArgumentNullException">Thrown if the passed parser is null.</exception>
        public ParsedCommsMonitor( IMessageParser parser ) : base()
        {
            if ( parser == null )
            {
                throw new ArgumentNullException("parser");
            }
            this.parser = parser;
            // The parser is subscribed at construction, so messages are counted even before Start.
            parser.OnMessage += new MessageHandler(OnMessage);

            StatusName = "Parsed comms monitor";
        }

        /// <summary>
        /// Method to start the monitor and restore linkage to the parser.
        /// </summary>
        /// <param name="device">IXMETRA IO Device to use for the port.</param>
        public override void Start( IXMETRA.IO.Device device )
        {
            if ( parser != null )
            {
                parser.OnMessage -= new MessageHandler(OnMessage);
                parser.OnMessage += new MessageHandler(OnMessage);
            }
            base.Start(device);
        }

        /// <summary>
        /// Method to stop event monitor and remove linkage to the parser.
        /// </summary>
        public override void Stop()
        {
            if ( parser != null )
            {
                parser.OnMessage -= new MessageHandler(OnMessage);
            }
            base.Stop();
        }

        /// <summary>
        /// Handler for input to the port given communications errors at the bit level.
        /// </summary>
        /// <param name="bytesIn">Byte array that has arrived.</param>
        protected override void OnBytesIn(IXMETRA.IO.Bytes bytesIn)
        {
            // Raw bytes alone do not count as input here; only complete parsed messages reset the
            // timer.
            parser.Parse(bytesIn);
        }

        /// <summary>
        /// Virtual handler for input to the port given redefinition of the correct parser.
        /// </summary>
        /// <param name="message">Message that has arrived</param>
        protected virtual void OnMessage( IMessage message )
        {
            // A null message, such as a failed parse, does not count as input.
            if ( message != null )
            {
                NewInputArrived();
            }
        }

        /// <summary>
        /// Diagnostics method with a conditional attribute for deployment
        /// </summary>
        /// <remarks>
        /// Calls to it are only compiled when STATUS_DEBUG is defined
        /// </remarks>
        [System.Diagnostics.Conditional("STATUS_DEBUG")]
        protected virtual void DumpMessage( IMessage msg )
        {
            string dump = StatusName + ": " + msg.Content.DirectString();
        }
    }
}
