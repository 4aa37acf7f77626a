/*
 * End-to-end tests of the service and its output selector, with each input port served by a
 * StandIn that plays a recorded file in a loop. Service exposes TheService's OnStart and OnStop so
 * a test can run it in-process. The service test first waits for a two-solution set and GPGGA
 * lines on the outputs, then for a later one-position set and GNGGA lines. The selector tests
 * build an OutputSelector on a timer thread, drive Cycle themselves and feed a two-position set by
 * hand, to see which source is relayed.
 */
using System;
using System.Linq;
using System.Threading;
using IXMETRA.IO;
using Lorlerix.API;
using LBR1.Tests;
using Xunit;

namespace VDPAux.Tests
{
    /// <summary>
    /// The service as the service control manager runs it: OnStart sets everything up on the
    /// service timer thread.
    /// </summary>
    class Service : TheService
    {
        /// <summary>
        /// An empty argument array, as when the service is started without start parameters.
        /// </summary>
        public void Start() { OnStart(new string[0]); }
        public void Halt() { OnStop(); }
    }

    public class ServiceTests
    {
        [Fact]
        public void LorlerixSolutionsAndNmeaAreRelayedUntilGgaQualityDropsThenTheAsteRxSbasSourceIs()
        {
            LoopbackSettings.FreePorts();
            Settings s = Settings.App;
            using (new StandIn(s.InPort, "--play dm-solutions.bin --interval 200 --loop"))
            using (new StandIn(s.RtmfvcGGAInPort, "--play gga-lorlerix.nmea --chunk 77 --interval 400 --loop"))
            using (new StandIn(s.RtmfvcNMEAInPort1, "--play nmea-lorlerix.nmea --interval 200 --loop"))
            using (new StandIn(s.AsteRxNMEAInPort, "--play nmea-asterx.nmea --interval 200 --loop"))
            using (new StandIn(s.AsteRxPositionInPort, "--play asterx-sbas.bin --interval 200 --loop"))
            {
                Service service = new Service();
                service.Start();
                try
                {
                    using (Client positions = new Client(s.OutPort))
                    using (Client nmea = new Client(s.NMEAOutPort1))
                    {
                        // GGA quality 2: the correction processor's set of two solutions and its NMEA
                        Assert.True(Loopback.Until(() => positions.Sets.Any(x => x.NmrPosition == 2)
                            && nmea.Lines.Any(l => l.StartsWith("$GPGGA")), () => { }), "Lorlerix output");
                        PositionSet set = positions.Sets.First(x => x.NmrPosition == 2);
                        Assert.Equal(57.15, set[0].Geog.Phi.AsDegree.Value, 6);
                        Assert.Equal(PositionService.VBS, set[0].FixInfo.Service);

                        // GGA quality 1 while the AsteRx has SBAS: its position set and NMEA go out
                        Assert.True(Loopback.Until(() => positions.Sets.Skip(2).Any(x => x.NmrPosition == 1)
                            && nmea.Lines.Any(l => l.StartsWith("$GNGGA")), () => { }), "AsteRx output");
                        PositionSet asterx = positions.Sets.Last(x => x.NmrPosition == 1);
                        Assert.Equal(PositionMode.SBAS, asterx[0].FixInfo.Mode);
                    }
                }
                finally
                {
                    service.Halt();
                }
            }
        }
    }

    public class SelectorTests
    {
        /// <summary>
        /// An OutputSelector on its own timer thread, with the correction processor's GGA of
        /// quality 1 and a live AsteRx NMEA feed; asterxFile is what the AsteRx position port plays.
        /// </summary>
        static void Run(string asterxFile, Action<OutputSelector, Client> check)
        {
            LoopbackSettings.FreePorts();
            Settings s = Settings.App;
            using (new StandIn(s.RtmfvcGGAInPort, "--play gga-q1.nmea --interval 200 --loop"))
            using (new StandIn(s.AsteRxNMEAInPort, "--play nmea-asterx.nmea --interval 200 --loop"))
            using (new StandIn(s.AsteRxPositionInPort, "--play " + asterxFile + " --interval 200 --loop"))
            {
                // The selector is made, cycled and stopped on the timer thread, and Stop runs even
                // if the check fails.
                Loopback.OnTimerThread(timer =>
                {
                    OutputSelector selector = new OutputSelector();
                    // Set to false so the choice is left to the selector's own inputs instead of a
                    // manual override.
                    selector.OverrideSelection = false;
                    try
                    {
                        using (Client positions = new Client(s.OutPort))
                            check(selector, positions);
                    }
                    finally { selector.Stop(); }
                });
            }
        }

        static Telegram LorlerixSet()
        {
            PositionSet set = new PositionSet();
            // Two empty positions are enough, because the tests tell the sources apart by
            // NmrPosition: 2 here against 1 in the recorded files.
            set.AddPosition();
            set.AddPosition();
            // The same 4, 4, 1 header that the decoder tests expect on the telegrams built from
            // correction processor solutions.
            Telegram telegram = new Telegram(4, 4, 1);
            telegram.Add(set.Encode());
            return telegram;
        }

        [Fact]
        public void GgaQualityBelowTwoWithAsteRxSbasSelectsTheAsteRxSource()
        {
            Run("asterx-sbas.bin", (selector, positions) =>
            {
                // Cycle is the action that Until runs while it waits, since nothing else drives
                // the selector here.
                Assert.True(Loopback.Until(() => !selector.LorlerixOutputActive, () => selector.Cycle(null, EventArgs.Empty)), "switch to AsteRx");
                Assert.True(Loopback.Until(() => positions.Sets.Count >= 2, () => selector.Cycle(null, EventArgs.Empty)), "AsteRx sets");
                selector.ReceiveRTMFVCPositionTelegram(LorlerixSet());
                // A condition that is never true makes Until just keep cycling for 500 ms, which
                // gives the hand-fed set time to go out if it would.
                Loopback.Until(() => false, () => selector.Cycle(null, EventArgs.Empty), 500);
                Assert.All(positions.Sets, x => Assert.Equal(PositionMode.SBAS, x[0].FixInfo.Mode));
                Assert.DoesNotContain(positions.Sets, x => x.NmrPosition == 2);
            });
        }

        [Fact]
        public void WithoutAnAsteRxSbasFixTheLorlerixSourceStaysSelectedWhateverTheGgaQuality()
        {
            Run("asterx-gps.bin", (selector, positions) =>
            {
                // Cycles for 2.5 s first, so the selector has had time to switch if it were going
                // to.
                Loopback.Until(() => false, () => selector.Cycle(null, EventArgs.Empty), 2500);
                Assert.True(selector.LorlerixOutputActive);
                selector.ReceiveRTMFVCPositionTelegram(LorlerixSet());
                Assert.True(Loopback.Until(() => positions.Sets.Any(x => x.NmrPosition == 2), () => selector.Cycle(null, EventArgs.Empty)), "Lorlerix set");
                Assert.DoesNotContain(positions.Sets, x => x.NmrPosition == 1);
            });
        }
    }
}
