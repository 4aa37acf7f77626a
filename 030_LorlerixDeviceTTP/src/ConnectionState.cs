/*
 * Connection mode, either serial or TCP, with unKnown as the zero default.
 */
using Lorlerix.API.Device;
using Lorlerix.API.Tools;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP
{
    enum ConnectionState
    {
        unKnown = 0,
        ttpSerial, 
        ttpTCP
    }
}
