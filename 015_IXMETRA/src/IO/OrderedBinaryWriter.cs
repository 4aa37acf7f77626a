using System;
using System.Text;
using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// BinaryWriter that writes numbers in a chosen byte order.
	/// </summary>

	public class OrderedBinaryWriter : BinaryWriter
	{
		/// <summary>
		/// Each numeric Write reads this at call time, so changing it between writes switches the
		/// order for later values only.
		/// </summary>
		public ByteOrder Order;
		
		/// <summary>
		/// Defaults to PC byte order.
		/// </summary>
		
		public OrderedBinaryWriter(Stream stream)
		: base(stream)
		{
			Order = ByteOrder.PC;
		}

		/// <summary>
		/// Also with order set.
		/// </summary>

		public OrderedBinaryWriter(Stream stream, ByteOrder order)
		: base(stream)
		{
			Order = order;
		}
		
		/// <summary>
		/// Also with encoding and order set.
		/// </summary>
		
		public OrderedBinaryWriter(Stream stream, Encoding encoding, ByteOrder order)
		: base(stream, encoding)
		{
			Order = order;
		}

		/// <summary>
		/// Allow bytes to be also written with a different versions.
		/// </summary>

		public void WriteByte(byte ch)
		{
			Write(ch);
		}

		/// <summary>
		/// Allow chars to be also written with a different version.
		/// </summary>
		
		public void WriteByte(char ch)
		{
			// The cast keeps only the low 8 bits. Example: '€' (0x20AC) is written as 0xAC.
			Write((byte) ch);
		}
		
		/// <summary>
		/// Ints as bytes because you won't remember the difference anyway.
		/// </summary>
		
		public void WriteByte(int z)
		{
			// Only the low 8 bits are kept. Example: 300 is written as 44.
			Write((byte) z);
		}

		/// <summary>
		/// Base framework method.
		/// </summary>
		
		public override void Write(byte ch)
		{
			// A single byte has no byte order, so this goes straight to the base.
			base.Write(ch);
		}

		/// <summary>
		/// Write double.
		/// </summary>

		public override void Write(double real)
		{
			byte[] b = new byte[8];
			Order.SetDouble(b, real);
			// The bytes are already laid out by Order. Write(byte[]) passes them through
			// unchanged.
			Write(b);
		}

		/// <summary>
		/// Write float.
		/// </summary>
		
		public override void Write(float single)
		{
			byte[] b = new byte[4];
			Order.SetFloat(b, single);
			Write(b);
		}
		
		/// <summary>
		/// Ints are presumed "long" ints.
		/// </summary>
		
		public override void Write(int z)
		{
			byte[] b = new byte[4];
			Order.SetLong(b, z);
			Write(b);
		}

		/// <summary>
		/// Same but unsigned.
		/// </summary>

		public override void Write(uint z)
		{
			byte[] b = new byte[4];
			Order.SetULong(b, z);
			Write(b);
		}

		/// <summary>
		/// Except this ones shorter.
		/// </summary>

		public override void Write(short z)
		{
			byte[] b = new byte[2];
			Order.SetShort(b, z);
			Write(b);
		}

		/// <summary>
		/// Unsigned short.
		/// </summary>

		public override void Write(ushort z)
		{
			byte[] b = new byte[2];
			Order.SetUShort(b, z);
			Write(b);
		}

		/// <summary>
		/// Writes 64-bit int.
		/// </summary>

		public override void Write(long z)
		{
			byte[] b = new byte[8];
			Order.SetHuge(b, z);
			Write(b);
		}

		/// <summary>
		/// For the string muncher.
		/// </summary>

		public override void Write(string str)
		{
			// Null and empty both write a zero prefix. ReadString returns string.Empty for it, so
			// null comes back as empty.
			if (string.IsNullOrEmpty(str))
			{
				WriteIntAsShort(0);
				return;
			}

			// The prefix counts UTF-8 bytes, not chars. Example: "é" has a prefix of 2.
			byte[] b = Encoding.UTF8.GetBytes(str);
			WriteIntAsShort(b.Length);
			Write(b);
		}

		/// <summary>
		/// Alias for Int.
		/// </summary>

		public void WriteLong(int z)
		{
			Write(z);
		}

		/// <summary>
		/// Alias for unsigned Int.
		/// </summary>

		public void WriteULong(uint z)
		{
			Write(z);
		}

		/// <summary>
		/// Alias for Short.
		/// </summary>

		public void WriteShort(short z)
		{
			Write(z);
		}

		/// <summary>
		/// Alias for unsigned Short.
		/// </summary>

		public void WriteUShort(ushort z)
		{
			Write(z);
		}

		/// <summary>
		/// Force write an int as a Short.  Hides cast.
		/// </summary>
		
		public void WriteIntAsShort(int z)
		{
			// The cast keeps the low 16 bits. Example: 40000 reads back as -25536, and 65536 is
			// written as 0.
			WriteShort((short) z);
		}

		/// <summary>
		/// Force write an int as a Long.  Does not hide cast (this is 32->32 after all).
		/// </summary>
		
		public void WriteIntAsLong(int z)
		{
			WriteLong(z);
		}

		/// <summary>
		/// Writes a DateTime as 32 bits of julian day number and 64 bits
		/// of seconds into the day.
		/// </summary>
		
		public void WriteDateTime(DateTime when)
		{
			// This must stay in step with ReadDateTime: the day number first, then the seconds.
			Date date = new Date(when);
			WriteIntAsLong(date.GetJulianDayNumber());
			// TimeOfDay.TotalSeconds is below 86400, and it goes through the ordered
			// Write(double).
			Write(when.TimeOfDay.TotalSeconds);
		}
	}
}
