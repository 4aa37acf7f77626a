using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dravonix.LBandDecoder;
using Dravonix.Model;
using Dravonix.Work;
using IXMETRA;
using IXMETRA.IO.NMEA;
using Xunit;

namespace Dravonix.Tests
{
    /// <summary>
    /// A receiver and its L-band demodulator as stand-ins on loopback, the user config pointed at
    /// them, and the program's Worker over its standard I/O system.
    /// </summary>
    public class Rig : IDisposable
    {
        /// <summary>
        /// The batch builders read these fields each time they build a batch, so a change made by a
        /// test applies from the next batch on; volatile so the writes are seen without a lock.
        /// </summary>
        public volatile bool SendGST = true;
        /// <summary>
        /// The default subscription includes T59, so Type59 becomes OK in a default rig. The
        /// subscription test replaces it with a T5-only line to stop type 59.
        /// </summary>
        public volatile string Subscription = "LorlerixSubscription,E,T59";
        /// <summary>
        /// The default is a one-sentence set with four GPS satellites, which the receiver test
        /// expects as a GPS count of 4.
        /// </summary>
        public volatile string GSV = Wire.Nmea("GPGSV,1,1,04,04,45,120,40,05,30,200,38,09,60,300,42,12,10,045,35");
        public readonly TempFileSystem Fs = new TempFileSystem();
        public readonly StandIn Nmea;
        public readonly StandIn LBand;
        public readonly StandardIOSystem Io = new StandardIOSystem();
        public Worker Worker;
        /// <summary>
        /// Counts NMEA batches so that consecutive batches alternate between the two course values.
        /// </summary>
        int batch;

        public Rig()
        {
            Nmea = new StandIn(NmeaBatch, 100);
            LBand = new StandIn(LBandBatch, 200);
            Fs.WriteUserConfig(Nmea.Port, LBand.Port);
        }

        /// <summary>
        /// Building the Worker is what loads the configs from Fs. Call it after any pre-start edits
        /// and before RunUntil, which needs Worker.
        /// </summary>
        public Worker Start()
        {
            Worker = new Worker(Io, Fs);
            return Worker;
        }

        byte[] NmeaBatch()
        {
            // Courses either side of north, so their mean must come out near 0, not 180.
            string cog = (batch++ % 2 == 0) ? "350.0" : "010.0";
            // From this GGA the tests expect the following: 4807.0380 N is 48 + 7.038/60 = 48.1173
            // degrees; 01131.0000 E is 11 + 31/60 = 11.5166667; age 5.0 gives Latency 5.0; HDOP
            // 1.3; quality 2 with station 0081 gives Apex and Precise.
            string s = Wire.Nmea("GPGGA,123519.00,4807.0380,N,01131.0000,E,2,08,1.3,545.4,M,46.9,M,5.0,0081")
                + Wire.Nmea("GPZDA,123519.00,13,12,2026,00,00")
                + Wire.Nmea("GPGSA,A,3,04,05,09,12,,,,,,,,,2.5,1.3,2.1")
                + GSV
                + Wire.Nmea("GPVTG," + cog + ",T,,M,5.0,N,9.3,K,A")
                + Wire.Nmea("GPHDT,123.4,T");
            // The timeout test clears SendGST, so later batches carry no GST while the other
            // sentences keep coming.
            if (SendGST)
                s += Wire.Nmea("GPGST,123519.00,0.5,0.4,0.2,45.0,0.25,0.20,0.40");
            return Wire.Ascii(s);
        }

        byte[] LBandBatch()
        {
            // BitConverter writes in the machine's byte order. The receiver test expects these
            // blocks to give a Locked tracker and a signal strength of 45.12.
            byte[] receiver = Wire.Sbf(4200, new byte[14]);
            byte[] tracker = Wire.Sbf(4201, Wire.Concat(new byte[] { 1, 20 },
                BitConverter.GetBytes(1545000000u), BitConverter.GetBytes((ushort)2400), BitConverter.GetBytes((ushort)7),
                BitConverter.GetBytes(12.0f), BitConverter.GetBytes((ushort)4512), BitConverter.GetBytes((short)-300),
                new byte[] { 40, 1, 3, 0 }));
            byte[] decoder = Wire.Sbf(4202, new byte[] { 0, 0, 2, 1, 2, 0x21, 0, 0, 0, 0 });
            // The subscription line follows the binary blocks, ends in CR LF, and is read from
            // Subscription on every call.
            return Wire.Concat(receiver, tracker, decoder, Wire.Ascii(Subscription + "\r\n"));
        }

