/*
 * Builds a correction-device driver whose backend is chosen by the configured run mode: a direct
 * SBX4 connection, or a remote proxy reached by name and port. Direct mode also opens a
 * remote-control server that exposes the app's correction device config through a telegram device
 * and a stub. Each constructor registers Cycle with the timer, which pumps that remote-control
 * chain on every tick.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.Device.HemisphereSBX4;


namespace Lorlerix.SBX4
{
    public class SBX4Driver
    {
        /// <summary>
        /// In Direct mode the app connects over the host's control and Data1 ports and receives the
        /// observation; only Direct mode opens the remote-control server.
        /// </summary>
        public SBX4Driver(Timer timer, Lorlerix.API.IObservation observation)
        {
            switch (Settings.App.Mode)
            {
                case RunMode.Direct:
                    this.app = new SBX4App(timer, new StdConnectivity(Settings.App.HostName, Settings.App.ControlPort, Settings.App.Data1Port, 0), observation);
                    // This must run after the app is assigned, because it reads
                    // app.CorrectionDeviceConfig.
                    InitialiseRemoteControl(Settings.App.RemotePort);
                    break;

                case RunMode.Threaded:
                    throw new Exception("This has not been implemented yet.");

                case RunMode.Remote:
                    this.app = new RemoteSBX4(timer, Settings.App.RemoteName, Settings.App.RemotePort);
                    break;
            }

            timer.AddCycle(new EventHandler(Cycle));
        }

        /// <summary>
        /// Same mode choice as the other constructor, but Direct mode gets a second StdConnectivity
        /// to the GGA host and port instead of an observation.
        /// </summary>
        public SBX4Driver(Timer timer)
        {
            switch (Settings.App.Mode)
            {
                case RunMode.Direct:
                    this.app = new SBX4App(timer, new StdConnectivity(Settings.App.HostName, Settings.App.ControlPort, Settings.App.Data1Port, 0), new StdConnectivity(Settings.App.GGAHost, 0, Settings.App.GGAPort, 0));
                    InitialiseRemoteControl(Settings.App.RemotePort);
                    break;

                case RunMode.Threaded:
                    throw new Exception("This has not been implmented yet.");

                case RunMode.Remote:
                    this.app = new RemoteSBX4(timer, Settings.App.RemoteName, Settings.App.RemotePort);
                    break;

            }

            timer.AddCycle(new EventHandler(Cycle));
        }

        /// <summary>
        /// The null checks cover Remote mode, where InitialiseRemoteControl never runs and both
        /// fields stay null, so each tick does nothing.
        /// </summary>
        private void Cycle(object sender, EventArgs args)
        {
            if (this.correctionDeviceStub != null)
            {
                this.correctionDeviceStub.Cycle();
            }

            if (this.remoteControlsStandardDevice != null)
            {
                this.remoteControlsStandardDevice.Cycle();
            }
        }

        /// <summary>
        /// Chains a server-socket device into a telegram device, then into a stub that serves the
        /// app's correction device config through it.
        /// </summary>
        private void InitialiseRemoteControl(int port)
        {
            this.remoteControlsStandardDevice = new StandardDevice();
            this.remoteControlsStandardDevice.SetServerSocket(port);
            this.remoteControlTelegramDevice = new TelegramDevice();
            this.remoteControlTelegramDevice.Device = this.remoteControlsStandardDevice;
            this.correctionDeviceStub = new CorrectionDeviceStub(); this.correctionDeviceStub.TelegramDevice = this.remoteControlTelegramDevice;
            this.correctionDeviceStub.CorrectionDevice = this.app.CorrectionDeviceConfig;
        }

        /// <summary>
        /// Delegates to whichever proxy the run mode selected.
        /// </summary>
        public ICorrectionDeviceConfig CorrectionDeviceConfig
        {
            get
            {
                return this.app.CorrectionDeviceConfig;
            }
        }

        private ISBX4Proxy app;
        private CorrectionDeviceStub correctionDeviceStub = null;
        private IXMETRA.IO.StandardDevice remoteControlsStandardDevice;
        private IXMETRA.IO.TelegramDevice remoteControlTelegramDevice;

    }

    public enum RunMode
    {
        Direct,
        Threaded,
        Remote
    }

	enum StatusCode
	{
		NotConnected,
		NoData,
		Data
		
	}
}
