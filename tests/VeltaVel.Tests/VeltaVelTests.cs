/*
 * Tests the VeltaVel receiver code at three levels. Decoder tests write a message body field by
 * field with BinaryWriter, wrap it in a Message for week 2100, decode it and check the resulting
 * info object. Parser and device tests feed byte strings to Oem6Parser and drive an Oem6Device by
 * hand on a thread that has a registered IXMETRA timer. The last test runs a TCP server that
 * replays recorded logs, connects a full Oem6Driver to it, and checks what the driver decodes and
 * what a RemoteOem6 proxy and the position port receive.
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
using Lorlerix.Device.VeltaVel;
using Xunit;

namespace VeltaVel.Tests
{
    /// <summary>
    /// Helpers shared by the tests: free ports, data files read from disk, a timer thread, and
    /// polling that drives that thread's timer.
    /// </summary>
    static class Loopback
    {
        public static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port. The listener is stopped at
            // once so that the caller can bind the returned number itself, as the driver test does
            // for three of its listening ports.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static byte[] Data(string name)
        {
            // Data files are read from a "data" folder beside the test assembly, so they have to
            // be present there when the tests run.
            return File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(Loopback).Assembly.Location), "data", name));
        }

        /// <summary>
        /// Runs body on a thread of its own with an IXMETRA timer registered for it, as the
        /// service's timer thread has; rethrows what it throws. Bounded to 20 s.
        /// </summary>
        public static void OnTimerThread(Action<IXMETRA.Timer> body)
        {
            // This is written on the worker thread and read only after Join has returned.
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                IXMETRA.Timer timer = new IXMETRA.Timer();
                // The timer is registered under the worker thread, and the finally block removes
                // it even when body throws, so no registration outlives the run.
                IXMETRA.Timer.Register(Thread.CurrentThread, timer);
                try { body(timer); }
                catch (Exception e) { failure = e; }
                finally { IXMETRA.Timer.Remove(Thread.CurrentThread); }
            });
            thread.IsBackground = true;
            thread.Start();
            // A run that takes longer than 20000 ms fails here. The thread is a background thread,
            // so a hung body does not keep the process alive.
            Assert.True(thread.Join(20000), "timed out");
            // The failure is rethrown on the calling thread with its message kept and the original
            // exception attached as the inner exception.
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        public static bool CycleUntil(IXMETRA.Timer timer, Func<bool> done)
        {
            // Cycles the timer, then checks done, then sleeps 5 ms, until done holds or 10 s pass.
            // It returns false on timeout so the caller can assert with its own message. Inside
            // OnTimerThread, all the calls together must finish within that method's 20 s bound.
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 10000)
            {
                timer.Cycle();
                if (done()) return true;
                Thread.Sleep(5);
            }
            return false;
        }
    }

    /// <summary>
    /// Loopback stand-in for the receiver's control port: plays the logs every 300 ms once
    /// connected, echoes every command line followed by "<OK" and sends the version log when
    /// asked for it.
    /// </summary>
    class Receiver : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick the port, and Port reads it back from the bound endpoint.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Filled by the server thread and read by the test through Count, so every access takes a
        /// lock on the list.
        /// </summary>
        public readonly List<string> Commands = new List<string>();
        /// <summary>
        /// Read by both server threads and set by Dispose from the test thread.
        /// </summary>
        volatile bool closing;

        public Receiver(byte[] logs, byte[] versionReply)
        {
            listener.Start();
            // Accepts a single client. Once that client's read loop ends, the server does not
            // accept another.
            new Thread(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        // The writer thread resends the whole log blob every 300 ms until closing
                        // is set or a write fails.
                        new Thread(() =>
                        {
                            try
                            {
                                while (!closing)
                                {
                                    // Log writes and command replies share one stream, so both
                                    // lock it to keep their bytes from interleaving.
                                    lock (stream) stream.Write(logs, 0, logs.Length);
                                    Thread.Sleep(300);
                                }
                            }
                            catch (IOException) { }
                            catch (ObjectDisposedException) { }
                        }) { IsBackground = true }.Start();
                        StringBuilder line = new StringBuilder();
                        int b;
                        // Bytes are read one at a time into a line until a CR or LF arrives. The
                        // empty line left between a CR and its LF is skipped. The loop ends on
                        // closing or when ReadByte returns -1 at end of stream.
                        while (!closing && (b = stream.ReadByte()) >= 0)
                        {
                            if (b != '\r' && b != '\n') { line.Append((char)b); continue; }
                            if (line.Length == 0) continue;
                            string cmd = line.ToString();
                            line.Clear();
                            lock (Commands) Commands.Add(cmd);
                            // Only the exact line "LOG VERSIONB" gets the recorded version reply.
                            // Every other line is echoed, followed by a blank line, "<OK" and the
                            // "[COM1]" prompt.
                            byte[] reply = cmd == "LOG VERSIONB" ? versionReply : Encoding.ASCII.GetBytes(cmd + "\r\n\r\n<OK\r\n[COM1]");
                            lock (stream) stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public int Count(string cmd)
        {
            // Counts exact matches only, so "LOG VERSIONB" does not count a line that merely
            // contains it.
            lock (Commands) return Commands.Count(c => c == cmd);
        }

        public void Dispose()
        {
            // Setting the flag stops the client loops on their next pass. Stopping the listener
            // makes a pending AcceptTcpClient throw, and that exception is caught in the server
            // thread.
            closing = true;
            listener.Stop();
        }
    }

    public class VeltaVelTests
    {
        [Fact]
        public void DecoderTakesTheLogsAndDropsTheOneWithABadCrc()
        {
            // The recorded file holds six logs. Only five infos may come out, in file order,
            // without the BESTXYZ whose CRC fails, so infos[2] is the RANGE log.
            Oem6Parser parser = new Oem6Parser("test");
            List<GPSInfo> infos = new List<GPSInfo>();
            parser.OnGPSInfo += info => infos.Add(info);

            // BESTXYZ, PSRPOS, BESTXYZ with its CRC spoilt, RANGE, GPSEPHEM, IONUTC
            parser.Parse(new Bytes(Loopback.Data("oem6-logs.bin")));

            Assert.Equal(new[] { "BestXYZ", "PSRPOS", "Range", "GPSEphem", "IonUtc" }, infos.Select(i => i.GetType().Name).ToArray());
            // infos[0] is the first, intact BESTXYZ. Its position must match to 5 decimal places
            // of a degree.
            Position position = ((BestXYZ)infos[0]).GetPosition();
            Assert.Equal(51.498949, position.Geog.Phi.AsDegree.Value, 5);
            Assert.Equal(-0.289493, position.Geog.Lambda.AsDegree.Value, 5);
            Assert.Equal(PositionMode.StandAlone, position.FixInfo.Mode);
            // GPS L1 and L2 P(Y), GLONASS L1 C/A and L2 P, by the signal field of the tracking status
            Range range = (Range)infos[2];
            // Three GPS measurements are expected, one of them L2, and two GLONASS measurements,
            // one of them L2.
            GPSMeasSet gps = new GPSMeasSet();
            range.GetMeasSet(gps);
            Assert.Equal(3, gps.All.Count);
            Assert.Equal(1, gps.All.Count(m => m.Freqy == GPSFreqy.L2));
            GlonassMeasSet glonass = new GlonassMeasSet();
            range.GetGlonassMeasSet(glonass);
            Assert.Equal(2, glonass.All.Count);
            Assert.Equal(1, glonass.All.Count(m => m.Frequency == GlonassFrequency.L2));
        }

        /// <summary>
        /// Builds a non-query message for week 2100 at the given time of week and returns what
        /// Decoder makes of the body. That result is null for a body the decoder rejects, which
        /// RangeLogCutShortIsRejected relies on.
        /// </summary>
        static GPSInfo Decode(string type, uint tow, Action<BinaryWriter> body)
        {
            MemoryStream data = new MemoryStream();
            body(new BinaryWriter(data));
            Message message = new Message(type, false);
            message.setWnc(2100);
            message.setTow(tow);
            message.Data = new Bytes(data.ToArray());
            return new Lorlerix.Device.VeltaVel.Decoder().DecodeMessage(message);
        }

        [Fact]
        public void PositionLateInTheWeekKeepsItsMilliseconds()
        {
            // The time of week is given in milliseconds. The expected time is built from
            // 604799.123 s, the last second of a 604800 s week plus 123 ms, and the decoded UTC
            // must lie within 1 ms of it.
            BestXYZ best = (BestXYZ)Decode(BestXYZ.Type, 604799123, w =>
            {
                w.Write(0); w.Write(16);
                w.Write(3978711.0); w.Write(-20103.0); w.Write(4968317.0);
                w.Write(1.5f); w.Write(1.2f); w.Write(2.0f);
                w.Write(0); w.Write(0);
                w.Write(0.01); w.Write(0.02); w.Write(0.0);
                w.Write(0.1f); w.Write(0.1f); w.Write(0.1f);
                w.Write(new byte[] { (byte)'0', 0, 0, 0 });
                w.Write(0f); w.Write(0f); w.Write(0f);
                w.Write(new byte[] { 9, 8, 8, 0, 0, 0, 0, 1 });
            });
            DateTime expected = new GPSTime(2100, 604799.123).UTC;
            Assert.True(Math.Abs((best.GetPosition().UTCTime - expected).TotalMilliseconds) < 1);
        }

        [Fact]
        public void GlonassAlmanacKeepsEachSatellitesHealth()
        {
            // Two almanac records follow the count. The last byte of each record header is slot -
            // 1, giving 0 and 1, and those are the health values the test expects back in order.
            GloAlmanac almanac = (GloAlmanac)Decode(GloAlmanac.Type, 345600000, w =>
            {
                w.Write(2);
                for (byte slot = 1; slot <= 2; slot++)
                {
                    w.Write(2100); w.Write(345600000);
                    w.Write(slot); w.Write((sbyte)slot); w.Write((byte)1); w.Write((byte)(slot - 1));
                    for (int i = 0; i < 8; i++) w.Write(0.0);
                }
            });
            // the almanac is taken again each time it is saved
            for (int pass = 0; pass < 2; pass++)
                Assert.Equal(new[] { 0, 1 }, almanac.GetGlonassAlmanac().Select(sv => sv.Health).ToArray());
        }

        [Fact]
        public void CompressedRangeFlagsASlipOnlyOnAFreshLock()
        {
            // Two 24-byte records go in. The first has a zero lock time and the second has 64 in
            // the low lock-time byte.
            RangeCmp range = (RangeCmp)Decode("RangeCmp", 345600000, w =>
            {
                w.Write(2);
                foreach (byte[] lockTime in new[] { new byte[] { 0, 0, 0 }, new byte[] { 64, 0, 0 } })
                {
                    byte[] record = new byte[24];
                    BitConverter.GetBytes(0x08000000).CopyTo(record, 0);   // primary GPS L1 C/A
                    // Byte 17 holds the PRN the assertions look up: PRN 5 has the zero lock time
                    // and PRN 12 the nonzero one.
                    record[17] = (byte)(lockTime[0] == 0 ? 5 : 12);
                    lockTime.CopyTo(record, 18);
                    w.Write(record);
                }
            });
            GPSMeasSet gps = new GPSMeasSet();
            range.GetMeasSet(gps);
            // Only the satellite with zero lock time may be flagged CarrierSlip. The satellite
            // that has held lock keeps NoSlip.
            Assert.Equal(CycleSlip.CarrierSlip, gps.All.Single(m => m.PRN.Value == 5).CycleSlip);
            Assert.Equal(CycleSlip.NoSlip, gps.All.Single(m => m.PRN.Value == 12).CycleSlip);
        }

        [Fact]
        public void CompressedRange2RecordsNoL5AsL2()
        {
            // (width, value) pairs, packed low bit first: one GPS satellite with two signals, an
            // L1 C/A (type 1) and an L5 (type 7), each followed by the same fields
            int[] sat = { 8, 0, 8, 12, 4, 7, 5, 0, 1, 0, 29, 0, 21, 0, 4, 2 };
            int[] rest = { 1, 1, 1, 1, 1, 1, 17, 100, 4, 0, 1, 0, 1, 0, 1, 0, 5, 20, 4, 0, 4, 0, 14, 0, 20, 0, 17, 0 };
            // The widths add up to exactly 272 bits, the 34 bytes sent: 80 for the satellite part,
            // then 5 + 91 for each signal. Any added width would run past the end of the BitArray.
            var bits = new System.Collections.BitArray(272);
            int at = 0;
            // Each copy of rest is preceded by a 5-bit signal type, 1 for L1 C/A and then 7 for
            // L5.
            foreach (int[] fields in new[] { sat, new[] { 5, 1 }, rest, new[] { 5, 7 }, rest })
                for (int f = 0; f < fields.Length; f += 2)
                    for (int b = 0; b < fields[f]; b++)
                        bits[at++] = (fields[f + 1] >> b & 1) == 1;
            byte[] packed = new byte[34];
            // BitArray.CopyTo puts bit 0 into the lowest bit of byte 0, which keeps the
            // low-bit-first order in the bytes.
            bits.CopyTo(packed, 0);
            // The body is an int byte count, 34, followed by the packed bytes.
            RangeCmp2 range = (RangeCmp2)Decode("RangeCmp2", 345600000, w => { w.Write(34); w.Write(packed); });
            GPSMeasSet gps = new GPSMeasSet();
            range.GetMeasSet(gps);
            // Single requires exactly one GPS measurement. The L5 signal must not show up at all,
            // not even as an L2 measurement.
            Assert.Equal(GPSFreqy.CA, gps.All.Single().Freqy);
        }

        [Fact]
        public void SecondSatelliteMaskGivesTheUpperPrns()
        {
            // two ints, three doubles, 22 floats, utc offset and status, then one GPS mask with
            // bit 0 set in both words, and no stations
            Action<BinaryWriter> body = w =>
            {
                // The same body is decoded as both solution types, so the test asserts that both
                // share this layout.
                w.Write(0); w.Write(0);
                w.Write(51.5); w.Write(-0.29); w.Write(40.0);
                for (int i = 0; i < 22; i++) w.Write(0f);
                w.Write(0); w.Write(0);
                // One mask follows, with bit 0 set in each of its two words. That bit gives PRN 1
                // from the first word and PRN 33 (32 + 1) from the second.
                w.Write(1); w.Write(0); w.Write(1); w.Write(1);
                w.Write(0);
            };
            LorlerixBestSolution best = (LorlerixBestSolution)Decode(LorlerixBestSolution.Type, 345600000, body);
            LorlerixSolutions solutions = (LorlerixSolutions)Decode(LorlerixSolutions.Type, 345600000, body);
            Assert.Equal(new[] { "1", "33" }, best.constellations.Single().prns);
            Assert.Equal(new[] { "1", "33" }, solutions.constellations.Single().prns);
        }

        [Fact]
        public void UltraSolutionWithGlonassGivesUltra2()
        {
            // ULTRA, GOOD, position and floats, then a GPS and a GLONASS mask, and no stations
            Action<BinaryWriter> body = w =>
            {
                // The solution type is ULTRA. Two masks follow, GPS then GLONASS, each a system
                // value and two words with only bit 0 of the first word set. A GLONASS satellite
                // present in an ULTRA solution is expected to give the Ultra2 service.
                w.Write((int)LorlerixSolType.ULTRA); w.Write(0);
                w.Write(51.5); w.Write(-0.29); w.Write(40.0);
                for (int i = 0; i < 22; i++) w.Write(0f);
                w.Write(0); w.Write(0);
                w.Write(2); w.Write(0); w.Write(1); w.Write(0); w.Write(1); w.Write(1); w.Write(0);
                w.Write(0);
            };
            LorlerixBestSolution best = (LorlerixBestSolution)Decode(LorlerixBestSolution.Type, 345600000, body);
            LorlerixSolutions solutions = (LorlerixSolutions)Decode(LorlerixSolutions.Type, 345600000, body);
            Assert.Equal(PositionService.Ultra2, best.GetPosition().FixInfo.Service);
            Assert.Equal(PositionService.Ultra2, solutions.GetPosition().FixInfo.Service);
        }

        [Fact]
        public void SettingLogsRefuseAQueryOrAnotherType()
        {
            // Every message carries 20 zero bytes, so only the query flag and the type differ
            // between the three cases.
            Func<string, bool, Message> message = (type, isQuery) => new Message(type, isQuery) { Data = new Bytes(new byte[20]) };
            IWelterexInfo[] infos = { new PSRELEVMASK(), new PPPELEVMASK(), new PPSControl(), new PPPControl() };
            string[] types = { PSRELEVMASK.Type, PPPELEVMASK.Type, PPSControl.Type, PPPControl.Type };
            // Each settings log must refuse a query of its own type and a message of another type,
            // and accept a plain message of its own type.
            for (int i = 0; i < infos.Length; i++)
            {
                Assert.False(infos[i].SetFrom(message(types[i], true)), types[i]);
                Assert.False(infos[i].SetFrom(message(BestXYZ.Type, false)), types[i]);
                Assert.True(infos[i].SetFrom(message(types[i], false)), types[i]);
            }
        }

        [Fact]
        public void RangeLogCutShortIsRejected()
        {
            // three records announced, one and a half sent
            Assert.Null(Decode("Range", 345600000, w =>
            {
                // The count announces three records, but the 66 bytes sent are one and a half
                // records of 44 bytes each.
                w.Write(3);
                w.Write(new byte[66]);
            }));
        }

        [Fact]
        public void PortsDecodedFromTheirBytesTakeTheStoredMessageSwitches()
        {
            // Both port sets hold one COM1 port, and only the saved set has RMC switched on.
            // Decoding the saved set's bytes must turn RMC on in the restored set and leave GGA
            // off.
            Oem6Ports saved = new Oem6Ports(1), restored = new Oem6Ports(1);
            saved.SetPort(0, new Oem6Port("COM1"));
            restored.SetPort(0, new Oem6Port("COM1"));
            saved[0].RMC.IsEnabled = true;
            Assert.True(restored.Decode(saved.Encode()));
            Assert.True(restored[0].RMC.IsEnabled);
            Assert.False(restored[0].GGA.IsEnabled);
        }

        [Fact]
        public void SplitAcknowledgementReportsOnlyItsCommand()
        {
            Oem6Parser parser = new Oem6Parser("control");
            List<string> acked = new List<string>();
            parser.onAckCmd += acked.Add;
            parser.OnMessage += m => { };
            // The ECHO ON acknowledgement is parsed first and then cleared from the list, so only
            // the later command is checked.
            parser.Parse(new Bytes("ECHO ON\r\n\r\n<OK\r\n[COM1]"));
            acked.Clear();

            // data lines come in before the command's echo and its split acknowledgement
            parser.Parse(new Bytes("$GPGGA,120000.00,5129.94,N,00017.37,W,1,08,1.0,40.0,M,47.0,M,,*4B\r\n"));
            parser.Parse(new Bytes("LOG COM2 GPGGA ONTIME 1\r\n"));
            parser.Parse(new Bytes("\r\n<OK\r\n[COM1]"));
            Assert.Equal(new[] { "LOG COM2 GPGGA ONTIME 1" }, acked);
        }

        [Fact]
        public void CommandIsResentUntilTheReceiverAcknowledgesIt()
        {
            Loopback.OnTimerThread(timer =>
            {
                Oem6Device device = new Oem6Device(timer);
                // With the interval set to 0, each Cycle may send the next queued command without
                // waiting.
                device.ResendInterval = 0;
                List<string> sent = new List<string>();
                // Records each sent command with its line ending trimmed, in send order.
                device.BytesOut += bytes => sent.Add(bytes.DirectString().Trim());
                Oem6Parser parser = new Oem6Parser("control");
                // Decoded infos are passed to the device so that a log arriving from the receiver
                // can acknowledge the command that asked for it.
                parser.OnGPSInfo += device.OnGPSInfo;

                device.SendAscii("LOG VERSIONB", "Version", 3, RxVersion.Ident);
                device.SendAscii("ECHO ON", "Turn Echo On", 202);
                // Each Cycle sends one queued command. The third Cycle goes back to LOG VERSIONB
                // because both commands remain unanswered.
                device.Cycle();
                device.Cycle();
                // neither is answered yet: both stay queued, and the first goes again in turn
                device.Cycle();
                Assert.Equal(new[] { "LOG VERSIONB", "ECHO ON", "LOG VERSIONB" }, sent);
                Assert.Equal(2, device.BytesMessageCount);

                // "<OK" acknowledges the command in flight only
                parser.Parse(new Bytes("LOG VERSIONB\r\n\r\n<OK\r\n[COM1]"));
                Assert.Equal(1, device.BytesMessageCount);
                device.Cycle();
                Assert.Equal("ECHO ON", sent.Last());

                // a command asking for a log is acknowledged when that log arrives
                device.SendAscii("LOG VERSIONB", "Version", 3, RxVersion.Ident);
                byte[] version = Loopback.Data("oem6-version.bin");
                // Drops the bytes before the first 0xAA byte, so the parser gets only the binary
                // version log and no "<OK" line.
                int frame = Array.IndexOf(version, (byte)0xAA);
                parser.Parse(new Bytes(version.Skip(frame).ToArray()));
                // The version log alone acknowledges the second LOG VERSIONB, leaving only ECHO ON
                // queued.
                Assert.Equal(1, device.BytesMessageCount);
                parser.Parse(new Bytes("ECHO ON\r\n\r\n<OK\r\n[COM1]"));
                Assert.Equal(0, device.BytesMessageCount);
                // Once nothing is queued, a Cycle must send nothing.
                sent.Clear();
                device.Cycle();
                Assert.Empty(sent);
            });
        }

        [Fact]
        public void ServiceDriverServesWhatTheReceiverSends()
        {
            using (Receiver receiver = new Receiver(Loopback.Data("oem6-logs.bin"), Loopback.Data("oem6-version.bin")))
            {
                Loopback.OnTimerThread(timer =>
                {
                    Settings settings = new Settings();
                    // The driver connects directly to the replaying server. The remote,
                    // position-output and logging listeners get ports chosen just beforehand.
                    settings.Mode = RunMode.Direct;
                    settings.HostName = "127.0.0.1";
                    settings.HostPort = receiver.Port;
                    settings.RemotePort = Loopback.FreePort();
                    settings.PositionOutPort = Loopback.FreePort();
                    settings.LoggingPort = Loopback.FreePort();
                    // These settings switch off the second data port.
                    settings.Data2PortName = "";
                    settings.Data2Listener = false;
                    // Points the almanac file at the temp folder.
                    settings.AlmanacPath = Path.Combine(Path.GetTempPath(), "veltavel-test-almanac.data");
                    settings.OutputLorlerixPositionService = true;
                    Oem6Driver driver = new Oem6Driver(timer, settings);

                    // The proxy connects to the driver's remote port. The version, serial number
                    // and position it reports must match what the driver decoded.
                    RemoteOem6 proxy = new RemoteOem6(timer, "127.0.0.1", settings.RemotePort);
                    int measurements = 0;
                    driver.Observation.MeasChanged += set => measurements++;
                    TcpClient positions = new TcpClient("127.0.0.1", settings.PositionOutPort);
                    try
                    {
                        Assert.True(Loopback.CycleUntil(timer, () => driver.Module.FirmwareVersion == "OEM060710RN0000"), "version never decoded");
                        Assert.True(Loopback.CycleUntil(timer, () => proxy.Module.FirmwareVersion == "OEM060710RN0000"), "version never served");
                        Assert.Equal("VV0012345", proxy.Module.SerialNumber);
                        // The position comes from the recorded BESTXYZ and is compared with the
                        // value in the decoder test to within 1e-5 degree.
                        Assert.True(Loopback.CycleUntil(timer, () => proxy.IsInitialised && proxy.Position.Geog != null
                            && Math.Abs(proxy.Position.Geog.Phi.AsDegree.Value - 51.498949) < 1e-5), "position never served");

                        Assert.True(Loopback.CycleUntil(timer, () => positions.Available > 0), "no position telegram");
                        Assert.True(Loopback.CycleUntil(timer, () => measurements > 0), "measurements never decoded");
                        // The recorded GPSEPHEM log should give ephemeris for exactly one
                        // satellite.
                        Assert.True(Loopback.CycleUntil(timer, () => driver.Observation.GPSEphemeris.NmrSV == 1), "ephemeris never decoded");

                        // every command sent at start reaches the receiver; answered, none goes again
                        string[] atStart = { "LOG COM2 BESTXYZB ONTIME 1", "LOG COM2 PSRDOP2B ONCHANGED", "LOG NMEAFORMATB",
                            "LOG ELEVATIONCUTOFFB", "LOG PSRELEVMASKB", "LOG PPPELEVMASKB", "LOG VERSIONB", "LOG PPSCONTROLB",
                            "LOG SBASCONTROLB", "LOG GGAQUALITYB", "LOG PPPSOURCEB", "ECHO ON" };
                        // Every start command must reach the receiver at least once. The replies
                        // are echoes with "<OK", or the version log for LOG VERSIONB.
                        Assert.True(Loopback.CycleUntil(timer, () => atStart.All(c => receiver.Count(c) > 0)), "commands at start not all sent");
                        Stopwatch sw = Stopwatch.StartNew();
                        // After 1.5 s more of cycling, each start command must have arrived
                        // exactly once, which shows that acknowledged commands are not sent again.
                        Loopback.CycleUntil(timer, () => sw.ElapsedMilliseconds > 1500);
                        Assert.All(atStart, c => Assert.Equal(1, receiver.Count(c)));
                    }
                    finally
                    {
                        // The position client is closed even when an assertion fails.
                        positions.Close();
                    }
                });
            }
        }
    }
}
