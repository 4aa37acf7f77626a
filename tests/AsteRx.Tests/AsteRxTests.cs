/*
 * Tests SBF block decoding, port switch encoding, the device's start-up command queue and a full
 * service run against a local TCP receiver. Each test that needs timers runs on a thread with its
 * own registered IXMETRA timer through OnTimerThread and pumps it with Timer.Cycle, usually via
 * CycleUntil. The Receiver class listens on a loopback port. It streams a recorded epoch file
 * every 300 ms and answers command lines from a reply table, so the driver sees realistic traffic.
 * AsteRxDevice.ControlPort is static and is written by more than one test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.Device.SeptentrioAsteRx;
using Xunit;

namespace AsteRx.Tests
{
    /// <summary>
    /// Helpers shared by the tests: data file paths, free ports and a dedicated timer thread.
    /// </summary>
    static class Loopback
    {
        /// <summary>
        /// Data files are looked up in a "data" folder beside the test assembly, so they must be
        /// copied to the build output.
        /// </summary>
        public static string DataPath(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(Loopback).Assembly.Location), "data", name);
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose a port. The listener is stopped at once, so the
        /// caller can bind the returned number itself.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Runs body on a thread of its own with an IXMETRA timer registered for it, as the
        /// service's timer thread has; rethrows what it throws. Bounded to 30 s.
        /// </summary>
        public static void OnTimerThread(Action<IXMETRA.Timer> body)
        {
            // An exception on the worker thread would not reach the test runner, so it is captured
            // here and rethrown after Join.
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                IXMETRA.Timer timer = new IXMETRA.Timer();
                // Registration comes before body runs, and removal sits in finally, so the
                // thread's timer entry is removed even when body throws.
                IXMETRA.Timer.Register(Thread.CurrentThread, timer);
                try { body(timer); }
                catch (Exception e) { failure = e; }
                finally { IXMETRA.Timer.Remove(Thread.CurrentThread); }
            });
            // A background thread cannot keep the test process alive if Join gives up on a hung
            // body.
            thread.IsBackground = true;
            thread.Start();
            Assert.True(thread.Join(30000), "timed out");
            // The wrapper keeps the original exception as InnerException, so its stack trace is
            // still visible.
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        /// <summary>
        /// Cycles the timer about every 5 ms and checks done after each cycle. It returns false
        /// after 12 s, which lets each assertion report its own stage well within OnTimerThread's
        /// 30 s limit.
        /// </summary>
        public static bool CycleUntil(IXMETRA.Timer timer, Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 12000)
            {
                timer.Cycle();
                if (done()) return true;
                Thread.Sleep(5);
            }
            return false;
        }
    }

    /// <summary>
    /// Loopback stand-in for the receiver's control port: plays the SBF epoch every 300 ms once
    /// connected and answers command lines from the reply table the service run uses.
    /// </summary>
    class Receiver : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick the listening port, which callers read through Port.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The list is kept in file order; the first key found inside a command line chooses the
        /// reply.
        /// </summary>
        readonly List<KeyValuePair<string, byte[]>> replies = new List<KeyValuePair<string, byte[]>>();
        /// <summary>
        /// Filled by the reader thread, so access is guarded by locking the list itself.
        /// </summary>
        public readonly List<string> Commands = new List<string>();
        /// <summary>
        /// Volatile so the writer and reader threads see the flag that Dispose sets.
        /// </summary>
        volatile bool closing;

        public Receiver(byte[] epoch)
        {
            // Each line is "key<TAB>reply". Lines starting with # or without a tab are skipped. A
            // reply beginning with @ names a data file whose raw bytes are sent; otherwise literal
            // \r and \n escapes become CR and LF.
            foreach (string line in File.ReadAllLines(Loopback.DataPath("asterx-replies.txt")))
            {
                int tab = line.IndexOf('\t');
                if (line.StartsWith("#") || tab < 0) continue;
                string reply = line.Substring(tab + 1);
                byte[] bytes = reply.StartsWith("@") ? File.ReadAllBytes(Loopback.DataPath(reply.Substring(1)))
                    : Encoding.ASCII.GetBytes(reply.Replace("\\r", "\r").Replace("\\n", "\n"));
                replies.Add(new KeyValuePair<string, byte[]>(line.Substring(0, tab), bytes));
            }
            // The listener starts before the threads, so Port can be read as soon as the
            // constructor returns.
            listener.Start();
            // Only one client is accepted. The IO, socket and disposed exceptions that follow
            // Dispose or a disconnect end the thread quietly.
            new Thread(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        // The writer thread sends the whole epoch every 300 ms until closing is
                        // set or a write fails.
                        new Thread(() =>
                        {
                            try
                            {
                                while (!closing)
                                {
                                    // Locking the stream keeps epoch bytes and reply bytes from
                                    // interleaving on the wire.
                                    lock (stream) stream.Write(epoch, 0, epoch.Length);
                                    Thread.Sleep(300);
                                }
                            }
                            catch (IOException) { }
                            catch (ObjectDisposedException) { }
                        }) { IsBackground = true }.Start();
                        StringBuilder line = new StringBuilder();
                        int b;
                        // Either CR or LF ends a line, and empty lines are ignored. For example,
                        // "sem, PVT,0\r\n" yields one command, and the LF after the CR produces an
                        // empty line that is skipped.
                        while (!closing && (b = stream.ReadByte()) >= 0)
                        {
                            if (b != '\r' && b != '\n') { line.Append((char)b); continue; }
                            if (line.Length == 0) continue;
                            string cmd = line.ToString();
                            line.Clear();
                            lock (Commands) Commands.Add(cmd);
                            // Take(1) sends only the first matching reply; a command with no
                            // matching key gets no answer.
                            foreach (var rule in replies.Where(r => cmd.Contains(r.Key)).Take(1))
                                lock (stream) stream.Write(rule.Value, 0, rule.Value.Length);
                        }
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Setting closing first lets both loops stop at their next check. Stopping the listener
        /// ends a pending accept.
        /// </summary>
        public void Dispose()
        {
            closing = true;
            listener.Stop();
        }
    }

    public class AsteRxTests
    {
        [Fact]
        public void DecoderTakesTheBlocksAndDropsTheOneWithABadCrc()
        {
            // Blocks are collected in the order the parser raises them.
            AsteRxParser parser = new AsteRxParser("test");
            List<GPSInfo> infos = new List<GPSInfo>();
            parser.OnGPSInfo += info => infos.Add(info);

            // ReceiverTime, PVTCartesian with its CRC spoilt, PVTCartesian, DOP, PosCovGeodetic,
            // EndOfPVT, MeasEpoch, GPSNav, GPSAlm, GPSUtc
            parser.Parse(new Bytes(File.ReadAllBytes(Loopback.DataPath("sbf-epoch.bin"))));

            // Ten blocks go in but nine types are expected, because the PVTCartesian with the bad
            // CRC is dropped. That makes infos[1] the intact PVTCartesian.
            Assert.Equal(new[] { "RxTime", "PVTCartesian", "DOP", "PosCovGeodetic", "EndOfPVT", "MeasEpoch", "GPSNav", "GPSAlm", "GPSUtc" },
                infos.Select(i => i.GetType().Name).ToArray());
            Position position = ((PVTCartesian)infos[1]).GetPosition();
            Assert.Equal(51.498949, position.Geog.Phi.AsDegree.Value, 5);
            Assert.Equal(-0.289493, position.Geog.Lambda.AsDegree.Value, 5);
            Assert.Equal(PositionMode.StandAlone, position.FixInfo.Mode);
            // mode bit 7 set: a 2-D fix
            Assert.Equal(PositionService.PVT2D, position.FixInfo.Service);
            Assert.Equal(1.2, ((Lorlerix.Device.SeptentrioAsteRx.DOP)infos[2]).HDOP, 6);

            GPSMeasSet gps = new GPSMeasSet();
            Assert.True(((MeasEpoch)infos[5]).GetMeasSet(gps));
            IGPSMeas meas = gps.All.Single();
            Assert.Equal(5, meas.PRN.Value);
            // The expected range is (5 × 4294967296 + 123456) × 0.001, that is 21474959.936,
            // compared to three decimals.
            Assert.Equal((5 * 4294967296.0 + 123456) * 0.001, meas.Range.Value, 3);
            Assert.Equal(45.0, meas.SNR, 6);
            // infos[6] is the GPSNav block, whose ephemeris must carry the same PRN 5.
            Assert.Equal(5, ((GPSNav)infos[6]).GetEphemeride().PRN.Value);
        }

        [Fact]
        public void AlmanacBlocksRefuseABlockOfAnotherType()
        {
            // A PVTCartesian-typed message with 64 data bytes; every almanac-style block must
            // reject it by returning false.
            Message message = new Message(PVTCartesian.Type, false);
            message.Data = new Bytes(new byte[64]);
            Assert.False(new Lorlerix.Device.SeptentrioAsteRx.GPSIono().SetFrom(message));
            Assert.False(new GPSUtc().SetFrom(message));
            Assert.False(new GloAlm().SetFrom(message));
        }

        [Fact]
        public void GlonassSatellitesKeepANegativeFrequencyNumber()
        {
            // PRN byte 38 is Glonass slot 1; a raw frequency byte of 7 is channel -1.
            byte[] block = new byte[38];
            // Both SV readers get their own stream over the same bytes, because reading advances
            // the stream position.
            block[0] = 38;
            block[1] = 7;
            var cartesian = new Lorlerix.Device.VeltaVel.PVTSatCartesian.SV();
            cartesian.SetFrom(new OrderedBinaryReader(new MemoryStream(block)), block.Length);
            var visibility = new Lorlerix.Device.VeltaVel.SatVisibility.SV();
            visibility.SetFrom(new OrderedBinaryReader(new MemoryStream(block)), block.Length);
            Assert.Equal(-1, cartesian.freqNr);
            Assert.Equal(-1, visibility.freqNr);
        }

        [Fact]
        public void PortsDecodedFromTheirBytesTakeTheStoredMessageSwitches()
        {
            // Both sets start with one default COM1 port; only saved has RMC switched on before
            // encoding.
            AsteRxPorts saved = new AsteRxPorts(1), restored = new AsteRxPorts(1);
            saved.SetPort(0, new AsteRxPort("COM1"));
            restored.SetPort(0, new AsteRxPort("COM1"));
            saved[0].RMC.IsEnabled = true;
            Assert.True(restored.Decode(saved.Encode()));
            Assert.True(restored[0].RMC.IsEnabled);
            // GGA staying off shows that Decode copies the stored switches rather than enabling
            // every message.
            Assert.False(restored[0].GGA.IsEnabled);
        }

        [Fact]
        public void SetupForQCSavesToBootAfterItsSettings()
        {
            Loopback.OnTimerThread(timer =>
            {
                AsteRxDevice device = new AsteRxDevice(timer);
                List<string> sent = new List<string>();
                // Each outgoing command is recorded without its line ending, so it can be compared
                // as plain text.
                device.BytesOut += bytes => sent.Add(bytes.DirectString().Trim());
                // ControlPort is static. The test sets it directly here, because no parser reply
                // supplies it.
                AsteRxDevice.ControlPort = "COM1";

                device.SetupForQC(this, EventArgs.Empty);
                // The queue count is read once, and each HandleBytes call sends one queued
                // command.
                for (int i = device.BytesMessageCount; i > 0; i--)
                    device.HandleBytes(this, EventArgs.Empty);
                Assert.StartsWith("setSBFOutput,Stream7,", sent.First());
                Assert.Equal("exeCopyConfigFile,Current,Boot", sent.Last());
            });
        }

        [Fact]
        public void CommandsAtStartGoOutOneAtATimeUntilAnswered()
        {
            Loopback.OnTimerThread(timer =>
            {
                AsteRxDevice device = new AsteRxDevice(timer);
                List<string> sent = new List<string>();
                device.BytesOut += bytes => sent.Add(bytes.DirectString().Trim());
                // Feeding parser output to device.OnGPSInfo is how replies reach the device and
                // clear its queue.
                AsteRxParser parser = new AsteRxParser("control");
                parser.OnGPSInfo += device.OnGPSInfo;

                // the port is learnt from the prompt ending the COM settings reply
                parser.Parse(new Bytes("$R: GetCOMSettings\r\n  COMSettings, COM1, baud115200, bits8, No, bit1, none\r\nCOM1>"));
                Assert.Equal("COM1", AsteRxDevice.ControlPort);

                device.SetupForQC(this, EventArgs.Empty);
                // Seven commands are expected at start, all aimed at the learnt port COM1.
                string[] atStart = {
                    "setSBFOutput,Stream7,COM1,PosCovCartesian+DOP+PVTResiduals+RAIMStatistics+EndOfPVT+PVTCartesian,sec1",
                    "setSBFOutput,Stream8,COM1,measepoch+measextra,sec1",
                    "setSBFOutput,Stream10,COM1,GLOAlm+GPSAlm+GLONav+GPSNav,OnChange",
                    "setSBFOutput,Stream9,COM1,+PVTCartesian,sec1",
                    "sem, PVT,0", "setElevationMask, Tracking,0", "exeCopyConfigFile,Current,Boot" };
                for (int i = 0; i < atStart.Length; i++)
                    device.HandleBytes(this, EventArgs.Empty);
                // Both sides are sorted, so only the set of commands is checked here, not their
                // order.
                Assert.Equal(atStart.OrderBy(c => c), sent.OrderBy(c => c));
                // Sending does not dequeue: until a reply arrives, all seven stay queued.
                Assert.Equal(atStart.Length, device.BytesMessageCount);

                // an answered command leaves the queue; the others go round again
                parser.Parse(new Bytes("$R: sem, PVT,0\r\nCOM1>"));
                Assert.Equal(atStart.Length - 1, device.BytesMessageCount);
                sent.Clear();
                for (int i = 0; i < atStart.Length; i++)
                    device.HandleBytes(this, EventArgs.Empty);
                Assert.DoesNotContain("sem, PVT,0", sent);
                // The six remaining commands are each sent once in the second round.
                Assert.Equal(atStart.Length - 1, sent.Distinct().Count());
            });
        }

        [Fact]
        public void NmeaOutputReplySetsThePortItNames()
        {
            Loopback.OnTimerThread(timer =>
            {
                // Default Settings are enough here because only the receiver control's port table
                // is used.
                AsteRxController controller = new AsteRxController(timer, new Settings());
                AsterRxReceiverControl control = (AsterRxReceiverControl)controller.Control;

                // the reply to setNMEAOutput,<stream>,<port>,<messages>,<interval>
                control.UpdatePorts("NMEAOutput, Stream4, USB1, GGA+RMC, sec1", false);

                // Ports are looked up by name in the control's port list.
                AsteRxPort usb1 = (AsteRxPort)control.Port.Find("USB1");
                AsteRxPort com1 = (AsteRxPort)control.Port.Find("COM1");
                Assert.Equal("Stream4", usb1.StreamID);
                Assert.True(usb1.GGA.IsEnabled);
                Assert.True(usb1.RMC.IsEnabled);
                // COM1 keeps its default Stream1 and GGA off, so the reply changes only the port
                // it names.
                Assert.False(com1.GGA.IsEnabled);
                Assert.Equal("Stream1", com1.StreamID);
            });
        }

        [Fact]
        public void StoredAlmanacLeavesTheWatchDogNotConnected()
        {
            // A unique temp file holds the almanac of a fresh Observation, so the app starts with
            // a stored almanac.
            string almanac = Path.Combine(Path.GetTempPath(), "asterx-test-stored-almanac-" + Guid.NewGuid().ToString("N") + ".data");
            using (Stream sink = File.Create(almanac))
                new Observation().Almanac.WriteTo(new OrderedBinaryWriter(sink));
            try
            {
                Loopback.OnTimerThread(timer =>
                {
                    Settings settings = new Settings();
                    // Direct mode, with every port a fresh free one and the second data port
                    // turned off.
                    settings.Mode = RunMode.Direct;
                    settings.HostName = "127.0.0.1";
                    // nothing listens there: the receiver is never connected
                    settings.HostPort = Loopback.FreePort();
                    settings.RemotePort = Loopback.FreePort();
                    settings.PositionOutPort = Loopback.FreePort();
                    settings.LoggingPort = Loopback.FreePort();
                    settings.Data2PortName = "";
                    settings.Data2Listener = false;
                    settings.AlmanacPath = almanac;
                    // The app is built on the timer thread, so its timers register with this
                    // thread's timer.
                    AsteRxApp app = new AsteRxApp(timer, settings);

                    // the status goes out every 500 ms
                    Stopwatch sw = Stopwatch.StartNew();
                    // 1500 ms of cycling lets the status go out several times before it is
                    // checked.
                    while (sw.ElapsedMilliseconds < 1500)
                    {
                        timer.Cycle();
                        Thread.Sleep(5);
                    }
                    // StatusCodes maps the numeric status to its text.
                    Assert.Equal("Not Connected", app.WatchDog.StatusCodes[app.WatchDog.Status]);
                });
            }
            finally
            {
                // The temp file is deleted even when the test fails.
                File.Delete(almanac);
            }
        }

        [Fact]
        public void ServiceDriverServesWhatTheReceiverSends()
        {
            // Disposing the receiver at the end stops its listener and both of its loops.
            using (Receiver receiver = new Receiver(File.ReadAllBytes(Loopback.DataPath("sbf-epoch.bin"))))
            {
                Loopback.OnTimerThread(timer =>
                {
                    Settings settings = new Settings();
                    settings.Mode = RunMode.Direct;
                    settings.HostName = "127.0.0.1";
                    // HostPort points the driver at the local receiver; the other ports are free
                    // ones.
                    settings.HostPort = receiver.Port;
                    settings.RemotePort = Loopback.FreePort();
                    settings.PositionOutPort = Loopback.FreePort();
                    settings.LoggingPort = Loopback.FreePort();
                    settings.Data2PortName = "";
                    settings.Data2Listener = false;
                    // A fixed file name in the temp folder; unlike the previous test, it is not
                    // deleted afterwards.
                    settings.AlmanacPath = Path.Combine(Path.GetTempPath(), "asterx-test-almanac.data");
                    AsteRxDriver driver = new AsteRxDriver(timer, settings);

                    // The proxy connects to the driver's remote port and mirrors its Position and
                    // Module.
                    RemoteAsteRxApp proxy = new RemoteAsteRxApp(timer, "127.0.0.1", settings.RemotePort);
                    int measurements = 0;
                    driver.Observation.MeasChanged += set => measurements++;
                    // A raw client on the position output port; closed in finally whatever the
                    // assertions do.
                    TcpClient positions = new TcpClient("127.0.0.1", settings.PositionOutPort);
                    try
                    {
                        // the epoch's blocks end in one position carrying the DOP block's values
                        Assert.True(Loopback.CycleUntil(timer, () => driver.Position.FixInfo.HasDOP), "epoch never combined");
                        Assert.Equal(1.2, driver.Position.FixInfo.HDOP, 6);
                        Assert.Equal(51.498949, driver.Position.Geog.Phi.AsDegree.Value, 5);
                        // Available > 0 means at least one position telegram has arrived on the
                        // socket.
                        Assert.True(Loopback.CycleUntil(timer, () => positions.Available > 0), "no position telegram");

                        // The served position must match the receiver's latitude to within 1e-5
                        // degrees.
                        Assert.True(Loopback.CycleUntil(timer, () => proxy.Position.Geog != null
                            && Math.Abs(proxy.Position.Geog.Phi.AsDegree.Value - 51.498949) < 1e-5), "position never served");
                        // measurements reach the service's observation (the remote link carries none yet)
                        Assert.True(Loopback.CycleUntil(timer, () => measurements > 0 && driver.Observation.Meas.GPS.All.Count == 1), "measurements never decoded");

                        // Module identity comes from the receiver's answers to commands, and the
                        // proxy must then show the same firmware.
                        Assert.True(Loopback.CycleUntil(timer, () => driver.Module.FirmwareVersion == "2.3.2"), "identification never decoded");
                        Assert.Equal("AsteRx2eH", driver.Module.DisplayName);
                        Assert.Equal("3021234", driver.Module.SerialNumber);
                        Assert.True(Loopback.CycleUntil(timer, () => proxy.Module.FirmwareVersion == "2.3.2"), "identification never served");
                    }
                    finally
                    {
                        positions.Close();
                    }
                });
            }
        }
    }
}
