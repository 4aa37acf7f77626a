/*
 * Common surface of the direct, threaded and remote receiver apps: data requests, parsed block
 * output and raw device access.
 */
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public interface IAsteRxApp : IGNSSDeviceController
    {
        void RequestAlmanac();

        void RequestEphemeris();

        event ParserBlockHandler BlockOut;

        IDeviceDirect DeviceDirect { get; }
    }
 }
