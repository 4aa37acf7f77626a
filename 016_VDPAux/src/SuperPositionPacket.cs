namespace VDPAux
{
	/// <summary>
	/// Collection of solution classes known in the VDP
	/// </summary>
	public enum DMSolutionClass
	{
		/// <summary>
		/// fully standard solution
		/// </summary>
		Standard = 0,
		/// <summary>
		/// Standard + solution
		/// </summary>
		StandardPlus = 1,
		/// <summary>
		/// Ultra solution
		/// </summary>
		Ultra = 2,
		/// <summary>
		/// DGlonass solution
		/// </summary>
		DGlonass = 3,
		/// <summary>
		/// Extra solution
		/// </summary>
		Extra = 4,
		/// <summary>
		/// Apex solution
		/// </summary>
		Apex = 5,
		/// <summary>
		/// GNSS solution
		/// </summary>
		GNSS = 6
	}

	/// <summary>
	/// Collection of solution IDs known for the VDA
	/// </summary>
	public enum DMSolutionID
	{
		/// <summary>
		/// Standard VDA
		/// </summary>
		Standard = 1,
		/// <summary>
		/// Standard+ VDA
		/// </summary>
		StandardPlus = 2,
		/// <summary>
		/// Ultra VDA
		/// </summary>
		Ultra = 3,
		/// <summary>
		/// DGlonass VDA
		/// </summary>
		DGlonass = 4,
		/// <summary>
		/// Apex VDA
		/// </summary>
		Apex = 5,
		/// <summary>
		/// Free To Air VDA
		/// </summary>
		FreeToAir = 6
	};
}