        /// <summary>
        /// Returns whether done became true within timeoutMS. Some tests pass () =&gt; false to use
        /// it as a fixed pause.
        /// </summary>
        public bool RunUntil(Func<bool> done, int timeoutMS = 10000)
        {
            return Cycler.RunUntil(Io, Worker, done, timeoutMS);
        }

        public void Dispose()
        {
            if (Worker != null) Worker.ShutDown();
            Io.Shutdown();
            Nmea.Dispose();
            LBand.Dispose();
            Fs.Dispose();
        }
    }

    public class DravonixTests
    {
        /// <summary>
        /// Returns the smallest gap between two headings, from 0 to 180 degrees. For example, a =
        /// 350 and b = 10 give 340, which is over 180, so the result is 20.
        /// </summary>
        static double AngleOff(double a, double b)
        {
            double d = Math.Abs(a - b) % 360;
            return d > 180 ? 360 - d : d;
        }

        [Fact]
        public void Configs_AreLoadedDefaultedAndSaved()
        {
            using (var rig = new Rig())
            {
                // Only TargetsConfig is corrupted here. The Lorlerix and Beams files do not exist
                // yet, so this covers both the corrupt case and the missing case.
                File.WriteAllText(rig.Fs.PathOf("TargetsConfig.cfg"), "<TargetsConfig><broken");
                Worker worker = rig.Start();

                // The user config on disk is used; the three missing or corrupt files get defaults.
                Assert.Equal("127.0.0.1", worker.UserConfig.IOParam.SocketHost);
                Assert.Equal(rig.Nmea.Port, worker.UserConfig.IOParam.SocketPort);
                foreach (string name in new[] { "LorlerixConfig.cfg", "BeamsConfig.cfg", "TargetsConfig.cfg" })
                    Assert.NotNull(XDocument.Load(rig.Fs.PathOf(name)).Root);
                Assert.Equal(7, worker.BeamsConfig.Beams.Count);

                // An edited user config is applied (L-band input included) and saved.
                var edited = new UserConfig(worker.UserConfig);
                edited.BubbleTrailLength = 7;
                edited.IOParamLBand = IOSystemParam.CreateClientSocket("127.0.0.1", rig.LBand.Port + 1);
                worker.UpdateConfig(edited);
                worker.SaveUserConfig();
                Assert.Equal(rig.LBand.Port + 1, worker.UserConfig.IOParamLBand.SocketPort);

                var reread = new UserConfig(rig.Fs.PathOf("UserConfig.cfg"), rig.Fs);
                Assert.Equal(7, reread.BubbleTrailLength);
                Assert.Equal(rig.LBand.Port + 1, reread.IOParamLBand.SocketPort);
            }
        }

        [Fact]
        public void ReceiverInput_FillsSystemStatus_AndStoppedSentenceTimesOut()
        {
            using (var rig = new Rig())
            {
                Worker worker = rig.Start();
                ISystemStatus s = worker.Status;
                // COG near 0 needs at least one batch of each course, 350 and 010, which proves
                // their mean wraps through north. The sentence states alone could pass after a
                // single batch.
                Assert.True(rig.RunUntil(() => s.GGA == ArrivalState.OK && s.ZDA == ArrivalState.OK
                    && s.GSA == ArrivalState.OK && s.GST == ArrivalState.OK && s.GSV == ArrivalState.OK
                    && s.VTG == ArrivalState.OK && s.HeadingArrival == ArrivalState.OK
                    && s.LBandStatus == ArrivalState.OK && s.Constellation.GPS.Count == 4
                    && AngleOff(s.COG, 0) < 5));
                s = worker.Status;

                Assert.Equal(48.1173, s.Latitude.AsDegree.Value, 4);
                Assert.Equal(11.5166667, s.Longitude.AsDegree.Value, 4);
                Assert.Equal(PositionMode.Precise, s.PositionMode);
                Assert.Equal(LorlerixMode.Apex, s.LorlerixMode);
                Assert.Equal(5.0, s.Latency, 3);
                Assert.Equal(1.3, s.HDOP, 3);
                Assert.Equal(2.5, s.PDOP, 3);
                Assert.Equal(0.4, s.HorizontalError, 3);
                Assert.Equal(5.0, s.SOG, 3);
                Assert.True(AngleOff(s.COG, 0) < 5, "COG " + s.COG);
                Assert.Equal(123.4, worker.Heading.Value, 3);
                Assert.Equal(4, s.Constellation.NmrGPSUsed);
                Assert.Equal(TrackerStatus.Locked, s.LBandTrackerStatus);
                Assert.Equal(45.12, s.LBandSignalStrength, 2);

                // GST stops: its state times out while GGA keeps arriving.
                rig.SendGST = false;
                // GGA must still be OK afterwards, which shows the timeout is tracked per
                // sentence.
                Assert.True(rig.RunUntil(() => worker.Status.GST == ArrivalState.TimedOut));
                Assert.Equal(ArrivalState.OK, worker.Status.GGA);
            }
        }

