/*
 * Chooses one of three app implementations by Settings.Mode and exposes its parts through
 * IGNSSDeviceController. In Direct and Threaded mode it also opens two server sockets, one for
 * GNSS telegram output and one for position output, plus a watchdog stub that shares the GNSS
 * telegram device. Remote mode creates none of these. Every timer cycle drives the stub and
 * devices, and every position received is re-sent as a telegram on the position port.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.VeltaVel
{
    public class Oem6Driver : IGNSSDeviceController
    {
        private IOem6App app;
        private WatchDogStub watchDogStub;
        private GNSSDeviceStub gnssOut;
        private TelegramDevice gnssTele;
        private StandardDevice gnssDevice;

        private TelegramDevice positionTele;
        private StandardDevice positionDevice;

        public Oem6Driver(IXMETRA.Timer timer, Settings settings)
        {
            switch (settings.Mode)
            {
                case RunMode.Direct:
                    app = new Oem6App(timer, settings);
                    InitGNSSOut(settings.RemotePort);
                    InitPositionOut(settings.PositionOutPort);
                    InitWatchDogStub();
                    break;
                case RunMode.Threaded:
                    app = new ThreadedOem6App(timer, settings);
                    InitGNSSOut(settings.RemotePort);
                    InitPositionOut(settings.PositionOutPort);
                    InitWatchDogStub();
                    break;
                case RunMode.Remote:
                    // No output devices are created here, so positionTele and gnssOut stay null,
                    // and the position handler and Cycle return at once.
                    app = new RemoteOem6App(timer, settings.RemoteName, settings.RemotePort);
                    break;
            }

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
            // Only set in Direct and Threaded mode; in Remote mode received positions are not
            // forwarded.
            if (positionTele == null) return;

            // UKOOA and DOP features are attached to the new Position before the received position
            // is copied into it.
            var pos = new Position();
            pos.AddFeature(new UKOOAFeature());
            pos.AddFeature(new DOPFeature());
            pos.Copy(position);

            Telegram tel = new Telegram(4, 4, 1);
            var set = new PositionSet();
            set.AddPosition(pos);

            // The writer is sized from the set's BytesRequired before the set is written into it.
            var posWriter = (OrderedBinaryWriter)tel.GetWriter(set.BytesRequired);
            set.WriteTo(posWriter);
            positionTele.SendTelegram(tel);
        }

        public void Cycle(object sender, EventArgs args)
        {
            // gnssOut is null only in Remote mode, where gnssDevice and positionDevice are also
            // unset.
            if (this.gnssOut == null) return;

            this.gnssOut.Cycle(sender, args);
            this.gnssDevice.Cycle();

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

        private void InitGNSSOut(int port)
        {
            this.gnssDevice = new StandardDevice();
            this.gnssDevice.SetServerSocket(port);

            this.gnssTele = new TelegramDevice();
            this.gnssTele.Device = gnssDevice;

            this.gnssOut = new GNSSDeviceStub();
            this.gnssOut.TelegramDevice = gnssTele;
            // The stub reads GNSS data from the same app object the driver exposes.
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
            // Uses gnssTele, so this must run after InitGNSSOut, as the constructor orders it;
            // otherwise it would get null.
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

        /// <summary>
        /// The explicit interface member returns the same app.Control as the public Control
        /// property.
        /// </summary>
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

        public IWatchDog WatchDog
        {
            get { return app.WatchDog; }
        }

        public IPosition Position
        {
            get { return app.Position; }
        }
        #endregion
    }
}
