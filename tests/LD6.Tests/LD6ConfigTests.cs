/*
 * Exercises the LD6 configuration code against files in a temporary folder: port mapping files
 * that override and merge with defaults, the configuration database and its snapshots, the
 * external applications list, the versions map, firmware version comparison and update runs,
 * template filling, manifest packaging and the algorithms ini fallback. LD6ConfigTests share one
 * ConfigFolder through an xUnit collection fixture, because LD6Paths.MMIConfigPath and the
 * FirmwareMgr file paths are static. Tests that point these elsewhere put them back in finally,
 * and several call FactoryReset or Refresh afterwards so the next test starts from defaults.
 * LD6FileTests make their own folders for each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.LD6.Infrastructure.Firmware;
using Lorlerix.Utils;
using Xunit;

namespace LD6.Tests
{
    /// <summary>
    /// Points the LD6 configuration folder at a folder of the run, once for all tests that use it.
    /// </summary>
    public sealed class ConfigFolder : IDisposable
    {
        /// <summary>
        /// A new GUID per run keeps folders of separate runs apart; setting MMIConfigPath here is
        /// global, so every class using this fixture reads and writes under this mmi folder.
        /// </summary>
        public ConfigFolder()
        {
            Root = Path.Combine(Path.GetTempPath(), "ld6tests-" + Guid.NewGuid().ToString("N"));
            MMI = Path.Combine(Root, "mmi");
            Directory.CreateDirectory(MMI);
            LD6Paths.MMIConfigPath = MMI;
        }

        public string Root { get; private set; }
        public string MMI { get; private set; }

        public void Dispose()
        {
            // Only IOException is swallowed, so a folder still in use stays behind, while other
            // failures such as access errors propagate.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// xUnit creates one ConfigFolder for all classes in this collection and disposes it after the
    /// last of them, and runs the collection's tests one at a time, which the shared static paths
    /// need.
    /// </summary>
    [CollectionDefinition("LD6 config folder")]
    public class ConfigFolderCollection : ICollectionFixture<ConfigFolder> { }

    [Collection("LD6 config folder")]
    public class LD6ConfigTests
    {
        private readonly ConfigFolder folder;

        public LD6ConfigTests(ConfigFolder folder)
        {
            this.folder = folder;
        }

        [Fact]
        public void DevicePortMappingFileOverridesDefaultsAndResetRestoresThem()
        {
            // The mapping file is written after the reset, so the override is seen only because
            // PortMappings reads the file on the next access.
            DevicePortMapping.FactoryReset();
            string file = Path.Combine(folder.MMI, "LD6DeviceMappings.XML");
            File.WriteAllText(file,
                "<?xml version=\"1.0\"?><ArrayOfDevicePortMapping>" +
                "<DevicePortMapping><DeviceType>LBAND</DeviceType><DevicePort>DATA1</DevicePort><ServiceName /><TcpPort>19001</TcpPort></DevicePortMapping>" +
                "</ArrayOfDevicePortMapping>");

            // DATA1 comes from the file while CONFIG keeps its default, showing the file is merged
            // entry by entry rather than replacing the whole table.
            var lband = DevicePortMapping.PortMappings[DeviceType.LBAND].ToList();
            Assert.Equal(19001, lband.Single(m => m.DevicePort == DevicePort.DATA1).TcpPort);
            Assert.Equal(9003, lband.Single(m => m.DevicePort == DevicePort.CONFIG).TcpPort);
            // GetPortMapping looks a mapping up by its TCP port, across all device types.
            Assert.Equal(DeviceType.GNSS1, DevicePortMapping.GetPortMapping(19016).DeviceType);
            Assert.Equal("LD6 Routing Service", DevicePortMapping.PortMappings[DeviceType.LD6].Single().ServiceName);
            // The defaults that were missing are written back beside the changed port.
            string saved = File.ReadAllText(file);
            Assert.Contains("<TcpPort>19001</TcpPort>", saved);
            Assert.Contains("<TcpPort>9101</TcpPort>", saved);

            // After the reset DATA1 is back to its default 9001, not the 19001 written to the
            // file.
            DevicePortMapping.FactoryReset();
            Assert.Equal(9001, DevicePortMapping.PortMappings[DeviceType.LBAND].Single(m => m.DevicePort == DevicePort.DATA1).TcpPort);
        }

        [Fact]
        public void DataPortMappingFileOverridesDefaults()
        {
            // Resets first so mappings left over from another test do not mix with this file.
            DataPortMapping.FactoryReset();
            File.WriteAllText(Path.Combine(folder.MMI, "LD6DataMappings.XML"),
                "<?xml version=\"1.0\"?><ArrayOfDataPortMapping>" +
                "<DataPortMapping><Data>head.</Data><TcpPort>7062</TcpPort><TcpPort2>7061</TcpPort2></DataPortMapping>" +
                "</ArrayOfDataPortMapping>");

            DataPortMapping head = DataPortMapping.PortMappings["head."].Single();
            Assert.Equal(7062, head.TcpPort);
            Assert.Equal(7061, head.TcpPort2);
            // The key is matched case-sensitively, and an unknown key gives an empty sequence
            // rather than an exception.
            Assert.Empty(DataPortMapping.PortMappings["Head."]);
            Assert.Equal("VerifyQC3", DataPortMapping.GetPortMapping(11011).Data);
            Assert.Equal(19013, DataPortMapping.PortMappings["XRtcm1"].Single().TcpPort2);
            // Resets again so later tests see the default data mappings.
            DataPortMapping.FactoryReset();
        }

        [Fact]
        public void ConfigurationDBSavesEachTableAndSnapshotReloadsThem()
        {
            // TheConfigurationDB is shared; each setter below saves at once, which is why the
            // config file exists right after them without an explicit save.
            IConfigurationDB db = ConfigurationDB.TheConfigurationDB;
            db.setSerialLine(COMPorts.COM3, COMPortState.RS422);
            db.setSerialExt(COMPorts.COM3, BaudRate.BAUD19200, DataBits.SevenDataBits, StopBits.TwoStopBits, Parity.Even);
            db.setSerialInt(DeviceType.GNSS1, DevicePort.DATA2, BaudRate.BAUD115200, DataBits.EightDataBits, StopBits.OneStopBits, Parity.NoParity);
            db.setSerialMapping(COMPorts.COM3, 9012);
            db.setTCPBridge(9061, 9062);
            db.setAntennaBias(DeviceType.GNSS1, true);
            db.setConfigAccess(DeviceType.GNSS1, false);
            db.setThermalControl(2, 45);
            db.setModuleControl(3, DeviceType.LBAND, DeviceModel.R100);
            Assert.True(File.Exists(Path.Combine(folder.MMI, "LD6Config.XML")));

            // The snapshot returns stored enum values as strings, such as "RS422" or "BAUD19200",
            // so the asserts compare names rather than enum values.
            ConfigurationDB snapshot = ConfigurationDB.CurrentSnapshot;
            Assert.Equal("RS422", snapshot.getSerialLine().FindByPortNum("COM3").State);
            var ext = snapshot.getSerialExt().FindByPortNum("COM3");
            Assert.Equal(new[] { "BAUD19200", "SevenDataBits", "TwoStopBits", "Even" }, new[] { ext.Rate, ext.DataBits, ext.StopBits, ext.Parity });
            Assert.Equal("BAUD115200", snapshot.getSerialInt().FindByPortModule((int)DevicePort.DATA2, (int)DeviceType.GNSS1).Rate);
            Assert.Equal(9012, snapshot.getSerialMapping().FindByPortNum("COM3").TCPPort);
            Assert.NotNull(snapshot.getTCPBridge().FindByPortAPortB(9061, 9062));
            var state = snapshot.getModuleState().FindByModule((int)DeviceType.GNSS1);
            Assert.True(state.AntennaBias);
            Assert.False(state.ConfigAccess);
            // The test never sets a reset value for GNSS1, so that column stays null while
            // AntennaBias and ConfigAccess hold what was set.
            Assert.True(state.IsResetNull());
            Assert.Equal(45, snapshot.getThermalControl().FindBySetPoint(2).Value);
            var module = snapshot.getModuleControl().FindBySlot(3);
            Assert.Equal("LBAND", module.Module);
            Assert.Equal("R100", module.Model);
        }

        [Fact]
        public void ConfigurationSnapshotDoesNotWriteTheFile()
        {
            ConfigurationDB.TheConfigurationDB.setThermalControl(5, 30);
            IConfigurationDB snapshot = ConfigurationDB.CurrentSnapshot;
            // Writing into a snapshot changes only that copy: a fresh CurrentSnapshot still gives
            // 30 for set point 5.
            snapshot.setThermalControl(5, 31);

            Assert.Equal(30, ConfigurationDB.CurrentSnapshot.getThermalControl().FindBySetPoint(5).Value);
        }

        [Fact]
        public void ConfigurationDBSavesAgainAfterASaveFails()
        {
            string later = Path.Combine(folder.Root, "later");
            // Points saving at a folder that does not exist yet; the finally block restores the
            // fixture path because other tests rely on it.
            LD6Paths.MMIConfigPath = later;
            try
            {
                // The folder does not exist yet, so the first save fails; the next one writes both changes.
                ConfigurationDB.TheConfigurationDB.setThermalControl(6, 17);
                Directory.CreateDirectory(later);
                ConfigurationDB.TheConfigurationDB.setThermalControl(4, 18);

                var saved = ConfigurationDB.CurrentSnapshot.getThermalControl();
                Assert.Equal(17, saved.FindBySetPoint(6).Value);
                Assert.Equal(18, saved.FindBySetPoint(4).Value);
            }
            finally
            {
                LD6Paths.MMIConfigPath = folder.MMI;
            }
        }

        [Fact]
        public void ExternalAppsFileReplacesBuiltInList()
        {
            string file = Path.Combine(folder.MMI, "ExternalApps.xml");
            // With no file, Refresh falls back to the built-in list of three apps.
            File.Delete(file);
            ExternalApps.Refresh();
            Assert.Equal(new[] { "Dravonix", "Screen1Config", "Screen2Config" }, ExternalApps.Apps.Select(a => a.AppID));
            Assert.Equal(2, ExternalApps.App("Screen2Config").ExecutablePaths.Length);

            var list = new List<ExternalApp> {
                new ExternalApp("VerifyQC", new[] { "VerifyQC.exe" }, false, true, false, true, false, true, new[] { "-qc" }) };
            using (var stream = File.Create(file))
            {
                // XmlSerializer writes the same List<ExternalApp> shape that Refresh reads back.
                new XmlSerializer(typeof(List<ExternalApp>)).Serialize(stream, list);
            }
            ExternalApps.Refresh();
            ExternalApp qc = ExternalApps.App("VerifyQC");
            Assert.Equal("-qc", qc.CommandLines[0]);
            Assert.True(qc.DontReposition);
            // Once a file exists, its list replaces the built-in one entirely, and App throws for
            // any id it does not hold.
            Assert.Throws<ArgumentOutOfRangeException>(() => ExternalApps.App("Dravonix"));
            // Deleting the file and refreshing returns the list to the built-in three for later
            // tests.
            File.Delete(file);
            ExternalApps.Refresh();
        }

        [Fact]
        public void ExternalAppsFileHeldOpenByAWriterIsStillRead()
        {
            string file = Path.Combine(folder.MMI, "ExternalApps.xml");
            var list = new List<ExternalApp> {
                new ExternalApp("VerifyQC", new[] { "VerifyQC.exe" }, false, false, false, false, true, false, new[] { "" }) };
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(List<ExternalApp>)).Serialize(stream, list);
            }
            try
            {
                // This handle holds write access and shares only reading, so Refresh succeeds only
                // if it opens the file for reading while allowing the other handle's write access.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                {
                    ExternalApps.Refresh();
                }
                Assert.Equal(new[] { "VerifyQC" }, ExternalApps.Apps.Select(a => a.AppID));
            }
            finally
            {
                File.Delete(file);
                ExternalApps.Refresh();
            }
        }

        [Fact]
        public void ShippedExternalAppsFileListsFileManagerAndVerifyQC()
        {
            // Reads the ExternalApps file shipped in the LD6 folder of the test output; the
            // expected order puts the three built-in ids first.
            LD6Paths.MMIConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LD6");
            try
            {
                ExternalApps.Refresh();
                Assert.Equal(new[] { "Dravonix", "Screen1Config", "Screen2Config", "FileManager", "VerifyQC" }, ExternalApps.Apps.Select(a => a.AppID));
                foreach (var app in new[] { ExternalApps.App("FileManager"), ExternalApps.App("VerifyQC") })
                {
                    Assert.Equal(new[] { false, false, false, false, true, false },
                        new[] { app.AdminLoginRequired, app.AutoRestart, app.WaitForExit, app.ManagedApp, app.FullScreen, app.DontReposition });
                    Assert.Equal(new[] { "" }, app.CommandLines);
                }
                Assert.Equal(new[] { @"c:\Program Files\Lorlerix\FileManager\Lorlerix.FileManager.exe" }, ExternalApps.App("FileManager").ExecutablePaths);
                Assert.Equal(new[] { @"c:\Program Files\Lorlerix\VerifyQC\VerifyQC.exe" }, ExternalApps.App("VerifyQC").ExecutablePaths);
            }
            finally
            {
                // Restores the fixture path and refreshes so no later test sees the shipped list.
                LD6Paths.MMIConfigPath = folder.MMI;
                ExternalApps.Refresh();
            }
        }

        [Fact]
        public void VersionMappingManagerReadsVersionsMap()
        {
            File.WriteAllText(Path.Combine(folder.MMI, "VersionsMap.xml"),
                "<?xml version=\"1.0\"?><VersionMappingManager><Version>3</Version><VersionMaps>" +
                "<VersionMapping><DeviceType>GNSS1</DeviceType><HardwareVersion>OEM615-2</HardwareVersion>" +
                "<SoftwareVersions><string>6.2.0.0</string><string>6.4.1.0</string></SoftwareVersions></VersionMapping>" +
                "</VersionMaps></VersionMappingManager>");

            // Instance is read after the file is written, so the map comes from this file's
            // Version and single VersionMapping.
            VersionMappingManager manager = VersionMappingManager.Instance;
            Assert.Equal("3", manager.Version);
            VersionMapping map = manager.VersionMaps.Single();
            Assert.Equal(DeviceType.GNSS1, map.DeviceType);
            Assert.Equal("OEM615-2", map.HardwareVersion);
            Assert.Equal(new[] { "6.2.0.0", "6.4.1.0" }, map.SoftwareVersions);
        }

        [Fact]
        public void FirmwareManagerComparesCardVersionsWithTheUpdateManifest()
        {
            string expected = WriteCurrentCards();

            // The cards file says LBAND 2.1, so a manifest also asking for 2.1 needs no upgrade,
            // while 2.2 does; GNSS1 stays at 6.2.0 in both.
            WriteUpdates(expected, "6.2.0", "2.1");
            Assert.False(FirmwareMgr.Instance.UpgradeRequired);

            // The manifest file is rewritten between the two checks, so UpgradeRequired is judged
            // on the files as they stand when it is read.
            WriteUpdates(expected, "6.2.0", "2.2");
            Assert.True(FirmwareMgr.Instance.UpgradeRequired);
        }

        [Fact]
        public void FirmwareUpdateFinishesWhenNoCardCanBeSent()
        {
            string expected = WriteCurrentCards();
            // The GNSS card's port is not a number; the LBAND card's image is not in the firmware folder.
            File.WriteAllText(expected,
                "<OEM-CARDS>" +
                "<OEM-CARD CardType=\"GNSS1\" CardName=\"OEM615-2 rev B\" FirmwareVersion=\"6.3.0\" PortNumber=\"COM1\"><SourceFile>oem.hex</SourceFile></OEM-CARD>" +
                "<OEM-CARD CardType=\"LBAND\" CardName=\"LBR1\" FirmwareVersion=\"2.2\" PortNumber=\"9003\"><SourceFile>lbr.srec</SourceFile></OEM-CARD>" +
                "</OEM-CARDS>");
            // Both cards are behind the manifest (6.2.0 vs 6.3.0, 2.1 vs 2.2), so an update is due
            // even though neither card can be sent.
            Assert.True(FirmwareMgr.Instance.UpgradeRequired);

            var finished = new System.Threading.ManualResetEvent(false);
            FirmwareMgr.FinishUpdate onFinished = () => finished.Set();
            // FirmwareMgr.Instance is shared, so the handler is removed in finally; otherwise a
            // later update would still set this event.
            FirmwareMgr.Instance.Finished += onFinished;
            try
            {
                FirmwareMgr.Instance.PerformUpdate();
                // Waits at most 10 s for Finished; a run that stops without raising it fails here
                // instead of hanging.
                Assert.True(finished.WaitOne(10000));
            }
            finally
            {
                FirmwareMgr.Instance.Finished -= onFinished;
            }
        }

        [Fact]
        public void FailedLbandUpgradeStopsConnectingToTheCard()
        {
            // Binding to port 0 lets the system pick a free port, which is released at once so
            // nothing listens on it during the transmit.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // An empty temporary file serves as the image; only its folder and name go to
            // TransmitFile.
            string image = Path.GetTempFileName();
            var completed = new ManualResetEvent(false);
            var transmitter = new UpgradeFileTransmitter("LBAND", "");
            transmitter.UpgradeCompleted += (sender, e) => completed.Set();
            var card = new TcpListener(IPAddress.Loopback, port);
            try
            {
                // Nothing listens on the port, so the reboot is never sent and the upgrade ends as failed.
                bool started = transmitter.TransmitFile("LBAND", port, Path.GetDirectoryName(image), Path.GetFileName(image), null);
                bool finished = completed.WaitOne(10000);
                // After the upgrade has finished, a listener is opened on the card's port; if the
                // transmitter were still connecting, Pending would report a waiting connection
                // within the 500 ms.
                Thread.Sleep(200);
                card.Start();
                Thread.Sleep(500);

                Assert.True(started);
                Assert.True(finished);
                Assert.False(card.Pending());
            }
            finally
            {
                card.Stop();
                File.Delete(image);
            }
        }

        // The card list: GNSS1 at 6.2.0 and LBAND at 2.1. Returns the path the update manifest goes to.
        private string WriteCurrentCards()
        {
            // Both files sit in the run's root folder, not in mmi, and the static FirmwareMgr
            // paths are pointed at them before anything reads them.
            string current = Path.Combine(folder.Root, "FirmwareDetails.XML");
            string expected = Path.Combine(folder.Root, "Manifest.XML");
            FirmwareMgr.CurrentFirmwareVersionsFile = current;
            FirmwareMgr.ExpectedFirmwareVersionsFile = expected;
            var cards = new VersionInfoList();
            cards.Add(new VersionInfo { cardType = "GNSS1", cardName = "OEM615-2", currentFirmwareVersion = "6.2.0", currentDecoderVersion = "1" });
            cards.Add(new VersionInfo { cardType = "LBAND", cardName = "LBR1", currentFirmwareVersion = "2.1", currentDecoderVersion = "" });
            Assert.True(cards.WriteToXmlFile(current));
            return expected;
        }

        /// <summary>
        /// Builds a manifest with GNSS1 on port 9013 and LBAND on port 9003; the versions are
        /// placed into the attributes as given, without escaping.
        /// </summary>
        private static void WriteUpdates(string path, string gnssVersion, string lbandVersion)
        {
            File.WriteAllText(path,
                "<OEM-CARDS>" +
                "<OEM-CARD CardType=\"GNSS1\" CardName=\"OEM615-2 rev B\" FirmwareVersion=\"" + gnssVersion + "\" PortNumber=\"9013\"><SourceFile>oem.hex</SourceFile></OEM-CARD>" +
                "<OEM-CARD CardType=\"LBAND\" CardName=\"LBR1\" FirmwareVersion=\"" + lbandVersion + "\" PortNumber=\"9003\"><SourceFile>lbr.srec</SourceFile></OEM-CARD>" +
                "</OEM-CARDS>");
        }
    }

    /// <summary>
    /// Not in the LD6 config collection; each test here makes and deletes its own folder or works
    /// in memory.
    /// </summary>
    public class LD6FileTests
    {
        [Fact]
        public void TextFileMakerFillsTemplateKeys()
        {
            // Every {{key}} is replaced, msg twice here. The result "$JASC,GPGGA,1*\r\nGPGGA done"
            // has 26 characters, and the returned count must equal that length.
            var maker = new TextFileMaker(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("$JASC,{{msg}},{{rate}}*\r\n{{msg}} done"))));
            var output = new MemoryStream();

            int count = maker.GenerateFile(new Dictionary<string, string> { { "msg", "GPGGA" }, { "rate", "1" } }, output);

            string text = Encoding.UTF8.GetString(output.ToArray());
            Assert.Equal("$JASC,GPGGA,1*\r\nGPGGA done", text);
            Assert.Equal(text.Length, count);
        }

        [Fact]
        public void ManifestRoundTripsPlainAndEncryptedEntries()
        {
            string root = Path.Combine(Path.GetTempPath(), "ld6manifest-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(source);
            try
            {
                string plain = Path.Combine(source, "stations.dat");
                string secret = Path.Combine(source, "routing.cfg");
                File.WriteAllText(plain, "station list");
                File.WriteAllText(secret, "port 9403 on 127.0.0.1");
                // Aes.Create makes a random key and IV, so each run encrypts with different
                // values.
                using (var aes = System.Security.Cryptography.Aes.Create())
                {
                    RijndaelSimple.Key = aes.Key;
                    RijndaelSimple.IV = aes.IV;
                }
                var manifest = new Manifest { Description = "Configuration export", Version = "1.2" };
                manifest.Entries.Add(new ManifestEntry("Stations", plain, ManifestEntry.EntryType.Configuration, false));
                manifest.Entries.Add(new ManifestEntry("Routing", secret, ManifestEntry.EntryType.Configuration, true));

                string package = Path.Combine(root, "package");
                Manifest.CreateManifest(manifest, package);
                // The encrypted entry keeps its file name in the package, but its content differs
                // from the plain text.
                Assert.NotEqual("port 9403 on 127.0.0.1", File.ReadAllText(Path.Combine(package, "routing.cfg")));

                Manifest read = Manifest.ReadManifest(package);
                Assert.Equal("Configuration export", read.Description);
                // ReadManifest records the package folder it read from as SourcePath, which
                // ExtractFromManifest then copies from.
                Assert.Equal(package, read.SourcePath);
                string output = Path.Combine(root, "restored");
                Manifest.ExtractFromManifest(read, output);
                Assert.Equal("station list", File.ReadAllText(Path.Combine(output, "stations.dat")));
                Assert.Equal("port 9403 on 127.0.0.1", File.ReadAllText(Path.Combine(output, "routing.cfg")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AlgorithmsLiveConfigurationIsMadeFromTheFallback()
        {
            string root = Path.Combine(Path.GetTempPath(), "ld6algo-" + Guid.NewGuid().ToString("N"));
            string fallback = Path.Combine(root, "c", "RTMFVC", "rtmfvc.ini");
            string live = Path.Combine(root, "d", "RTMFVC", "rtmfvc.ini");
            // The fallback tree lives under c and the live tree under d; the live ini is missing
            // while one CalcFiles file already exists there.
            Directory.CreateDirectory(Path.Combine(root, "c", "RTMFVC", "CalcFiles"));
            Directory.CreateDirectory(Path.Combine(root, "d", "RTMFVC", "CalcFiles"));
            try
            {
                File.WriteAllText(fallback, "[INPUT_7]\r\nenabled=1\r\n");
                File.WriteAllText(Path.Combine(root, "c", "RTMFVC", "CalcFiles", "geoid.dat"), "fallback geoid");
                File.WriteAllText(Path.Combine(root, "c", "RTMFVC", "CalcFiles", "beams.dat"), "fallback beams");
                File.WriteAllText(Path.Combine(root, "d", "RTMFVC", "CalcFiles", "beams.dat"), "edited beams");
                AlgorithmsINI.FallbackLocation = fallback;
                AlgorithmsINI.INILocation = live;
                var errors = new List<string>();

                // The missing ini and geoid.dat are copied from the fallback, but beams.dat,
                // already present, keeps its edited content.
                Assert.True(AlgorithmsINI.EnsureLiveConfiguration(errors));

                Assert.Empty(errors);
                Assert.Equal("[INPUT_7]\r\nenabled=1\r\n", File.ReadAllText(live));
                Assert.Equal("fallback geoid", File.ReadAllText(Path.Combine(root, "d", "RTMFVC", "CalcFiles", "geoid.dat")));
                Assert.Equal("edited beams", File.ReadAllText(Path.Combine(root, "d", "RTMFVC", "CalcFiles", "beams.dat")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ManifestExtractsAnAddInFolderIntoTheOutputFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "ld6manifest-" + Guid.NewGuid().ToString("N"));
            string package = Path.Combine(root, "package");
            Directory.CreateDirectory(Path.Combine(package, "SBX4"));
            try
            {
                File.WriteAllText(Path.Combine(package, "SBX4", "AddIn.dll"), "add-in");
                var manifest = new Manifest { SourcePath = package };
                // The entry's own path does not exist; extraction takes the folder named SBX4 from
                // the package's SourcePath and writes it under the output folder.
                manifest.Entries.Add(new ManifestEntry("SBX4", Path.Combine(root, "AddIns", "SBX4"), ManifestEntry.EntryType.AddIn, false));

                string output = Path.Combine(root, "restored");
                Manifest.ExtractFromManifest(manifest, output);
                Assert.Equal("add-in", File.ReadAllText(Path.Combine(output, "SBX4", "AddIn.dll")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void MissingManifestReadsAsNull()
        {
            // A folder that does not exist gives null rather than an exception.
            Assert.Null(Manifest.ReadManifest(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));
        }
    }
}
