/*
 * Runs an AsteRxApp on the base class's device thread and exposes it to code on the local thread.
 * Almanac and ephemeris requests are posted to the device thread. Parser blocks raised there are
 * cloned and posted back to the local thread before they reach BlockOut subscribers. The mask and
 * precision setters and DeviceDirect call straight through.
 */
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// Uses a thread to receive across a cellular link.
    /// </summary>
    public class ThreadedAsteRxApp : ThreadedGNSSDeviceController, IAsteRxApp
    {
        #region fields

        private AsteRxApp app;
        private ParserBlockHandler blockOut;

        #endregion

        #region constructors

        public ThreadedAsteRxApp(Timer localThread, Settings settings)
            : base("AsteRx")
        {
            // The inner app gets the device thread's timer, so its socket polling and watchdog run
            // there rather than on the caller's timer.
            this.app = new AsteRxApp(base.DeviceThread, settings);
            this.app.BlockOut += new ParserBlockHandler(HandleBlock);
            // Init runs after the block handler is attached and before the stream settings are
            // applied to the device.
            base.Init(app, localThread, settings.HostName, settings.HostPort);
            app.AsteRxDevice.TrackSVStreamControl = settings.SVTrackingStream;
            app.AsteRxDevice.ExtEventStreamControl = settings.ExtEventStream;

            if (settings.CommissionAtStartup)
                app.Control.ObsControl.InitForQC();
        }

        #endregion
        #region IFRM_AQUISITION
        public void RequestAlmanac()
        {
            base.DeviceThread.Call(app.RequestAlmanac);
        }

        public void RequestEphemeris()
        {
            base.DeviceThread.Call(app.RequestEphemeris);
        }
        #endregion
        public event ParserBlockHandler BlockOut
        {
            add { blockOut += value; }
            remove { blockOut -= value; }
        }

        private void HandleBlock(ParserBlock block)
        {
            // Cloned so the local thread gets its own copy rather than the object still held on
            // the device thread.
            base.LocalThread.Call<ParserBlock>(SendBlock, block.Clone());
        }

        private void SendBlock(ParserBlock block)
        {
            ParserBlockHandler handler = blockOut;
            if (handler != null)
            {
                handler(block);
            }
        }

        public void SetSNRMask(double snrMask)
        {
            app.SetSNRMask(snrMask);
        }

        public void SetPrecision(int precision)
        {
            app.SetPrecision(precision);
        }

        public void SetPvtElevMask(Degree elevMask)
        {
            app.SetPvtElevMask(elevMask);
        }

        public void SetTrackingElevMask(Degree elevMask)
        {
            app.SetTrackingElevMask(elevMask);
        }

        public IDeviceDirect DeviceDirect
        {
            get { return base.Control.Device; }
        }

        public AsteRxDevice AsteRxDevice
        {
            get { return app.AsteRxDevice; }
        }
    }
}
