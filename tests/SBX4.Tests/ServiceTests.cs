using System;
using System.IO;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Logging;
using Lorlerix.Device.HemisphereSBX4;
using Lorlerix.SBX4;
using LBR1.Tests;
using Xunit;

namespace SBX4.Tests
{
    /// <summary>
    /// The service as the service control manager runs it: OnStart builds the driver on the
    /// service timer thread.
    /// </summary>
    class Service : TheService
    {
        public void Start() { OnStart(new string[0]); }
        public void Halt() { OnStop(); }
    }

    /// <summary>
    /// Points the settings at loopback ports of the run and the stations file made for it, with
    /// the saved mode and channel given.
    /// </summary>
    class Ports
    {
        /// <summary>
        /// Each field takes a fresh free port, so each run gets its own numbers.
        /// </summary>
        public readonly int Control = Loopback.FreePort();
        public readonly int Data1 = Loopback.FreePort();
        public readonly int Remote = Loopback.FreePort();
        public readonly int Logging = Loopback.FreePort();
        public readonly int GGA = Loopback.FreePort();

        public Ports(string startupMode, double frequency, int bitrate)
        {
            Settings s = Settings.App;
            s.HostName = "localhost";
            s.ControlPort = Control;
            s.Data1Port = Data1;
            s.RemotePort = Remote;
            s.LoggingPort = Logging;
            s.GGAHost = "localhost";
            s.GGAPort = GGA;
            s.EventLogHost = "127.0.0.1";
            // The event log gets a free port with no listener behind it.
            s.EventLogPort = Loopback.FreePort();
            s.StationsPath = Loopback.Data("stations.dat");
            // The saved mode and channel the service reads at start; the tests check from them
            // whether a tune is sent.
            s.StartupMode = startupMode;
            s.CurrentFrequency = frequency;
            s.CurrentBitrate = bitrate;
        }
    }

    public class ServiceTests
    {
        const string Beacon = "--replies sbx4.replies";

        /// <summary>
        /// Runs the service against the beacon stand-in and gives body a timer thread of its own.
        /// </summary>
        static void RunService(Action<IXMETRA.Timer> body)
        {
            Service service = new Service();
            service.Start();
            try
            {
                Loopback.OnTimerThread(body);
            }
            finally
            {
                // Halt runs even if the body throws, so a failed test does not leave the service
                // holding its ports.
                service.Halt();
            }
        }

        [Fact]
        public void ServiceReportsFrequencyBitRateSignalAndStationAndLogsTheMfStream()
        {
            Ports ports = new Ports("MANUAL", 300.0, 200);
            // Read only for its length: the MF check below needs at least two copies' worth of
            // bytes from the looped file.
            byte[] rtcm = File.ReadAllBytes(Loopback.Data("rtcm.bin"));
            using (StandIn beacon = new StandIn(ports.Control, Beacon))
            using (new StandIn(ports.Data1, "--play rtcm.bin --interval 200 --loop"))
            {
                RunService(timer =>
                {
                    RemoteSBX4 proxy = new RemoteSBX4(timer, "127.0.0.1", ports.Remote);
                    Assert.True(Loopback.CycleUntil(timer, () => proxy.ChannelCount == 1 && proxy.ActiveChannel != null
                        && proxy.ActiveChannel.SignalStrength == 52 && proxy.ActiveChannel.SNRatio == 18), "proxy state");
                    Assert.Equal(300.0, proxy.ActiveChannel.Frequency);
                    Assert.Equal(200, proxy.ActiveChannel.TransmissionRate);
                    Assert.Equal("Alpha", proxy.ActiveChannel.ReferenceStation.Name);
                    Assert.Equal("MANUAL", proxy.OperatingMode);

                    CheckedClientSocketDevice loggingLink = new CheckedClientSocketDevice("127.0.0.1", ports.Logging);
                    timer.AddCycle(loggingLink.CycleHandler);
                    LoggerSetProxy loggers = new LoggerSetProxy(timer);
                    loggers.TelegramDevice = new TelegramDevice();
                    loggers.TelegramDevice.Device = loggingLink;
                    Assert.True(Loopback.CycleUntil(timer, () => loggers.Count == 1), "logger set");
                    Assert.Equal(LogStreams.MF.Name, loggers[0].DataType.Name);
                    int received = 0;
                    loggers[0].LiveStream += bytes => received += bytes.Length;
                    // At least 2 * rtcm.Length bytes means the played file came through the logger
                    // twice over; for a 512-byte file that is 1024 bytes.
                    Assert.True(Loopback.CycleUntil(timer, () => received >= 2 * rtcm.Length), "MF bytes");
                });
                // The service sent both GPCRQ queries to the beacon and no GPMSK tune command
                // during this run.
                Assert.Contains("received $GPCRQ,MSK", beacon.Log);
                Assert.Contains("received $GPCRQ,MSS", beacon.Log);
                Assert.DoesNotContain("received $GPMSK", beacon.Log);
            }
        }

        [Fact]
        public void SavedManualStartupModeTunesTheSavedChannelAtStart()
        {
            Ports ports = new Ports("MANUAL", 283.5, 100);
            using (StandIn beacon = new StandIn(ports.Control, Beacon))
            {
                RunService(timer =>
                {
                    // At start, the saved MANUAL frequency and bitrate go out as a GPMSK tune
                    // command with M flags.
                    Assert.True(Loopback.CycleUntil(timer, () => beacon.Log.Contains("received $GPMSK,283.5,M,100,M")), "manual tune");
                });
            }
        }

        [Fact]
        public void RemoteSBX4MirrorsModeAndChannelAndDistanceModeFollowsTheGgaInput()
        {
            Ports ports = new Ports("MANUAL", 300.0, 200);
            using (StandIn beacon = new StandIn(ports.Control, Beacon))
            using (new StandIn(ports.GGA, "--play gga.nmea --interval 300 --loop"))
            {
                RunService(timer =>
                {
                    RemoteSBX4 proxy = new RemoteSBX4(timer, "127.0.0.1", ports.Remote);
                    Assert.True(Loopback.CycleUntil(timer, () => proxy.IsInitialised && proxy.OperatingMode == "MANUAL"
                        && proxy.ActiveChannel.Frequency == 300.0), "proxy state");

                    // the GGA near Charlie reaches UpdatePosition: distance mode tunes to its channel
                    proxy.OperatingMode = "AUTODIST";
                    Assert.True(Loopback.CycleUntil(timer, () => beacon.Log.Contains("received $GPMSK,310.5,M,100,M")), "distance tune");
                    Assert.True(Loopback.CycleUntil(timer, () => proxy.OperatingMode == "AUTODIST"), "mode mirrored");
                    // The mode switched through the proxy is also saved into the shared settings
                    // as the startup mode.
                    Assert.Equal("AUTODIST", Settings.App.StartupMode);

                    // A copy of the active channel with a new frequency and rate, sent through the
                    // proxy, must reach the beacon as a tune command.
                    StdChannel channel = new StdChannel(proxy.ActiveChannel);
                    channel.Frequency = 290.0;
                    channel.TransmissionRate = 50;
                    proxy.UpdateChannel(channel);
                    Assert.True(Loopback.CycleUntil(timer, () => beacon.Log.Contains("received $GPMSK,290.0,M,50,M")), "channel tune");
                });
            }
        }
    }
}
