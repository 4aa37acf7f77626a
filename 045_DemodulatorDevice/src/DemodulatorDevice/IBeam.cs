#region ============================================================================================ //


namespace DemodulatorDevice
{
	/// <summary>
	/// Description of IBeam.
	/// </summary>
	public interface IBeam
	{		
		/// <summary>
		/// Gets the beam channel.
		/// </summary>
		int Channel { get; }
		
		/// <summary>
		/// Gets the name of the beam.
		/// </summary>
		string Name { get; }
		
		/// <summary>
		/// Gets the region ID of the beam.
		/// </summary>
		char RegionID { get; }
		
		/// <summary>
		/// Gets the beam frequency.
		/// </summary>
		int Frequency { get; }
		
		/// <summary>
		/// Gets the beam data rate.
		/// </summary>
		int DataRate { get; }
	}
}
#endregion ======================================================================================= //
