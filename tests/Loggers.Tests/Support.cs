using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using IXMETRA;
using Action = System.Action;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Loggers.Tests
{
    /// <summary>
    /// Shared pieces: one long-lived UI thread with the IXMETRA UI timer, a client timer thread,
    /// free loopback ports and scratch folders.
    /// </summary>
    static class Support
    {
        static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();
        static Thread uiThread;

        /// <summary>Runs the action on the UI thread and rethrows what it throws.</summary>
        public static void OnUI(Action action)
        {
            lock (uiWork)
            {
                if (uiThread == null)
                {
                    uiThread = new Thread(() =>
                    {
                        IXMETRA.Timer.InitUITimer(50.0);
                        IXMETRA.Timer.StartUI();
                        foreach (Action a in uiWork.GetConsumingEnumerable()) a();
                    });
                    uiThread.IsBackground = true;
                    uiThread.SetApartmentState(ApartmentState.STA);
                    uiThread.Start();
                }
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                uiWork.Add(() =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "UI work timed out");
            }
            if (error != null) throw new Exception("UI thread: " + error.Message, error);
        }

        /// <summary>Pumps the UI message loop until the condition holds or the time runs out.</summary>
        public static bool PumpUntil(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static bool WaitUntil(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Runs the action on the timer thread's own cycle, so Timer.Current is that thread's timer.</summary>
        public static void OnThread(TimerThread thread, Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                thread.TheTimer.FireNextCycle((s, e) =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "timer thread work timed out");
            }
            if (error != null) throw new Exception("timer thread: " + error.Message, error);
        }

        /// <summary>Queues the action on the timer thread's next cycle without waiting.</summary>
        public static void OnThreadAsync(TimerThread thread, Action action)
        {
            thread.TheTimer.FireNextCycle((s, e) => action());
        }

        /// <summary>
        /// Settings objects read the entry assembly's path when built, and a test host has no
        /// entry assembly: the test makes them without running the constructors and sets what it uses.
        /// </summary>
        public static T Unbuilt<T>()
        {
            return (T)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(T));
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "loggers-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
