using System;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// Determines whether a channel command has been addressed
    /// </summary>
    internal class TuningVerifier
    {
        IChannel testChannel;
        double expectedFrequency;
        int expectedRate;

        /// <summary>
        /// Construct a new instance
        /// </summary>
        /// <param name="channel">The test channel</param>
        /// <param name="frequency">The frequency to expect</param>
        /// <param name="rate">The transmission rate to expect</param>
        public TuningVerifier(IChannel channel, double frequency, int rate)
        {
            testChannel = channel;
            expectedFrequency = frequency;
            expectedRate = rate;
        }

        /// <summary>
        /// Whether the device responded with the expected parameters
        /// </summary>
        public bool VerifyChannel()
        {
            // The frequency matches within ±0.05, while the rate must be exactly equal. The live
            // channel is read each time, so the check passes once a reply has updated it.
            return Math.Abs(testChannel.Frequency - expectedFrequency) < 0.05 && expectedRate == testChannel.TransmissionRate;
        }
    }
}
