#region ============================================================================================ //

using System.Collections.Generic;

namespace DemodulatorDevice
{
	/// <summary>
	/// Description of IStationList.
	/// </summary>
	public interface IStationList : IEnumerable<IStation>
	{
		/// <summary>
		/// Gets number of stations.
		/// </summary>
		int NmrStation { get; }
		
		/// <summary>
		/// Gets the station indicated by the index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		IStation GetStation(int index);
		
		/// <summary>
		/// Gets the index of the station with the specified ID. If there is no station with the specified
		/// ID, returns -1.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		int FindStation(int id);
	}
}
#endregion ======================================================================================= //
