#region ============================================================================================ //

using System.Collections.Generic;

namespace DemodulatorDevice
{
	/// <summary>
	/// Description of IBeamList.
	/// </summary>
	public interface IBeamList : IEnumerable<IBeam>
	{
		/// <summary>
		/// Gets number of beams.
		/// </summary>
		int NmrBeam { get; }
		
		/// <summary>
		/// Gets a beam containing the index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		IBeam GetBeam(int index);
		
		/// <summary>
		/// Gets the index of the beam containing the channel. If there is no beam with the specified
		/// channel, returns -1.
		/// </summary>
		/// <param name="channel"></param>
		/// <returns></returns>
		int FindChannel(int channel);
	}
}
#endregion ======================================================================================= //
