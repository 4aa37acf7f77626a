using System;
using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
	/// <summary>
	/// Decode for the SV structure contained in the Type 1 Solution
	/// </summary>
	public class SVInfo
	{
		/// <summary>
		/// Number of PRN
		/// </summary>
		public ushort PRN => prn;

		/// <summary>
		/// Each satellite record is 22 bytes as read below, fewer than the 48-byte slot size used
		/// when skipping empty slots.
		/// </summary>
		ushort prn;       // PRN
		int azimuth;
		int elevation;
		int selected;     // 1 in computation
		int residual;     // SV residual (m)
		uint update;      // seconds from update (corr)

		/// <summary>
		/// Minor functional constructor
		/// </summary>
		/// <param name="byter"></param>
		/// <returns></returns>
		public static SVInfo Create(OrderedBinaryReader byter)
		{
			// Returns null on a short read, which aborts the enclosing solution decode.
			SVInfo svInfo = new SVInfo();
			if ( svInfo.SetFrom(byter) ) return svInfo;
			return null;
		}

		bool SetFrom(OrderedBinaryReader byter)
		{
			try
			{
				// PRN is read first and drives the Glonass count in SuperPosition.
				prn        = byter.ReadUInt16();
				azimuth    = byter.ReadInt32();
				elevation  = byter.ReadInt32();
				selected   = byter.ReadInt32();
				residual   = byter.ReadInt32();
				update     = byter.ReadUInt32();
			}
			catch ( Exception e )
			{
				return false;
			}
			return true;
		}
	}
}