        [Fact]
        public void GSV_SetOfTwoSentencesFillsTheConstellation()
        {
            using (var rig = new Rig())
            {
                // Header 2,1 and 2,2 with total 06: the first sentence lists four satellites and
                // the second lists two, so the count reaches 6 only after both are merged.
                rig.GSV = Wire.Nmea("GPGSV,2,1,06,04,45,120,40,05,30,200,38,09,60,300,42,12,10,045,35")
                    + Wire.Nmea("GPGSV,2,2,06,14,20,080,33,22,15,250,31");
                Worker worker = rig.Start();
                Assert.True(rig.RunUntil(() => worker.Status.Constellation.GPS.Count == 6
                    && worker.Status.Constellation.GPS.All(sv => sv.HasPosition)));
            }
        }

        [Fact]
        public void GSV_CombinedGPSGlonassSet_KeepsOneEntryPerGlonassSVAndDropsLostOnes()
        {
            // Fed directly, with no rig. The GN talker mixes GPS numbers 4 and 5 with 65 and 66,
            // which NMEA puts in the GLONASS range.
            var c = new Constellation(new StandardSystemStatus());
            var gsv = new GSVMessage { Talker = "GN" };
            foreach (int prn in new[] { 4, 5, 65, 66 })
                gsv.AddSV(new GSVMessage.SV(prn, 30, 90));
            c.AddGSV(gsv);
            var gsa = new GSAMessage();
            gsa.AddSV(65);
            gsa.AddSV(66);
            c.AddGSA(gsa);
            // GSA's 65 and 66 are GSV's 65 and 66: two GLONASS SVs, both used.
            Assert.Equal(2, c.Glonass.Count);
            Assert.Equal(2, c.NmrGlonassUsed);

            // GLONASS 66 is no longer in view.
            gsv = new GSVMessage { Talker = "GN" };
            // Only 66 is missing from the new set. GPS stays at 2 and GLONASS drops to 1, so a
            // satellite absent from a later set is removed.
            foreach (int prn in new[] { 4, 5, 65 })
                gsv.AddSV(new GSVMessage.SV(prn, 30, 90));
            c.AddGSV(gsv);
            Assert.Equal(2, c.GPS.Count);
            Assert.Equal(1, c.Glonass.Count);
        }

