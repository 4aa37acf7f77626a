/*
 * Bridges bytes between the application and the GNSS telegram layer. Received bytes enter through
 * ReceiveByte or ReceiveBytesAsBlock and are fed to the base Device's ReceiveBytes. Bytes the
 * proxy sends are forwarded to the controller and then echoed through EchoSendBytes.
 */
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Work.GNSS
{
    public class GNSSIO : IXMETRA.IO.Device
    {
        private GNSSController controller;
        private Bytes bytes;

        public GNSSIO(GNSSController _controller)
        {
            controller = _controller;
            bytes = new Bytes();
        }

        public void ReceiveByte(byte @byte)
        {
            // The one buffer is reused for every single byte, so it is emptied before the new byte
            // goes in.
            bytes.Empty();
            bytes.Add(@byte);
            ReceiveBytes(bytes);
        }

        public void ReceiveBytesAsBlock(Bytes bytes)
        {
            ReceiveBytes(bytes);
        }

        public override bool IsOpen
        {
            // Always reports open; this device has no port of its own to open or close.
            get { return true; }
        }

        public override void SendBytes(Bytes bytes)
        {
            controller.SendBytesOut(bytes);
            EchoSendBytes(bytes);
        }

        public override void Cycle()
        {
        }
    }
}
