/*
 * Tests the station database read from a comma-separated text file, and a remote link in which a
 * CorrectionDeviceStub serves a local controller while a CorrectionDeviceProxy on a client socket
 * mirrors it. TwoChannelReceiver is a small controller that applies mode and channel edits at once
 * and raises their events without preparing device commands, so the only traffic is between stub
 * and proxy. The remote test drives both sockets, the stub and the proxy from the test thread
 * through Loopback.CycleUntil. It checks that the receiver's state reaches the proxy and that
 * requests made on the proxy reach the receiver.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Tools.Commands;
using Xunit;
using IChannel = Lorlerix.API.CorrectionDevice.IChannel;
using Action = System.Action;

namespace Lorlerix.API.Commands.Tests
{
    public class StationDatabaseTests
    {
        /// <summary>
        /// Columns follow the header line; the last row has only two fields and appears in none of
        /// the lists the test checks.
        /// </summary>
        const string Stations =
            "# uid,type,name,id,f1,f2,bitrate,lat,lon,encrypted\n" +
            "MF1,mf,Lerwick,601,298.5,0,100,60.15,-1.15,n\n" +
            "MF2,mf,Aberdeen,602,305.0,0,200,57.15,-2.10,n\n" +
            "MF3,mf,Oslo,603,301.5,0,100,59.91,10.75,y\n" +
            "HF1,hf,North Sea HF,701,1805.0,2104.0,50,58.0,2.0,n\n" +
            "RT1,rtcm,Base 1,101,0,0,0,0,0,n\n" +
            "bad,row\n";

        /// <summary>
        /// Wraps plain degree values in the Degree, Angle, Latitude and Longitude types that Geog
        /// takes, with 0.0 as its third value.
        /// </summary>
        static Geog At(double lat, double lon)
        {
            return new Geog(new Latitude(new Angle(new Degree(lat))), new Longitude(new Angle(new Degree(lon))), 0.0);
        }

        [Fact]
        public void LoadsAStationsFileAndFindsStationsByIdFrequencyAndNearestPosition()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, Stations);
                StdStationDatabase db = new StdStationDatabase(path);
                // UHF is listed even though the file has no UHF row, and the types come back in
                // alphabetical order.
                Assert.Equal(new[] { "HF", "MF", "RTCM", "UHF" }, db.StationTypes);

                StdStationInfo mf = db.GetCollection("MF");
                Assert.Equal(new[] { "MF1", "MF2", "MF3" }, mf.AllStationIDs);
                StdStation oslo = mf.GetStationData("MF3");
                Assert.Equal("Oslo", oslo.Name);
                Assert.Equal(603, oslo.StationID);
                Assert.True(oslo.Encrypted);
                // An unknown UID gives the collection's Unknown station instead of null.
                Assert.Same(mf.Unknown, mf.GetStationData("nope"));
                Assert.Equal("Base 1", db.RTCMCollection.Find(101).Single().Name);
                // The collection is found by the lower-case name "hf" as well, so the lookup is
                // expected to ignore case.
                Assert.Equal(2104.0, db.GetCollection("hf").GetStationData("HF1").Frequency2);

                // Frequencies match within tolerance, and the rate must be equal.
                Assert.Equal(new[] { "MF1" }, mf.Find(298.52, 100).Select(s => s.UID));
                // The frequency matches MF1 exactly, but the rate of 200 differs, so nothing is
                // found.
                Assert.Empty(mf.Find(298.5, 200));

                // The nearby list stays empty until a position has been given.
                Assert.Empty(mf.NearbyStationIDs);
                int changes = 0;
                mf.NearbyStationIDsChanged += () => changes++;
                // From 57.5,-2.0 the nearest station is MF2 at 57.15,-2.10, then MF1 at
                // 60.15,-1.15, then MF3 at 59.91,10.75.
                mf.UpdatePosition(At(57.5, -2.0));
                Assert.Equal(new[] { "MF2", "MF1", "MF3" }, mf.NearbyStationIDs);
                mf.UpdatePosition(At(59.8, 10.0));
                Assert.Equal("MF3", mf.NearbyStationIDs.First());
                // Each of the two updates changed the order, so the event fired twice.
                Assert.Equal(2, changes);
                // Measured from the last position, 59.8,10.0, MF1 is about 0.35 degrees of
                // latitude away against 2.65 for MF2, so MF1 is the nearest of the two.
                Assert.Equal("MF1", mf.FindNearest(new List<StdStation> { mf.GetStationData("MF2"), mf.GetStationData("MF1") }).UID);

                // Keeping a station's ID makes no second one; a new ID is added.
                db.UHFCollection.EnsureStation(120);
                // A second EnsureStation with the same ID must not add a duplicate.
                db.UHFCollection.EnsureStation(120);
                Assert.Single(db.UHFCollection.Find(120));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    /// <summary>
    /// A two-channel receiver whose selections and edits apply locally, so the test can watch
    /// the stub and proxy carry them.
    /// </summary>
    class TwoChannelReceiver : StdCorrectionDeviceController
    {
        public TwoChannelReceiver() : base(0x6A01)
        {
            moduleInfo.DisplayName = "Two channel receiver";
            moduleInfo.FirmwareVersion = "1.2";
        }

        /// <summary>
        /// Two MF channels; channel 01, with reference station 601, is the active one, and the
        /// proxy test checks for these values.
        /// </summary>
        protected override void SetupChannelStorage()
        {
            StdChannel one = new StdChannel("01");
            one.Band = ChannelBandType.MF;
            one.Frequency = 298.5;
            one.TransmissionRate = 100;
            one.ReferenceStation = new StdStation(601, true);
            StdChannel two = new StdChannel("02");
            two.Band = ChannelBandType.MF;
            two.Frequency = 305.0;
            two.TransmissionRate = 200;
            channels.Add(one);
            channels.Add(two);
            activeChannel = one;
        }

        protected override IMessageParser CreateParser() { return new StdStreamParser(); }
        /// <summary>
        /// These return nothing, so the receiver prepares no device commands for module info,
        /// channel requests or monitoring.
        /// </summary>
        protected override IDeviceCommand PrepareModuleInfoCommand() { return null; }
        protected override IDeviceCommand PrepareChannelRequestCommand() { return null; }
        protected override void PrepareChannelMonitor(int channelIndex, CommandQueue queue) { }
        protected override void DecodeMessage(IMessage message, IDeviceCommand completedCommand) { }

        /// <summary>
        /// The mode takes effect at once and raises its event; no command is returned for a device.
        /// </summary>
        protected override IDeviceCommand PrepareOperatingModeUpdate(string newMode)
        {
            operatingMode = newMode;
            FireOperatingMode();
            return null;
        }

        /// <summary>
        /// Only frequency and rate are copied onto the stored channel, and then the change event is
        /// raised with that channel's index.
        /// </summary>
        protected override IDeviceCommand PrepareChannelPropertyUpdate(StdChannel original, IChannel newSettings)
        {
            original.Frequency = newSettings.Frequency;
            original.TransmissionRate = newSettings.TransmissionRate;
            FireChannel(channels.IndexOf(original));
            return null;
        }
    }

    public class CorrectionDeviceRemoteTests
    {
        [Fact]
        public void StubServedOnLoopbackIsMirroredByProxyAndProxyRequestsReachTheDevice()
        {
            int port = Loopback.FreePort();
            // Server side: the receiver is served through a TelegramDevice on a server socket.
            ServerSocketDevice server = new ServerSocketDevice(port);
            TelegramDevice served = new TelegramDevice();
            served.Device = server;
            TwoChannelReceiver receiver = new TwoChannelReceiver();
            CorrectionDeviceStub stub = new CorrectionDeviceStub();
            stub.TelegramDevice = served;
            stub.CorrectionDevice = receiver;

            // Client side: the proxy reads and writes through a TelegramDevice on a client socket
            // to the same port.
            CheckedClientSocketDevice client = new CheckedClientSocketDevice("127.0.0.1", port);
            TelegramDevice link = new TelegramDevice();
            link.Device = client;
            CorrectionDeviceProxy proxy = new CorrectionDeviceProxy();
            proxy.TelegramDevice = link;
            int activeChanges = 0;
            List<int> channelChanges = new List<int>();
            proxy.ActiveChannelChanged += () => activeChanges++;
            proxy.ChannelChanged += i => channelChanges.Add(i);
            // Each pass services both sockets, then the stub, then the proxy; proxy.Cycle has the
            // signature of an event handler, so it is called with null and EventArgs.Empty.
            Action cycle = () => { server.Cycle(); client.Cycle(); stub.Cycle(); proxy.Cycle(null, EventArgs.Empty); };
            try
            {
                // Waiting for the firmware version as well as IsInitialised makes sure the module
                // info has arrived before the channel checks run.
                Assert.True(Loopback.CycleUntil(() => proxy.IsInitialised && proxy.FirmwareVersion == "1.2", 8000, cycle), "proxy never initialised");
                Assert.Equal(2, proxy.ChannelCount);
                Assert.Equal(new[] { "01", "02" }, proxy.StreamIDs);
                Assert.Equal(0, proxy.ActiveChannelIndex);
                Assert.Equal(305.0, proxy.GetChannel(1).Frequency);
                Assert.Equal(601, proxy.ActiveChannel.ReferenceStation.StationID);
                Assert.Equal("Two channel receiver", proxy.DisplayName);

                int before = activeChanges;
                // The test waits until the proxy reads 1, then checks that the receiver itself
                // moved to channel 1.
                proxy.ActiveChannelIndex = 1;
                Assert.True(Loopback.CycleUntil(() => proxy.ActiveChannelIndex == 1, 8000, cycle), "channel change not mirrored");
                Assert.Equal(1, receiver.ActiveChannelIndex);
                Assert.True(activeChanges > before);

                // The edit is a copy of the proxy's channel 0 with only its frequency changed.
                StdChannel edit = new StdChannel(proxy.GetChannel(0));
                edit.Frequency = 301.5;
                channelChanges.Clear();
                proxy.UpdateChannel(edit);
                Assert.True(Loopback.CycleUntil(() => proxy.GetChannel(0).Frequency == 301.5, 8000, cycle), "channel edit not mirrored");
                Assert.Equal(301.5, receiver.GetChannel(0).Frequency);
                Assert.Contains(0, channelChanges);

                // The mode request goes out from the proxy; the receiver applies it, and the proxy
                // is expected to read it back.
                proxy.OperatingMode = "MANUAL";
                Assert.True(Loopback.CycleUntil(() => proxy.OperatingMode == "MANUAL", 8000, cycle), "mode not mirrored");
                Assert.Equal("MANUAL", receiver.OperatingMode);
            }
            finally
            {
                // Both sockets are closed even when an assertion fails, so the port is released.
                client.Close();
                server.Close();
            }
        }
    }
}
