namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// enumerates the ID offsets used for GNSS identification in VeltaVel messages.
	/// </summary>
	public static class IDOffset
	{
		#region Public Constants

		/// <summary>
		/// minimum GPS ID offset.
		/// </summary>
		public const int MinGPS=1;

		/// <summary>
		/// minimum Glonass ID offset.
		/// </summary>
		public const int MinGlonass=38;

		/// <summary>
		/// minimum Galileo ID offset.
		/// </summary>
		public const int MinGalileo=71;

		/// <summary>
		/// minimum SBAS ID offset.
		/// </summary>
		public const int MinSBAS=120;

		#endregion

		#region Specific Constants

		/// <summary>
		/// maximum GPS offset.
		/// </summary>
		private const int MaxGPS=37;
		
		/// <summary>
		/// maximum Glonass ID offset.
		/// </summary>
		private const int MaxGlonass=61;

		/// <summary>
		/// maximum Galileo ID offset.
		/// </summary>
		private const int MaxGalileo=106;

		/// <summary>
		/// maximum SBAS ID offset.
		/// </summary>
		private const int MaxSBAS=138;

		#endregion

		#region Public Methods

		/// <summary>
		/// Maps a receiver satellite ID onto its constellation and a 1-based number within it. For
		/// example, ID 40 gives Glonass 3 (1+40-38) and ID 122 gives SBAS 3. IDs between the ranges
		/// (0, 62-70, 107-119) or above 138 give Unknown with realID 0.
		/// </summary>
		public static void GetConstellation(int id,out int realID,out SVConstellation constellation)
		{
			// GPS IDs are passed through unchanged, because the GPS range already starts at 1.
			if (id>=MinGPS && id<=MaxGPS)
			{
				realID=id;
				constellation=SVConstellation.GPS;
			}
			else
				if (id>=MinGlonass && id<=MaxGlonass)
			{
				constellation=SVConstellation.Glonass;
				realID=1+(id-MinGlonass);
			}
			else 
				if (id>=MinGalileo && id<=MaxGalileo)
			{
				constellation=SVConstellation.Galileo;
				realID=1+(id-MinGalileo);
			}
			else 
				if (id>=MinSBAS && id<=MaxSBAS)
			{
				constellation=SVConstellation.SBAS;
				realID=1+(id-MinSBAS);
			}
			else 
			{
				// Out-of-range IDs are reported as 0 / Unknown rather than throwing, so callers
				// must check the constellation before using realID.
				realID=0;
				constellation=SVConstellation.Unknown;
			}
			return;
		}

		#endregion
	}
}
