using System;
using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
	/// <summary>
	/// Decoder for the DML packet type '2'
	/// </summary>
	public class AuxAlmanac
	{
		ushort gnss;
		ushort reserved;
		ushort prn;
		float toa;
		uint wna;
		ushort reserved2;

		/// <summary>
		/// 0- GPS, 1- Glonass
		/// </summary>
		public ushort GNSS => gnss;

		/// <summary>
		/// PRN for GPS
		/// </summary>
		public ushort PRN => prn;

		/// <summary>
		/// Referenve time
		/// </summary>
		public float TOA => toa;

		/// <summary>
		/// Week
		/// </summary>
		public uint WNA => wna;

		/// <summary>
		/// Creare a viable packet if possible
		/// </summary>
		/// <param name="packet">Byte block for parsing</param>
		/// <returns>new packet</returns>
		public static AuxAlmanac Create(DMPacket packet)
		{
			// Only message ID 2 is an almanac; anything else or a short body returns null.
			if ( packet.MID == 2 )
			{
				AuxAlmanac result = new AuxAlmanac();
				if ( result.SetFrom(packet.Body) ) return result;
			}
			return null;
		}

		bool SetFrom(Bytes bytes)
		{
			try
			{
				BytesReader source = new BytesReader(bytes);
				OrderedBinaryReader byter = new OrderedBinaryReader(source,ByteOrder.PC);

				// Body layout is 18 bytes little-endian: system, reserved, PRN, a 4-byte float
				// TOA, a 4-byte week, then reserved.
				gnss       = byter.ReadUInt16();
				reserved   = byter.ReadUInt16();
				prn        = byter.ReadUInt16();
				// TOA is a single-precision float, unlike the integer week that follows.
				toa        = byter.ReadSingle();
				wna        = byter.ReadUInt32();
				reserved2  = byter.ReadUInt16();
			}
			catch ( Exception e )
			{
				// A body shorter than 18 bytes throws on read and is reported as failure.
				return false;
			}
			return true;
		}
	}
}
