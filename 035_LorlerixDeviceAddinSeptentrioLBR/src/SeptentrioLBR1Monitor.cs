namespace Lorlerix.LD6
{
    /// <summary>
    /// The LBR1 status the device reports last: frame sync, access and signal strength, kept for
    /// the unit's status display.
    /// </summary>
    public class SeptentrioLBR1Monitor
    {
        private static readonly SeptentrioLBR1Monitor instance = new SeptentrioLBR1Monitor();

        public static SeptentrioLBR1Monitor Instance
        {
            get { return instance; }
        }

        public bool FrameSyncStatus { get; set; }

        public bool AccessEnabledStatus { get; set; }

        public double SignalStrength { get; set; }
    }
}
