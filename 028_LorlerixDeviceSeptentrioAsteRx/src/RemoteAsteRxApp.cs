/*
 * Stands in for a receiver running in another process, reached over a client socket that carries
 * telegrams to the GNSSDeviceProxy base. The timer polls both the socket and the proxy, and
 * requests and block output go through the proxy's Control.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class RemoteAsteRxApp : GNSSDeviceProxy, IAsteRxApp
    {
        private CheckedClientSocketDevice clientSocket;

        public RemoteAsteRxApp(IXMETRA.Timer _timer, string host, int port)
        {
            this.clientSocket = new CheckedClientSocketDevice(host, port);

            TelegramDevice tele = new TelegramDevice();
            tele.Device = this.clientSocket;
            base.TelegramDevice = tele;

            _timer.AddCycle(new EventHandler(CycleSocket));
            _timer.AddCycle(new EventHandler(base.Cycle));

            //Register for and send blocks.
            Control.ParserOutput += new ParserBlockHandler(HandleControlParserOutput);
        }

        private void CycleSocket(object sender, EventArgs args)
        {
            this.clientSocket.Cycle();
        }

        public void RequestAlmanac()
        {
            base.Control.ObsControl.RequestAlmanac();
        }

        public void RequestEphemeris()
        {
            // Requests ephemerides for both GPS and GLONASS, each with its Null selector.
            base.Control.ObsControl.RequestGPSEphemeris(PRN.Null);
            base.Control.ObsControl.RequestGlonassEphemeris(Slot.Null);
        }

        public event ParserBlockHandler BlockOut;

        private void HandleControlParserOutput(ParserBlock block)
        {
            // Copied to a local so that an unsubscribe between the check and the call cannot leave
            // a null delegate.
            ParserBlockHandler handler = this.BlockOut;
            if (handler != null)
            {
                handler(block);
            }
        }

        /// <summary>
        /// The explicit interface member and the private property both return the control's device;
        /// only the explicit one is reachable from outside, through IAsteRxApp.
        /// </summary>
        IDeviceDirect IAsteRxApp.DeviceDirect
        {
            get { return base.Control.Device; }
        }

        private IDeviceDirect DeviceDirect
        {
            get { return base.Control.Device; }
        }
    }

}
