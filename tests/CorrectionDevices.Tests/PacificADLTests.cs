/*
 * End-to-end tests of the PacificADL radio controller over loopback TCP. A Radio object parses
 * command frames out of what a FakeDevice receives and answers each one with a reply built by
 * Frame. Service builds the controller, and optionally a RemoteADLStub on a telegram server, on a
 * service timer thread and cycles them there. Tests read state through the controller or through a
 * RemoteADLProxy on a second timer thread, polling with Loopback.Until, and check the frames the
 * radio recorded. Because the using blocks close in reverse order, the service is disposed before
 * the fake device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Tools;
using Lorlerix.Device.PacificADL;
using Xunit;

namespace CorrectionDevices.Tests
{
    public class PacificADLTests
    {
        /// <summary>
        /// A reply frame: SOH, code, payload, one's complement of the sum of code and payload.
        /// </summary>
        static byte[] Frame(int code, params byte[] payload)
        {
            List<byte> f = new List<byte> { 0x01, (byte)code };
            f.AddRange(payload);
            // The checksum is the low byte of the complement of the sum of every byte after SOH.
            // For example, code 0x03 with payload 0x06 sums to 0x09, giving 0xF6, which is the
            // SETCHAN frame the first test looks for.
            f.Add((byte)(~f.Skip(1).Sum(b => b) & 0xFF));
            return f.ToArray();
        }

        /// <summary>
        /// Big-endian four-byte encoding, most significant byte first.
        /// </summary>
        static byte[] Int(int value) { return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }; }

        /// <summary>
        /// The radio: takes each command frame out of the bytes received (the "+++" breaks are
        /// skipped), records its code and answers it with code + 0x80.
        /// </summary>
        sealed class Radio
        {
            /// <summary>
            /// Codes of every command parsed, in order. It is locked because tests read it while
            /// the device thread adds to it.
            /// </summary>
            public readonly List<byte> Commands = new List<byte>();
            /// <summary>
            /// When set, each GETCHAN is answered by a corrupt frame followed by a good one, in a
            /// single write.
            /// </summary>
            public bool BadChannelFirst;

            public List<byte[]> Respond(List<byte> pending)
            {
                List<byte[]> replies = new List<byte[]>();
                while (pending.Count > 0)
                {
                    // Bytes before SOH, such as the break characters, are discarded one at a time.
                    if (pending[0] != 0x01) { pending.RemoveAt(0); continue; }
                    if (pending.Count < 2) break;
                    byte code = pending[1];
                    // A frame is SOH, code, payload and checksum, so its length is three bytes
                    // plus the payload size looked up for the code. The channel table request is
                    // taken as four bytes.
                    int length = code == (byte)CommandCode.CHANNELTABLE ? 4 : 3 + PCADLCode.PayloadSize(code);
                    // An incomplete frame stays in pending until the next read brings the rest.
                    if (pending.Count < length) break;
                    byte[] command = pending.Take(length).ToArray();
                    pending.RemoveRange(0, length);
                    lock (Commands) Commands.Add(code);
                    replies.AddRange(Answer(code, command));
                }
                return replies;
            }

            IEnumerable<byte[]> Answer(byte code, byte[] command)
            {
                // Each reply uses the command code plus 0x80.
                int response = code + 0x80;
                switch ((CommandCode)code)
                {
                    case CommandCode.GETFWVER: return new[] { Frame(response, 0, 2, 0, 10, 0, 5) };
                    case CommandCode.CHANNELTABLE: return new[] { Frame(response, Encoding.ASCII.GetBytes("\0ADL70412")) };
                    case CommandCode.GETOWNER: return new[] { Frame(response, Encoding.ASCII.GetBytes("\0LORLERIX UHF\0\0\0")) };
                    case CommandCode.GETLINK: return new[] { Frame(response, (byte)PCADLLinkSpeed.SPEED9600) };
                    case CommandCode.GETPROT: return new[] { Frame(response, (byte)PCADLProtocol.PACKET) };
                    // The frequency comes from the command's first payload byte: 1 gives 450125000
                    // and each step adds 25000. So 16 gives 450125000 + 15 * 25000 = 450500000,
                    // which the first test expects at index 15.
                    case CommandCode.GETRXFREQBYCHNUM: return new[] { Frame(response, new byte[] { 0 }.Concat(Int(450125000 + (command[2] - 1) * 25000)).ToArray()) };
                    case CommandCode.GETCHAN:
                        byte[] good = Frame(response, 3);
                        if (!BadChannelFirst) return new[] { good };
                        byte[] bad = Frame(response, 9);
                        // The bad frame carries channel 9 with its checksum byte flipped by XOR
                        // 0x55. The controller must reject it and take the good frame for channel
                        // 3 that follows in the same write.
                        bad[3] ^= 0x55;
                        return new[] { bad.Concat(good).ToArray() };
                    // Any other command gets an all-zero payload sized for the reply code.
                    default: return new[] { Frame(response, new byte[PCADLCode.PayloadSize((byte)response)]) };
                }
            }
        }

        /// <summary>
        /// The controller as the ADL service wires it: PacificADL on the radio's port, its stub on a
        /// telegram server, all cycled by the service timer thread.
        /// </summary>
        sealed class Service : IDisposable
        {
            /// <summary>
            /// A dedicated timer thread on which the controller and stub are both built and cycled.
            /// </summary>
            public readonly TimerThread Thread = Loopback.StartThread("ADL service", 301);
            public Lorlerix.Device.PacificADL.PacificADL ADL;
            /// <summary>
            /// Free ports for the controller's data output and for the stub's telegram server.
            /// </summary>
            public readonly int DataPort = Loopback.FreePort();
            public readonly int RemotePort = Loopback.FreePort();
            StandardDevice server;
            RemoteADLStub stub;

            public Service(int radioPort, bool withStub)
            {
                // The parts are created inside a cycle of the service thread through Loopback.On,
                // and the constructor waits until that has finished.
                Loopback.On(Thread, () =>
                {
                    ADL = new Lorlerix.Device.PacificADL.PacificADL(1000);
                    ADL.CommandQueue.ResendInterval = TimeSpan.FromSeconds(1);
                    ADL.CommandQueue.CheckingInterval = TimeSpan.FromMilliseconds(200);
                    ADL.StartController(new StdConnectivity("127.0.0.1", radioPort, DataPort, 0));
                    if (withStub)
                    {
                        server = new StandardDevice();
                        server.SetServerSocket(RemotePort);
                        TelegramDevice telegrams = new TelegramDevice();
                        telegrams.Device = server;
                        stub = new RemoteADLStub();
                        stub.TelegramDevice = telegrams;
                        stub.CorrectionDevice = ADL;
                        stub.UHFDataLink = ADL;
                        stub.Commissioner = ADL;
                    }
                    // Each timer cycle runs the controller, then the stub and the server it talks
                    // through.
                    Thread.TheTimer.AddCycle((s, e) =>
                    {
                        ADL.Cycle();
                        if (stub != null) { stub.Cycle(); server.Cycle(); }
                    });
                });
            }

            public void Dispose()
            {
                // The thread is stopped first so that no cycle touches the devices after they are
                // closed.
                Loopback.Stop(Thread);
                ADL.IOComponent.Device.Close();
                if (server != null) server.Close();
            }
        }

        [Fact]
        public void ControlReadsTheRadioAndChangesChannelThroughTheRemoteProxy()
        {
            int radioPort = Loopback.FreePort();
            // The radio sends a corrupt channel reply first, so this test also checks that such a
            // reply is ignored.
            Radio radio = new Radio { BadChannelFirst = true };
            using (FakeDevice device = new FakeDevice(radioPort, radio.Respond))
            using (Service service = new Service(radioPort, true))
            {
                TimerThread client = Loopback.StartThread("ADL client", 302);
                try
                {
                    RemoteADLProxy proxy = null;
                    // Created inside a cycle of the client thread, so Timer.Current there is that
                    // thread's timer.
                    Loopback.On(client, () => proxy = new RemoteADLProxy(Timer.Current, "127.0.0.1", service.RemotePort));

                    // Waits up to 20 s for the Radio's answers to reach the proxy through the
                    // stub. The firmware comes from GETFWVER and the serial from the channel table
                    // reply; the active index 2 comes from the good GETCHAN payload 3.
                    Assert.True(Loopback.Until(() => proxy.FirmwareVersion == "2.10.5" && proxy.SerialNumber == "ADL70412"
                        && proxy.ChannelCount == 16 && proxy.GetChannel(15).Frequency == 450500000 && proxy.ActiveChannelIndex == 2, 20000),
                        string.Format("proxy saw firmware '{0}', serial '{1}', active {2}", proxy.FirmwareVersion, proxy.SerialNumber, proxy.ActiveChannelIndex));
                    Assert.Equal("Pacific Crest ADL", proxy.DisplayName);
                    Assert.Equal(450125000, proxy.GetChannel(0).Frequency);
                    Assert.Equal(9600, proxy.GetChannel(0).TransmissionRate);
                    // The GETCHAN reply with the bad checksum (channel 9) came first and was ignored.
                    Assert.Equal(2, service.ADL.ActiveChannelIndex);
                    Assert.Equal("LORLERIX UHF", service.ADL.LinkName);
                    Assert.Equal("PACKET", service.ADL.Protocol);

                    // Setting the index on the proxy goes through the stub to the controller,
                    // which must then send SETCHAN to the radio.
                    Loopback.On(client, () => proxy.ActiveChannelIndex = 5);
                    Assert.True(Loopback.Until(() => proxy.ActiveChannelIndex == 5, 15000), "channel change not seen by the proxy");
                    // Index 5 must go out as SOH, code 0x03, payload 0x06 and checksum 0xF6.
                    Assert.True(Loopback.IndexOf(device.Received.ToList(), new byte[] { 0x01, 0x03, 0x06, 0xF6 }) >= 0, "no SETCHAN 6 sent to the radio");
                }
                finally
                {
                    Loopback.Stop(client);
                }
            }
        }

        [Fact]
        public void CommissioningScriptRunsItsCommandsInOrderToCompletion()
        {
            // A uniquely named temporary script, deleted in finally. It holds two known commands,
            // one of them named in lower case, and a command named NOSUCH, which the expected
            // counts leave out.
            string script = Path.Combine(Path.GetTempPath(), "adl-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(script, "<script timeout='5000'><command name='SETCHAN' postdelay='0'><b>4</b></command>"
                + "<command name='setsqlch' postdelay='0'><hb>2</hb></command><command name='NOSUCH'/></script>");
            int radioPort = Loopback.FreePort();
            Radio radio = new Radio();
            try
            {
                using (FakeDevice device = new FakeDevice(radioPort, radio.Respond))
                using (Service service = new Service(radioPort, false))
                {
                    List<int> progress = new List<int>();
                    bool complete = false;
                    // The script is started only once the controller has connected to the fake
                    // radio.
                    Assert.True(Loopback.Until(() => device.Connected, 5000), "no connection");
                    Loopback.On(service.Thread, () =>
                    {
                        service.ADL.ScriptProgress += (m, message, ok) => { if (ok) progress.Add(m.ExecutedCommandCount); };
                        service.ADL.CommissioningComplete += (s, e) => complete = true;
                        // Start-up commands are cleared here, though later ones may still arrive;
                        // that is why the check below starts at the first SETCHAN.
                        lock (radio.Commands) radio.Commands.Clear();
                        service.ADL.RunScript(script);
                    });

                    // The handler adds the executed count for each successful step, so progress
                    // must read 1 to 27 with no gaps or repeats.
                    Assert.True(Loopback.Until(() => complete, 60000), "commissioning did not complete; progress " + string.Join(",", progress));
                    // BREAK, the two commands, PROGRAM, then the read-back of 23 commands.
                    Assert.Equal(27, service.ADL.OriginalCommandCount);
                    Assert.Equal(Enumerable.Range(1, 27), progress);

                    // Nine codes, sixteen copies of one code, and a final code. These are compared
                    // with everything the radio recorded from the first SETCHAN on, so nothing
                    // extra may follow.
                    List<byte> expected = new List<byte> { 0x03, 0x29, 0x1E, 0x2A, 0x0A, 0x2C, 0x08, 0x36, 0x06 };
                    expected.AddRange(Enumerable.Repeat((byte)0x3A, 16));
                    expected.Add(0x04);
                    List<byte> sent;
                    lock (radio.Commands) sent = radio.Commands.ToList();
                    int first = sent.IndexOf(0x03);
                    Assert.True(first >= 0, "SETCHAN never sent");
                    Assert.Equal(expected, sent.Skip(first).ToList());
                    // The SETCHAN frame itself must carry 4: 0x03 + 0x04 = 0x07, so the checksum
                    // is 0xF8.
                    Assert.True(Loopback.IndexOf(device.Received.ToList(), new byte[] { 0x01, 0x03, 0x04, 0xF8 }) >= 0);
                }
            }
            finally
            {
                File.Delete(script);
            }
        }

        [Fact]
        public void BytesOutsideFramesReachTheDataPortAsRTCM()
        {
            byte[] rtcm = File.ReadAllBytes(Loopback.Data("rtcm2.bin"));
            int radioPort = Loopback.FreePort();
            // This radio never answers and drops what it gets, so only the bytes the test sends
            // travel toward the controller.
            using (FakeDevice device = new FakeDevice(radioPort, p => { p.Clear(); return new List<byte[]>(); }))
            using (Service service = new Service(radioPort, false))
            using (DataReader reader = new DataReader(service.DataPort))
            {
                // Correction data with a GETCHAN reply frame in the middle of it.
                byte[] mixed = rtcm.Take(64).Concat(Frame(0x84, 3)).Concat(rtcm.Skip(64)).ToArray();
                Assert.True(Loopback.Until(() =>
                {
                    // The mixed bytes are sent again on every poll, so the data port collects
                    // several copies. The condition needs two copies' worth of data plus station
                    // 123 in the active channel.
                    device.Send(mixed);
                    // The stations are copied first, as the service may be adding one.
                    return reader.Data.Length >= 2 * rtcm.Length && service.ADL.ActiveChannel.AllStations.ToArray().Any(s => s != null && s.StationID == 123);
                }, 15000), "data port got " + reader.Data.Length + " bytes");
                byte[] data = reader.Data;
                // Every forwarded byte must lie in 0x40 to 0x7F. The frame's SOH, reply code and
                // payload fall outside that range, so this shows they were removed.
                Assert.All(data, b => Assert.InRange(b, 0x40, 0x7F));
                // From the first match of the file's opening 16 bytes, a whole unbroken copy of
                // the file must follow. This shows the frame was cut out without losing the data
                // around it.
                Assert.Equal(rtcm, data.Skip(Loopback.IndexOf(data.ToList(), rtcm.Take(16).ToArray())).Take(rtcm.Length).ToArray());
            }
        }

        [Fact]
        public void AReplySplitAcrossTwoReadsIsStillDecoded()
        {
            int radioPort = Loopback.FreePort();
            Radio radio = new Radio();
            // With a 300 ms pause after the first four bytes of each longer reply, every such
            // reply reaches the controller in two reads.
            using (FakeDevice device = new FakeDevice(radioPort, radio.Respond) { SplitPause = 300 })
            using (Service service = new Service(radioPort, false))
            {
                // Firmware and serial both come from replies longer than four bytes, so seeing
                // both proves that split replies are joined.
                Assert.True(Loopback.Until(() => service.ADL.FirmwareVersion == "2.10.5" && service.ADL.SerialNumber == "ADL70412", 15000),
                    "firmware '" + service.ADL.FirmwareVersion + "'");
            }
        }

        [Fact]
        public void AnUpdateScriptCarriesAtMostTwelveCommands()
        {
            int radioPort = Loopback.FreePort();
            List<int> counts = new List<int>();
            // Never answers. Each read is parsed on its own by a fresh Radio and then discarded.
            Func<List<byte>, List<byte[]>> respond = p =>
            {
                // One read holds the frames of one script write: count those of the channel request.
                Radio frames = new Radio();
                frames.Respond(p);
                // Clearing pending drops any leftovers, so every read is counted from scratch.
                p.Clear();
                // Only reads whose first frame is GETSQLCH are counted, taking that frame as the
                // start of the channel request.
                if (frames.Commands.Count > 0 && frames.Commands[0] == (byte)CommandCode.GETSQLCH)
                    lock (counts) counts.Add(frames.Commands.Count);
                return new List<byte[]>();
            };
            using (FakeDevice device = new FakeDevice(radioPort, respond))
            using (Service service = new Service(radioPort, false))
            {
                Assert.True(Loopback.Until(() => { lock (counts) return counts.Count > 0; }, 10000), "channel request never sent");
                // The first such read must hold exactly 12 frames.
                lock (counts) Assert.Equal(12, counts[0]);
            }
        }
    }
}
