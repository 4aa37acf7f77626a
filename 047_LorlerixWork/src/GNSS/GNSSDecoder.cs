/*
 * Acts as a pass-through decoder: it reports block mode and hands every byte block to its
 * GNSSController, while its message-based members return null and decoding is left to the
 * controller's device proxy.
 */
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Work.GNSS
{
    public class GNSSDecoder : GPSRxDecoder
    {
        private GNSSController controller;

        public GNSSDecoder()
        {
        }

        public override void Initialise()
        {
        }

        public override void Cycle()
        {
        }

        public override GPSInfo DecodeMessage(GPSMessage message)
        {
            return null;
        }

        public override bool IsBlock()
        {
            return true;
        }

        public override void AddBlock(Bytes bytes)
        {
            // SetController must have run first; GNSSController's constructor calls it, and until
            // then controller is null.
            controller.BlockInput(bytes);
        }

        public override GPSMessage GetMessage()
        {
            return null;
        }

        public void SetController(GNSSController _controller)
        {
            controller = _controller;
        }
    }
}
