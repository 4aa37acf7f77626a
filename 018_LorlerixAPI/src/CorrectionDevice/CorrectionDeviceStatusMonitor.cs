using Lorlerix.API.Device;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Status monitor class for a correction device.
    /// </summary>
    /// <remarks>
    /// Contains only a data port to monitor.
    /// No instantiation can occur given the host port connections will need to be supplied at start time.
    /// </remarks>
    public abstract class CorrectionDeviceStatusMonitorBase : StatusMonitorSet
    {
        public CorrectionDeviceStatusMonitorBase()
        {
            // The data port monitor exists from construction, so subclasses can configure it in
            // their own constructors before StartAll is called.
            DataMonitor = new RTCMMonitor();
            DataMonitor.StatusName = "Data1 Port";
            // These are the same three thresholds given to the secondary data ports, so both data
            // ports are judged alike.
            DataMonitor.Thresholds.Update(60f, 90, 300f);
            AddMonitor(DataMonitor);
        }

        /// <summary>
        /// Method to stop the monitor.
        /// </summary>
        public override void Stop()
        {
            // After Stop, DataMonitor is null and Cycle or StartAll would throw, so an instance is
            // not reused once stopped.
            DataMonitor = null;
            base.Stop();
        }

        /// <summary>
        /// Data port monitor
        /// </summary>
        public RTCMMonitor DataMonitor { get; private set; }

        /// <summary>
        /// Method to start all monitors.
        /// </summary>
        /// <param name="device">Correction Device to monitor</param>
        /// <param name="connections">Connection details for the device</param>
        public virtual void StartAll( ICorrectionDevice device, IConnectivity connections )
        {
            // Opens its own socket to the host's primary data port; the monitor owns and closes
            // that connection.
            DataMonitor.Start(connections.Host, connections.PrimaryDataPort);
        }

        /// <summary>
        /// Overridable method to Cycle the monitor.
        /// </summary>
        public virtual void Cycle()
        {
            // Drives the socket read; without regular calls no bytes arrive and the port drifts
            // into warning and then error.
            DataMonitor.Cycle();
        }
    }


    /// <summary>
    /// Status monitor class for a correction device.
    /// </summary>
    public class CorrectionDeviceStatusMonitor : CorrectionDeviceStatusMonitorBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CorrectionDeviceStatusMonitor()
        {
            // Built after the base constructor, so the control monitor is added to the set after
            // the data monitor.
            ControlMonitor = new DeviceDirectMonitor();
            ControlMonitor.StatusName = "Config Port";
            // Tighter warning limit than the data ports, because the config port is expected to
            // answer more often.
            ControlMonitor.Thresholds.Update(30f, 30, 300f);
            AddMonitor(ControlMonitor);
        }

        /// <summary>
        /// Configuration port monitor
        /// </summary>
        public DeviceDirectMonitor ControlMonitor { get; private set; }

        public override void StartAll(ICorrectionDevice device, IConnectivity connections)
        {
            base.StartAll(device, connections);

            //For the control port, we also need to update the device
            ControlMonitor.Device = device;
            ControlMonitor.Start();
        }

        public override void  Stop()
        {
            // The base Stop runs after this, so the set can still stop the control monitor through
            // its registered reference.
            ControlMonitor = null;
            base.Stop();
        }
    }

    /// <summary>
    /// Status monitor for a L-Band Correction Device.
    /// </summary>
    public class LBandStatusMonitor : CorrectionDeviceStatusMonitor
    {
        /// <summary>
        /// Every message monitor
        /// </summary>
        public RTCMMonitor SecondaryDataMonitor { get; private set; }

        /// <summary>
        /// Frame Sync monitor
        /// </summary>
        public BooleanStatusMonitor FrameSyncMonitor { get; private set; }

        /// <summary>
        /// Signal lock monitor
        /// </summary>
        public BooleanStatusMonitor SignalLockMonitor { get; private set; }

        /// <summary>
        /// Access enabled monitor
        /// </summary>
        public BooleanStatusMonitor AccessEnabledMonitor { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LBandStatusMonitor()
        {
            //Ignore the status messages on the primary port
            DataMonitor.IgnoreMatch(new int[] { 59 });

            SecondaryDataMonitor = new RTCMMonitor();
            SecondaryDataMonitor.StatusName = "Data2 Port";
            SecondaryDataMonitor.Thresholds.Update(60f, 90, 300f);
            //Ignore the status messages on the secondary port
            SecondaryDataMonitor.IgnoreMatch(new int[] { 59 });
            AddMonitor(SecondaryDataMonitor);

            // The boolean monitors start with a value of false, and they fire no events until
            // Start is called.
            FrameSyncMonitor = new BooleanStatusMonitor();
            FrameSyncMonitor.StatusName = "Frame sync";
            AddMonitor(FrameSyncMonitor);

            SignalLockMonitor = new BooleanStatusMonitor();
            SignalLockMonitor.StatusName = "Signal lock";
            AddMonitor(SignalLockMonitor);

            AccessEnabledMonitor = new BooleanStatusMonitor();
            AccessEnabledMonitor.StatusName = "Access enabled";
            AddMonitor(AccessEnabledMonitor);
        }

        /// <summary>
        /// Demodulator being monitored
        /// </summary>
        private IDemodulator lband;

        /// <summary>
        /// Method to start all monitors.
        /// </summary>
        /// <param name="lband">Correction Device to monitor</param>
        /// <param name="connections">Connection details for the device</param>
        public virtual void StartAll(IDemodulator lband, IConnectivity connections)
        {
            // Stored before anything starts, so the change handlers always have a demodulator to
            // read.
            this.lband = lband;

            // The cast requires the demodulator to also implement ICorrectionDevice; otherwise
            // this throws an InvalidCastException before any monitor starts.
            base.StartAll((ICorrectionDevice)lband, connections);

            SecondaryDataMonitor.Start(connections.Host, connections.SecondaryDataPort);
            // Each monitor is seeded with the current state before subscribing, so the first
            // report reflects the live value instead of the default.
            AccessEnabledMonitor.Start(lband.AccessEnabled);
            SignalLockMonitor.Start(lband.SignalLock);
            FrameSyncMonitor.Start(lband.FrameSync);
            
            // Subscribed last, after the monitors are started, so a change event never reaches a
            // monitor that has not started.
            lband.AccessEnabledChanged += new DataUpdateHandler(AccessEnabledChanged);
            lband.SignalLockChanged += new DataUpdateHandler(SignalLockChanged);
            lband.FrameSyncChanged += new DataUpdateHandler(FrameSyncChanged);
        }

        /// <summary>
        /// Stopping twice, or without StartAll, still calls Stop on the nulled monitors and throws.
        /// </summary>
        public override void Stop()
        {
            //Remove the event handlers
            if (lband != null)
            {
                // Unsubscribing with a new delegate works because delegate equality compares the
                // target and the method.
                lband.AccessEnabledChanged -= new DataUpdateHandler(AccessEnabledChanged);
                lband.SignalLockChanged -= new DataUpdateHandler(SignalLockChanged);
                lband.FrameSyncChanged -= new DataUpdateHandler(FrameSyncChanged);
            }

            // The secondary monitors are stopped explicitly before base.Stop, which handles only
            // the monitors that the base classes hold.
            SecondaryDataMonitor.Stop();
            SecondaryDataMonitor = null;

            FrameSyncMonitor.Stop();
            FrameSyncMonitor = null;

            SignalLockMonitor.Stop();
            SignalLockMonitor = null;

            AccessEnabledMonitor.Stop();
            AccessEnabledMonitor = null;

            // Here lband is kept, unlike in the remote variant, so any late handler call would
            // dereference a nulled monitor.
            base.Stop();
        }

        /// <summary>
        /// Overridable method to Cycle the device.
        /// </summary>
        public override void Cycle()
        {
            base.Cycle();
            // The secondary socket needs its own cycling, because the base class cycles only the
            // primary data port.
            SecondaryDataMonitor.Cycle();
        }

        #region Monitor the Demodulator

        private void FrameSyncChanged()
        {
            // The new value is read back from the demodulator rather than taken from the event,
            // since the handler carries no arguments.
            FrameSyncMonitor.MonitoredValue = lband.FrameSync;
        }

        private void SignalLockChanged()
        {
            SignalLockMonitor.MonitoredValue = lband.SignalLock;
        }

        private void AccessEnabledChanged()
        {
            AccessEnabledMonitor.MonitoredValue = lband.AccessEnabled;
        }

        #endregion
    }

    /// <summary>
    /// Status Monitor for a Remote Correction Device
    /// </summary>
    public class RemoteCorrectionDeviceStatusMonitor : CorrectionDeviceStatusMonitorBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RemoteCorrectionDeviceStatusMonitor()
        {
            // The remote config port is watched by parsing NMEA on a socket, instead of through a
            // direct device link.
            ControlMonitor = new NMEAMonitor();
            ControlMonitor.StatusName = "Config Port";
            ControlMonitor.Thresholds.Update(30f, 30, 300f);
            AddMonitor(ControlMonitor);

            // The remote link is judged by the device's watchdog, not by port traffic.
            RemoteLinkMonitor = new WatchDogStatusMonitor();
            RemoteLinkMonitor.StatusName = "Remote Link";
            RemoteLinkMonitor.Thresholds.Update(30f, 30, 300f);
            // Set explicitly, although the other monitors rely on their constructor defaults.
            RemoteLinkMonitor.Enabled = true;
            AddMonitor(RemoteLinkMonitor);
        }

        public override void Stop()
        {
            ControlMonitor = null;
            RemoteLinkMonitor = null;

            base.Stop();
        }

        /// <summary>
        /// Configuration port monitor
        /// </summary>
        public NMEAMonitor ControlMonitor { get; private set; }

        /// <summary>
        /// Watchdog monitor
        /// </summary>
        public WatchDogStatusMonitor RemoteLinkMonitor { get; private set; }

        /// <summary>
        /// Method to start all monitors.
        /// </summary>
        /// <param name="device">Correction Device to monitor</param>
        /// <param name="connections">Connection details for the device</param>
        public override void StartAll(ICorrectionDevice device, IConnectivity connections)
        {
            base.StartAll(device, connections);

            //For the control port, we also need to register the device
            ControlMonitor.Start(connections.Host, connections.ConfigPort);

            //Monitor the watchdog
            RemoteLinkMonitor.WatchDog = device.WatchDog;
            RemoteLinkMonitor.Start();
        }

        /// <summary>
        /// Overridable method to Cycle the device.
        /// </summary>
        public override void Cycle()
        {
            base.Cycle();
            // The NMEA socket must be cycled here; the base class cycles only the data port.
            ControlMonitor.Cycle();
        }
    }

    /// <summary>
    /// Status monitor for a L-Band Correction Device.
    /// </summary>
    public class RemoteLBandStatusMonitor : RemoteCorrectionDeviceStatusMonitor
    {
        /// <summary>
        /// Every message monitor
        /// </summary>
        public RTCMMonitor SecondaryDataMonitor { get; private set; }

        /// <summary>
        /// Frame Sync monitor
        /// </summary>
        public BooleanStatusMonitor FrameSyncMonitor { get; private set; }

        /// <summary>
        /// Signal lock monitor
        /// </summary>
        public BooleanStatusMonitor SignalLockMonitor { get; private set; }

        /// <summary>
        /// Access enabled monitor
        /// </summary>
        public BooleanStatusMonitor AccessEnabledMonitor { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public RemoteLBandStatusMonitor( int threadID )
        {
            //Ignore the status messages on the primary port
            DataMonitor.IgnoreMatch(new int[] { 59 });

            SecondaryDataMonitor = new RTCMMonitor();
            SecondaryDataMonitor.StatusName = "Data2 Port";
            SecondaryDataMonitor.Thresholds.Update(60f, 90, 300f);
            //Ignore the status messages on the secondary port
            SecondaryDataMonitor.IgnoreMatch(new int[] { 59 });
            AddMonitor(SecondaryDataMonitor);

            FrameSyncMonitor = new BooleanStatusMonitor();
            FrameSyncMonitor.StatusName = "Frame sync";
            AddMonitor(FrameSyncMonitor);

            SignalLockMonitor = new BooleanStatusMonitor();
            SignalLockMonitor.StatusName = "Signal lock";
            AddMonitor(SignalLockMonitor);

            AccessEnabledMonitor = new BooleanStatusMonitor();
            AccessEnabledMonitor.StatusName = "Access enabled";
            AddMonitor(AccessEnabledMonitor);
        }

        /// <summary>
        /// Demodulator being monitored
        /// </summary>
        private IDemodulator lband;

        /// <summary>
        /// Method to start all monitors.
        /// </summary>
        /// <param name="lband">Correction Device to monitor</param>
        /// <param name="connections">Connection details for the device</param>
        public void StartAll(IDemodulator lband, IConnectivity connections)
        {
            this.lband = lband;

            base.StartAll((ICorrectionDevice)lband, connections);

            SecondaryDataMonitor.Start(connections.Host, connections.SecondaryDataPort);
            // The order differs from LBandStatusMonitor; each call only seeds its own monitor, so
            // the order has no effect.
            FrameSyncMonitor.Start( lband.FrameSync );
            AccessEnabledMonitor.Start( lband.AccessEnabled );
            SignalLockMonitor.Start( lband.SignalLock );

            lband.AccessEnabledChanged += new DataUpdateHandler(AccessEnabledChanged);
            lband.SignalLockChanged += new DataUpdateHandler(SignalLockChanged);
            lband.FrameSyncChanged += new DataUpdateHandler(FrameSyncChanged);
        }

        public override void Stop()
        {
            //Remove the event handlers
            if (lband != null)
            {
                lband.AccessEnabledChanged -= new DataUpdateHandler(AccessEnabledChanged);
                lband.SignalLockChanged -= new DataUpdateHandler(SignalLockChanged);
                lband.FrameSyncChanged -= new DataUpdateHandler(FrameSyncChanged);
            }
            // Cleared so that a second Stop does not unsubscribe twice.
            lband = null;

            SecondaryDataMonitor.Stop();
            SecondaryDataMonitor = null;

            FrameSyncMonitor.Stop();
            FrameSyncMonitor = null;

            SignalLockMonitor.Stop();
            SignalLockMonitor = null;

            AccessEnabledMonitor.Stop();
            AccessEnabledMonitor = null;

            base.Stop();
        }

        /// <summary>
        /// Overridable method to Cycle the device.
        /// </summary>
        public override void Cycle()
        {
            base.Cycle();
            SecondaryDataMonitor.Cycle();
        }

        #region Methods to monitor L-Band

        private void FrameSyncChanged()
        {
            FrameSyncMonitor.MonitoredValue = lband.FrameSync;
        }

        private void SignalLockChanged()
        {
            SignalLockMonitor.MonitoredValue = lband.SignalLock;
        }

        private void AccessEnabledChanged()
        {
            AccessEnabledMonitor.MonitoredValue = lband.AccessEnabled;
        }

        #endregion
    }
}
