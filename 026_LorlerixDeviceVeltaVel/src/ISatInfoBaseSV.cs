using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Base class for structures in Satellite information messages.
	/// </summary>
	public interface ISatInfoBaseSV 
	{
		/// <summary>
		/// Reads the structure from reader; length is the size available for it.
		/// </summary>
		bool SetFrom(OrderedBinaryReader reader, int length);
	}
}
