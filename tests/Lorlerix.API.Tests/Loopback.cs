/*
 * Small loopback helpers for tests: a free TCP port chosen by the system, and a polling loop that
 * runs the given steps until a condition holds.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXMETRA.IO;

namespace Lorlerix.API.Tests
{
    static class Loopback
    {
        /// <summary>
        /// Binding to port 0 lets the system pick an unused loopback port. The listener stops at
        /// once so the caller can bind the same number.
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
        /// Runs each step (device cycles, timer cycles) until done or 8 s pass.
        /// </summary>
        public static bool CycleUntil(Func<bool> done, params Action[] steps)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 8000)
            {
                foreach (Action step in steps) step();
                if (done()) return true;
                Thread.Sleep(10);
            }
            return false;
        }
    }
}
