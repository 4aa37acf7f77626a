/*
 * Immutable pair of TCP port numbers, fixed in the constructor and exposed read-only. Nothing
 * checks that they are valid port numbers or that the two differ.
 */
using static IXMETRA.Timer;

namespace Lorlerix.Device.TTP.Code
{
        public class BridgeItem
        {
            private int tcpPort1;
            private int tcpPort2;

            public BridgeItem(int _tcp1, int _tcp2)
            {
                tcpPort1 = _tcp1;
                tcpPort2 = _tcp2;
            }

            #region Properties
            public int TCPPort1
            {
                get
                {
                    return tcpPort1;
                }
            }
            public int TCPPort2
            {
                get
                {
                    return tcpPort2;
                }
            }
            #endregion
        }
}
