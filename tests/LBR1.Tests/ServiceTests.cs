using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using Lorlerix.Demod;
using Lorlerix.Device.SeptentrioLBR1;
using Xunit;

namespace LBR1.Tests
{
    /// <summary>
    /// The service as the service control manager runs it: OnStart builds LBR1 on the service
    /// timer thread.
    /// </summary>
    class Service : TheService
    {
        /// <summary>
        /// Calls OnStart with an empty argument list.
        /// </summary>
        public void Start() { OnStart(new string[0]); }
        public void Halt() { OnStop(); }
    }

    /// <summary>
    /// Points the settings at loopback ports of the run and the stations file made for it.
    /// </summary>
    class Ports
    {
        /// <summary>
        /// Each port comes from its own FreePort call when a Ports is constructed.
        /// </summary>
        public readonly int Control = Loopback.FreePort();
        public readonly int Remote = Loopback.FreePort();
        public readonly int Rtcm1 = Loopback.FreePort();
        public readonly int Rtcm2 = Loopback.FreePort();
        public readonly int Logging = Loopback.FreePort();

        public Ports()
        {
            // Settings.App is shared, so these values stay in place for anything later in the run
            // that reads it.
            Settings s = Settings.App;
            s.ControlHost = "localhost";
            s.ControlPort = Control.ToString();
            s.RemotePort = Remote;
            s.RTCMHost = "localhost";
            s.RTCM1Port = Rtcm1;
            s.RTCM2Port = Rtcm2;
            s.LoggingPort = Logging;
            s.LoggingPath = Path.GetTempPath();
            s.StationsDBPath = Loopback.Data("stations.dat");
        }
    }

    public class ServiceTests
    {
        [Fact]
        public void ProxyOnTheRemotePortSeesBeamsActiveChannelSignalAndLockAndRtcmIsLoggedIntoAlf()
        {
            Ports ports = new Ports();
            string alfDir = Loopback.TempDir();
            byte[] rtcm = File.ReadAllBytes(Loopback.Data("rtcm.bin"));
            using (StandIn lbr1 = new StandIn(ports.Control, "--replies lbr1.replies --play status.sbf --interval 300 --loop"))
            using (new StandIn(ports.Rtcm1, "--play rtcm.bin --interval 200 --loop"))
            using (new StandIn(ports.Rtcm2, "--play rtcm.bin --interval 200 --loop"))
            {
                Service service = new Service();
                // The service runs in this process on its own timer, so the clients below are
                // built on a separate timer thread.
                service.Start();
                try
                {
                    Loopback.OnTimerThread(timer =>
                    {
                        RemoteLBR1 proxy = new RemoteLBR1(timer, "127.0.0.1", ports.Remote);
                        CheckedClientSocketDevice loggingLink = new CheckedClientSocketDevice("127.0.0.1", ports.Logging);
                        // The logging link is cycled by the client timer, so it advances only
                        // while CycleUntil steps that timer.
                        timer.AddCycle(loggingLink.CycleHandler);
                        LoggerSetProxy loggers = new LoggerSetProxy(timer);
                        loggers.TelegramDevice = new TelegramDevice();
                        loggers.TelegramDevice.Device = loggingLink;

                        // Waits up to 15 s for three channels, an active channel, signal lock,
                        // frame sync, access and a signal ratio above 45.
                        Assert.True(Loopback.CycleUntil(timer, () => proxy.ChannelCount == 3 && proxy.ActiveChannel != null
                            && proxy.SignalLock && proxy.FrameSync && proxy.AccessEnabled && proxy.ActiveChannel.SNRatio > 45), "proxy state");

                        Assert.Equal(new[] { "1", "2", "3" }, Enumerable.Range(0, 3).Select(i => proxy.GetChannel(i).ChannelID).ToArray());
                        Assert.Equal("2", proxy.ActiveChannel.ChannelID);
                        Assert.Equal("IOR", proxy.ActiveChannel.ChannelExtras["channelname"]);
                        Assert.Equal(1545905000, proxy.ActiveChannel.Frequency);
                        Assert.Equal(45.12, proxy.ActiveChannel.SNRatio, 2);
                        // Sorted, so the order in which the types are reported does not matter.
                        Assert.Equal(new[] { 1, 3, 18, 19 }, proxy.RTCMMessageTypes.OrderBy(t => t).ToArray());
                        Assert.True(Loopback.CycleUntil(timer, () => proxy.FirmwareVersion == "2.1.0"), "module");

                        // a remote logger takes the two RTCM streams from the logging port into an ALF file
                        Assert.True(Loopback.CycleUntil(timer, () => loggers.Count == 2), "logger set");
                        // The writer is created with a zero-GB disk space value and a one-second
                        // interval; its records go under alfDir.
                        ALFWriter writer = new ALFWriter(DiskSpace.FromGB(0), TimeSpan.FromSeconds(1), timer);
                        writer.Path = alfDir;
                        int received = 0;
                        for (int i = 0; i < loggers.Count; i++)
                        {
                            ILogger logger = loggers[i];
                            // Each logger feeds both the writer's stream for it and a counter of
                            // the bytes seen.
                            logger.LiveStream += writer.AddStream("RTCM " + i, i, logger.DataType, logger.CompType);
                            logger.LiveStream += bytes => received += bytes.Length;
                        }
                        writer.StartLogging();
                        // Four times the frame length means at least four frames' worth across
                        // both streams, for example two from each.
                        Assert.True(Loopback.CycleUntil(timer, () => received >= 4 * rtcm.Length), "rtcm bytes");
                        writer.StopLogging();
                        Assert.Equal(LogStreams.RTCMa.Name, loggers[0].DataType.Name);
                    });
                }
                finally
                {
                    // Halt runs in finally, so the service stops even when an assertion inside
                    // fails.
                    service.Halt();
                }
                Assert.Contains("received lbr:lstLBandBeams", lbr1.Log);
                Assert.Contains("received lbr:setSBFOutput, Stream1, ser1", lbr1.Log);
            }
            string[] files = Directory.GetFiles(alfDir, "*", SearchOption.AllDirectories);
            Assert.NotEmpty(files);
            byte[] alf = File.ReadAllBytes(files[0]);
            Directory.Delete(alfDir, true);
            Assert.True(Contains(alf, rtcm), "the ALF file holds the RTCM frame");
        }

        /// <summary>
        /// A naive search that tries each start from 0 to the haystack length minus the needle
        /// length. For a 10-byte haystack and a 4-byte needle that is starts 0 to 6. An empty
        /// needle matches at once.
        /// </summary>
        static bool Contains(byte[] haystack, byte[] needle)
        {
            for (int i = 0; i + needle.Length <= haystack.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return true;
            }
            return false;
        }
    }
}