        [Fact]
        public void Targets_RangeBearing_FromAntennaAndFromVesselCentre()
        {
            using (var rig = new Rig())
            {
                Worker worker = rig.Start();
                Assert.True(rig.RunUntil(() => worker.Status.GGA == ArrivalState.OK && worker.HeadingState == ArrivalState.OK));

                // A target 0.01 degree north of the antenna.
                var cfg = new TargetsConfig(worker.TargetsConfig);
                // 0.01 degree of latitude is about 1111 m, hence the range window of 1109 to 1115
                // m and a bearing of 0.
                cfg.UpdateTarget(new TargetConfig { Ident = 1, Name = "North", Status = TargetState.Enabled, Latitude = 48.1273, Longitude = 11.5166667 });
                cfg.RangeBearingBufferLength = 3;
                worker.UpdateConfig(cfg);
                Assert.Equal(3, worker.TargetsConfig.RangeBearingBufferLength);
                ITargetInfo t = worker.TargetManager.First(x => x.Ident == 1);
                Assert.InRange(t.Range, 1109.0, 1115.0);
                Assert.True(AngleOff(t.Bearing.Value, 0) < 0.1, "bearing " + t.Bearing.Value);

                // Measured from the vessel centre, 10 m behind the antenna on heading 123.4.
                double d0 = t.Range;
                cfg.VesselRefPoint = VesselRefPoint.Centre;
                cfg.AntOffsetForward = 10;
                worker.UpdateConfig(cfg);
                t = worker.TargetManager.First(x => x.Ident == 1);
                // The centre lies 10 m astern of the antenna, so the target vector gains 10 m
                // along heading 123.4. That adds east = 10 × 0.8348 = 8.35 and north = 10 ×
                // -0.5505 = -5.5. With d0 ≈ 1112 this gives a range of about 1106.5 m and a
                // bearing of about 0.43 degrees.
                double h = 123.4 * Math.PI / 180, east = 10 * Math.Sin(h), north = d0 + 10 * Math.Cos(h);
                Assert.Equal(Math.Sqrt(east * east + north * north), t.Range, 1);
                Assert.Equal(Math.Atan2(east, north) * 180 / Math.PI, t.Bearing.Value, 1);
            }
        }

        [Fact]
        public void ViewModels_StatusLightsFollowSystemStatus()
        {
            // The other screen models hold Visibility or Brush values (PresentationCore, absent
            // under Mono); the status bar needs only WindowsBase.
            using (var rig = new Rig())
            {
                Worker worker = rig.Start();
                var bar = new StatusBarModel(worker);
                // The lights are NOTSET until the first Update, which is why the loop calls Update
                // on every poll.
                Assert.Equal(TrafficLightStatus.NOTSET, bar.Age);
                Assert.True(rig.RunUntil(() =>
                {
                    bar.Update();
                    return bar.Age == TrafficLightStatus.OK && bar.Heading == TrafficLightStatus.OK
                        && bar.LBandLock == TrafficLightStatus.OK;
                }));
                Assert.Equal(TrafficLightStatus.OK, bar.DOP);
                // 0.4 m lies between the Precise amber (0.3) and red (0.5) limits.
                Assert.Equal(TrafficLightStatus.Warning, bar.Error);
                Assert.Equal(TrafficLightStatus.OK, bar.Corrected);
                Assert.Equal(LBandLightStatus.Good, bar.LBandStatus);
            }
        }

        [Fact]
        public void GGA_ReferenceStationIdSetsCorrectionMode()
        {
            // Each tuple gives a station id, the expected Lorlerix mode and the expected position
            // mode. The ids sit on band edges, for example 63|64 and 73|74|75 around the Ultra ids
            // and 263|264 and 273|274 around the UltraG2 ids.
            var cases = new[]
            {
                Tuple.Create(81, LorlerixMode.Apex, PositionMode.Precise),
                Tuple.Create(82, LorlerixMode.ApexG2, PositionMode.Precise),
                Tuple.Create(281, LorlerixMode.ApexG2, PositionMode.Precise),
                Tuple.Create(63, LorlerixMode.Standard, PositionMode.Differential),
                Tuple.Create(64, LorlerixMode.Ultra, PositionMode.Precise),
                Tuple.Create(73, LorlerixMode.Ultra, PositionMode.Precise),
                Tuple.Create(74, LorlerixMode.Standard, PositionMode.Differential),
                Tuple.Create(75, LorlerixMode.UltraG2, PositionMode.Precise),
                Tuple.Create(263, LorlerixMode.Standard, PositionMode.Differential),
                Tuple.Create(264, LorlerixMode.UltraG2, PositionMode.Precise),
                Tuple.Create(273, LorlerixMode.UltraG2, PositionMode.Precise),
                Tuple.Create(274, LorlerixMode.Standard, PositionMode.Differential),
                Tuple.Create(0, LorlerixMode.Uncorrected, PositionMode.StandAlone),
            };
            // One status object is reused, so every SetFromGGA must overwrite both modes left by
            // the previous case.
            var status = new StandardSystemStatus();
            foreach (var c in cases)
            {
                status.SetFromGGA(new GGAMessage { Quality = 2, RefID = c.Item1 });
                Assert.Equal(c.Item2, status.LorlerixMode);
                Assert.Equal(c.Item3, status.PositionMode);
            }

            // No solution is never upgraded by a station id; without an id the quality is kept.
            status.SetFromGGA(new GGAMessage { Quality = 0, RefID = 81 });
            Assert.Equal(LorlerixMode.Unknown, status.LorlerixMode);
            Assert.Equal(PositionMode.NoSolution, status.PositionMode);
            // With no RefID, quality 2 still gives Differential, but the Lorlerix mode is
            // Uncorrected.
            status.SetFromGGA(new GGAMessage { Quality = 2 });
            Assert.Equal(LorlerixMode.Uncorrected, status.LorlerixMode);
            Assert.Equal(PositionMode.Differential, status.PositionMode);
        }

