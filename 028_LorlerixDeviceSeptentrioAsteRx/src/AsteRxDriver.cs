/*
 * Builds the device front end for one of three run modes and republishes its data. Direct and
 * Threaded modes wrap a local receiver app and open two server sockets: one carries GNSS telegrams
 * and watchdog status, the other carries position telegrams. Remote mode only proxies another
 * process, so those outputs stay null. Every position from the app's observation is copied and
 * sent as a position telegram, Cycle polls the output devices on each timer tick, and the
 * IGNSSDevice members forward to the app.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class AsteRxDriver : IGNSSDeviceController
    {
        private IAsteRxApp app;
        private WatchDogStub watchDogStub;
        private GNSSDeviceStub gnssOut;
        private TelegramDevice gnssTele;
        private StandardDevice gnssDevice;

        private TelegramDevice positionTele;
        private StandardDevice positionDevice;

        public AsteRxDriver(IXMETRA.Timer timer, Settings settings)
        {
            switch (settings.Mode)
            {
                case RunMode.Direct:
                    app = new AsteRxApp(timer, settings);
                    InitGNSSOut(settings.RemotePort);
                    InitPositionOut(settings.PositionOutPort);
                    // Must follow InitGNSSOut, since the watchdog stub shares the GNSS telegram
                    // device created there.
                    InitWatchDogStub();
                    break;
                case RunMode.Threaded:
                    app = new ThreadedAsteRxApp(timer, settings);
                    InitGNSSOut(settings.RemotePort);
                    InitPositionOut(settings.PositionOutPort);
                    InitWatchDogStub();
                    break;
                case RunMode.Remote:
                    // Remote mode creates no output devices, which leaves positionTele and gnssOut
                    // null and makes the position handler and Cycle return early.
                    app = new RemoteAsteRxApp(timer, settings.RemoteName, settings.RemotePort);
                    break;
            }

            // output position telegrams
            app.Observation.PositionReceived += new PositionHandler(HandleObservationPositionReceived);

            timer.AddCycle(new EventHandler(Cycle));
        }

        public event ParserBlockHandler BlockOut
        {
            add { app.BlockOut += value; }
            remove { app.BlockOut -= value; }
        }

        void HandleObservationPositionReceived(IPosition position)
        {
            if (positionTele == null) return;

            // Stops position bouncing between real and corrected positions
            var pos = new Position();
            pos.AddFeature(new UKOOAFeature());
            pos.AddFeature(new DOPFeature());

            pos.Copy(position);

            Telegram tel = new Telegram(4, 4, 1);
            var set = new PositionSet();
            set.AddPosition(pos);

            // The telegram's writer is sized from the set's BytesRequired before the set is
            // written into it.
            var posWriter = (OrderedBinaryWriter)tel.GetWriter(set.BytesRequired);
            set.WriteTo(posWriter);
            positionTele.SendTelegram(tel);
        }

        public void Cycle(object sender, EventArgs args)
        {
            // gnssOut is null in Remote mode; in the other modes it is created in the same call as
            // gnssDevice, so gnssDevice is set too.
            if (this.gnssOut == null) return;

            this.gnssOut.Cycle(sender, args);

            this.gnssDevice.Cycle();

            // If we have a position out port, cycle it
            if (positionDevice != null)
                this.positionDevice.Cycle();
        }

        public void RequestEphemeris()
        {
            app.RequestEphemeris();
        }

        public void RequestAlmanac()
        {
            app.RequestAlmanac();
        }

        #region Init GNSS device output

        /// <summary>
        /// Opens a server socket on the port, wraps it as a telegram device, and lets the GNSS stub
        /// serve the app through it.
        /// </summary>
        private void InitGNSSOut(int port)
        {
            this.gnssDevice = new StandardDevice();
            this.gnssDevice.SetServerSocket(port);

            this.gnssTele = new TelegramDevice();
            this.gnssTele.Device = gnssDevice;

            this.gnssOut = new GNSSDeviceStub();
            this.gnssOut.TelegramDevice = gnssTele;
            this.gnssOut.GNSS = app;
        }

        private void InitPositionOut(int port)
        {
            this.positionDevice = new StandardDevice();
            this.positionDevice.SetServerSocket(port);

            this.positionTele = new TelegramDevice();
            this.positionTele.Device = positionDevice;
        }

        private void InitWatchDogStub()
        {
            watchDogStub = new WatchDogStub();
            watchDogStub.TelegramDevice = gnssTele;

            watchDogStub.WatchDog = app.WatchDog;
        }
        #endregion

        #region IGNSSDevice 

        public IDeviceDirect Device
        {
            get { return app.DeviceDirect; }
        }

        public IObservation Observation
        {
            get { return app.Observation; }
        }

        IControlViewer IGNSSDevice.Control
        {
            get { return app.Control; }
        }

        public IControl Control
        {
            get { return app.Control; }
        }

        public IModuleInformation Module
        {
            get { return app.Module; }
        }

        public Lorlerix.API.IWatchDog WatchDog
        {
            get { return app.WatchDog; }
        }

        public Lorlerix.API.IPosition Position
        {
            get { return app.Position; }
        }
        #endregion
    }
}
