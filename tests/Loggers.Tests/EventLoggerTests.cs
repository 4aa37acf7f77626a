/*
 * Tests the event logger as a mono-service process, as a window and as an in-process app, using
 * EventLoggerProxy clients built on a TimerThread. Client creates its proxy on that thread and
 * collects, under locks, the descriptions of pushed events and of history replies, and it counts
 * the replies. Has reads those lists from the test thread under the same locks. The service test
 * copies the built files into a temporary folder, writes the settings and config files, and starts
 * mono-service. It then checks pushing, history and the .evt files written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXMETRA;
using Action = System.Action;
using IXMETRA.IO;
using Lorlerix.API.Logging;
using Xunit;
using ServiceSettings = Lorlerix.EventLogger.Settings;
using ServiceConfig = Lorlerix.EventLogger.Config;

namespace Loggers.Tests
{
    public class EventLoggerTests
    {
        /// <summary>
        /// A proxy on the client timer thread, recording what it receives (pushed events and
        /// history replies).
        /// </summary>
        class Client
        {
            public EventLoggerProxy Proxy;
            public readonly List<string> Received = new List<string>();
            public readonly List<string> History = new List<string>();
            public int Replies;

            /// <summary>
            /// The proxy is created and subscribed on the timer thread, so its callbacks run there
            /// and not on the test thread.
            /// </summary>
            public Client(TimerThread thread, int port)
            {
                Support.OnThread(thread, () =>
                {
                    Proxy = new EventLoggerProxy(false);
                    Proxy.SetToDefault("localhost", port);
                    Proxy.EventReceived += r => { lock (Received) Received.Add(r.Desc); };
                    Proxy.Device.TelegramReceived += t =>
                    {
                        // Only history telegrams are decoded; other telegrams, and bodies that
                        // fail to decode, are ignored.
                        if (t.Head.three != (int)EventLoggerMessageType.History) return;
                        EventHistory h = new EventHistory();
                        if (!h.Decode(t.Body)) return;
                        lock (History)
                        {
                            // Replies counts each decoded reply, including one that holds no
                            // events.
                            Replies++;
                            for (int i = 0; i < h.Count; i++) History.Add(h[i].Desc);
                        }
                    };
                });
            }

            public bool Has(List<string> list, params string[] descs)
            {
                // True only when every given description is in the list; with none given the
                // result is true.
                lock (list) return descs.All(list.Contains);
            }
        }

        [Fact]
        public void ServiceUnderMonoServiceLogsPushesAndReturnsHistory()
        {
            string dir = Support.TempDir();
            int port = Support.FreePort();
            string logPath = Path.Combine(dir, "events");
            string configPath = Path.Combine(dir, "EventLogger.xml");

            // Lay out the service the way the build does: the exe under the service name, with
            // its settings file beside it pointing the config into this run's folder.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Copies every dll from the test output folder into the run folder, next to the exe.
            foreach (string dll in Directory.GetFiles(bin, "*.dll"))
                File.Copy(dll, Path.Combine(dir, Path.GetFileName(dll)));
            string exe = Path.Combine(dir, "Lorlerix.EventLogger.Service.exe");
            // The exe is copied under the service name, and its settings file is written as that
            // name plus ".cfg".
            File.Copy(Path.Combine(bin, "Lorlerix.EventLogger.exe"), exe);

            ServiceSettings settings = Support.Unbuilt<ServiceSettings>();
            settings.HistoryLimit = 100;
            settings.ConfigPath = configPath;
            // WriteToXML reports success; the test stops here if either file could not be written.
            Assert.True(Utility.WriteToXML(exe + ".cfg", settings));
            ServiceConfig config = new ServiceConfig();
            config.LoggingPath = logPath;
            config.Port = port;
            Assert.True(Utility.WriteToXML(configPath, config));

            // -l puts the lock file in the run folder, and --no-daemon keeps the service in this
            // child process so that finally can kill it.
            ProcessStartInfo start = new ProcessStartInfo("mono-service",
                "-l:\"" + Path.Combine(dir, "service.lock") + "\" --no-daemon \"" + exe + "\"");
            start.UseShellExecute = false;
            start.WorkingDirectory = dir;
            Process service = Process.Start(start);
            TimerThread thread = new TimerThread("test clients", 301, 100.0);
            thread.Start();
            try
            {
                // Tries a connection repeatedly until the port accepts one, for up to 30 s.
                Assert.True(Support.WaitUntil(() => Listening(port), 30), "service did not open its port");
                Client sender = new Client(thread, port);
                Client watcher = new Client(thread, port);
                Assert.True(Support.WaitUntil(() => sender.Proxy.IsConnected && watcher.Proxy.IsConnected, 10), "service did not accept clients");
                // A history reply shows the service serves the watcher before any event is sent.
                Support.OnThread(thread, () => watcher.Proxy.RequestHistory());
                // Replies is read under the History lock, the same lock the receiving handler
                // takes.
                Assert.True(Support.WaitUntil(() => { lock (watcher.History) return watcher.Replies == 1; }, 10), "no history reply");

                Support.OnThread(thread, () =>
                {
                    sender.Proxy.AddEvent(new EventReport("first event", EventType.Information));
                    sender.Proxy.AddEvent(new EventReport("second event", EventType.Warning));
                });

                // The watcher sent neither event, so seeing both shows the service pushes one
                // client's events to the other.
                Assert.True(Support.WaitUntil(() => watcher.Has(watcher.Received, "first event", "second event"), 10), "events not pushed to the second client");

                Support.OnThread(thread, () => watcher.Proxy.RequestHistory());
                Assert.True(Support.WaitUntil(() => watcher.Has(watcher.History, "first event", "second event"), 10), "history did not return the events");

                // All .evt files under the log path are joined, so the check holds whichever file
                // the service wrote to.
                string text = string.Concat(Directory.GetFiles(logPath, "*.evt").Select(File.ReadAllText));
                Assert.Contains("first event", text);
                Assert.Contains("second event", text);
            }
            finally
            {
                // The timer thread is stopped and joined before the service process is killed.
                thread.Stop();
                thread.Join();
                if (!service.HasExited) service.Kill();
                service.WaitForExit(5000);
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        [Fact]
        public void WindowShowsEventsSentByAClient()
        {
            string dir = Support.TempDir();
            int port = Support.FreePort();
            TimerThread thread = new TimerThread("window client", 302, 100.0);
            thread.Start();
            try
            {
                Support.OnUI(() =>
                {
                    ServiceConfig config = new ServiceConfig();
                    config.LoggingPath = dir;
                    config.Port = port;
                    // The window is given a config with this run's port and logging folder, and
                    // the client then connects to that port.
                    using (Lorlerix.EventLogger.LoggerForm form = new Lorlerix.EventLogger.LoggerForm(config))
                    {
                        form.Show();
                        Client client = null;
                        // Building a client waits on the timer thread, so it is built off the UI
                        // thread while PumpUntil keeps messages moving.
                        ThreadPoolClient(thread, port, c => client = c);
                        Assert.True(Support.PumpUntil(() => client != null && client.Proxy.IsConnected, 20), "window did not serve");
                        // Queued without waiting, so the UI thread goes straight back to pumping.
                        Support.OnThreadAsync(thread, () => client.Proxy.AddEvent(new EventReport("shown event", EventType.Alarm)));
                        // Checks the text of the items in the form's event list for the
                        // description.
                        Assert.True(Support.PumpUntil(() => form.EventList.Items.Cast<object>().Any(i => i.ToString().Contains("shown event")), 10), "event not listed");
                        form.Close();
                    }
                });
            }
            finally
            {
                thread.Stop();
                thread.Join();
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        [Fact]
        public void HistoryLimitSetBeforeTheLoggerStartsHoldsInTheLogItWrites()
        {
            string dir = Support.TempDir();
            try
            {
                Support.OnUI(() =>
                {
                    // As Program does in window mode: the limit is set before the logger starts.
                    EventLogger.TheEventLog.History.HistoryLimit = 1;
                    ServiceConfig config = new ServiceConfig();
                    config.LoggingPath = dir;
                    config.Port = Support.FreePort();
                    // The app is built after the limit is set, and it keeps only one event.
                    Lorlerix.EventLogger.LoggerApp app = new Lorlerix.EventLogger.LoggerApp(config, Lorlerix.EventLogger.LoggerApp.Mode.App);
                    app.EventLogger.Add(new EventReport("older", EventType.Information));
                    app.EventLogger.Add(new EventReport("newer", EventType.Information));
                    IEventHistory history = app.EventLogger.History;
                    // Raising the limit afterwards does not bring back the dropped older event.
                    history.HistoryLimit = 100;
                    Assert.Equal(1, history.Count);
                    Assert.Equal("newer", history[0].Desc);
                });
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        static bool Listening(int port)
        {
            try
            {
                // A completed connection means the port accepts; a refused one raises
                // SocketException and gives false.
                using (System.Net.Sockets.TcpClient probe = new System.Net.Sockets.TcpClient("127.0.0.1", port)) return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the client off the UI thread, so the UI thread keeps pumping while it connects.
        /// </summary>
        static void ThreadPoolClient(TimerThread thread, int port, Action<Client> done)
        {
            // The client reaches the callback from a pool thread; the caller polls for it instead
            // of waiting.
            System.Threading.ThreadPool.QueueUserWorkItem(_ => done(new Client(thread, port)));
        }
    }
}
