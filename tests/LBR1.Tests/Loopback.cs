/*
 * Shared helpers for the LBR1 tests: free loopback ports, paths beside the test assembly, unique
 * temporary folders, and ways to run code on a thread with an IXMETRA timer or on an STA UI thread
 * while passing its failures back. Until, CycleUntil and PumpUntil poll a condition while stepping
 * a timer or the Windows message loop, so they belong on the thread that owns that timer or loop.
 * StandIn starts DeviceStandIn.exe as a separate process on a port, under the mono launcher when
 * the tests run on Mono. It reads the process's log file to see what it received.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LBR1.Tests
{
    static class Loopback
    {
        /// <summary>
        /// Binding to port 0 makes the system choose an unused port; the listener is stopped at
        /// once and only the number is returned.
        /// </summary>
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
            // The folder of the test assembly, from which the data folder and DeviceStandIn.exe
            // are resolved.
            get { return Path.GetDirectoryName(typeof(Loopback).Assembly.Location); }
        }

        public static string Data(string name)
        {
            return Path.Combine(Dir, "data", name);
        }

        public static string TempDir()
        {
            // A GUID in N form, 32 hex digits without dashes, gives each run folder a unique name.
            string dir = Path.Combine(Path.GetTempPath(), "lbr1-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs body on a thread of its own with an IXMETRA timer registered for it; rethrows what
        /// it throws. Bounded to 40 s.
        /// </summary>
        public static void OnTimerThread(Action<IXMETRA.Timer> body)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                IXMETRA.Timer timer = new IXMETRA.Timer();
                // The timer is registered against this thread and removed in finally, so the
                // registration does not outlive the body even when it throws.
                IXMETRA.Timer.Register(Thread.CurrentThread, timer);
                try { body(timer); }
                catch (Exception e) { failure = e; }
                finally { IXMETRA.Timer.Remove(Thread.CurrentThread); }
            });
            thread.IsBackground = true;
            thread.Start();
            // A body still running after 40 s fails the test; as a background thread it does not
            // hold the process open.
            Assert.True(thread.Join(40000), "timed out");
            // The failure is rethrown on the calling thread with the original as its inner
            // exception, so the test runner reports it.
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        /// <summary>
        /// Each round runs step, then checks done, then sleeps 10 ms. It returns true on the first
        /// round where done holds and false once ms milliseconds have passed. With ms of 0 the loop
        /// never runs and the result is false.
        /// </summary>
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

        public static bool CycleUntil(IXMETRA.Timer timer, Func<bool> done, int ms = 15000)
        {
            // Steps the given timer, so work queued on it runs between checks.
            return Until(done, timer.Cycle, ms);
        }

        /// <summary>
        /// Runs body on an STA thread with the UI timer, as the programs' Main does for a window.
        /// </summary>
        public static void OnUIThread(Action body)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The UI timer is started before body and stopped in finally, even when body
                    // throws.
                    IXMETRA.Timer.InitUITimer(100.0);
                    IXMETRA.Timer.StartUI();
                    body();
                }
                catch (Exception e) { failure = e; }
                finally { IXMETRA.Timer.StopUI(); }
            });
            // Windows Forms needs a single-threaded apartment for windows and dialogs.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(thread.Join(60000), "timed out");
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        public static bool PumpUntil(Func<bool> done, int ms = 15000)
        {
            // Application.DoEvents handles only the calling thread's pending messages, so this has
            // to run on the UI thread.
            return Until(done, Application.DoEvents, ms);
        }
    }

    /// <summary>
    /// The device stand-in (stubs/devices) run as a process of its own on a loopback port.
    /// </summary>
    class StandIn : IDisposable
    {
        readonly Process process;
        public readonly string LogFile;

        public StandIn(int port, string args)
        {
            LogFile = Path.Combine(Loopback.TempDir(), "standin.log");
            string exe = Path.Combine(Loopback.Dir, "DeviceStandIn.exe");
            string all = string.Format("--listen {0} --log \"{1}\" {2}", port, LogFile, args);
            // Mono.Runtime exists only under Mono; there the quoted exe path is passed as the
            // first argument to the mono launcher.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + all : all);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = Path.Combine(Loopback.Dir, "data");
            process = Process.Start(info);
            // An empty handler with BeginOutputReadLine keeps draining the redirected output, so
            // the child is not stalled by a full pipe.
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
                    using (FileStream f = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader r = new StreamReader(f))
                        return r.ReadToEnd();
                }
                catch (IOException) { return ""; }
            }
        }

        public void Dispose()
        {
            // A process that exits between the HasExited check and Kill raises
            // InvalidOperationException, which is ignored.
            try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit(5000);
            // Removes the temporary folder that TempDir created for the log.
            try { Directory.Delete(Path.GetDirectoryName(LogFile), true); } catch (IOException) { }
        }
    }
}
