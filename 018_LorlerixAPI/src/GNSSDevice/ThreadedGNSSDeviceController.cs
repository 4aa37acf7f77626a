using System;
using System.Threading;
using IXMETRA;
using IXMETRA.GNSS;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Runs a GNSS device controller on a thread of its own, the device thread, so a slow link
    /// does not hold up the local thread. A subclass builds its controller on DeviceThread and
    /// hands it to Init. Observation events are passed on to the local thread; calls into the
    /// controller are to be made through DeviceThread.Call.
    /// </summary>
    public abstract class ThreadedGNSSDeviceController : IGNSSDeviceController
    {
        private static int nextThreadID = 700;

        private TimerThread deviceThread;
        private IGNSSDeviceController app;
        private ThreadedObservation observation;

        protected ThreadedGNSSDeviceController(string name)
        {
            Name = name;
            deviceThread = new TimerThread(name + " device", Interlocked.Increment(ref nextThreadID), 20);
        }

        public string Name { get; private set; }
        public string Host { get; private set; }
        public int Port { get; private set; }

        public IXMETRA.Timer DeviceThread { get { return deviceThread.TheTimer; } }
        public IXMETRA.Timer LocalThread { get; private set; }

        /// <summary>
        /// Takes the controller built on DeviceThread and starts that thread. host and port name
        /// the receiver the controller talks to.
        /// </summary>
        public void Init(IGNSSDeviceController app, IXMETRA.Timer localThread, string host, int port)
        {
            this.app = app;
            LocalThread = localThread;
            Host = host;
            Port = port;
            observation = new ThreadedObservation(app.Observation, localThread);
            deviceThread.Start();
        }

        #region IGNSSDeviceController

        public IModuleInformation Module { get { return app.Module; } }
        public IWatchDog WatchDog { get { return app.WatchDog; } }
        public IControl Control { get { return app.Control; } }
        IControlViewer IGNSSDevice.Control { get { return app.Control; } }
        public IPosition Position { get { return app.Position; } }
        public IObservation Observation { get { return observation; } }

        #endregion

        /// <summary>
        /// The device thread's observation, with its events raised on the local thread.
        /// </summary>
        private class ThreadedObservation : IObservation
        {
            private IObservation source;
            private IXMETRA.Timer local;

            public ThreadedObservation(IObservation source, IXMETRA.Timer local)
            {
                this.source = source;
                this.local = local;
                source.StatusChanged += (s, e) => local.Call(() => Fire(StatusChanged));
                source.MeasChanged += m => local.Call<IGNSSMeasSet>(FireMeas, m);
                source.PositionReceived += p => local.Call<IPosition>(FirePosition, new Position(p));
                source.AlmanacChanged += (s, e) => local.Call(() => Fire(AlmanacChanged));
                source.GPSEphemerisChanged += (s, e) => local.Call(() => Fire(GPSEphemerisChanged));
                source.GlonassEphemerisChanged += (s, e) => local.Call(() => Fire(GlonassEphemerisChanged));
            }

            public event EventHandler StatusChanged;
            public event GNSSMeasSetHandler MeasChanged;
            public event PositionHandler PositionReceived;
            public event EventHandler AlmanacChanged;
            public event EventHandler GPSEphemerisChanged;
            public event EventHandler GlonassEphemerisChanged;

            public IConstellation Status { get { return source.Status; } }
            public IGNSSMeasSet Meas { get { return source.Meas; } }
            public IPosition Position { get { return source.Position; } }
            public IAlmanac Almanac { get { return source.Almanac; } }
            public IGPSEphemeris GPSEphemeris { get { return source.GPSEphemeris; } }
            public IGlonassEphemeris GlonassEphemeris { get { return source.GlonassEphemeris; } }
            public IGPSTimer GPSTimer { get { return source.GPSTimer; } }

            private void Fire(EventHandler handler)
            {
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }

            private void FireMeas(IGNSSMeasSet meas)
            {
                GNSSMeasSetHandler handler = MeasChanged;
                if (handler != null)
                    handler(meas);
            }

            private void FirePosition(IPosition position)
            {
                PositionHandler handler = PositionReceived;
                if (handler != null)
                    handler(position);
            }
        }
    }
}
