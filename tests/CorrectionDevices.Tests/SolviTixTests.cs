/*
 * End-to-end tests of the SolviTix controller for an HF/MF box over loopback TCP. Box answers each
 * newline-ended line the controller sends with the first matching entry of a reply table from the
 * test data folder, and keeps every line it saw; a FakeDevice carries it. One test wires the
 * controller, a CorrectionDeviceStub and a telegram server on a service timer thread, and reads
 * the box's state through a RemoteHFMF proxy on a client thread. The other test cycles the
 * controller alone with a reduced station database. Both feed in a position and then look for the
 * retune sentences the box receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.Device.SolviTix;
using Xunit;

namespace CorrectionDevices.Tests
{
    public class SolviTixTests
    {
        /// <summary>
        /// The HF/MF box: answers each line from the reply table of the run (hfmf-replies.txt).
        /// </summary>
        sealed class Box
        {
            /// <summary>
            /// Key and reply pairs in file order; the first key found in a line decides the reply.
            /// </summary>
            readonly List<KeyValuePair<string, string>> table = new List<KeyValuePair<string, string>>();
            public readonly List<string> Lines = new List<string>();

            public Box()
            {
                foreach (string line in File.ReadAllLines(Loopback.Data("hfmf-replies.txt")))
                {
                    string[] parts = line.Split('\t');
                    // Only lines with exactly one tab are kept, and lines starting with # are
                    // skipped. The literal escapes \r and \n in a reply become real CR and LF.
                    if (parts.Length == 2 && !line.StartsWith("#"))
                        table.Add(new KeyValuePair<string, string>(parts[0], parts[1].Replace("\\r", "\r").Replace("\\n", "\n")));
                }
            }

            public List<byte[]> Respond(List<byte> pending)
            {
                List<byte[]> replies = new List<byte[]>();
                int end;
                // Each complete line up to LF is consumed; a partial line stays in pending for the
                // next read.
                while ((end = pending.IndexOf((byte)'\n')) >= 0)
                {
                    // Trim removes the CR before the LF, so recorded lines compare equal to
                    // sentences written without line endings.
                    string line = Encoding.ASCII.GetString(pending.Take(end).ToArray()).Trim();
                    pending.RemoveRange(0, end + 1);
                    lock (Lines) Lines.Add(line);
                    // A line that matches no key is still recorded but gets no reply.
                    foreach (KeyValuePair<string, string> rule in table)
                        if (line.Contains(rule.Key)) { replies.Add(Encoding.ASCII.GetBytes(rule.Value)); break; }
                }
                return replies;
            }

            /// <summary>
            /// Exact match against a whole trimmed line.
            /// </summary>
            public bool Got(string line) { lock (Lines) return Lines.Contains(line); }
        }

        [Fact]
        public void ServiceShowsTheBoxRetunesOnPositionInAutodistAndRelaysCorrections()
        {
            byte[] rtcm = File.ReadAllBytes(Loopback.Data("rtcm2.bin"));
            // Separate free ports for the box, the controller's data output and the stub's server.
            int boxPort = Loopback.FreePort(), dataPort = Loopback.FreePort(), remotePort = Loopback.FreePort();
            Box box = new Box();
            TimerThread service = Loopback.StartThread("HFMF service", 311);
            TimerThread client = Loopback.StartThread("HFMF client", 312);
            SolviTix hfmf = null;
            StandardDevice server = null;
            try
            {
                using (FakeDevice device = new FakeDevice(boxPort, box.Respond))
                using (DataReader reader = new DataReader(dataPort))
                {
                    // Wired as the service's driver does it: the controller, its stub on a telegram server.
                    Loopback.On(service, () =>
                    {
                        hfmf = new SolviTix(1000);
                        // The station database is read from the shared data file, and the retune
                        // checks depend on its entries.
                        hfmf.StationsDB = new StdStationDatabase(Loopback.Data("stations.csv"));
                        hfmf.StartController(new StdConnectivity("127.0.0.1", boxPort, dataPort, 0));
                        server = new StandardDevice();
                        server.SetServerSocket(remotePort);
                        TelegramDevice telegrams = new TelegramDevice();
                        telegrams.Device = server;
                        CorrectionDeviceStub stub = new CorrectionDeviceStub();
                        stub.TelegramDevice = telegrams;
                        stub.CorrectionDevice = hfmf;
                        // Each service tick runs the controller, then the stub, then the server.
                        service.TheTimer.AddCycle((s, e) => { hfmf.Cycle(); stub.Cycle(); server.Cycle(); });
                    });
                    RemoteHFMF proxy = null;
                    // Created on the client thread, so Timer.Current is that thread's timer.
                    Loopback.On(client, () => proxy = new RemoteHFMF(Timer.Current, "127.0.0.1", remotePort));

                    // Waits up to 20 s for the box's answers to reach the proxy through the stub;
                    // the expected values come from the reply table.
                    Assert.True(Loopback.Until(() => proxy.IsInitialised && proxy.FirmwareVersion == "FW3.41" && proxy.ChannelCount == 2
                        && proxy.GetChannel(0).SignalStrength == 45 && proxy.GetChannel(1).SignalStrength == 40, 20000),
                        "proxy saw firmware '" + proxy.FirmwareVersion + "'");
                    Assert.Equal("BL1.02", proxy.BootloaderVersion);
                    Assert.Equal("MF AUTODIST", proxy.OperatingMode);
                    Lorlerix.API.CorrectionDevice.IChannel one = proxy.GetChannel(0);
                    Assert.Equal(313.5, one.Frequency);
                    Assert.Equal(200, one.TransmissionRate);
                    Assert.Equal(18, one.SNRatio);
                    Assert.Equal(ChannelBandType.MF, one.Band);
                    Assert.Equal(298.5, proxy.GetChannel(1).Frequency);
                    // The controller must have sent this request, and the trimmed line must equal
                    // it exactly.
                    Assert.True(box.Got("$GPCRQ,MSS"));

                    // A position near Nordkapp Vest: channel 1 is retuned to it, channel 2 keeps the
                    // next nearest (Pointe Ouest), which it already has.
                    Loopback.On(service, () => hfmf.UpdatePosition(new Geog(new Latitude(58, 6.0, 'N'), new Longitude(5, 12.0, 'E'), 0.0)));
                    // The retune shows up as a GPMSK sentence for channel 1 arriving at the box.
                    Assert.True(Loopback.Until(() => box.Got("$GPMSK,287.5,M,100,M,,1"), 10000), "no retune; box got " + string.Join(" | ", box.Lines));
                    // Checked on a snapshot of the lines, because the device thread may still be
                    // adding to them.
                    Assert.DoesNotContain(box.Lines.ToList(), l => l.StartsWith("$GPMSK") && l.EndsWith(",,2"));

                    // The correction file is sent again on every poll until two copies' worth have
                    // reached the data port.
                    Assert.True(Loopback.Until(() => { device.Send(rtcm); return reader.Data.Length >= 2 * rtcm.Length; }, 10000), "no corrections on the data port");
                    // One copy must appear byte for byte, so the relay must not alter the data.
                    Assert.True(Loopback.IndexOf(reader.Data.ToList(), rtcm) >= 0, "corrections changed on the way");
                }
            }
            finally
            {
                // Both threads are stopped before the devices are closed, so that no cycle runs on
                // a closed device.
                Loopback.Stop(client);
                Loopback.Stop(service);
                if (hfmf != null) hfmf.IOComponent.Device.Close();
                if (server != null) server.Close();
            }
        }

        [Fact]
        public void PositionWithOneMFStationInTheDatabaseRetunesTheFirstChannel()
        {
            string stations = Path.Combine(Path.GetTempPath(), "stations-" + Guid.NewGuid().ToString("N") + ".csv");
            // A temporary station list without the lines starting with mf1 or mf2, deleted in
            // finally.
            File.WriteAllLines(stations, File.ReadAllLines(Loopback.Data("stations.csv")).Where(l => !l.StartsWith("mf1") && !l.StartsWith("mf2")));
            int boxPort = Loopback.FreePort(), dataPort = Loopback.FreePort();
            Box box = new Box();
            TimerThread service = Loopback.StartThread("HFMF service", 313);
            SolviTix hfmf = null;
            try
            {
                using (FakeDevice device = new FakeDevice(boxPort, box.Respond))
                {
                    Loopback.On(service, () =>
                    {
                        hfmf = new SolviTix(1000);
                        hfmf.StationsDB = new StdStationDatabase(stations);
                        hfmf.StartController(new StdConnectivity("127.0.0.1", boxPort, dataPort, 0));
                        // Only the controller is cycled here; there is no stub or remote client.
                        service.TheTimer.AddCycle((s, e) => hfmf.Cycle());
                    });
                    // Waits until the controller itself has read the mode and both channels from
                    // the box.
                    Assert.True(Loopback.Until(() => hfmf.OperatingMode == "MF AUTODIST" && hfmf.ChannelCount == 2
                        && hfmf.GetChannel(1).Frequency == 298.5, 20000), "channels not read; box got " + string.Join(" | ", box.Lines));

                    // Only Nordkapp Vest is listed: channel 1 is retuned to it, channel 2 is left as it is.
                    Loopback.On(service, () => hfmf.UpdatePosition(new Geog(new Latitude(58, 6.0, 'N'), new Longitude(5, 12.0, 'E'), 0.0)));
                    // The same sentence as in the first test is expected, now with the reduced
                    // database.
                    Assert.True(Loopback.Until(() => box.Got("$GPMSK,287.5,M,100,M,,1"), 10000), "no retune; box got " + string.Join(" | ", box.Lines));
                    Assert.DoesNotContain(box.Lines.ToList(), l => l.StartsWith("$GPMSK") && l.EndsWith(",,2"));
                }
            }
            finally
            {
                Loopback.Stop(service);
                if (hfmf != null) hfmf.IOComponent.Device.Close();
                File.Delete(stations);
            }
        }
    }
}
