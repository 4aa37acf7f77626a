namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Based on the Beam class but sans StationList 
    /// - a lightweight class 
    /// </summary>
    public class BeamTableEntry
    {
        /// <summary>
        /// Zero resets every field except Enabled, which keeps its current value; ChannelId becomes
        /// the string "0", not null.
        /// </summary>
        public void Zero()
        {
            ChannelId = "0";
            Name = null;
            RegionId = 0;
            Frequency = 0;
            DataRate = 0;
        }

        public string ChannelId { get; set; }
        public string Name { get; set; }
        public byte RegionId { get; set; }
        public int Frequency { get; set; }
        public int DataRate { get; set; }
        /// <summary>
        /// Enabled has no default set here, so a new entry starts disabled until assigned.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
