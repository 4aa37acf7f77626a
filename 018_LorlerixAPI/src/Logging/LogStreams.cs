/*
 * Static stream-type descriptors that tag logged IO, built once when the type initialises. The
 * RTCM channel streams and the GNSS IO stream use IODataType, the RTCM and GNSS device entries use
 * IODeviceType, and each string is that stream's display label.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
  public static class LogStreams
  {
    public static ALFStream.Type RTCMa = new ALFStream.Type(ALFStream.IODataType.Ident, "LBand Primary RTCM");
    public static ALFStream.Type RTCMb = new ALFStream.Type(ALFStream.IODataType.Ident, "LBand Secondary RTCM");
    public static ALFStream.Type MF = new ALFStream.Type(ALFStream.IODataType.Ident, "MF RTCM");
    public static ALFStream.Type HF = new ALFStream.Type(ALFStream.IODataType.Ident, "HF RTCM");
    public static ALFStream.Type UHF = new ALFStream.Type(ALFStream.IODataType.Ident, "UHF RTCM");

    /// <summary>
    /// Device-level descriptor, separate from the per-channel RTCM data streams above.
    /// </summary>
    public static ALFStream.Type RTCMDevice = new ALFStream.Type(ALFStream.IODeviceType.Ident, "RTCM Device");

    public static ALFStream.Type GNSS = new ALFStream.Type(ALFStream.IODataType.Ident, "GPS Receiver : IO");
    public static ALFStream.Type GNSSDevice = new ALFStream.Type(ALFStream.IODeviceType.Ident, "GNSS Device");
  }
}
