/*
 * xUnit tests for the Lorlerix API: writing events to files under a cross-process lock, the proxy
 * that trades events with a hub over a telegram link, alert grouping, access-code and service
 * lookups, watchdog mirroring and font scaling. Network tests put a ServerSocketDevice hub and a
 * CheckedClientSocketDevice client on a free loopback port. Loopback.CycleUntil repeats a cycle
 * action that pumps both devices, and any timer, until a condition holds. Tests that register an
 * IXMETRA.Timer for the current thread remove it in finally, so later tests on that thread do not
 * inherit it. Private members are reached by reflection to start a clean-up or to inspect
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using IXMETRA.IO;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Xunit;

namespace Lorlerix.API.Tests
{
    public class EventLogTests
    {
        [Fact]
        public void WriterRecordsEventsToEvtFilesAndRollingDeletesOldFiles()
        {
            // A GUID keeps the directory unique per run. It is not created here, so the
            // Directory.GetFiles call below relies on the logger creating it.
            string dir = Path.Combine(Path.GetTempPath(), "evt" + Guid.NewGuid().ToString("N"));
            // Same name pattern as the logger's files, but dated in year 2000, so the clean-up
            // counts it as old.
            string old = Path.Combine(dir, "000101_0000.evt");
            // The 30 matches the half-hour slot that the expected file name is built from below.
            EventLogger log = new EventLogger(30, 2);
            log.EventPath = dir;

            log.ReportEvent("Receiver", "Link lost", "COM3", EventType.Warning);
            log.ReportEvent("Started", EventType.Information);

            // Index 0 is the event reported last, so the in-memory list runs newest first.
            Assert.Equal(2, log.Count);
            Assert.Equal("Started", log[0].Desc);
            Assert.Equal("Link lost", log[1].Desc);
            string[] files = Directory.GetFiles(dir, "*.evt");
            Assert.Single(files);
            DateTime when = log[1].When;
            // The minute is rounded down to a 30-minute slot: an event at 14:47 gives 47 / 30 * 30
            // = 30, so "yyMMdd_1430.evt", while one at 14:12 gives "_1400". Both events land in
            // one file, so that file is the only one.
            Assert.Equal(string.Format("{0:yyMMdd_HH}{1:00}.evt", when, when.Minute / 30 * 30), Path.GetFileName(files[0]));
            // The file keeps write order, oldest first, the reverse of the in-memory indexes.
            string[] lines = File.ReadAllLines(files[0]);
            Assert.Equal(2, lines.Length);
            // Fields are tab-separated; the report with a source and a parameter ends in type,
            // source, description, an empty field and then the parameter.
            Assert.EndsWith("\tWarning\tReceiver\tLink lost\t\tCOM3", lines[0]);
            Assert.EndsWith("\tInformation\tStarted\t", lines[1]);

            File.WriteAllText(old, "old\r\n");
            // CleanUp is private and takes (sender, EventArgs), so the test calls it by reflection
            // instead of waiting for whatever triggers it.
            typeof(EventLogger).GetMethod("CleanUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(log, new object[] { null, EventArgs.Empty });

            // The stale file is deleted while the current slot's file survives.
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(files[0]));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AnEventWaitsForTheSharedLockWhileAnotherWriterHoldsTheFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evt" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(dir, "240305_1430.evt");
            // A unique lock name keeps parallel runs from blocking each other.
            string lockName = "evt" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(dir);
            EventLogger log = new EventLogger(30, 2);
            log.EventPath = dir;
            log.UseSystemLock(lockName);
            // The test holds the named mutex under the "Global\" prefix to play another writer,
            // relying on UseSystemLock to wait on that same name.
            using (Mutex other = new Mutex(false, "Global\\" + lockName))
            {
                other.WaitOne();
                // The file is opened for append and held before the second writer starts.
                StreamWriter held = new StreamWriter(file, true);
                // 14:47 on 2024-03-05 falls into the 14:30 slot, so the event goes into the file
                // named above.
                Thread second = new Thread(() => log.Add(new EventReport("Second writer", new DateTime(2024, 3, 5, 14, 47, 0), EventType.Warning, "", "", null)));
                second.Start();
                // Gives the second thread time to reach the lock and block on it while the file is
                // held.
                Thread.Sleep(300);
                // The first writer's line is written only after the wait, so the expected order
                // proves the logger waited for the mutex.
                held.WriteLine("first writer");
                held.Close();
                other.ReleaseMutex();
                second.Join();
            }

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            // The logged line comes second, after the first writer released both the file and the
            // mutex.
            Assert.Contains("\tWarning\tSecond writer\t", lines[1]);
            Directory.Delete(dir, true);
        }
    }

    public class ErrorListViewTests
    {
        [Fact]
        public void DisposingTheViewReleasesItsArtistFromTheColourEventAndTheTimer()
        {
            IXMETRA.Timer timer = new IXMETRA.Timer();
            // The view is built while this timer is registered for the thread; the check below
            // reads this timer's event list.
            IXMETRA.Timer.Register(Thread.CurrentThread, timer);
            try
            {
                ErrorListView view = new ErrorListView(0);
                ErrorListArtist artist = view.Artist;
                view.Dispose();

                // Private static delegate; it is null when nothing is subscribed, hence the
                // empty-array fallback on the next line.
                Delegate colours = (Delegate)typeof(IXMETRA.DayNightColour).GetField("AppColoursChanged", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.DoesNotContain(artist, (colours == null ? new Delegate[0] : colours.GetInvocationList()).Select(d => d.Target));
                // The timer's private event list is read by reflection to check that the artist
                // has no handler left after Dispose.
                List<IXMETRA.Timer.Event> events = (List<IXMETRA.Timer.Event>)typeof(IXMETRA.Timer).GetField("events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timer);
                Assert.DoesNotContain(events, e => e.Handler.Target == artist);
            }
            finally
            {
                IXMETRA.Timer.Remove(Thread.CurrentThread);
            }
        }
    }

    public class EventLoggerProxyTests
    {
        [Fact]
        public void ProxySendsEventsToTheHubAndTakesBackTheEchoAndTheHistory()
        {
            int port = Loopback.FreePort();
            ServerSocketDevice server = new ServerSocketDevice(port);
            TelegramDevice hub = new TelegramDevice();
            hub.Device = server;
            // Telegrams made with the proxy's two headers match what the proxy sends and accepts.
            TelegramFilter filter = new TelegramFilter(EventLoggerProxy.Header1, EventLoggerProxy.Header2);
            List<int> codes = new List<int>();
            // The hub records each received message code. It echoes an AddEvent body back as
            // NewEvent and answers RequestHistory with a two-event History.
            hub.TelegramReceived += t =>
            {
                codes.Add(t.Head.three);
                if (t.Head.three == (int)EventLoggerMessageType.AddEvent)
                {
                    Telegram echo = filter.Create((int)EventLoggerMessageType.NewEvent);
                    echo.SetBody(t.Body);
                    hub.SendTelegram(echo);
                }
                else if (t.Head.three == (int)EventLoggerMessageType.RequestHistory)
                {
                    EventHistory history = new EventHistory();
                    history.Add(new EventReport("Hub started", EventType.Information, "Hub", ""));
                    history.Add(new EventReport("Disk low", EventType.Warning, "Hub", "C:"));
                    Telegram reply = filter.Create((int)EventLoggerMessageType.History);
                    reply.SetBody(history);
                    hub.SendTelegram(reply);
                }
            };

            CheckedClientSocketDevice client = new CheckedClientSocketDevice("127.0.0.1", port);
            TelegramDevice link = new TelegramDevice();
            link.Device = client;
            EventLoggerProxy proxy = new EventLoggerProxy(false);
            proxy.Device = link;
            EventLogger log = new EventLogger();
            log.Proxy = proxy;
            // Both ends are pumped by this action; nothing else drives the sockets in this test.
            Action cycle = () => { server.Cycle(); client.Cycle(); };
            try
            {
                // Waits for both sides to see the connection before any event is reported.
                Assert.True(Loopback.CycleUntil(() => proxy.IsConnected && server.NmrClient == 1, cycle), "no connection");

                log.ReportEvent("System", "Receiver lost", "COM3", EventType.Error);
                // The wait ends once the logger holds the echoed event, and the recorded code
                // shows the first telegram was AddEvent.
                Assert.True(Loopback.CycleUntil(() => log.Count == 1, cycle), "event not echoed");
                Assert.Equal((int)EventLoggerMessageType.AddEvent, codes[0]);
                Assert.Equal("Receiver lost", log[0].Desc);
                Assert.Equal(EventType.Error, log[0].Type);
                Assert.Equal("COM3", log[0].Param);

                log.RequestHistory();
                // Three = the echoed event plus the two history events.
                Assert.True(Loopback.CycleUntil(() => log.Count == 3, cycle), "history not received");
                // Newest first: the hub's two events were created after the local report, and
                // "Disk low" was added last.
                Assert.Equal(new[] { "Disk low", "Hub started", "Receiver lost" }, log.History.Select(r => r.Desc).ToArray());
                // Exactly two telegrams reached the hub: one AddEvent and one RequestHistory, with
                // no repeats.
                Assert.Equal(2, codes.Count);
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }

        [Fact]
        public void AHubHistoryLongerThanTheLimitKeepsItsNewestEvents()
        {
            EventHistory sent = new EventHistory();
            // The sender's limit is raised so that it holds all 150 events.
            sent.HistoryLimit = 150;
            for (int i = 0; i < 150; i++)
                sent.Add(new EventReport("event " + i, EventType.Information));

            EventHistory received = new EventHistory();
            Assert.True(received.Decode(sent.Encode()));

            // The proxy replays from index 0, so the newest event comes last.
            Assert.Equal(100, received.Count);
            // The receiver keeps 100 at its default limit, so 150 - 100 = 50 oldest are dropped
            // and "event 50" becomes the first entry.
            Assert.Equal("event 50", received[0].Desc);
            Assert.Equal("event 149", received[99].Desc);
        }

        [Fact]
        public void EventsReportedWhileTheHubIsDownAreSentAfterItsHistoryArrives()
        {
            int port = Loopback.FreePort();
            IXMETRA.Timer timer = new IXMETRA.Timer();
            IXMETRA.Timer.Register(System.Threading.Thread.CurrentThread, timer);
            CheckedClientSocketDevice client = new CheckedClientSocketDevice("127.0.0.1", port);
            TelegramDevice link = new TelegramDevice();
            link.Device = client;
            // Unlike the other proxy tests, this one is built with true and is given a running
            // timer.
            EventLoggerProxy proxy = new EventLoggerProxy(true);
            proxy.Device = link;
            EventLogger log = new EventLogger();
            log.Proxy = proxy;
            ServerSocketDevice server = null;
            try
            {
                // Reported while nothing listens on the port.
                log.ReportEvent("Queued while down", EventType.Warning);
                // The event is already in the local history even though the hub is not reachable.
                Assert.Equal(1, log.History.Count);

                // The server starts only now, so the client's earlier attempts to connect had
                // nothing to reach.
                server = new ServerSocketDevice(port);
                TelegramDevice hub = new TelegramDevice();
                hub.Device = server;
                TelegramFilter filter = new TelegramFilter(EventLoggerProxy.Header1, EventLoggerProxy.Header2);
                List<string> added = new List<string>();
                hub.TelegramReceived += t =>
                {
                    if (t.Head.three == (int)EventLoggerMessageType.RequestHistory)
                    {
                        EventHistory history = new EventHistory();
                        history.Add(new EventReport("Hub started", EventType.Information));
                        Telegram reply = filter.Create((int)EventLoggerMessageType.History);
                        reply.SetBody(history);
                        hub.SendTelegram(reply);
                    }
                    else if (t.Head.three == (int)EventLoggerMessageType.AddEvent)
                    {
                        EventReport r = new EventReport();
                        r.Decode(t.Body);
                        added.Add(r.Desc);
                        Telegram echo = filter.Create((int)EventLoggerMessageType.NewEvent);
                        echo.SetBody(t.Body);
                        hub.SendTelegram(echo);
                    }
                };
                ServerSocketDevice s = server;
                // Two = the queued event echoed back plus the hub's single history event; the
                // timer is cycled too.
                Assert.True(Loopback.CycleUntil(() => log.Count == 2, () => { s.Cycle(); client.Cycle(); timer.Cycle(); }), "buffer not replayed");
                // The queued event reached the hub exactly once.
                Assert.Equal(new[] { "Queued while down" }, added.ToArray());
                Assert.Equal(new[] { "Queued while down", "Hub started" }, log.History.Select(r => r.Desc).ToArray());
                // Nothing is left queued after the replay.
                Assert.Equal(0, proxy.Buffer.Count);
            }
            finally
            {
                IXMETRA.Timer.Remove(System.Threading.Thread.CurrentThread);
                client.Close();
                if (server != null) server.Close();
            }
        }

        [Fact]
        public void EventsOfAKindTheMaskRefusesAreNotTakenFromTheHub()
        {
            int port = Loopback.FreePort();
            ServerSocketDevice server = new ServerSocketDevice(port);
            TelegramDevice hub = new TelegramDevice();
            hub.Device = server;
            CheckedClientSocketDevice client = new CheckedClientSocketDevice("127.0.0.1", port);
            TelegramDevice link = new TelegramDevice();
            link.Device = client;
            EventLoggerProxy proxy = new EventLoggerProxy(false);
            // Only errors are accepted from the hub.
            proxy.AcceptedTypes = EventLoggerProxy.AcceptedTypeMask.Errors;
            proxy.Device = link;
            List<string> taken = new List<string>();
            proxy.EventReceived += r => taken.Add(r.Desc);
            TelegramFilter filter = new TelegramFilter(EventLoggerProxy.Header1, EventLoggerProxy.Header2);
            Action cycle = () => { server.Cycle(); client.Cycle(); };
            try
            {
                Assert.True(Loopback.CycleUntil(() => proxy.IsConnected && server.NmrClient == 1, cycle), "no connection");
                // The warning is pushed before the error, so if the mask let it through it would
                // be first in the list.
                foreach (EventReport r in new[] { new EventReport("warn", EventType.Warning), new EventReport("fail", EventType.Error) })
                {
                    Telegram push = filter.Create((int)EventLoggerMessageType.NewEvent);
                    push.SetBody(r);
                    hub.SendTelegram(push);
                }
                Assert.True(Loopback.CycleUntil(() => taken.Count >= 1, cycle), "nothing taken");
                // Only the error arrived; the warning was dropped.
                Assert.Equal(new[] { "fail" }, taken.ToArray());
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }
    }

    public class AccessCodeTests
    {
        [Fact]
        public void CodesMapToServicesFromTheMappingFileAndAnUnknownCodeEnablesNothing()
        {
            string dir = Path.Combine(Path.GetTempPath(), "acm" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "AccessCodeMappings.xml");
            // Static path pointing into an empty directory, so no mappings file exists yet.
            AccessCodes.FilePath = path;

            Assert.Equal(new[] { PositionService.GPSOnly, PositionService.TerraStar }, AccessCodes.LookupServices("a").ToArray());
            // The lookup left a mappings file at the path.
            Assert.True(File.Exists(path));
            // An unknown code and an empty code both map to no services.
            Assert.Empty(AccessCodes.LookupServices("Z"));
            Assert.Empty(AccessCodes.LookupServices(""));
            // TerraPOS3 needs the Lorlerix.PPP file beside the mappings.
            Assert.Equal(new[] { PositionService.TerraPOS1, PositionService.TerraPOS2 }, AccessCodes.LookupServices('l').ToArray());
            Directory.Delete(dir, true);
        }
    }

    public class ServiceDirectoryTests
    {
        [Fact]
        public void ServicesAreDescribedAndFoundFromRtcmTypes()
        {
            // A description depends on both the service and the constellation; Apex with
            // GPSGlonass gives null below.
            IServiceDesc apex = ServiceDirectory.GetDesc(PositionService.Apex, PositionConstellation.GPSOnly);
            Assert.Equal("Apex", apex.Name);
            Assert.Equal("BALL_01", apex.ImageName);
            Assert.Equal("STD", ServiceDirectory.GetDesc(PositionService.Standard, PositionConstellation.GPSOnly).Name);
            Assert.Null(ServiceDirectory.GetDesc(PositionService.Apex, PositionConstellation.GPSGlonass));

            Assert.Equal("Ultra²", ServiceDirectory.GetDesc(PositionService.Ultra2, PositionConstellation.GPSGlonass).Name);

            // The list {1, 3, 31, 32, 44} yields these three services, while 31 and 32 alone yield
            // none.
            Assert.Equal(new[] { PositionService.Standard, PositionService.Glonass, PositionService.Ultra },
                ServiceDirectory.GetServiceList(new List<int> { 1, 3, 31, 32, 44 }).ToArray());
            Assert.Empty(ServiceDirectory.GetServiceList(new List<int> { 31, 32 }));
        }
    }

    public class WatchDogTests
    {
        [Fact]
        public void StubServedOnLoopbackIsMirroredByProxyAndMonitorTimesOutWhenUpdatesStop()
        {
            int port = Loopback.FreePort();
            ServerSocketDevice server = new ServerSocketDevice(port);
            TelegramDevice served = new TelegramDevice();
            served.Device = server;
            // The stub serves this watchdog over the server-side telegram device.
            WatchDogBase watchDog = new WatchDogBase(true);
            // SetStatus takes an index into these codes: 0 is "Running", 1 is "No signal".
            watchDog.SetStatusCodes(new[] { "Running", "No signal" });
            WatchDogStub stub = new WatchDogStub();
            stub.TelegramDevice = served;
            stub.WatchDog = watchDog;

            CheckedClientSocketDevice client = new CheckedClientSocketDevice("127.0.0.1", port);
            TelegramDevice link = new TelegramDevice();
            link.Device = client;
            // The proxy mirrors the served watchdog over the client link, and the monitor watches
            // the proxy.
            WatchDogProxy proxy = new WatchDogProxy();
            proxy.TelegramDevice = link;
            IXMETRA.Timer timer = new IXMETRA.Timer();
            WatchDogMonitor monitor = new WatchDogMonitor();
            // With no update for 400 ms, the monitor reports a timeout.
            monitor.TimeOut = TimeSpan.FromMilliseconds(400);
            monitor.WatchDog = proxy;
            monitor.Init(timer, 50);
            // proxy.Cycle is called as an event handler with a null sender; timer.Cycle drives the
            // monitor.
            Action cycle = () => { server.Cycle(); client.Cycle(); proxy.Cycle(null, EventArgs.Empty); timer.Cycle(); };
            try
            {
                // Before any status is set, the proxy is not connected and the monitor is not OK.
                Assert.Equal(WatchDogLink.NotConnected, proxy.Link);
                Assert.False(monitor.IsOK);
                watchDog.SetStatus(0);
                Assert.True(Loopback.CycleUntil(() => proxy.Link == WatchDogLink.Connected && monitor.IsOK, cycle), "proxy never connected");
                // The status code names are copied across the link.
                Assert.Equal(new[] { "Running", "No signal" }, proxy.StatusCodes);
                Assert.Equal("OK", monitor.Status);

                watchDog.SetStatus(1);
                Assert.True(Loopback.CycleUntil(() => proxy.Status == 1, cycle), "status not mirrored");
                // Status 1 is shown by its name from the code list.
                Assert.Equal("No signal", monitor.WatchStatus);

                // No further SetStatus calls, so the 400 ms limit runs out.
                Assert.True(Loopback.CycleUntil(() => !monitor.IsOK, cycle), "no timeout");
                Assert.StartsWith("No update", monitor.Status);

                watchDog.SetStatus(0);
                // One fresh update is enough to return to OK.
                Assert.True(Loopback.CycleUntil(() => monitor.IsOK, cycle), "not OK again after an update");

                // Removing the link's device cuts the connection, which the proxy reports as
                // LinkFailed.
                link.Device = null;
                Assert.True(Loopback.CycleUntil(() => proxy.Link == WatchDogLink.LinkFailed && !monitor.IsOK, cycle), "lost link not seen");
                Assert.Equal("Link failed", monitor.Status);
            }
            finally
            {
                monitor.Stop();
                client.Close();
                server.Close();
            }
        }
    }

    public class LoggerStubTests
    {
        [Fact]
        public void AStubWithNoLoggerYetAnswersNothingToADefinitionsRequest()
        {
            // No logger is assigned to the stub.
            FullLoggerStub stub = new FullLoggerStub(new IXMETRA.Timer());
            TelegramFilter filter = new TelegramFilter(FullLoggerStub.OneID, stub.Channel);

            // Record.Exception catches any throw, so a null result means the request was ignored
            // without error.
            Exception thrown = Record.Exception(() => stub.HandleTelegram(filter.Create((int)LoggerMessage.RequestDefinitions)));
            Assert.Null(thrown);
        }
    }

    public class AlertTests
    {
        [Fact]
        public void AlertManagerKeepsAcknowledgesAndClearsAlerts()
        {
            EventLogger log = new EventLogger();
            AlertManager manager = new AlertManager(log);
            List<AlertManager.Operation> ops = new List<AlertManager.Operation>();
            // Each change is recorded, so the operation order can be checked.
            manager.AlertsChanged += (m, op) => ops.Add(op);

            log.ReportEvent("GPS", "No position", "", EventType.Error);
            log.ReportEvent("GPS", "Started", "", EventType.Information);
            log.ReportEvent("GPS", "No position", "again", EventType.Error);
            // The Information report is not counted; the first GPS error gives New, the repeat
            // gives Added, and Demod gives New.
            log.ReportEvent("Demod", "No lock", "", EventType.Warning);

            Assert.Equal(2, manager.AlertSourceCount);
            Assert.Equal(3, manager.TotalAlertCount);
            Assert.Equal(3, manager.UnacknowledgedAlertCount);
            Assert.Equal(new[] { AlertManager.Operation.New, AlertManager.Operation.Added, AlertManager.Operation.New }, ops.ToArray());

            // Index 1 holds the GPS source, as the assertion on the next line confirms; Demod is
            // at index 0.
            AlertEventList gps = manager[1];
            Assert.Equal("GPS", gps[0].Source);
            // Acknowledges both GPS "No position" alerts, leaving only Demod's unacknowledged.
            gps.AcknowledgeDescriptionMatches("No position");
            Assert.Equal(1, manager.UnacknowledgedAlertCount);

            log.ReportEvent("GPS", "No position", "third", EventType.Error);
            // A repeat of an acknowledged alert counts as UpdatedAcknowledged and does not raise
            // the unacknowledged count.
            Assert.Equal(AlertManager.Operation.UpdatedAcknowledged, ops.Last());
            Assert.Equal(1, manager.UnacknowledgedAlertCount);

            // Clearing Demod's list removes that source, leaving only GPS.
            manager[0].ClearAll();
            Assert.Equal(1, manager.AlertSourceCount);
            Assert.Equal(AlertManager.Operation.Cleared, ops.Last());
        }
    }

    public class ScalerTests
    {
        [Fact]
        public void DisplayValueOfOneStillGivesAControlFontThatFollowsTheControlDistance()
        {
            Scaler scaler = new Scaler(1);
            Assert.NotNull(scaler.ControlFont);
            float size = scaler.ControlFont.Size;
            scaler.ControlDistance = 4.0;
            // A larger control distance gives a larger control font, even with display value 1.
            Assert.True(scaler.ControlFont.Size > size);
        }
    }
}
