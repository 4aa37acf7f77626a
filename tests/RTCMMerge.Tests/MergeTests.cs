/*
 * xUnit tests for the RTCM merge, sharing one Rig fixture that holds simulated LBAND, MF and UHF
 * sources, the receiver command port, the merged data output and status text. The rig keeps
 * running across tests, so each test records output counts first and checks only what follows.
 * LbandOut brings the rig back to a state where LBAND is chosen. Waits poll with Wait.Until under
 * time limits.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lorlerix.LD6.Infrastructure;
using Xunit;

namespace RTCMMerge.Tests
{
    public class MergeTests : IClassFixture<Rig>
    {
        /// <summary>
        /// One rig is shared by every test in the class.
        /// </summary>
        readonly Rig rig;

        public MergeTests(Rig rig) { this.rig = rig; }

        /// <summary>
        /// Feeds LBAND until its messages come out again, i.e. LBAND is chosen and no switch
        /// holds the output back.
        /// </summary>
        void LbandOut()
        {
            // Only messages after this index count, so earlier LBAND output cannot satisfy the
            // wait.
            int from = rig.Data.Messages.Count;
            Assert.True(Wait.Until(() =>
            {
                // One message per 200 ms poll, for up to 15 s, until LBAND's station appears in
                // the output.
                rig.Lband.Send(1);
                Thread.Sleep(200);
                return rig.Data.Messages.Skip(from).Any(m => m.Header.StationID == rig.Lband.Station);
            }, 15000), "LBAND never forwarded");
        }

        [Fact]
        public void StartCommandsReachTheReceiverPortAndStatusTextFollowsTheChosenStream()
        {
            // The exact startup commands, both lines in this order.
            Assert.Equal("INTERFACEMODE COM3 LORLERIX_RTCM NOVATEL OFF\r\nSAVECONFIG\r\n", rig.CommandPortText);
            LbandOut();
            Assert.True(Wait.Until(() => rig.Status.Text.Contains("-> LBAND"), 5000), rig.Status.Text);
        }

        [Fact]
        public void StaleLbandSwitchesToMfBeforeUhfAndFreshLbandTakesOverAgain()
        {
            LbandOut();
            bool feeding = true;
            // MF and UHF are fed together, so the merge has to choose between them; the flag stops
            // the loop in finally.
            Thread third = new Thread(() => { while (feeding) { rig.Mf.Send(1); rig.Uhf.Send(1); Thread.Sleep(200); } });
            third.Start();
            try
            {
                // Lets the merge see both third-party streams before LBAND goes stale.
                Thread.Sleep(500);
                int receiverFrom = rig.Receiver.Count;
                int from = rig.Data.Messages.Count;
                // LBAND's last correction is older than the 80 s DGNSS limit.
                rig.Lband.Send(1, 90);

                Assert.True(Wait.Until(() => rig.Receiver.Skip(receiverFrom).Contains("INTERFACEMODE COM3 RTCM NOVATEL OFF\r\n")
                    && rig.Receiver.Skip(receiverFrom).Contains("SAVECONFIG\r\n"), 10000), "no switch command: " + string.Join("|", rig.Receiver));
                // The new mode is set before the configuration is saved.
                var switchCommands = rig.Receiver.Skip(receiverFrom).ToList();
                // INTERFACEMODE must come before SAVECONFIG in the commands sent after the switch.
                Assert.True(switchCommands.IndexOf("INTERFACEMODE COM3 RTCM NOVATEL OFF\r\n") < switchCommands.IndexOf("SAVECONFIG\r\n"), string.Join("|", switchCommands));
                // The switch saves the source after it sends the commands, then tells the status port.
                Assert.True(Wait.Until(() => rig.Status.Text.Contains("RTCM Switch settings updated: RTCM\r\n"), 5000), rig.Status.Text);
                // Re-reads the saved state, which must now name RTCM as the source.
                RTCMSwitchState.loadSettings();
                Assert.Equal(eRTCMType.RTCM, RTCMSwitchState.extRtcmSource);
                Assert.True(Wait.Until(() => rig.Data.Messages.Skip(from).Any(m => m.Header.StationID == rig.Mf.Station), 10000), "MF never forwarded");
                // UHF is fed the whole time yet never forwarded, because MF is preferred.
                Assert.DoesNotContain(rig.Data.Messages.Skip(from), m => m.Header.StationID == rig.Uhf.Station);
                Assert.True(Wait.Until(() => rig.Status.Text.Contains("-> MF"), 5000), rig.Status.Text);

                // A fresh LBAND correction wins over the third-party streams again.
                receiverFrom = rig.Receiver.Count;
                LbandOut();
                // Going back to LBAND sends the LORLERIX_RTCM mode again and saves it.
                Assert.Contains("INTERFACEMODE COM3 LORLERIX_RTCM NOVATEL OFF\r\n", rig.Receiver.Skip(receiverFrom));
                RTCMSwitchState.loadSettings();
                Assert.Equal(eRTCMType.LORLERIX_RTCM, RTCMSwitchState.extRtcmSource);
            }
            finally
            {
                feeding = false;
                // The timeout keeps a stuck feeder from hanging the test.
                third.Join(2000);
            }
        }

        [Fact]
        public void OnlyAcceptedTypesAreForwardedWithTheirSequenceRenumbered()
        {
            LbandOut();
            Thread.Sleep(300);
            int from = rig.Data.Messages.Count;
            int lastSequence = rig.Data.Messages.Last().Header.SequenceNumber;

            rig.Lband.Send(new[] { 1, 3, 16, 31, 59, 9 }, 0, 5);

            Assert.True(Wait.Until(() => rig.Data.Messages.Count >= from + 4, 5000), "too few forwarded");
            Thread.Sleep(500);
            var sent = rig.Data.Messages.Skip(from).ToList();
            // Types 16 and 59 are dropped; the accepted ones keep their order.
            Assert.Equal(new[] { 1, 3, 31, 9 }, sent.Select(m => m.GetType()).ToArray());
            // Sequence numbers continue from the last output and wrap at 8: after 6 come 7, 0, 1,
            // 2.
            Assert.Equal(Enumerable.Range(1, 4).Select(i => (lastSequence + i) % 8).ToArray(), sent.Select(m => m.Header.SequenceNumber).ToArray());
        }
    }
}
