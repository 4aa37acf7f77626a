namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Keys used for extra values of a correction device
    /// </summary>
    public static class ExtrasKeys
    {
        /// <summary>Station ID key</summary>
        public const string StationID = "stationid";
        /// <summary>Station name key</summary>
        public const string StationName = "stationname";
        /// <summary>WER key</summary>
        public const string WER = "wer";
        /// <summary>Frequency key</summary>
        public const string Frequency = "frequency";
        /// <summary>Second frequency key</summary>
        public const string Frequency2 = "frequency2";
        /// <summary>Bit rate key</summary>
        public const string BitRate = "bitrate";
        /// <summary>Distance key</summary>
        public const string Distance = "distance";
        /// <summary>Health key</summary>
        public const string Health = "health";
        /// <summary>Status key</summary>
        public const string Status = "status";
        /// <summary>Latitude key</summary>
        public const string Latitude = "latitude";
        /// <summary>Longitude key</summary>
        public const string Longitude = "longitude";
        /// <summary>Datum key</summary>
        public const string Datum = "datum";
        /// <summary>Region ID key</summary>
        public const string RegionID = "regionid";
        /// <summary>Channel name key</summary>
        public const string ChannelName = "channelname";
        /// <summary>Channel enabled key</summary>
        public const string ChannelEnabled = "channelenabled";
        /// <summary>Channel add key</summary>
        public const string ChannelAdd = "channeladd";
        /// <summary>Channel delete key</summary>
        public const string ChannelDelete = "channeldelete";
    }
}
