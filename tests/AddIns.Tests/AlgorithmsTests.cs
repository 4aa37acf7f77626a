/*
 * Feeds GGA sentences to the Algorithms object and checks the solution it derives from them: UTC
 * time of day and kind, position mode and primary service, including the return to Unknown once a
 * sentence reports no fix.
 */
using System;
using Lorlerix.API;
using Lorlerix.Device.Algorithms;
using Xunit;

namespace AddIns.Tests
{
    public class AlgorithmsTests
    {
        [Fact]
        public void SolutionFollowsTheEngineGga()
        {
            // Both sentences go to the same object, so the second block shows a service that was
            // set being cleared, not one that was never set.
            Algorithms algorithms = Algorithms.Instance;
            // Differential fix from FIX_4 (dGlonass) at 12:34:56 UTC.
            algorithms.OnSentence("$GPGGA,123456.00,5230.0000,N,00400.0000,E,2,08,1.0,10.0,M,47.0,M,1.0,4*4A");
            Assert.Equal(new TimeSpan(12, 34, 56), algorithms.UTCTime.TimeOfDay);
            Assert.Equal(DateTimeKind.Utc, algorithms.UTCTime.Kind);
            Assert.Equal(PositionMode.Differential, algorithms.PositionMode);
            Assert.Equal(PositionService.Glonass, algorithms.PrimaryService);
            Assert.Equal("dGlonass", algorithms.PrimaryServiceDescription);

            // No fix: the service goes back to Unknown.
            algorithms.OnSentence("$GPGGA,123457.00,,,,,0,00,,,M,,M,,*66");
            Assert.Equal(PositionMode.NoPosition, algorithms.PositionMode);
            Assert.Equal(PositionService.Unknown, algorithms.PrimaryService);
        }
    }
}
