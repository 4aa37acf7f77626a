/*
 * Covers the core IO layer: Timer and TimerThread scheduling and the registry that maps threads to
 * timers, and socket devices exchanging bytes. It also covers StandardDevice choosing a device
 * from its StandardParam, Telegram framing and TelegramDecoder, and Encode/Decode round trips for
 * StandardParam and ParserBlock. The rest writes, reads and parses ALF logs, including an Index
 * serialised to XML. The socket and device tests make progress only through CycleUntil, which
 * calls Cycle on every device in a polling loop with an overall time limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXMETRA.IO;
using Xunit;

namespace IXMETRA.Tests
{
    public class TimerTests
    {
        [Fact]
        public void TimerThreadFiresRepeatsAndDelayedEvents()
        {
            TimerThread thread = new TimerThread("test timer", 0x7A01, 100);
            int repeats = 0;
            Stopwatch clock = Stopwatch.StartNew();
            long delayedAt = -1;
            ManualResetEvent delayed = new ManualResetEvent(false);
            thread.Start();
            try
            {
                // The counter is incremented with Interlocked because the handler can run on the
                // timer thread while the test thread reads it.
                thread.TheTimer.FireEvery(TimeSpan.FromMilliseconds(30), (s, e) => Interlocked.Increment(ref repeats));
                thread.TheTimer.SetToFireAfter((s, e) => { delayedAt = clock.ElapsedMilliseconds; delayed.Set(); }, 200);

                Assert.True(delayed.WaitOne(5000), "delayed event never fired");
                // The 150 ms lower bound leaves slack below the 200 ms requested.
                Assert.True(delayedAt >= 150, "fired after " + delayedAt + " ms");
                Thread.Sleep(300);
                // By now at least 500 ms have passed, which at one firing per 30 ms is about 16
                // firings. Asking for only 4 keeps scheduling delays from failing the test.
                Assert.True(repeats >= 4, "repeats: " + repeats);
            }
            finally
            {
                // Stop is in finally, so the thread is ended even when an assertion fails.
                thread.Stop();
            }
        }

        [Fact]
        public void OneShotWithALongWaitDoesNotFireEarly()
        {
            IXMETRA.Timer timer = new IXMETRA.Timer();
            int fired = 0;
            timer.AddRepeat(5000, 100, 1, (s, e) => fired++);
            timer.Cycle();
            Thread.Sleep(300);
            // This second Cycle comes 300 ms after the first, and the handler must still not have
            // run.
            timer.Cycle();
            Assert.Equal(0, fired);
        }
    }

    public class TimerRegistryTests
    {
        [Fact]
        public void TimerThreadsMadeAtOnceAreAllRegistered()
        {
            TimerThread[] threads = new TimerThread[64];
            // Sixty-four TimerThreads are created in parallel. Each must still be found from its
            // own thread, so registrations made at the same time are not lost.
            System.Threading.Tasks.Parallel.For(0, threads.Length, i =>
                threads[i] = new TimerThread("registry " + i, 0x7B00 + i, 10));
            foreach (TimerThread t in threads)
            {
                Assert.Same(t.TheTimer, IXMETRA.Timer.Find(t.TheThread));
                // Each registration is removed, so none of these timers stays in the registry.
                IXMETRA.Timer.Remove(t.TheThread);
            }
        }
    }

    public class SocketDeviceTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS pick a free port. The listener is stopped so that the
        /// device under test can use that port.
        /// </summary>
        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Calls Cycle on every device, then checks done, repeating every 10 ms for up to 8
        /// seconds. Returns false if done never becomes true.
        /// </summary>
        static bool CycleUntil(Func<bool> done, params Device[] devices)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 8000)
            {
                foreach (Device d in devices) d.Cycle();
                if (done()) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        [Fact]
        public void ServerAndCheckedClientExchangeBytes()
        {
            int port = FreePort();
            ServerSocketDevice server = new ServerSocketDevice(port);
            CheckedClientSocketDevice client = new CheckedClientSocketDevice("127.0.0.1", port);
            List<byte> atServer = new List<byte>();
            List<byte> atClient = new List<byte>();
            // The OnBytes handlers lock their lists, and the waiting conditions lock the same
            // lists when reading the count.
            server.OnBytes += b => { lock (atServer) atServer.AddRange(b.ToArray()); };
            client.OnBytes += b => { lock (atClient) atClient.AddRange(b.ToArray()); };
            try
            {
                // Waits until both sides see the connection: the client is open and the server
                // counts one client.
                Assert.True(CycleUntil(() => client.IsOpen && server.NmrClient == 1, server, client), "no connection");

                // The value 250 shows that bytes above 127 arrive unchanged.
                client.SendBytes(new Bytes(new byte[] { 1, 2, 3, 250 }));
                Assert.True(CycleUntil(() => { lock (atServer) return atServer.Count == 4; }, server, client), "server got nothing");
                Assert.Equal(new byte[] { 1, 2, 3, 250 }, atServer.ToArray());

                server.SendBytes(new Bytes(new byte[] { 9, 8, 7 }));
                Assert.True(CycleUntil(() => { lock (atClient) return atClient.Count == 3; }, server, client), "client got nothing");
                Assert.Equal(new byte[] { 9, 8, 7 }, atClient.ToArray());
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }

        [Fact]
        public void ClientStartedBeforeItsServerConnectsOnceTheServerListens()
        {
            int port = FreePort();
            ClientSocketDevice client = new ClientSocketDevice("127.0.0.1", port);
            TcpListener listener = null;
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                // For 300 ms the client is cycled with nothing listening on the port, and it must
                // stay closed.
                while (sw.ElapsedMilliseconds < 300) { client.Cycle(); Thread.Sleep(10); }
                Assert.False(client.IsOpen);

                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                // Once a listener exists, continued cycling alone must connect the client, with no
                // new call needed.
                Assert.True(CycleUntil(() => client.IsOpen, client), "client never connected after a refused attempt");
            }
            finally
            {
                client.Close();
                if (listener != null) listener.Stop();
            }
        }

        [Fact]
        public void StandardDeviceBuildsTheDeviceTheParamNames()
        {
            int port = FreePort();
            StandardDevice device = new StandardDevice();
            StandardDevice other = new StandardDevice();
            try
            {
                // Set and assigning Param both choose the device. A client-socket param gives a
                // CheckedClientSocketDevice.
                device.Set(StandardParam.ServerSocket(port));
                Assert.IsType<ServerSocketDevice>(device.TheDevice);

                other.Param = StandardParam.ClientSocket("127.0.0.1", port);
                Assert.IsType<CheckedClientSocketDevice>(other.TheDevice);
                Assert.Equal(StandardParam.IOType.ClientSocket, other.Param.IoType);

                // The two StandardDevices connect to each other through the devices they built.
                Assert.True(CycleUntil(() => other.IsOpen, device, other), "standard devices did not connect");
            }
            finally
            {
                other.Close();
                device.Close();
            }
        }
    }

    public class TelegramTests
    {
        /// <summary>
        /// The fill pattern is i*7+3, wrapping at 256 (for example 0→3, 36→255, 37→6). This makes
        /// shifted or changed bytes show up in the comparison.
        /// </summary>
        static Bytes Body(int length)
        {
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++) data[i] = (byte)(i * 7 + 3);
            return new Bytes(data);
        }

        [Fact]
        public void EncodedTelegramDecodesToTheSameHeaderAndBody()
        {
            Telegram sent = new Telegram(new Telegram.Header(5, 6, 7), Body(250));
            Bytes wire = sent.Encode();

            // The encoded telegram starts with the First and Second sync bytes, and its length
            // equals EncodedLength.
            Assert.Equal(Telegram.First, wire[0]);
            Assert.Equal(Telegram.Second, wire[1]);
            Assert.Equal(sent.EncodedLength, wire.Length);

            Telegram received = null;
            TelegramDecoder decoder = new TelegramDecoder();
            // The handler keeps its own Telegram, built from the decoded head and body.
            decoder.TelegramReceived += t => received = new Telegram(t.Head, t.Body);
            decoder.AddBytes(wire);

            Assert.NotNull(received);
            Assert.True(received.Head.IsTheSameAs(sent.Head));
            Assert.Equal(Body(250).ToArray(), received.Body.ToArray());
        }

        [Fact]
        public void CorruptedBlockOrHeaderIsRejected()
        {
            Bytes wire = new Telegram(new Telegram.Header(1, 2, 3), Body(150)).Encode();

            byte[] badBody = wire.ToArray();
            // One bit is flipped in the body, past the header. CreateFromBytes then returns null
            // instead of a telegram.
            badBody[Telegram.HeaderLen + 10] ^= 0x40;
            Assert.Null(Telegram.CreateFromBytes(new Bytes(badBody)));

            byte[] badHeader = wire.ToArray();
            // Byte 3 lies inside the header. Feeding just HeaderLen bytes gives FailedHeader as
            // the status after the last header byte.
            badHeader[3] ^= 0x01;
            TelegramDecoder decoder = new TelegramDecoder();
            TelegramDecoder.Status last = TelegramDecoder.Status.Searching;
            for (int i = 0; i < Telegram.HeaderLen; i++) last = decoder.AddByte(badHeader[i]);
            Assert.Equal(TelegramDecoder.Status.FailedHeader, last);

            // The unmodified bytes still parse, so both rejections come from the flipped bits.
            Assert.NotNull(Telegram.CreateFromBytes(wire));
        }
    }

    public class EncodingTests
    {
        [Fact]
        public void SerialParamKeepsBaudRatesAbove16Bits()
        {
            // 115200 and 230400 are both above 65535, so the encoded baud rate needs more than 16
            // bits to survive the round trip.
            foreach (StandardParam.BaudRates baud in new[] { StandardParam.BaudRates.b115200, StandardParam.BaudRates.b230400 })
            {
                StandardParam sent = new StandardParam(3, baud, StandardParam.DataBits.d8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
                StandardParam back = new StandardParam();
                Assert.True(back.Decode(sent.Encode()));
                Assert.Equal(baud, back.Baud);
            }
        }

        [Fact]
        public void EncodedParserBlockDecodesAndKeepsItsPayload()
        {
            ParserBlock sent = new ParserBlock(Parser.Mode.Message, "$GPGGA,1*00");
            Bytes wire = sent.Encode();
            // TheBytes holds the ASCII bytes of the text given to the constructor.
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("$GPGGA,1*00"), sent.TheBytes.ToArray());

            // A block made from an empty string is filled by Decode, and takes both mode and bytes
            // from the wire.
            ParserBlock back = new ParserBlock(string.Empty);
            Assert.True(back.Decode(wire));
            Assert.Equal(Parser.Mode.Message, back.TheMode);
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("$GPGGA,1*00"), back.TheBytes.ToArray());
        }
    }

    public class ALFTests
    {
        [Fact]
        public void NewLogOverAnOldFileHoldsOnlyTheNewBytes()
        {
            string path = Path.Combine(Path.GetTempPath(), "alf" + Guid.NewGuid().ToString("N") + ".alf");
            // The file starts with 4096 bytes. After three bytes are logged it must hold exactly
            // those three, so the old content is replaced rather than overwritten in place.
            File.WriteAllBytes(path, Enumerable.Repeat((byte)0xAA, 4096).ToArray());
            try
            {
                ALFWriter.LoggingStream stream = new ALFWriter.LoggingStream(path, TimeSpan.FromSeconds(10));
                stream.Write(new Bytes(new byte[] { 1, 2, 3 }));
                stream.Close();
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WrittenLogIsReadBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alf" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            IXMETRA.Timer timer = new IXMETRA.Timer();
            ALFWriter writer = new ALFWriter(DiskSpace.FromMB(1), TimeSpan.FromSeconds(10), timer);
            try
            {
                writer.Path = dir;
                // AddIOStream accepts an Index or a plain number. It returns the BytesHandler to
                // call with each chunk for that stream.
                BytesHandler nmea = writer.AddIOStream("NMEA", new Index(0, 105, 1));
                BytesHandler rtcm = writer.AddIOStream("RTCM", 107);
                // The handlers are called between StartLogging and StopLogging.
                writer.StartLogging();
                nmea(new Bytes(System.Text.Encoding.ASCII.GetBytes("$GPGGA,1*00\r\n")));
                rtcm(new Bytes(new byte[] { 0xD3, 0, 1, 2 }));
                nmea(new Bytes(System.Text.Encoding.ASCII.GetBytes("$GPHDT,2*00\r\n")));
                writer.StopLogging();

                string[] files = Directory.GetFiles(dir, "*.alf");
                // The whole run goes into one .alf file.
                Assert.Single(files);

                ALFReader reader = new ALFReader();
                Assert.True(reader.Init(files[0], false));
                // Both streams are recorded, and the NMEA stream keeps its Index and its ident
                // data type.
                Assert.Equal(2, reader.Streams.Count);
                ALFStream nmeaStream = reader.Streams.FindFromName("NMEA");
                Assert.NotNull(nmeaStream);
                Assert.True(nmeaStream.CompIndex == new Index(0, 105, 1));
                Assert.Equal(ALFStream.IODataType.Ident, nmeaStream.DataType.Ident);

                List<string> nmeaRead = new List<string>();
                List<byte[]> rtcmRead = new List<byte[]>();
                // ByteData is indexed by stream Handle. The handlers must be set before RunToEnd,
                // which replays the recorded chunks.
                reader.ByteData[nmeaStream.Handle] = b => nmeaRead.Add(System.Text.Encoding.ASCII.GetString(b.ToArray()));
                reader.ByteData[reader.Streams.FindFromName("RTCM").Handle] = b => rtcmRead.Add(b.ToArray());
                reader.RunToEnd();

                // The two NMEA chunks come back separately and in the order written, with the RTCM
                // chunk kept apart.
                Assert.Equal(new[] { "$GPGGA,1*00\r\n", "$GPHDT,2*00\r\n" }, nmeaRead);
                Assert.Single(rtcmRead);
                Assert.Equal(new byte[] { 0xD3, 0, 1, 2 }, rtcmRead[0]);
            }
            finally
            {
                // StopLogging also runs in finally, so a failed assertion still ends logging
                // before the directory is deleted. An IOException during that delete does not fail
                // the test.
                writer.StopLogging();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// A plain class with public fields, used as the XML document for the Index round trip.
        /// </summary>
        public class StreamConfig
        {
            public string Name;
            public Index Index;
        }

        [Fact]
        public void IndexInAConfigRoundTripsThroughXml()
        {
            string path = Path.Combine(Path.GetTempPath(), "index" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Assert.True(Utility.WriteToXML(path, new StreamConfig { Name = "GPS", Index = new Index(0, 107, 3, 0) }));
                StreamConfig back = Utility.LoadFromXML<StreamConfig>(path);
                Assert.NotNull(back);
                // On failure, the message shows the index as Print renders it.
                Assert.True(back.Index == new Index(0, 107, 3, 0), "index read back as '" + back.Index.Print() + "'");
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TruncatedMessageHeaderIsRefusedAndTheStreamStaysPut()
        {
            ALFMessage message = new ALFMessage();
            message.Handle = 3;
            message.TimeStamp = 1234;
            message.Data = new Bytes(new byte[] { 1, 2, 3 });
            byte[] encoded = message.Encode().ToArray();

            MemoryStream whole = new MemoryStream(encoded);
            ALFMessage.HeaderInfo info = new ALFMessage.HeaderInfo();
            // ReadHeader gives the handle and the data length, 3. ReadBody then reads the data
            // from where the header ended.
            Assert.True(ALFMessage.ReadHeader(whole, ref info));
            Assert.Equal(3, info.Handle);
            Assert.Equal(3, info.Length);
            ALFMessage back = new ALFMessage();
            Assert.True(back.ReadBody(whole, info));
            Assert.Equal(new byte[] { 1, 2, 3 }, back.Data.ToArray());

            // This view of the buffer starts one byte late, so the header is read out of step.
            MemoryStream shifted = new MemoryStream(encoded, 1, encoded.Length - 1);
            Assert.False(ALFMessage.ReadHeader(shifted, ref info));
            // After refusing the header, ReadHeader leaves the stream at the position where it
            // started.
            Assert.Equal(0, shifted.Position);
        }
    }
}
