#region ============================================================================================ //


namespace DemodulatorDevice
{
	/// <summary>
	/// Description of IStation.
	/// </summary>
	public interface IStation
	{
		/// <summary>
		/// Gets the station ID.
		/// </summary>
		int ID { get; }
		
		/// <summary>
		/// Gets a value that indicates if this station is selected.
		/// </summary>
		bool Selected { get; }
	}
}
#endregion ======================================================================================= //
