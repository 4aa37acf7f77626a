using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXMETRA.IO;
using Lorlerix.API;
using Xunit;

namespace VDPAux.Tests
{
    static class Loopback
    {
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string Dir
        {
            get { return Path.GetDirectoryName(typeof(Loopback).Assembly.Location); }
        }

        public static string Data(string name)
        {
            return Path.Combine(Dir, "data", name);
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "vdpaux-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs body on a thread of its own with an IXMETRA timer registered for it, as the
        /// service's timer thread has; rethrows what it throws. Bounded to 40 s.
        /// </summary>
        public static void OnTimerThread(Action<IXMETRA.Timer> body)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                IXMETRA.Timer timer = new IXMETRA.Timer();
                IXMETRA.Timer.Register(Thread.CurrentThread, timer);
                try { body(timer); }
                catch (Exception e) { failure = e; }
                finally { IXMETRA.Timer.Remove(Thread.CurrentThread); }
            });
            thread.IsBackground = true;
            thread.Start();
            Assert.True(thread.Join(40000), "timed out");
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        public static bool Until(Func<bool> done, Action step, int ms = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                step();
                if (done()) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>
        /// Points every port of the settings at a free loopback port of this run.
        /// </summary>
        public static void FreePorts()
        {
            Settings s = Settings.App;
            s.Host = "127.0.0.1";
            s.InPort = FreePort();
            s.OutPort = FreePort();
            s.AsteRxPositionInPort = FreePort();
            s.RtmfvcGGAInPort = FreePort();
            s.RtmfvcNMEAInPort1 = FreePort();
            s.RtmfvcNMEAInPort2 = FreePort();
            s.RtmfvcNMEAInPort3 = FreePort();
            s.RtmfvcDravonixInPort = FreePort();
            s.AsteRxNMEAInPort = FreePort();
            s.NMEAOutPort1 = FreePort();
            s.NMEAOutPort2 = FreePort();
            s.NMEAOutPort3 = FreePort();
            s.DravonixOutPort = FreePort();
        }
    }

    /// <summary>
    /// The device stand-in (stubs/devices) run as a process of its own on a loopback port.
    /// </summary>
    class StandIn : IDisposable
    {
        readonly Process process;
        readonly string logFile;

        public StandIn(int port, string args)
        {
            logFile = Path.Combine(Loopback.TempDir(), "standin.log");
            string exe = Path.Combine(Loopback.Dir, "DeviceStandIn.exe");
            string all = string.Format("--listen {0} --log \"{1}\" {2}", port, logFile, args);
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + all : all);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = Path.Combine(Loopback.Dir, "data");
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 10000 && !Log.Contains("listening"))
                Thread.Sleep(20);
        }

        public string Log
        {
            get
            {
                try
                {
                    using (FileStream f = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader r = new StreamReader(f))
                        return r.ReadToEnd();
                }
                catch (IOException) { return ""; }
            }
        }

        public void Dispose()
        {
            try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit(5000);
            try { Directory.Delete(Path.GetDirectoryName(logFile), true); } catch (IOException) { }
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
                try { tcp.Connect(IPAddress.Loopback, port); break; }
                catch (SocketException) { if (sw.ElapsedMilliseconds > 10000) throw; Thread.Sleep(100); }
            }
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
                        if (decoder.AddByte(buffer[i]) == TelegramDecoder.Status.CompleteTelegram)
                        {
                            PositionSet set = new PositionSet();
                            if (set.Decode(decoder.Telegram.Body))
                                lock (gate) sets.Add(set);
                        }
                        char c = (char)buffer[i];
                        if (c == '\n') { lock (gate) lines.Add(line.ToString().Trim()); line.Clear(); }
                        else if (c >= ' ' && c < 127) line.Append(c);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        public List<PositionSet> Sets { get { lock (gate) return new List<PositionSet>(sets); } }
        public List<string> Lines { get { lock (gate) return new List<string>(lines); } }
        public void Clear() { lock (gate) { sets.Clear(); lines.Clear(); } }

        public void Dispose() { tcp.Close(); }
    }
}
