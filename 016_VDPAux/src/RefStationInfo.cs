using System;
using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
	/// <summary>
	/// Decoder for the RefStation structure contained within the Type 1 solution
	/// </summary>
	public class RefStationInfo
	{
		/// <summary>
		/// Station ID
		/// </summary>
		public ushort RefStation => refstn;

		/// <summary>
		/// Fields are read in declaration order; the record totals 56 bytes on the wire.
		/// </summary>
		int x;
		int y;
		int z;
		ushort refstn;   // Reference station ID
		ushort svmask;   // SV mask for average deltas
		int dx;
		int dy;
		int dz;
		int limit;
		int ddx;
		int ddy;
		int ddz;
		int dlimit;
		int sigma;
		int sigmaLimit;


		/// <summary>
		/// Build a station from viable packet data
		/// </summary>
		/// <param name="byter"></param>
		/// <returns></returns>
		public static RefStationInfo Create(OrderedBinaryReader byter)
		{
			RefStationInfo result = new RefStationInfo();
			if ( result.SetFrom(byter) ) return result;
			return null;
		}

		bool SetFrom(OrderedBinaryReader byter)
		{
			try
			{
				x          = byter.ReadInt32();
				y          = byter.ReadInt32();
				z          = byter.ReadInt32();
				refstn     = byter.ReadUInt16();
				svmask     = byter.ReadUInt16();
				dx         = byter.ReadInt32();
				// Signed 32-bit values read little-endian; their units are not converted here.
				dy         = byter.ReadInt32();
				dz         = byter.ReadInt32();
				limit      = byter.ReadInt32();
				ddx        = byter.ReadInt32();
				ddy        = byter.ReadInt32();
				ddz        = byter.ReadInt32();
				dlimit     = byter.ReadInt32();
				sigma      = byter.ReadInt32();
				sigmaLimit = byter.ReadInt32();
			}
			catch ( Exception e )
			{
				return false;
			}
			return true;
		}
	}
}
