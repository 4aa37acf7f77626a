/*
 * Decodes a dilution-of-precision block into four raw values held in hundredths and read back as
 * scaled doubles. The properties only carry data after SetFrom succeeds; after a rejected message
 * or a failed read they all read as zero.
 */
using System;
using OrderedBinaryReader = IXMETRA.IO.OrderedBinaryReader;

namespace Lorlerix.Device.SeptentrioAsteRx
{
	/// <summary>
	/// Dilution of precision block: TOW, WNc, NrSV, a reserved byte, PDOP, TDOP, HDOP, VDOP in
	/// hundredths, then HPL and VPL.
	/// </summary>
	public class DOP : Lorlerix.API.GPSInfo, ISeptentrioInfo
	{
		public static string Type = "DOP";
		public static int Ident = 4001;
		public static Message Query = new Message(Type, true);

		/// <summary>
		/// A raw value of 235 reads back as 2.35.
		/// </summary>
		public const double DOPScaleFactor = 0.01;

		private ushort pdop;
		private ushort tdop;
		private ushort hdop;
		private ushort vdop;

		public DOP()
			: base(Ident, Type, Type)
		{
			Zero();
		}

		public void Zero()
		{
			pdop = 0;
			tdop = 0;
			hdop = 0;
			vdop = 0;
		}

		public virtual bool SetFrom(Message message)
		{
			Zero();
			if (message.IsQuery)
				return false;
			if (message.GetType() != Type)
				return false;
			try
			{
				OrderedBinaryReader r = message.Reader;
				When = message.When;
				// These fields are read only to move the reader on to PDOP, so the read order must
				// match the block layout.
				r.ReadULong();  // TOW
				r.ReadUShort(); // WNc
				r.ReadByte();   // NrSV
				r.ReadByte();   // reserved
				pdop = r.ReadUShort();
				tdop = r.ReadUShort();
				hdop = r.ReadUShort();
				vdop = r.ReadUShort();
			}
			catch (Exception)
			{
				// A read that fails partway may already have set some fields, so all of them are
				// cleared again.
				Zero();
				return false;
			}
			return true;
		}

		public double PDOP { get { return DOPScaleFactor * pdop; } }
		public double TDOP { get { return DOPScaleFactor * tdop; } }
		public double HDOP { get { return DOPScaleFactor * hdop; } }
		public double VDOP { get { return DOPScaleFactor * vdop; } }
	}
}