        [Fact]
        public void LBandDecoder_BlocksAfterOneCutAtCRLFAreReadWhole()
        {
            // A 60-byte block whose binary data holds CR LF ends early at that CRLF; the blocks
            // after it are read at their own lengths.
            byte[] cut = Wire.Concat(Wire.Ascii("$@"), new byte[2], BitConverter.GetBytes((ushort)4200),
                BitConverter.GetBytes((ushort)60), new byte[8], Wire.Ascii("\r\n"), new byte[44]);
            byte[] tracker = Wire.Sbf(4201, new byte[26]);
            byte[] decoder = Wire.Sbf(4202, new byte[10]);
            // Bytes go in one at a time. Each NewMessage contributes its SBF block numbers in
            // order, and 4200 is absent from the expected list, so the cut block yields no block.
            var d = new Decoder();
            var blocks = new System.Collections.Generic.List<int>();
            foreach (byte b in Wire.Concat(cut, tracker, decoder))
                if (d.AddByte(b) == Decoder.Status.NewMessage)
                    blocks.AddRange(d.GetMessage().SBF.Select(x => x.BlockNumber));
            Assert.Equal(new[] { 4201, 4202 }, blocks);
        }

        [Fact]
        public void Subscription_Type59StateFollowsLBandSubscriptionMessage()
        {
            // MessageModel shows the unregistered warning while this state is TimedOut; the model
            // itself needs PresentationCore (Visibility), which Mono lacks.
            var clock = new ShiftedTime();
            // Timer reads time through this clock from now on, so raising ShiftMS moves every
            // timeout forward. The finally block restores the real source for other tests.
            Timer.SetTimeSource(clock);
            try
            {
                // No type 59 in the subscription: timed out once the 900 s first-arrival limit
                // has passed.
                using (var rig = new Rig())
                {
                    rig.Subscription = "LorlerixSubscription,E,T5";
                    Worker worker = rig.Start();
                    Assert.True(rig.RunUntil(() => worker.Status.LBandStatus == ArrivalState.OK));
                    Assert.Equal(ArrivalState.NotReceived, worker.Status.Type59);
                    // 900 s from the start, with no type 59 ever seen, is the first-arrival limit.
                    clock.ShiftMS += 900 * 1000;
                    Assert.True(rig.RunUntil(() => worker.Status.Type59 == ArrivalState.TimedOut));
                }

                // Type 59 subscribed: OK while the message keeps coming; once it is dropped from
                // the subscription, timed out after the 6 h limit.
                clock = new ShiftedTime();
                Timer.SetTimeSource(clock);
                using (var rig = new Rig())
                {
                    Worker worker = rig.Start();
                    Assert.True(rig.RunUntil(() => worker.Status.Type59 == ArrivalState.OK));
                    clock.ShiftMS += 7 * 3600 * 1000;
                    // Still OK after 7 hours, because each batch renews the arrival, so the 6 hour
                    // limit counts from the last message.
                    Assert.True(rig.RunUntil(() => worker.Status.Type59 == ArrivalState.OK));

                    rig.Subscription = "LorlerixSubscription,E,T5";
                    // Pauses 600 ms so that batches without T59 replace the subscribed ones before
                    // time is shifted.
                    rig.RunUntil(() => false, 600);
                    clock.ShiftMS += 6 * 3600 * 1000 - 10000;
                    rig.RunUntil(() => false, 300);
                    Assert.Equal(ArrivalState.OK, worker.Status.Type59);
                    clock.ShiftMS += 20000;
                    Assert.True(rig.RunUntil(() => worker.Status.Type59 == ArrivalState.TimedOut));
                }
            }
            finally
            {
                Timer.ResetTimeSource();
            }
        }
    }
}
