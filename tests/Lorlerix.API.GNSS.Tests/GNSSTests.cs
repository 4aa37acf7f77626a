/*
 * Covers the GNSS API classes over loopback TCP and in memory. A GNSSDeviceStub serving a
 * ReceiverDevice and a GNSSDeviceProxy are joined through socket devices that the test cycles by
 * hand on one thread, checking that module data, settings, positions and measurements reach the
 * proxy and that settings travel back. Other tests round-trip port switches through Encode and
 * Decode, map GGA quality values to position modes, and encode, decode, truncate and rank
 * PositionSet telegrams. Loopback supplies a free port and the polling loop the mirror test uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API.GNSSDevice;
using RTCMMerge.Tests;
using Xunit;

namespace Lorlerix.API.GNSS.Tests
{
    static class Loopback
    {
        /// <summary>
        /// The port is released again before returning; the caller binds it again itself.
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
        /// Runs the step until done or 8 s pass.
        /// </summary>
        public static bool CycleUntil(Func<bool> done, System.Action step)
        {
            // The step runs before each check, so done is first tested after one step; between
            // rounds the loop sleeps 10 ms, and false is returned once 8000 ms have passed.
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 8000)
            {
                step();
                if (done()) return true;
                Thread.Sleep(10);
            }
            return false;
        }
    }

    public class GNSSDeviceMirrorTests
    {
        [Fact]
        public void StubServedOnLoopbackIsMirroredByProxy()
        {
            ReceiverDevice receiver = new ReceiverDevice();
            receiver.ModuleInfo.DisplayName = "OEM628";
            receiver.ModuleInfo.SerialNumber = "BFN12345";
            receiver.ModuleInfo.Model = "D2LR0RCCR";
            receiver.ModuleInfo.ValidModels = new List<string> { "D2LR0RCCR", "D2SR0RCCR" };

            int port = Loopback.FreePort();
            ServerSocketDevice server = new ServerSocketDevice(port);
            TelegramDevice served = new TelegramDevice();
            served.Device = server;
            GNSSDeviceStub stub = new GNSSDeviceStub();
            stub.TelegramDevice = served;
            stub.GNSS = receiver;

            CheckedClientSocketDevice client = new CheckedClientSocketDevice("127.0.0.1", port);
            TelegramDevice link = new TelegramDevice();
            link.Device = client;
            GNSSDeviceProxy proxy = new GNSSDeviceProxy();
            proxy.TelegramDevice = link;
            int initialised = 0;
            proxy.Initialised += (s, e) => initialised++;
            List<IPosition> received = new List<IPosition>();
            proxy.Observation.PositionReceived += p => received.Add(p);

            // Nothing runs in the background: each round moves data through the server socket,
            // then the client socket, then lets the stub and the proxy handle what arrived, in
            // that order.
            System.Action cycle = () =>
            {
                server.Cycle();
                client.Cycle();
                stub.Cycle(null, EventArgs.Empty);
                proxy.Cycle(null, EventArgs.Empty);
            };
            try
            {
                // The module info set on the receiver before the start is what the proxy must
                // show; the other fields are checked once DisplayName has arrived.
                Assert.True(Loopback.CycleUntil(() => proxy.Module.DisplayName == "OEM628", cycle), "module never mirrored");
                Assert.Equal("BFN12345", proxy.Module.SerialNumber);
                Assert.Equal("D2LR0RCCR", proxy.Module.Model);
                Assert.Equal(new[] { "D2LR0RCCR", "D2SR0RCCR" }, proxy.Module.ValidModels);
                // SNR mask 30 and elevation mask 10 are not set by the test, so they come from the
                // receiver's own settings.
                Assert.True(Loopback.CycleUntil(() => proxy.Control.SNRMask.Value == 30, cycle), "settings never mirrored");
                Assert.Equal(10.0, proxy.Control.PvtElevMask.Value.Value, 6);
                Assert.True(Loopback.CycleUntil(() => proxy.IsInitialised, cycle), "proxy never initialised");
                // Initialised fires exactly once, even though the proxy has been cycled many
                // times.
                Assert.Equal(1, initialised);

                // A position observed by the receiver reaches the proxy with its features.
                Position position = new Position();
                position.AddFeature(new DOPFeature());
                position.Geog = new Geog(new Latitude(Angle.FromDegrees(57.15)), new Longitude(Angle.FromDegrees(-2.1)), 45.5);
                FixInfo fix = new FixInfo();
                fix.NmrSV = 9;
                fix.IsCurrent = true;
                position.FixInfo = fix;
                position.Find<DOPFeature>(DOPFeature.DOP_ID).DOP.Set(2.0, 1.8, 1.2, 1.4, 0.9);
                // Clearing first means the wait below sees only positions that arrived after this
                // update.
                received.Clear();
                receiver.Obs.UpdatePosition(position);
                Assert.True(Loopback.CycleUntil(() => received.Count > 0 && received[received.Count - 1].FixInfo.NmrSV == 9, cycle), "position never mirrored");
                IPosition mirrored = proxy.Position;
                Assert.Equal(57.15, mirrored.Geog.Phi.AsDegree.Value, 6);
                Assert.Equal(45.5, mirrored.Geog.Height, 6);
                Assert.True(mirrored.FixInfo.IsCurrent);
                DOPFeature dop = Position.Find<DOPFeature>(DOPFeature.DOP_ID, mirrored);
                Assert.NotNull(dop);
                // HDOP is the third value passed to DOP.Set, so 1.2 shows the DOP feature came
                // through intact.
                Assert.Equal(1.2, dop.DOP.HDOP, 6);

                // A measurement epoch of the receiver reaches the proxy and is announced there.
                List<IGNSSMeasSet> measReceived = new List<IGNSSMeasSet>();
                proxy.Observation.MeasChanged += m => measReceived.Add(m);
                GPSMeasSet gps = new GPSMeasSet();
                gps.SetTime(new GPSTime(2100, 345600.5));
                gps.AddSV(new PRN(5), SAngle.FromDegrees(30), SAngle.FromDegrees(120));
                GPSMeas ca = gps.AddMeas(new PRN(5), GPSFreqy.CA);
                ca.SetRange(new QValue(21456789.25, 0.5));
                ca.SetSNR(45.5);
                ca.SetCycleSlip(CycleSlip.PossibleSlip);
                gps.AddMeas(new PRN(5), GPSFreqy.L2).SetPhase(-1234567.75);
                GlonassMeasSet glonass = new GlonassMeasSet();
                GlonassMeas l1 = glonass.AddFreq(new Slot(3), GlonassFrequency.L1, -2);
                l1.SetDoppler(-850.25);
                glonass.AddMeas(l1);
                receiver.Obs.UpdateMeas(gps, glonass);
                // The GPS set holds one satellite, PRN 5, so the wait ends when a set with one GPS
                // SV arrives.
                Assert.True(Loopback.CycleUntil(() => measReceived.Exists(m => m.GPS.SV.NmrSV == 1), cycle), "measurements never mirrored");
                IGNSSMeasSet meas = proxy.Observation.Meas;
                Assert.Equal(345600.5, meas.Time.Seconds, 6);
                IGPSMeasSV sv = meas.GPS.SV.GetSV(0);
                Assert.Equal(5, sv.PRN.Value);
                Assert.Equal(30.0, sv.Elev.AsDegree.Value, 6);
                Assert.Equal(21456789.25, sv.CA.Range.Value, 6);
                Assert.Equal(45.5, sv.SNR, 6);
                Assert.Same(CycleSlip.PossibleSlip, sv.CA.CycleSlip);
                // Only C/A and L2 were added, so the satellite has no L1 measurement, and L2
                // carries a phase but no range.
                Assert.False(sv.HasL1);
                Assert.Equal(-1234567.75, sv.L2.Phase.Value, 6);
                Assert.False(sv.L2.HasRange);
                IGlonassMeasSV glonassSV = meas.Glonass.SV.GetSV(0);
                // The GLONASS measurement keeps the channel -2 and Doppler -850.25 it was built
                // with.
                Assert.Equal(-2, glonassSV.L1.Channel);
                Assert.Equal(-850.25, glonassSV.L1.Doppler.Value, 6);

                // A setting set through the proxy is set on the receiver as from outside, and
                // the receiver's value comes back to the proxy.
                proxy.Control.PvtElevMask.Value = new Degree(15);
                Assert.True(Loopback.CycleUntil(() => receiver.Settings.pvtElevMask.Value.Value == 15.0, cycle), "setting never reached the receiver");
                Assert.Equal(new[] { "PvtElevMask" }, receiver.Settings.SetFromOutside);

                // A value the receiver reports itself is mirrored, without being sent back.
                receiver.Settings.snrMask.InternalSetValue(35);
                Assert.True(Loopback.CycleUntil(() => proxy.Control.SNRMask.Value == 35, cycle), "receiver change never mirrored");
                Assert.Equal(new[] { "PvtElevMask" }, receiver.Settings.SetFromOutside);
            }
            finally
            {
                client.Close();
                server.Close();
            }
        }
    }

    public class PortsTests
    {
        [Fact]
        public void PortsDecodedFromTheirBytesTakeTheStoredMessageSwitches()
        {
            // Decode fills an existing StdPorts, so the restored set is built with the same single
            // COM1 port before decoding.
            StdPorts saved = new StdPorts(1), restored = new StdPorts(1);
            saved.SetPort(0, new StdPort("COM1"));
            restored.SetPort(0, new StdPort("COM1"));
            saved[0].RMC.IsEnabled = true;
            Assert.True(restored.Decode(saved.Encode()));
            Assert.True(restored[0].RMC.IsEnabled);
            // GGA was never enabled on the saved port, so it must stay off after decoding.
            Assert.False(restored[0].GGA.IsEnabled);
        }
    }

    public class NMEAPositionTests
    {
        [Fact]
        public void GgaQualityGivesFixedAndFloatRtkAndNoRtkForEstimatedManualOrSimulatedFixes()
        {
            // A Timer is registered for this thread around the test and removed in finally, so the
            // thread carries none afterwards.
            IXMETRA.Timer.Register(Thread.CurrentThread, new IXMETRA.Timer());
            try
            {
                // One NMEAPosition is reused, so each GGA message must overwrite the mode set by
                // the one before.
                NMEAPosition nmea = new NMEAPosition();
                foreach (var q in new[] { Tuple.Create(4, PositionMode.RTK), Tuple.Create(5, PositionMode.Float),
                    Tuple.Create(6, PositionMode.Unknown), Tuple.Create(7, PositionMode.Unknown), Tuple.Create(8, PositionMode.Unknown) })
                {
                    IXMETRA.IO.NMEA.GGAMessage gga = new IXMETRA.IO.NMEA.GGAMessage();
                    gga.Quality = q.Item1;
                    nmea.OnNMEAMessage(gga);
                    Assert.Equal(q.Item2, nmea.Position.FixInfo.Mode);
                }
            }
            finally
            {
                IXMETRA.Timer.Remove(Thread.CurrentThread);
            }
        }
    }

    public class PositionSetTests
    {
        /// <summary>
        /// Derives values from ident so positions can be told apart: for ident 1, latitude 51,
        /// height 10, GPS latency 3 s, station ident 101 and X 3800001; for ident 2, latitude 52,
        /// height 20, latency 4 s, station 102 and X 3800002.
        /// </summary>
        static Position MakePosition(int ident, PositionService service, int nmrSV, double hdop)
        {
            Position position = new Position();
            position.AddFeature(new DOPFeature());
            position.AddFeature(new HeadingInfoFeature());
            position.Ident = ident;
            position.Geog = new Geog(new Latitude(Angle.FromDegrees(50.0 + ident)), new Longitude(Angle.FromDegrees(1.5)), 10.0 * ident);
            FixInfo fix = new FixInfo();
            fix.Service = service;
            fix.NmrSV = nmrSV;
            fix.SetDOP(hdop, hdop + 0.5);
            position.FixInfo = fix;
            position.Velocity = new Velocity(4.5, new Heading(90.0));
            position.Constellation.AddSV(new PRN(12), SAngle.FromRadians(0.5), SAngle.FromRadians(1.0), 42.0, SVInfoFlags.UsedInPositionFix);
            position.Find<DOPFeature>(DOPFeature.DOP_ID).DOP.Set(hdop, true);
            HeadingInfo heading = new HeadingInfo();
            heading.SetHeading(new Heading(270.0));
            position.UpdateFeature(new HeadingInfoFeature(heading));
            DiffInfo diffInfo = new DiffInfo();
            diffInfo.GPSLatency = TimeSpan.FromSeconds(ident + 2);
            diffInfo.NmrUsed = 1;
            DiffInfo.Station station = new DiffInfo.Station();
            station.Ident = 100 + ident;
            station.IsValid = true;
            diffInfo.Stations.Add(station);
            position.AddFeature(new DiffInfoFeature(diffInfo));
            CartesianPosition cartesian = new CartesianPosition();
            cartesian.X = 3800000.0 + ident;
            cartesian.Y = -120000.0;
            cartesian.Z = 5000000.0;
            position.AddFeature(new CartesianPositionFeature(cartesian));
            return position;
        }

        [Fact]
        public void PositionSetWithTwoPositionsRoundTripsThroughATelegram()
        {
            PositionSet set = new PositionSet();
            set.AddPosition(MakePosition(1, PositionService.Standard, 8, 1.1));
            set.AddPosition(MakePosition(2, PositionService.Ultra, 11, 0.7));

            Telegram telegram = new Telegram(4, 4, 1);
            // The writer is sized by BytesRequired and closed before the body is decoded.
            OrderedBinaryWriter writer = (OrderedBinaryWriter)telegram.GetWriter(set.BytesRequired);
            set.WriteTo(writer);
            writer.Close();

            PositionSet decoded = new PositionSet();
            Assert.True(decoded.Decode(telegram.Body));
            Assert.Equal(2, decoded.NmrPosition);
            for (int i = 0; i < 2; i++)
            {
                IPosition original = set[i], copy = decoded[i];
                Assert.Equal(original.Ident, copy.Ident);
                Assert.Equal(original.Geog.Phi.AsDegree.Value, copy.Geog.Phi.AsDegree.Value, 9);
                Assert.Equal(original.Geog.Height, copy.Geog.Height, 9);
                Assert.Equal(original.FixInfo.Service, copy.FixInfo.Service);
                Assert.Equal(original.FixInfo.NmrSV, copy.FixInfo.NmrSV);
                Assert.Equal(original.FixInfo.HDOP, copy.FixInfo.HDOP, 9);
                Assert.Equal(4.5, copy.Velocity.SpeedOverGround, 9);
                Assert.Equal(1, copy.Constellation.GPS.NmrSV);
                Assert.Equal(12, copy.Constellation.GPS.GetSV(0).PRN.Value);
                Assert.True(copy.Constellation.GPS.GetSV(0).IsUsed);
                Assert.Equal(42.0, copy.Constellation.GPS.GetSV(0).SNR, 9);
                Assert.Equal(original.FixInfo.HDOP, Position.FindValue<DOPFeature, DOP>(DOPFeature.DOP_ID, copy).HDOP, 9);
                Assert.Equal(270.0, Position.FindValue<HeadingInfoFeature, HeadingInfo>(HeadingInfoFeature.HEADINGINFO_ID, copy).Value.Value, 9);
                DiffInfo diffInfo = Position.FindValue<DiffInfoFeature, DiffInfo>(DiffInfoFeature.DIFFINFO_ID, copy);
                // Position i was made with ident i + 1, so latency is ident + 2 = i + 3 seconds
                // and the station is 101 + i.
                Assert.Equal(TimeSpan.FromSeconds(i + 3), diffInfo.GPSLatency);
                Assert.Equal(101 + i, diffInfo.Stations[0].Ident);
                Assert.Equal(3800001.0 + i, Position.FindValue<CartesianPositionFeature, CartesianPosition>(CartesianPositionFeature.CARTESIANPOSITION_ID, copy).X, 6);
            }
        }

        [Fact]
        public void CorruptTelegramBodyIsRejected()
        {
            PositionSet set = new PositionSet();
            set.AddPosition(MakePosition(1, PositionService.Standard, 8, 1.1));
            Bytes truncated = set.Encode();
            // Cutting 5 bytes off the end makes Decode return false rather than a partial set.
            truncated.Length = truncated.Length - 5;
            Assert.False(new PositionSet().Decode(truncated));
        }

        [Fact]
        public void RankSortPutsTheBestServiceFirstAndKeepsFeatures()
        {
            PositionSet incoming = new PositionSet();
            incoming.AddPosition(MakePosition(1, PositionService.Standard, 8, 1.1));
            incoming.AddPosition(MakePosition(2, PositionService.Ultra, 11, 0.7));

            PositionSet ranked = new PositionSet();
            // Only the DOP feature is added to the ranked set, but the heading feature of the
            // incoming positions still comes through.
            ranked.AddFeature(new DOPFeature());
            ranked.RankSort(incoming);

            Assert.Equal(2, ranked.NmrPosition);
            // Ultra ranks ahead of Standard even though it was added second, and its HDOP of 0.7
            // comes along with it.
            Assert.Equal(PositionService.Ultra, ranked[0].FixInfo.Service);
            Assert.Equal(PositionService.Standard, ranked[1].FixInfo.Service);
            Assert.Equal(0.7, Position.FindValue<DOPFeature, DOP>(DOPFeature.DOP_ID, ranked[0]).HDOP, 9);
            Assert.NotNull(Position.Find<HeadingInfoFeature>(HeadingInfoFeature.HEADINGINFO_ID, ranked[1]));
        }
    }
}
