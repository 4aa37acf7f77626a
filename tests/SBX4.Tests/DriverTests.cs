using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.Device.HemisphereSBX4;
using LBR1.Tests;
using Xunit;

namespace SBX4.Tests
{
    public class DriverTests
    {
        [Fact]
        public void AutomaticReportWithoutBitRateGivesTheModeAndDistanceModeWithoutAPositionIsRefused()
        {
            int port = Loopback.FreePort();
            using (StandIn beacon = new StandIn(port, "--replies sbx4-auto.replies"))
            {
                Loopback.OnTimerThread(timer =>
                {
                    HemisphereSBX4 sbx4 = new HemisphereSBX4(0);
                    sbx4.StationsDB = new StdStationDatabase(Loopback.Data("stations.dat"));
                    sbx4.StartController(new StdConnectivity("localhost", port, 0, 0));
                    timer.AddCycle((s, e) => sbx4.Cycle());

                    Assert.True(Loopback.CycleUntil(timer, () => sbx4.OperatingMode == "AUTOMATIC" && sbx4.ActiveChannel.TransmissionRate == 200), "report");
                    Assert.Equal(300.0, sbx4.ActiveChannel.Frequency);
                    Assert.Equal("Alpha", sbx4.ActiveChannel.ReferenceStation.Name);

                    // no GGA has come in, so there is no nearest station to tune to
                    sbx4.OperatingMode = "AUTODIST";
                    // The condition is always false, so this cycles for the whole limit given and
                    // lets the driver handle the mode request.
                    Loopback.CycleUntil(timer, () => false, 1000);
                    Assert.Equal("AUTOMATIC", sbx4.OperatingMode);
                });
                // No tune command reached the beacon during the test.
                Assert.DoesNotContain("received $GPMSK", beacon.Log);
            }
        }
    }
}
