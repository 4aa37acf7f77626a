/*
 * Builds a full test rig for the merge service. Five Feed listeners act as input streams the
 * service connects to, a loopback listener records what the service writes to the receiver command
 * port, and a GNSSDeviceStub on port 7013 plays the receiver. The Rig constructor runs in a set
 * order: point the settings at the feeds, start the command port and the receiver thread, start
 * the service, wait for its commands and connections, then attach Output readers to the data and
 * status ports. Tests then send messages through a Feed and read the parsed result from an Output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API.GNSSDevice;
using Lorlerix.RTCMMerge;
using RTCM = IXMETRA.IO.RTCM;

namespace RTCMMerge.Tests
{
    class Service : TheService
    {
        /// <summary>
        /// Passes the shared Settings.App to the base, so the ports that Rig sets apply to this
        /// service.
        /// </summary>
        public Service() : base(Settings.App) { }
        /// <summary>
        /// Start and Halt expose the protected start and stop hooks of the service, so a test can
        /// run it in-process.
        /// </summary>
        public void Start() { OnStart(new string[0]); }
        public void Halt() { OnStop(); }
    }

    static class Wait
    {
        /// <summary>
        /// Polls every 20 ms until done returns true or ms pass. The last check after the deadline
        /// means a condition that turns true during the final sleep still counts.
        /// </summary>
        public static bool Until(Func<bool> done, int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                if (done()) return true;
                Thread.Sleep(20);
            }
            return done();
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    /// <summary>
    /// One input stream: a loopback listener the service connects to, sending RTCM v2 messages
    /// made on the spot, stamped with a Z-count the given seconds ago.
    /// </summary>
    class Feed : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        TcpClient client;
        /// <summary>
        /// Passed by reference to each Encode call, so the encoder state carries across every
        /// message sent on this feed.
        /// </summary>
        bool was29, was30;
        public readonly int Station;

        public Feed(int station)
        {
            Station = station;
            listener.Start();
            listener.BeginAcceptTcpClient(Accept, null);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
        public bool Connected { get { return client != null; } }

        void Accept(IAsyncResult ar)
        {
            // Starts the next accept after each connection, so a service that reconnects replaces
            // client. The exceptions come from the listener being stopped in Dispose.
            try { client = listener.EndAcceptTcpClient(ar); listener.BeginAcceptTcpClient(Accept, null); }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        public void Send(int type, double ageSeconds = 0, int sequence = 5)
        {
            Send(new[] { type }, ageSeconds, sequence);
        }

        public void Send(int[] types, double ageSeconds = 0, int sequence = 5)
        {
            Bytes bytes = new Bytes();
            // The lock keeps concurrent sends from interleaving their bytes on the stream.
            lock (this)
            {
                foreach (int type in types)
                {
                    RTCM.Header header = new RTCM.Header();
                    header.TypeID = type;
                    header.StationID = Station;
                    header.SequenceNumber = sequence;
                    // Z-count in seconds within the hour. With GPS time 7205.0 s and ageSeconds 2,
                    // (7205 - 2) % 3600 gives 3.
                    header.zCount = (GPSTime.Now.TotalSeconds - ageSeconds) % 3600;
                    new RTCM.Message(header, new uint[] { 0x123456, 0xABCDEF }).Encode(ref was29, ref was30, bytes, false, false);
                }
                client.GetStream().Write(bytes.GetData(), 0, bytes.Length);
            }
        }

        public void Dispose()
        {
            listener.Stop();
            if (client != null) client.Close();
        }
    }

    /// <summary>
    /// The service's merged output (RTCM parsed as it arrives) and its status text.
    /// </summary>
    class Output : IDisposable
    {
        TcpClient client;
        readonly RTCM.Parser parser = new RTCM.Parser();
        readonly List<RTCM.Message> messages = new List<RTCM.Message>();
        readonly StringBuilder text = new StringBuilder();

        public Output(int port)
        {
            // Retries the connection for up to 10 s, because the service may not yet be listening
            // on this port.
            Wait.Until(() => { try { client = new TcpClient("127.0.0.1", port); return true; } catch (SocketException) { return false; } }, 10000);
            parser.MessageOut += m => { lock (messages) messages.Add((RTCM.Message)m); };
            new Thread(Read) { IsBackground = true }.Start();
        }

        void Read()
        {
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] got = buffer.Take(n).ToArray();
                    lock (messages)
                    {
                        // Each chunk is kept as ASCII text and also parsed as RTCM, so one reader
                        // class serves both the binary data port and the status text port.
                        text.Append(Encoding.ASCII.GetString(got));
                        parser.Parse(new Bytes(got));
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Both accessors return copies taken under the lock, so callers can poll them while Read
        /// keeps appending.
        /// </summary>
        public List<RTCM.Message> Messages { get { lock (messages) return messages.ToList(); } }
        public string Text { get { lock (messages) return text.ToString(); } }

        public void Dispose() { client.Close(); }
    }

    /// <summary>
    /// Everything the service talks to, and the service itself, started once: it waits 60 s
    /// before it opens the receiver command port. Settings.App's ports (no setters) are pointed
    /// at free loopback ports; the demodulator (7003), receiver (7013) and receiver command
    /// port (9013) are fixed in the code.
    /// </summary>
    public class Rig : IDisposable
    {
        internal Feed Lband = new Feed(1), Ext1 = new Feed(11), Ext2 = new Feed(12), Mf = new Feed(2), Uhf = new Feed(3);
        internal Output Data, Status;
        internal readonly List<string> ReceiverGot = new List<string>();
        internal readonly StringBuilder CommandPortGot = new StringBuilder();
        readonly TcpListener commandPort = new TcpListener(IPAddress.Loopback, 9013);
        readonly TimerThread receiverThread = new TimerThread("Receiver", 300, 100);
        readonly Service service = new Service();
        public const string SwitchFile = @"c:\Lorlerix\mmi\RTCMSwitchSettings.xml";

        public Rig()
        {
            int dataPort = Wait.FreePort(), statusPort = Wait.FreePort();
            Set("lbandPort", Lband.Port); Set("ext1Port", Ext1.Port); Set("ext2Port", Ext2.Port);
            Set("ialaPort", Mf.Port); Set("adlPort", Uhf.Port);
            Set("gnssDataPort", dataPort); Set("mergedRtcmPort", statusPort);
            // Removes any switch settings saved by an earlier run, so no saved switch state
            // carries into this one.
            if (File.Exists(SwitchFile)) File.Delete(SwitchFile);

            commandPort.Start();
            new Thread(ServeCommandPort) { IsBackground = true }.Start();
            // StartReceiver runs on the first cycle of the receiver thread, so the stub and its
            // socket are created and cycled on that one thread.
            receiverThread.TheTimer.FireNextCycle(StartReceiver);
            receiverThread.Start();

            service.Start();
            // Waits up to 90 s to cover the 60 s the service waits before it opens the command
            // port. SAVECONFIG in the text shows the command sequence got that far.
            if (!Wait.Until(() => CommandPortText.Contains("SAVECONFIG"), 90000))
                throw new Exception("no receiver commands on 9013: " + CommandPortText);
            // Only the Lband, Mf and Uhf feeds are awaited; Ext1 and Ext2 may still be
            // unconnected.
            if (!Wait.Until(() => Lband.Connected && Mf.Connected && Uhf.Connected, 15000))
                throw new Exception("streams not connected");
            Data = new Output(dataPort);
            Status = new Output(statusPort);
            // Sends a first type 1 message on the Lband feed once the output readers are attached.
            Lband.Send(1);
        }

        static void Set(string field, int port)
        {
            // Writes a private instance field of Settings by name through reflection. A misspelt
            // name makes GetField return null, and this line then throws.
            typeof(Settings).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Settings.App, port);
        }

        internal string CommandPortText { get { lock (CommandPortGot) return CommandPortGot.ToString(); } }

        internal List<string> Receiver { get { lock (ReceiverGot) return ReceiverGot.ToList(); } }

        /// <summary>
        /// Accepts a single connection and appends everything read until the peer closes; no second
        /// connection is accepted.
        /// </summary>
        void ServeCommandPort()
        {
            try
            {
                using (TcpClient c = commandPort.AcceptTcpClient())
                {
                    byte[] buffer = new byte[1024];
                    int n;
                    while ((n = c.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                        lock (CommandPortGot) CommandPortGot.Append(Encoding.ASCII.GetString(buffer, 0, n));
                }
            }
            catch (SocketException) { }
            catch (IOException) { }
        }

        /// <summary>
        /// The receiver side of 7013: the API's GNSSDeviceStub serving a receiver object whose
        /// direct link records each message sent to it.
        /// </summary>
        void StartReceiver(object sender, EventArgs e)
        {
            ReceiverDevice receiver = new ReceiverDevice();
            receiver.Settings.Direct.ExternalMessage += m => { lock (ReceiverGot) ReceiverGot.Add(m.Content.DirectString()); };
            ServerSocketDevice server = new ServerSocketDevice(7013);
            TelegramDevice tele = new TelegramDevice();
            tele.Device = server;
            GNSSDeviceStub stub = new GNSSDeviceStub();
            stub.TelegramDevice = tele;
            stub.GNSS = receiver;
            // Each cycle first lets the server socket do its I/O, then the stub handles what
            // arrived.
            receiverThread.TheTimer.AddCycle((s, a) => { server.Cycle(); stub.Cycle(s, a); });
        }

        public void Dispose()
        {
            // The service stops first, before the receiver thread and the listeners it talks to go
            // away. Null entries are skipped for outputs not yet created.
            service.Halt();
            receiverThread.Stop();
            commandPort.Stop();
            foreach (IDisposable d in new IDisposable[] { Data, Status, Lband, Ext1, Ext2, Mf, Uhf })
                if (d != null) d.Dispose();
        }
    }
}
