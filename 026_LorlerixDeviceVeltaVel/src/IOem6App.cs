/*
 * Defines a receiver-controller contract that adds almanac, ephemeris and version requests, a
 * parsed-block event and direct device access to the shared GNSS device interfaces.
 */
using IXMETRA.IO;
using Lorlerix.Device.VeltaVel;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;

namespace Lorlerix.Device.VeltaVel
{
    public interface IOem6App : IGNSSDeviceController, IGNSSDevice
    {
        void RequestAlmanac();
        void RequestEphemeris();
        void RequestVersion();
        event ParserBlockHandler BlockOut;
        IDeviceDirect DeviceDirect { get; }
    }
}
