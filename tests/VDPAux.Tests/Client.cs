using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXMETRA.IO;
using LBR1.Tests;
using Lorlerix.API;

namespace VDPAux.Tests
{
    static class LoopbackSettings
    {
        /// <summary>
        /// Points every port of the settings at a free loopback port of this run.
        /// </summary>
        public static void FreePorts()
        {
            Settings s = Settings.App;
            s.Host = "127.0.0.1";
            s.InPort = Loopback.FreePort();
            s.OutPort = Loopback.FreePort();
            s.AsteRxPositionInPort = Loopback.FreePort();
            s.RtmfvcGGAInPort = Loopback.FreePort();
            s.RtmfvcNMEAInPort1 = Loopback.FreePort();
            s.RtmfvcNMEAInPort2 = Loopback.FreePort();
            s.RtmfvcNMEAInPort3 = Loopback.FreePort();
            s.RtmfvcDravonixInPort = Loopback.FreePort();
            s.AsteRxNMEAInPort = Loopback.FreePort();
            s.NMEAOutPort1 = Loopback.FreePort();
            s.NMEAOutPort2 = Loopback.FreePort();
            s.NMEAOutPort3 = Loopback.FreePort();
            s.DravonixOutPort = Loopback.FreePort();
        }
    }

    /// <summary>
    /// A client of a served port, as the position and NMEA users are: collects the position sets
    /// of the telegrams it receives and the NMEA lines.
    /// </summary>
    class Client : IDisposable
    {
        readonly TcpClient tcp = new TcpClient();
        readonly Thread reader;
        readonly object gate = new object();
        readonly List<PositionSet> sets = new List<PositionSet>();
        readonly List<string> lines = new List<string>();

        public Client(int port)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (true)
            {
                // Connecting fails until the server listens, so each SocketException waits 100 ms.
                // After 10 s the last exception is rethrown.
                try { tcp.Connect(IPAddress.Loopback, port); break; }
                catch (SocketException) { if (sw.ElapsedMilliseconds > 10000) throw; Thread.Sleep(100); }
            }
            // Background, so a reader blocked on the socket does not keep the test process alive.
            reader = new Thread(Read) { IsBackground = true };
            reader.Start();
        }

        void Read()
        {
            TelegramDecoder decoder = new TelegramDecoder();
            StringBuilder line = new StringBuilder();
            byte[] buffer = new byte[8192];
            try
            {
                NetworkStream stream = tcp.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        // Every byte also goes to the line builder below, so one port can carry
                        // telegrams, NMEA text or both.
                        if (decoder.AddByte(buffer[i]) == TelegramDecoder.Status.CompleteTelegram)
                        {
                            PositionSet set = new PositionSet();
                            // A telegram whose body does not decode as a PositionSet is dropped
                            // without notice.
                            if (set.Decode(decoder.Telegram.Body))
                                lock (gate) sets.Add(set);
                        }
                        char c = (char)buffer[i];
                        // A newline ends a line. Carriage returns and any other control or
                        // non-ASCII bytes are never appended, so CRLF lines come out without the
                        // CR.
                        if (c == '\n') { lock (gate) lines.Add(line.ToString().Trim()); line.Clear(); }
                        else if (c >= ' ' && c < 127) line.Append(c);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Copies let callers run LINQ over the lists while the reader thread keeps adding.
        /// </summary>
        public List<PositionSet> Sets { get { lock (gate) return new List<PositionSet>(sets); } }
        public List<string> Lines { get { lock (gate) return new List<string>(lines); } }
        public void Clear() { lock (gate) { sets.Clear(); lines.Clear(); } }

        /// <summary>
        /// Closing the socket ends the blocked Read, and the reader thread leaves through the
        /// IOException or ObjectDisposedException catch.
        /// </summary>
        public void Dispose() { tcp.Close(); }
    }
}
