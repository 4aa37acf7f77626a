/*
 * Helpers for the loopback tests: a free-port finder, a cycle-until loop, a line-based fake device
 * on a server socket and a client socket exposed as an IDeviceDirect. Everything runs on the test
 * thread, and the sockets make progress only when CycleUntil calls their Cycle steps. Test
 * parallelization is switched off for the assembly, so these tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXMETRA.IO;
using Lorlerix.API.Device;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Lorlerix.API.Commands.Tests
{
    static class Loopback
    {
        /// <summary>
        /// Port 0 lets the system choose a port; the listener is stopped so the test can bind it
        /// again, though something else could take it in between.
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
        /// Runs each step until done or the time limit passes.
        /// </summary>
        public static bool CycleUntil(Func<bool> done, int limitMS, params Action[] steps)
        {
            // Each pass runs every step and then checks done; with an 8000 ms limit and a 10 ms
            // sleep that is at most about 800 passes, and none at all if the limit is zero or
            // less.
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < limitMS)
            {
                foreach (Action step in steps) step();
                if (done()) return true;
                Thread.Sleep(10);
            }
            return false;
        }
    }

    /// <summary>
    /// The device end of a loopback link: a server socket that records the lines it gets and
    /// answers each line its responder knows.
    /// </summary>
    class LineDevice
    {
        public readonly ServerSocketDevice Server;
        public readonly List<string> Received = new List<string>();
        readonly Func<string, string> responder;
        /// <summary>
        /// Holds any text after the last newline until the next chunk completes the line.
        /// </summary>
        readonly StringBuilder pending = new StringBuilder();

        public LineDevice(int port, Func<string, string> responder)
        {
            this.responder = responder;
            Server = new ServerSocketDevice(port);
            Server.OnBytes += OnBytes;
        }

        void OnBytes(Bytes bytes)
        {
            // Chunks are split at '\n' and each line is trimmed, so "$PQRY,1\r\n$PQ" records
            // "$PQRY,1" and keeps "$PQ" for the next call.
            pending.Append(bytes.DirectString());
            string text = pending.ToString();
            int end;
            while ((end = text.IndexOf('\n')) >= 0)
            {
                string line = text.Substring(0, end).Trim();
                text = text.Substring(end + 1);
                Received.Add(line);
                string answer = responder(line);
                if (answer != null)
                    Server.SendBytes(new Bytes(answer + "\r\n"));
            }
            pending.Clear();
            pending.Append(text);
        }
    }

    /// <summary>
    /// The controller end: a client socket seen as an IDeviceDirect, as Commissioner takes it.
    /// </summary>
    class SocketDirect : IDeviceDirect
    {
        public readonly ClientSocketDevice Client;
        public event MessageHandler MessageReceived;
        public event MessageHandler MessageSent;

        public SocketDirect(int port)
        {
            Client = new ClientSocketDevice("127.0.0.1", port);
            // Each chunk of incoming bytes is raised as one message named "reply", split wherever
            // the socket split it rather than by line.
            Client.OnBytes += b => { MessageHandler h = MessageReceived; if (h != null) h(new StdMessage("reply", b)); };
        }

        /// <summary>
        /// MessageSent is raised before the bytes are written to the socket.
        /// </summary>
        public void SendMessage(IMessage message)
        {
            MessageHandler h = MessageSent;
            if (h != null) h(message);
            Client.SendBytes(message.Content);
        }
    }
}
