/*
 * Decodes a dilution-of-precision message into raw DOP values and two protection levels, and
 * exposes the horizontal, position and vertical DOP. SetFrom first clears the object and rejects
 * queries and messages of another type. It then reads the fields in a fixed order from the message
 * bytes. If any read throws, it clears the object again and returns false.
 */
#region using

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using IXMETRA;
using IXMETRA.IO;

using Lorlerix.API;

#endregion

namespace Lorlerix.Work.Septentrio
{
	//.....s....1....s....2....s....3....s....4....s....5....s....6....s....7....s....8....s....9....s....0....s....1....s....2.....

	/// <summary>
	/// Dilution of precision.
	/// </summary>

	public class DOP: GPSInfo, ISeptentrioInfo
	{
		public static readonly string Type = "DOP";
		public static readonly int Ident = 4001;
		public DOP() : base(Type) { }
		public static readonly Message Query = new Message(Type,true);
		private uint tow;
		private ushort wnc;
		private byte nrSV;
		private ushort pdop;
		private ushort tdop;
		private ushort hdop;
		private ushort vdop;
		private readonly ValidFloat hpl = new ValidFloat();
		private readonly ValidFloat vpl = new ValidFloat();
		/// <summary>
		/// Resets the DOP values, satellite count and protection levels; tow and wnc keep whatever
		/// the last decode left in them.
		/// </summary>
		public void Zero()
		{
			nrSV = 0;
			pdop = 0;
			tdop = 0;
			hdop = 0;
			vdop = 0;
			hpl.op_Assign(0f);
			vpl.op_Assign(0f);
		}
		[
		return: MarshalAs(UnmanagedType.U1)
		]
		public virtual bool SetFrom(Message message)
		{
			// Clearing first means a rejected query or foreign message leaves zeros rather than
			// the previous message's values.
			Zero();
			if(message.IsQuery) return false;
			if(message.GetType() != Type) return false;
			bool ok = true;
			try
			{
				using(OrderedBinaryReader reader = new OrderedBinaryReader(new BytesReader(message.Data),ByteOrder.PC))
				{
					When = message.When;
					tow = reader.ReadULong();
					wnc = reader.ReadUShort();
					nrSV = (byte)reader.ReadChar();
					// Read and discarded so that pdop and every field after it are taken from the
					// right position.
					sbyte reserved = (sbyte)reader.ReadChar();
					pdop = reader.ReadUShort();
					tdop = reader.ReadUShort();
					hdop = reader.ReadUShort();
					vdop = reader.ReadUShort();
					hpl.op_Assign(reader.ReadSingle());
					vpl.op_Assign(reader.ReadSingle());
				}
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				Zero();
				return false;
			}
			return ok;
		}
		/// <summary>
		/// Returns the stored unsigned value widened to int, with no scaling applied here.
		/// </summary>
		public int HDOP
		{
			get { return hdop; }
		}
		public int PDOP
		{
			get { return pdop; }
		}
		public int VDOP
		{
			get { return vdop; }
		}
	}
}
