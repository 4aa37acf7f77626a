/*
 * Helpers for running a correction-device controller against fake peers over loopback TCP.
 * Loopback supplies free ports, data-file paths, polling with a time limit, and a way to run code
 * on a TimerThread and wait for it. FakeDevice plays the device end: it listens on a port, records
 * what the controller writes and answers through a responder function. DataReader connects to a
 * controller's data port and buffers what it forwards. Each peer runs on its own background
 * thread, so tests read peer state through locked snapshots and poll with Until. Test
 * parallelization is turned off for the assembly, so these tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXMETRA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CorrectionDevices.Tests
{
    static class Loopback
    {
        /// <summary>
        /// Resolves the name inside the data folder next to the test assembly, so test data is
        /// found wherever the tests are run from.
        /// </summary>
        public static string Data(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(Loopback).Assembly.Location), "data", name);
        }

        public static int FreePort()
        {
            // Binding port 0 lets the system choose an unused port. The listener is stopped again
            // before returning so that the caller can bind that port itself.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static bool Until(Func<bool> done, int limitMS)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Polls every 20 ms. The check after the loop gives the condition one last chance once
            // the limit has passed, so it still counts if it turns true during the final sleep.
            while (sw.ElapsedMilliseconds < limitMS)
            {
                if (done()) return true;
                Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>
        /// Runs the action on the timer thread's first free cycle and waits for it.
        /// </summary>
        public static void On(TimerThread thread, System.Action action)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            // The action runs inside the timer's callback and any exception it throws is kept.
            // done is set in finally, so the waiting thread is released even when the action
            // throws; the error is then rethrown wrapped, so the test fails on its own thread.
            thread.TheTimer.FireNextCycle((s, e) => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
            // Fails the test if the timer thread does not reach the action within 10 s.
            Assert.True(done.WaitOne(10000), "timer thread did not run the action");
            if (error != null) throw new Exception("on timer thread", error);
        }

        public static TimerThread StartThread(string name, int id)
        {
            TimerThread thread = new TimerThread(name, id, 100.0);
            thread.Start();
            return thread;
        }

        public static void Stop(TimerThread thread)
        {
            // Join after Stop makes sure the thread has ended, so nothing it cycles runs after the
            // caller goes on to close devices.
            thread.Stop();
            thread.Join();
        }

        public static int IndexOf(List<byte> data, byte[] pattern, int from = 0)
        {
            // Plain search for the first occurrence at or after from. It returns -1 when there is
            // none, including when the pattern is longer than the rest of the data. An empty
            // pattern matches at from itself; for example, from 3 on 10 bytes gives 3.
            for (int i = from; i + pattern.Length <= data.Count; i++)
            {
                int k = 0;
                while (k < pattern.Length && data[i + k] == pattern[k]) k++;
                if (k == pattern.Length) return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// The device end of a loopback link: accepts the controller's connection, records every byte
    /// it gets and writes what its responder returns for the bytes not yet answered.
    /// </summary>
    sealed class FakeDevice : IDisposable
    {
        readonly TcpListener listener;
        readonly Func<List<byte>, List<byte[]>> responder;
        /// <summary>
        /// Every byte read, kept for the test to inspect; it is locked because the test reads it
        /// from another thread.
        /// </summary>
        readonly List<byte> received = new List<byte>();
        /// <summary>
        /// Bytes the responder has not yet consumed. Only the Serve thread touches this list, and
        /// the responder removes what it has answered, so a frame split over reads stays here until
        /// it is complete.
        /// </summary>
        readonly List<byte> pending = new List<byte>();
        /// <summary>
        /// Null until the controller connects; Connected and Send depend on that.
        /// </summary>
        NetworkStream stream;
        /// <summary>
        /// When above zero, each reply longer than four bytes is written as its first four bytes,
        /// then a pause of this many milliseconds, then the rest, so the reader must join the reply
        /// across reads.
        /// </summary>
        public int SplitPause = 0;

        public FakeDevice(int port, Func<List<byte>, List<byte[]>> responder)
        {
            this.responder = responder;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // Serving runs on a background thread, so the constructor returns at once and the
            // thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers never see the list while Serve is adding
        /// to it.
        /// </summary>
        public byte[] Received { get { lock (received) return received.ToArray(); } }

        public bool Connected { get { return stream != null; } }

        public void Send(byte[] bytes)
        {
            NetworkStream s = stream;
            // Writes are locked on the device so that a reply sent from Serve and bytes sent by
            // the test do not interleave. Before a connection exists, the bytes are dropped.
            if (s != null) lock (this) s.Write(bytes, 0, bytes.Length);
        }

        void Serve()
        {
            // Dispose closing the listener or stream ends the blocked accept or read with one of
            // the exceptions caught below, which ends this thread quietly.
            try
            {
                // Only one client is ever accepted; a controller that reconnects is not served
                // again.
                TcpClient client = listener.AcceptTcpClient();
                stream = client.GetStream();
                byte[] buffer = new byte[4096];
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (received) for (int i = 0; i < n; i++) received.Add(buffer[i]);
                    for (int i = 0; i < n; i++) pending.Add(buffer[i]);
                    // The responder sees the whole pending buffer and returns zero or more
                    // replies, which are written in the order returned.
                    foreach (byte[] reply in responder(pending))
                    {
                        if (SplitPause > 0 && reply.Length > 4)
                        {
                            Send(SubArray(reply, 0, 4));
                            Thread.Sleep(SplitPause);
                            Send(SubArray(reply, 4, reply.Length - 4));
                        }
                        else
                        {
                            Send(reply);
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        static byte[] SubArray(byte[] a, int start, int length)
        {
            byte[] r = new byte[length];
            Array.Copy(a, start, r, 0, length);
            return r;
        }

        public void Dispose()
        {
            // Stopping the listener and closing the stream unblock Serve so its thread ends.
            listener.Stop();
            if (stream != null) stream.Close();
        }
    }

    /// <summary>
    /// Reads a TCP server's output into a buffer.
    /// </summary>
    sealed class DataReader : IDisposable
    {
        /// <summary>
        /// Filled by the reader thread and read by tests through Data, hence the lock.
        /// </summary>
        readonly List<byte> data = new List<byte>();
        TcpClient client;

        public DataReader(int port)
        {
            new Thread(() =>
            {
                // Retries every 100 ms until the server listens, so a reader can be created before
                // the controller opens its data port.
                while (client == null)
                {
                    try { client = new TcpClient("127.0.0.1", port); }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                try
                {
                    byte[] buffer = new byte[4096];
                    int n;
                    NetworkStream s = client.GetStream();
                    // Reads until the server closes the connection or Dispose closes the client.
                    while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                        lock (data) for (int i = 0; i < n; i++) data.Add(buffer[i]);
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// False until the connection has been made.
        /// </summary>
        public bool Connected { get { return client != null && client.Connected; } }

        public byte[] Data { get { lock (data) return data.ToArray(); } }

        public void Dispose()
        {
            // Closing the client ends the reader thread's blocked read through the exceptions it
            // catches.
            if (client != null) client.Close();
        }
    }
}
