namespace Lorlerix.API.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using IXMETRA.AppDefn;
    using IXMETRA.AppDefn.IO;
    using IXMETRA.IO;
    using Lorlerix.API.Logging;
    using Lorlerix.API.Tools.Commands;
    using Lorlerix.API.Tools.StatusMonitor;

    /// <summary>
    /// Base functionality for devices that behave as receivers.
    /// </summary>
    public abstract class StdReceiverController : IOComponent, IModuleInformation, ILoggingSetup, IDeviceDirect, IDeviceListener
    {
        private enum WatchdogStatus
        {
            NotConnected,
            NoData,
            DataWarning,
            Data,
        }
        /// <summary>
        /// Each string's position must match its WatchdogStatus value, because the enum value is
        /// sent as the status code index.
        /// </summary>
        private static readonly string[] watchdogStatusStrings = new string[] {
			"Not Connected",	// NotConnected
			"No Data",			// NoData
			"Data Warning",		// DataWarning
			"Data",				// Data
		};
        /// <summary>
        /// Triggered when the module is initialised.
        /// </summary>
        public event EventHandler Initialised;

        /// <summary>
        /// Triggered when the module is started.
        /// </summary>
        protected event DataUpdateHandler ControllerStarted;

        /// <summary>
        /// Holds the module details.
        /// </summary>
		protected ModuleInformation moduleInfo = new ModuleInformation();

        /// <summary>
        /// Holds a descriptor for the Signal-to-Noise units.
        /// </summary>
        protected string snUnits = "dB/Hz";
        /// <summary>
        /// Holds a descriptor for the Signal Strength units.
        /// </summary>
        protected string ssUnits = "dB μV/m";

        /// <summary>
        /// Holds a set of connections for the controller.
        /// </summary>
        protected StdConnectivity connectivity = new StdConnectivity();

        /// <summary>
        /// Holds the timer.
        /// </summary>
        private IXMETRA.Timer timer = IXMETRA.Timer.Current;

		/// <summary>
		/// The watchdog status is re-sent to the watchdog at least once per heartbeat, 5 seconds by
		/// default.
		/// </summary>
		private TimeSpan watchDogHeartbeat = TimeSpan.FromSeconds(5.0);
		private TimedEventMonitor watchdogTimer = new TimedEventMonitor();
		private double msWatchDogSet;
		private WatchdogStatus watchdogStatus;
		private CommandQueue commandQueue;
		List<CommandQueue> monitors = new List<CommandQueue>();
		
		/// <summary>
		/// Instantiates the standard.
		/// </summary>
		/// <param name="threadID">Standard thread identifier.</param>
		protected StdReceiverController(int threadID)
            : base(threadID)
        {
            watchDog = new WatchDogBase(true);
			watchDog.SetStatusCodes(watchdogStatusStrings);
			// Default data gap thresholds: warning at 30 s, 30 s and error at 300 s.
			watchdogTimer.Thresholds.Update(30.0, 30.0, 300.0);
			this.msWatchDogSet = 0.0;
			this.watchdogStatus = WatchdogStatus.NotConnected;

            // CreateParser is abstract and runs inside the base constructor, so derived overrides
            // run before derived constructors have set their fields.
            this.parser = this.CreateParser();
			parser.OnMessage += new MessageHandler(OnMessageCommand);

            LogSource = null;
			// Commands from the queue are sent through InternalSendMessage, which raises
			// MessageSent before writing the bytes.
			this.commandQueue = new CommandQueue(new DeviceCommandSender(InternalSendMessage));
        }
		/// <summary>
		/// Instantiates the standard.
		/// </summary>
		/// <param name="threadID">Standard thread identifier.</param>
		/// <param name="timer">Timer for the receiver.</param>
		protected StdReceiverController(int threadID, IXMETRA.Timer timer)
            : this(threadID)
		{
			// Specialisations can add in their own constructors, but defer to the base for common setups.
			this.timer = timer;
		}


		/// <summary>
		/// Gets and sets the event logger.
		/// </summary>
		public IEventLog EventLogger
        {
            get
            {
                return this.eventLog;
            }
            set
            {
                this.eventLog = value;
            }
        }
        /// <summary>
        /// Gets and sets the log source.
        /// </summary>
        public string LogSource { get; set; }
        /// <summary>
        /// Gets and sets the watch dog heartbeat.
        /// </summary>
		public TimeSpan WatchdogHeartbeat
		{
			get { return this.watchDogHeartbeat; }
			set { this.watchDogHeartbeat = value; }
		}
        /// <summary>
        /// Gets and sets the watch dog thresholds.
        /// </summary>
		public Thresholds WatchdogThresholds
		{
			get { return this.watchdogTimer.Thresholds; }
			set { this.watchdogTimer.Thresholds = value; }
		}

        /// <summary>
        /// Retrieves the command queue for the device.
        /// </summary>
		public CommandQueue CommandQueue
		{
			get { return this.commandQueue; }
		}
        /// <summary>
        /// Starts the controller.
        /// </summary>
        /// <param name="connections">Connection descriptor.</param>
		public void StartController(IConnectivity connections)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("{0}: connecting to {1}", moduleInfo.DisplayName, connections));
			IOComponent internalConnection = new IOComponent(this.ThreadID);
			// The default control link is TCP to the configured host and config port.
			internalConnection.Param = new StandardParam(StandardParam.IOType.ClientSocket, connections.Host, connections.ConfigPort);
			this.StartController(connections, internalConnection);
		}
        /// <summary>
        /// Starts the controller.
        /// </summary>
        /// <param name="connections">Connection descriptor.</param>
        /// <param name="controlComms">IO comms to use for control</param>
		public void StartController(IConnectivity connections, IOComponent controlComms)
		{
			this.connectivity = new StdConnectivity(connections);

			this.controlComms = controlComms;
			// Connects this component's byte stream to the control link and routes received bytes
			// to OnData.
			this.BytesIO.DualConnect(controlComms.BytesIO);
			controlComms.IsOpenChanged += new EventHandler(OnConnectionChanged);
			this.BytesIO.SetReceiveAction(new Callback<Bytes>(OnData));

			this.FireControllerStarted();

			// The queue starts before the module info request, so that command is queued for
			// sending right away.
			this.commandQueue.Start();

            // Request module information on startup.
            this.ReadModuleInfo();

			// Prepare for watch dog updates.
			this.watchdogTimer.StatusChange += new MonitorChangeHandler(watchdogTimer_StatusChange);
			// The handler is added before the timer starts, so the first status change is not
			// missed; calling StartController twice adds it twice.
			this.watchdogTimer.Start(timer);
		}

        /// <summary>
        /// Retrieves the IO component.
        /// </summary>
        public IOComponent IOComponent
        {
            get
            {
                return controlComms;
            }
        }

        /// <summary>
        /// Generates a log report for the device.
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="eventType">Event type.</param>
        protected void Log(string message, EventType eventType)
        {
            this.Log(message, "", eventType);
        }
        /// <summary>
        /// Generates a log report for the device.
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="detail">Log detail message.</param>
        /// <param name="eventType">Event type.</param>
        protected void Log(string message, string detail, EventType eventType)
        {
			// When LogSource is unset the module display name is used as the log source.
			string sourceID = (null == LogSource) ? DisplayName : LogSource;
			if (null == this.eventLog)
			{
				return;
			}
			EventReport report = new EventReport(message, eventType, sourceID, detail);
			this.eventLog.Add(report);
        }
        /// <summary>
        /// Attaches a command queue for monitoring all messages.
        /// </summary>
        /// <param name="monitor">Command queue that manages monitor commands.</param>
		protected void AddMonitor(CommandQueue monitor)
		{
			if (null == monitor)
			{
				throw new ArgumentNullException("monitor");
			}
			this.monitors.Add(monitor);
			// The monitor queue starts as soon as it is attached; from then on every parsed
			// message is checked against it.
			monitor.Start();
		}
        /// <summary>
        /// Removes the monitoring command queue from the listener.
        /// </summary>
        /// <param name="monitor">Command queue that manages monitor commands.</param>
		protected void RemoveMonitor(CommandQueue monitor)
		{
			if (null == monitor)
			{
				throw new ArgumentNullException("monitor");
			}

			monitor.Stop();
			this.monitors.Remove(monitor);
		}

		private void ReadModuleInfo()
		{
			IDeviceCommand command = this.PrepareModuleInfoCommand();
			this.DispatchDeviceCommand(command);
		}

        /// <summary>
        /// Creates the parser for the device.
        /// </summary>
        /// <returns>Message parser for the device.</returns>
		protected abstract IMessageParser CreateParser();
        /// <summary>
        /// Creates the command for retrieving module information.
        /// </summary>
        /// <returns>Module info command.</returns>
		protected abstract IDeviceCommand PrepareModuleInfoCommand();

        /// <summary>
        /// Decodes a messages.
        /// </summary>
        /// <param name="message">Message to decode.</param>
        /// <param name="completedCommand">Command completing as a result of the message, or null.</param>
		protected abstract void DecodeMessage(IMessage message, IDeviceCommand completedCommand);

        /// <summary>
        /// Dumps a message to debug output stream.
        /// </summary>
        /// <param name="message"></param>
		[Conditional("DEBUG")]
		private void DumpMessage(IMessage message)
		{
			string detail = string.Format("Received device message '{0}' / '{1}'", message.Content.ToString(), message.Content.DirectString().Trim());
		}

		private void ForwardMessage(IMessage message)
		{
			// Fire the event to anyone listening.
			if (null != messageReceived) { messageReceived(message); }
		}

        /// <summary>
        /// Handles inbound data.
        /// </summary>
        /// <param name="message">Message received.</param>
		private void OnData(Bytes message)
		{
			// Any inbound bytes, even ones that never form a full message, count as data for the
			// watchdog.
			this.watchdogTimer.NewInputArrived();
			this.parser.Parse(message);
		}

        /// <summary>
        /// Triggers the initialised event for the device.
        /// </summary>
		protected void FireInitialised()
		{
			EventHandler ev = this.Initialised;
			if (null != ev)
			{
				ev(this, EventArgs.Empty);
			}
		}
        /// <summary>
        /// Triggers the controller start event.
        /// </summary>
		private void FireControllerStarted()
		{
			DataUpdateHandler update = this.ControllerStarted;
			if (null != update)
			{
				update();
			}
		}

        /// <summary>
        /// Overrides the cycle method.
        /// </summary>
		public override void Cycle()
		{
			if (null != this.controlComms)
			{
				this.controlComms.Cycle();
			}
			base.Cycle();
			// The watchdog is checked after the link and base cycle, so connection changes seen
			// this cycle are reported at once.
			this.CheckWatchDog();
		}

        /// <summary>
        /// Disposes of the device.
        /// </summary>
        /// <param name="disposing">Set if removing from collection or library.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (null != this.parser)
				{
					this.parser.OnMessage -= new MessageHandler(OnMessageCommand);
					this.parser = null;
				}
				if (controlComms != null)
				{
					this.controlComms.IsOpenChanged -= new EventHandler(this.OnConnectionChanged);
                    controlComms = null;
				}
				if (null != this.watchdogTimer)
				{
					this.watchdogTimer.StatusChange -= new MonitorChangeHandler(watchdogTimer_StatusChange);
				}
			}
			base.Dispose(disposing);
		}
		private void CheckWatchDog()
		{
			// A negative age means the timer went backwards, so the status is re-sent and the
			// reference time reset.
			double watchDogAge = IXMETRA.Timer.AgeMS - this.msWatchDogSet;
			if (watchDogAge > this.watchDogHeartbeat.TotalMilliseconds || watchDogAge < 0)
			{
				watchDog.SetStatus((UInt16)this.watchdogStatus);
				this.msWatchDogSet = IXMETRA.Timer.AgeMS;
			}
		}
		private void OnConnectionChanged(object sender, EventArgs args)
		{
			// An open link begins as NoData; it moves to Data or DataWarning only when the data
			// timer reports.
			if (this.controlComms.IsOpen)
			{
				SetStatusCode(WatchdogStatus.NoData);
			}
			else
			{
				SetStatusCode(WatchdogStatus.NotConnected);
			}
		}
		private void SetStatusCode(WatchdogStatus code)
		{
			// Repeated codes are ignored here; CheckWatchDog still re-sends the current status
			// each heartbeat.
			if (this.watchdogStatus == code)
			{
				return;
			}

			this.watchdogStatus = code;
			watchDog.SetStatus((UInt16)this.watchdogStatus);
			this.msWatchDogSet = IXMETRA.Timer.AgeMS;
		}

		private void watchdogTimer_StatusChange(IStatusMonitor monitor)
		{
			switch (monitor.ErrorLevel)
			{
				case ErrorLevelMode.Good:
					SetStatusCode(WatchdogStatus.Data);
					break;
				case ErrorLevelMode.Warning:
					SetStatusCode(WatchdogStatus.DataWarning);
					break;
				default:
					// Any level other than Good or Warning is reported as NoData, not
					// NotConnected.
					SetStatusCode(WatchdogStatus.NoData);
					break;
			}
		}
		/// <summary>
		/// Processes a command on the command queue.
		/// </summary>
		/// <param name="command">Command to process on the queue.</param>
		protected void DispatchDeviceCommand(IDeviceCommand command)
		{
			if(null != command)
			{
				commandQueue.AddCommand(command);
			}
		}

        /// <summary>
        /// Event handler triggered when the Bootloader version changes.
        /// </summary>
		public event DataUpdateHandler BootloaderVersionChanged
		{
			add
			{
				moduleInfo.BootloaderVersionChanged += value;
			}
			remove
			{
				moduleInfo.BootloaderVersionChanged -= value;
			}
		}

        /// <summary>
        /// Event handler triggered when the display name changes.
        /// </summary>
		public event DataUpdateHandler DisplayNameChanged
		{
			add
			{
				moduleInfo.DisplayNameChanged += value;
			}
			remove
			{
				moduleInfo.DisplayNameChanged -= value;
			}
		}

        /// <summary>
        /// Event handler triggered when the firmware version changes.
        /// </summary>
		public event DataUpdateHandler FirmwareVersionChanged
		{
			add
			{
				moduleInfo.FirmwareVersionChanged += value;
			}
			remove
			{
				moduleInfo.FirmwareVersionChanged -= value;
			}
		}

        /// <summary>
        /// Event handler triggered when the serial number changes.
        /// </summary>
		public event DataUpdateHandler SerialNumberChanged
		{
			add
			{
				moduleInfo.SerialNumberChanged += value;
			}
			remove
			{
				moduleInfo.SerialNumberChanged -= value;
			}
		}

        /// <summary>
        /// Event hanlder triggered when the decoder version changes.
        /// </summary>
		public event DataUpdateHandler DecoderVersionChanged
		{
			add
			{
				moduleInfo.DecoderVersionChanged += value;
			}
			remove
			{
				moduleInfo.DecoderVersionChanged -= value;
			}
		}

        /// <summary>
        /// Gets or sets the slot number.
        /// </summary>
        public int Slot
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the version of the bootloader.
        /// </summary>
		public string BootloaderVersion
        {
            get
            {
                return moduleInfo.BootloaderVersion;
            }
        }

        /// <summary>
        /// Gets the display name of the module.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return moduleInfo.DisplayName;
            }
        }

        /// <summary>
        /// Gets the firmware version of the module.
        /// </summary>
		public string FirmwareVersion
        {
            get
            {
                return moduleInfo.FirmwareVersion;
            }
        }

        /// <summary>
        /// Gets the serial number of the module.
        /// </summary>
		public string SerialNumber
        {
            get
            {
                return moduleInfo.SerialNumber;
            }
        }

        /// <summary>
        /// Gets the decoder version of the device.
        /// </summary>
		public string DecoderVersion
        {
            get
            {
                return moduleInfo.DecoderVersion;
            }
        }

        /// <summary>
        /// Gets the units for Signal-to-Noise values.
        /// </summary>
        public virtual string SNRatioUnits
        {
            get
            {
                return "dB/Hz";
            }
        }

        /// <summary>
        /// Gets the units for Signal Strength values.
        /// </summary>
        public virtual string SignalStrengthUnits
        {
            get
            {
                return "dB μV/m";
            }
        }

        /// <summary>
        /// Event handler triggered when a messages is received.
        /// </summary>
		public event MessageHandler MessageReceived
		{
			add
			{
				messageReceived += value;
			}
			remove
			{
				messageReceived -= value;
			}
		}
        /// <summary>
        /// Event handler triggered when a messages is sent.
        /// </summary>
		public event MessageHandler MessageSent
		{
			add
			{
				messageSent += value;
			}
			remove
			{
				messageSent -= value;
			}
		}
        /// <summary>
        /// Sends a message to the device.
        /// </summary>
        /// <param name="message">Message to send.</param>
		public virtual void SendMessage(IMessage message)
		{
			this.InternalSendMessage(message);
		}
        /// <summary>
        /// Sends a message to the device from the queue.
        /// </summary>
        /// <param name="message">Message to send to the device.</param>
		protected void InternalSendMessage(IMessage message)
		{
			if (null == message) { return; }
			if (null == message.Content) { return; }

			if (null != messageSent)
			{
				messageSent(message);
			}

			// Throws if StartController has not yet set the control link.
			this.controlComms.SendBytes(message.Content);
		}

        /// <summary>
        /// Retrieves the watch dog status mechanism.
        /// </summary>
        public IWatchDog WatchDog
        {
            get
            {
                return watchDog;
            }
        }

        /// <summary>
        /// Handles messages received.
        /// </summary>
        /// <param name="message"></param>
		private void OnMessageCommand(IMessage message)
		{
			// Send the message for anyone interested.
			this.ForwardMessage(message);

			// Check for control command responses.
			IDeviceCommand completed = commandQueue.CheckResponse(message);
			// DecodeMessage runs for every message, with a null command when nothing in the
			// control queue completed.
			DecodeMessage(message, completed);

			// Check for monitor command responses.
			IDeviceCommand monitorCompleted;
			foreach (CommandQueue monitor in this.monitors)
			{
				monitorCompleted = monitor.CheckResponse(message);
				if (null != monitorCompleted)
				{
					// Monitor queues only call DecodeMessage when they complete a command, so one
					// message can be decoded more than once.
					DecodeMessage(message, monitorCompleted);
				}
			}
		}

        /// <summary>
        /// Holds the message parser.
        /// </summary>
        private IMessageParser parser;

        /// <summary>
        /// Holds the event logger.
        /// </summary>
        private IEventLog eventLog;
		/// <summary>
		/// Holds the watch dog.
		/// </summary>
		private WatchDogBase watchDog;

        /// <summary>
        /// Holds the control IO channel.
        /// </summary>
        private IOComponent controlComms;

        /// <summary>
        /// Holds the handlers for received messages.
        /// </summary>
        private MessageHandler messageReceived;

        /// <summary>
        /// Holds the handlers for sent messages.
        /// </summary>
        private MessageHandler messageSent;

        /// <summary>
        /// Gets the host for the control channel.
        /// </summary>
        public string Host
        {
            get
            {
                return connectivity.Host;
            }
        }
        /// <summary>
        /// Gets the port for the control channel.
        /// </summary>
        public int ConfigPort
        {
            get
            {
                return connectivity.ConfigPort;
            }
        }
        /// <summary>
        /// Gets the port for the primary data channel.
        /// </summary>
        public int PrimaryDataPort
        {
            get
            {
                return connectivity.PrimaryDataPort;
            }
        }
        /// <summary>
        /// Gets the port for the secondary data channel.
        /// </summary>
        public int SecondaryDataPort
        {
            get
            {
                return connectivity.SecondaryDataPort;
            }
        }
    }
}
