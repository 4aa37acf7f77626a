namespace VDPAux
{
	/// <summary>
	/// Collection of Message ID's available in the stream
	/// </summary>
	public enum DMMID
	{
		/// <summary>
		/// solution channel
		/// </summary>
		Solution   = 1,
		/// <summary>
		/// broadcast channel
		/// </summary>
		Almanac    = 2,
		/// <summary>
		/// vdp internal
		/// </summary>
		RefStation = 3,
		/// <summary>
		/// RTCM header
		/// </summary>
		RTCMHeader = 4,
		/// <summary>
		/// net message packet
		/// </summary>
		NetMessage = 5,
		/// <summary>
		/// Compatible with DMPacketParser MID_SOLUTION
		/// </summary>
		VDPrec     = Solution,
		/// <summary>
		/// GPS Record
		/// </summary>
		GPSRecord = 6,
		/// <summary>
		/// GNSS Record
		/// </summary>
		GNSSRecord = 7
	};
}
