using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXMETRA;
using Lorlerix.API.Logging;
using Lorlerix.Device.TTP;
using Lorlerix.Device.TTP.Code;
using Lorlerix.LD6.Infrastructure;
using Xunit;
using TTPBoard = Lorlerix.Device.TTP.TTP;
using Timer = IXMETRA.Timer;

namespace TTP.Tests
{
    /// <summary>
    /// The router board played by stubs/devices DeviceStandIn on a free loopback port, with the
    /// replies of router.replies and a "TTP>" prompt on connect; the driver is opened once.
    /// </summary>
    public class RouterFixture : IDisposable
    {
        public readonly Process StandIn;
        public readonly string StandInLog;
        public readonly string ConfigFolder;
        public readonly EventLogger Events = new EventLogger();

        public RouterFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            ConfigFolder = Path.Combine(Path.GetTempPath(), "ttp-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigFolder);
            StandInLog = Path.Combine(ConfigFolder, "router.log");

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            StandIn = Process.Start(new ProcessStartInfo("mono",
                string.Format("\"{0}\" --listen {1} --replies \"{2}\" --play \"{3}\" --log \"{4}\"",
                    Path.Combine(dir, "DeviceStandIn.exe"), port, Path.Combine(dir, "router.replies"),
                    Path.Combine(dir, "prompt.txt"), StandInLog))
            { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.True(WaitForLog("listening", 10000), "stand-in did not start");

            // The configuration database writes LD6Config.XML under this path, which the first
            // test checks in the temporary folder.
            LD6Paths.MMIConfigPath = ConfigFolder;
            // The UI timer is static and is set up at most once per process, so a second fixture
            // reuses it.
            if (!Timer.HasUI)
            {
                Timer.InitUITimer(50);
            }
            TTPBoard.Logger = Events;
            // The router's prompt on connect is what the LD6 start-up waits for (PrepareRouterState).
            Prompt connectPrompt = null;
            // Keeps only the first Prompt; later info and info that is not a Prompt leave it
            // unchanged.
            TTPBoard.InfoArrivedHandler onInfo = info => connectPrompt = connectPrompt ?? info as Prompt;
            TTPBoard.Instance.InfoArrived += onInfo;
            TTPBoard.Instance.InitDriver("127.0.0.1", port, ConfigurationDB.TheConfigurationDB);
            // Asked before the link is up: the first send is lost, and the prompt on connect has
            // to bring it out again.
            TTPBoard.Instance.GetModules();
            bool answered = Pump(() => connectPrompt != null && TTPBoard.TheModules.Count == 3);
            // Unsubscribed right away, so later tests collect their own prompts.
            TTPBoard.Instance.InfoArrived -= onInfo;
            Assert.True(answered, "no prompt on connect or no module list:\n" + ReadLog());
            // The prompt on connect answers no request, so it carries no original type.
            Assert.Null(connectPrompt.OriginalType);
        }

        /// <summary>
        /// Cycles the UI timer (which cycles the router link) until the condition holds.
        /// </summary>
        public static bool Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Gives up after 10 s; each pass cycles once, checks, then sleeps 10 ms.
            while (watch.ElapsedMilliseconds < 10000)
            {
                Timer.UI.Cycle();
                if (done())
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        public bool WaitForLog(string text, int ms)
        {
            var watch = Stopwatch.StartNew();
            // A do-while, so the log is checked at least once even when ms is zero.
            do
            {
                if (File.Exists(StandInLog) && ReadLog().Contains(text))
                {
                    return true;
                }
                Thread.Sleep(20);
            } while (watch.ElapsedMilliseconds < ms);
            return false;
        }

        public string ReadLog()
        {
            using (var s = new FileStream(StandInLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var r = new StreamReader(s))
            {
                return r.ReadToEnd();
            }
        }

        public void Dispose()
        {
            if (!StandIn.HasExited)
            {
                StandIn.Kill();
            }
            StandIn.Dispose();
            Directory.Delete(ConfigFolder, true);
        }
    }

    public class RouterTests : IClassFixture<RouterFixture>
    {
        private readonly RouterFixture router;

        public RouterTests(RouterFixture router)
        {
            this.router = router;
        }

        [Fact]
        public void QueriesAndSetFillCollectionsAndConfiguration()
        {
            var prompts = new System.Collections.Generic.List<Prompt>();
            TTPBoard.InfoArrivedHandler onInfo = info => { if (info is Prompt p) prompts.Add(p); };
            TTPBoard.Instance.InfoArrived += onInfo;
            try
            {
                // Four queries go out back to back; Pump waits only for the backlight and three
                // thermal entries.
                TTPBoard.Instance.GetModules();
                TTPBoard.Instance.GetSerialLine(COMPorts.COM3);
                TTPBoard.Instance.GetThermal();
                TTPBoard.Instance.GetBacklightBoost();
                Assert.True(RouterFixture.Pump(() => TTPBoard.TheBackLight.IsInitialised && TTPBoard.TheThermalInfo.Count == 3),
                    "replies not decoded:\n" + router.ReadLog());

                Assert.Equal(new[] { "Slot1", "Slot2", "Slot3" }, TTPBoard.TheModules.Select(m => m.Slot));
                Assert.Equal(DeviceModel.OEM6, TTPBoard.TheModules[TTPBoard.TheModules.GetIndex(DeviceType.GNSS1)].DeviceModel);
                Assert.Equal(DeviceType.None, TTPBoard.TheModules[2].DeviceType);
                Assert.Equal(COMPortState.RS232, TTPBoard.TheComPorts[TTPBoard.TheComPorts.GetIndex(COMPorts.COM3)].ComPortState);
                Assert.Equal(35, TTPBoard.TheThermalInfo.FromSetpointNumber(3).Value);
                Assert.Equal(41, TTPBoard.TheSensorInfo.Single().Value);
                Assert.Equal("on", TTPBoard.TheFanInfo.Single().Value);
                Assert.True(TTPBoard.TheBackLight.LightState);

                // The Prompt for the module reply holds the three Modules items decoded before it
                // in LastInfo.
                Prompt modules = prompts.First(p => p.OriginalType == Modules.Type);
                Assert.Equal(3, modules.LastInfo.OfType<Modules>().Count());

                ConfigurationDB db = ConfigurationDB.TheConfigurationDB;
                Assert.Equal(3, db.getModuleControl().Rows.Count);
                Assert.Equal(3, db.getThermalControl().Rows.Count);
                Assert.True(File.Exists(Path.Combine(router.ConfigFolder, "LD6Config.XML")));

                TTPBoard.Instance.SetSerialLine(COMPorts.COM3, COMPortState.RS422);
                Assert.True(RouterFixture.Pump(() => TTPBoard.TheComPorts[TTPBoard.TheComPorts.GetIndex(COMPorts.COM3)].ComPortState == COMPortState.RS422));
                Assert.Contains("received setSerialLine,COM3,RS422", router.ReadLog());
            }
            finally
            {
                TTPBoard.Instance.InfoArrived -= onInfo;
            }
        }

        [Fact]
        public void ErrorHeaderIsReportedNotStored()
        {
            // Counting from here ignores reports left on the shared logger by earlier tests.
            int before = router.Events.Count;
            Prompt prompt = null;
            TTPBoard.InfoArrivedHandler onInfo = info => { if (info is Prompt p && p.OriginalType == SerialLine.Type) prompt = p; };
            TTPBoard.Instance.InfoArrived += onInfo;
            try
            {
                TTPBoard.Instance.GetSerialLine(COMPorts.COM15);
                Assert.True(RouterFixture.Pump(() => prompt != null), "no prompt after the error:\n" + router.ReadLog());
            }
            finally
            {
                TTPBoard.Instance.InfoArrived -= onInfo;
            }

            Assert.Empty(prompt.LastInfo);
            Assert.Equal(-1, TTPBoard.TheComPorts.GetIndex(COMPorts.COM15));
            // Single requires exactly one InvalidParameter report since the count taken above.
            IEventReport report = Enumerable.Range(before, router.Events.Count - before).Select(i => router.Events[i])
                .Single(r => r.Desc.Contains(ErrorCode.InvalidParameter.ToString()));
            Assert.Equal(EventType.Error, report.Type);
            Assert.Equal("getSerialLine,COM15", report.Param);
        }
    }

    public class DecoderTests
    {
        [Fact]
        public void ThermalErrorHeaderNamesEachStoppedFan()
        {
            var decoder = new Decoder();
            Decoder.Status status = Decoder.Status.Searching;
            // Fed one byte at a time; only the status returned after the final carriage return is
            // kept.
            foreach (byte b in System.Text.Encoding.ASCII.GetBytes("$TTP-RC200: getThermalStatus [thermal error - a]\r"))
            {
                status = decoder.AddChar(b);
            }

            Assert.Equal(Decoder.Status.ErrorEvent, status);
            // The one error header yields one report per stopped fan, each with the thermal error
            // code.
            Assert.Equal(new[] { "Fan 2 stopped", "Fan 4 stopped" }, decoder.ReportedErrors.Select(e => e.Detail));
            Assert.All(decoder.ReportedErrors, e => Assert.Equal(ErrorCode.ThermalError, e.Code));
        }
    }
}
