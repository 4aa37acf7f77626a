/*
 * Decodes a GPS UTC message into a time of issue, the A0 and A1 terms and the leap second fields,
 * and passes them on as a UTC object. SetFrom reads the bytes in a fixed order and stores them
 * through the properties. It clears all fields via Zero when the time is a sentinel or a read
 * throws. Extract and GetUTC copy whatever the properties hold at that moment.
 */
#region using

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

#endregion

namespace Lorlerix.Work.Septentrio
{
	//.....s....1....s....2....s....3....s....4....s....5....s....6....s....7....s....8....s....9....s....0....s....1....s....2.....

	/// <summary>
	/// GPS UTC.
	/// </summary>

	public class GPSUtc: GPSInfo, ISeptentrioInfo
	{
		public static readonly string Type = "GPSUtc";
		public static readonly int Ident = 5894;
		public GPSUtc() : base(Type) { }
		public static readonly Message Query = new Message(Type,true);
		private GPSTime toi;
		private double a0;
		private double a1;
		private int dtLS;
		private double tot;
		private int wnT;
		private int wnLSF;
		private int dn;
		private int dtLSF;
		public void Zero()
		{
			TOI = GPSTime.Zero;
			A0 = 0;
			A1 = 0;
			DtLS = 0;
			Tot = 0;
			WnT = 0;
			WnLSF = 0;
			Dn = 0;
			DtLSF = 0;
		}
		[
		return: MarshalAs(UnmanagedType.U1)
		]
		public virtual bool SetFrom(Message message)
		{
			// ok turns false on a sentinel tow or wnc or on an exception; the later fields are
			// still read, and the check at the end clears them.
			bool ok = true;
			try
			{
				ushort wnc;
				uint tow;
				using(OrderedBinaryReader reader = new OrderedBinaryReader(new BytesReader(message.Data),ByteOrder.PC))
				{
					When = message.When;
					tow = reader.ReadULong();
					if(tow == uint.MaxValue) ok = false;
					wnc = reader.ReadUShort();
					if(wnc == ushort.MaxValue) ok = false;
					// tow counts thousandths of a second, so tow = 86400000 gives 86400.0.
					GPSTime gpsToI = new GPSTime(wnc,tow*0.001);
					TOI = gpsToI;
					// These two bytes are consumed so that A1 starts at the right position; their
					// values are not stored.
					byte a0,b0;
					a0 = reader.ReadByte();
					b0 = reader.ReadByte();
					// A1 is read as a 4-byte float before A0 as an 8-byte double; swapping these
					// two reads would shift every later field.
					ValidFloat A1 = new ValidFloat(reader.ReadSingle());
					ValidDouble A0 = new ValidDouble(reader.ReadDouble());
					uint tot = reader.ReadULong();
					byte wnT = reader.ReadByte();
					// The read value is cast to sbyte, so a byte above 127 turns negative: 0xFE
					// gives -2, within -128 to 127.
					sbyte dtLS = (sbyte)reader.ReadChar();
					byte WnLSF = reader.ReadByte();
					byte dn = reader.ReadByte();
					sbyte dtLSF = (sbyte)reader.ReadChar();
					// The locals A0, A1 and WnLSF share the property names, so this. is what
					// selects the property.
					this.WnT = wnT;
					this.WnLSF = WnLSF;
					this.A0 = A0;
					this.A1 = A1;
					this.Tot = tot;
					this.Dn = dn;
					this.DtLS = dtLS;
					this.DtLSF = dtLSF;
				}
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				ok = false;
			}
			if(!ok) Zero();
			return ok;
		}
		[
		return: MarshalAs(UnmanagedType.U1)
		]
		public bool Extract(UTC almUTC)
		{
			GPSTime gpsToI = TOI;
			almUTC.ToI = gpsToI;
			almUTC.A0 = A0;
			almUTC.A1 = A1;
			almUTC.ToT = Tot;
			almUTC.WnT = WnT;
			almUTC.WnLSF = WnLSF;
			almUTC.Dn = Dn;
			almUTC.DtLS = DtLS;
			almUTC.DtLSF = DtLSF;
			return true;
		}
		public UTC GetUTC()
		{
			UTC utc = new UTC();
			if(Extract(utc)) return utc;
			return null;
		}
		public GPSTime TOI
		{
			get { return toi; }
			set { toi = value; }
		}
		public double A0
		{
			get { return a0; }
			set { a0 = value; }
		}
		public double A1
		{
			get { return a1; }
			set { a1 = value; }
		}
		public int DtLS
		{
			get { return dtLS; }
			set { dtLS = value; }
		}
		public double Tot
		{
			get { return tot; }
			set { tot = value; }
		}
		public int WnT
		{
			get { return wnT; }
			set { wnT = value; }
		}
		public int WnLSF
		{
			get { return wnLSF; }
			set { wnLSF = value; }
		}
		public int Dn
		{
			get { return dn; }
			set { dn = value; }
		}
		public int DtLSF
		{
			get { return dtLSF; }
			set { dtLSF = value; }
		}
	}
}
