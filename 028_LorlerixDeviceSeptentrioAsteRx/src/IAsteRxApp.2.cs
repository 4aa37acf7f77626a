/*
 * Declares the application contract: GNSS device control and access, plus almanac and ephemeris
 * requests and parser-block output.
 */
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public interface IAsteRxApp : IGNSSDeviceController, IGNSSDevice
    {
        void RequestAlmanac();

        void RequestEphemeris();

        event ParserBlockHandler BlockOut;

        IDeviceDirect DeviceDirect { get; }
    }
}
