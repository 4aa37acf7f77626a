using System;
using System.Text;
using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// Just for BinaryReader that predefines the order of the bytes.
	/// Multi-byte numbers are decoded with the chosen byte order.
	/// </summary>

	public class OrderedBinaryReader : BinaryReader
	{
		private ByteOrder order;
		
		/// <summary>
		/// Defaults to PC byte order.
		/// </summary>
		
		public OrderedBinaryReader(Stream stream)
		: base(stream)
		{
			order = ByteOrder.PC;
		}

		/// <summary>
		/// Also with order set.
		/// </summary>

		public OrderedBinaryReader(Stream stream, ByteOrder _order)
		: base(stream)
		{
			order = _order;
		}
		
		/// <summary>
		/// Also with encoding and order set.
		/// </summary>
		
		public OrderedBinaryReader(Stream stream, Encoding encoding, ByteOrder _order)
		: base(stream, encoding)
		{
			order = _order;
		}

		/// <summary>
		/// Reader double.
		/// </summary>
		
		public override double ReadDouble()
		{
			byte[] b = ReadBytes(8);
			return order.GetDouble(b);
		}

		/// <summary>
		/// Reader float.
		/// </summary>
		
		public override float ReadSingle()
		{
			byte[] b = ReadBytes(4);
			return order.GetFloat(b);
		}

		/// <summary>
		/// Read 64-bit int.
		/// </summary>
		
		public override long ReadInt64()
		{
			byte[] b = ReadBytes(8);
			return order.GetHuge(b);
		}

		/// <summary>
		/// Read 32-bit int.
		/// </summary>
		
		public override int ReadInt32()
		{
			byte[] b = ReadBytes(4);
			return order.GetLong(b);
		}

		/// <summary>
		/// Read 32-bit unsigned int.
		/// </summary>
		
		public override uint ReadUInt32()
		{
			byte[] b = ReadBytes(4);
			return order.GetULong(b);
		}

		/// <summary>
		/// Read 16-bit int.
		/// </summary>
		
		public override short ReadInt16()
		{
			byte[] b = ReadBytes(2);
			return order.GetShort(b);
		}

		/// <summary>
		/// Read 16-bit unsigned int.
		/// </summary>
		
		public override ushort ReadUInt16()
		{
			byte[] b = ReadBytes(2);
			return order.GetUShort(b);
		}
		
		/// <summary>
		/// Read 64-bit int.
		/// </summary>
		
		public long ReadHuge()
		{
			return ReadInt64();
		}

		/// <summary>
		/// Read 32-bit int.
		/// </summary>
		
		public int ReadLong()
		{
			return ReadInt32();
		}
		
		/// <summary>
		/// Read 32-bit unsigned int.
		/// </summary>
		
		public uint ReadULong()
		{
			return ReadUInt32();
		}
		
		/// <summary>
		/// Read 16-bit int.
		/// </summary>
		
		public short ReadShort()
		{
			return ReadInt16();
		}
		
		/// <summary>
		/// Read 16-bit unsigned int.
		/// </summary>
		
		public ushort ReadUShort()
		{
			return ReadUInt16();
		}
		
		/// <summary>
		/// Read 8-bit int as int.
		/// </summary>
		
		public int ReadIntAsByte()
		{
			// ReadByte gives 0..255, so this is never negative.
			return ReadByte();
		}

		/// <summary>
		/// Read 16-bit int as int.
		/// </summary>
		
		public int ReadIntAsShort()
		{
			// This is a signed 16-bit read, so 0xFFFF comes back as -1, not 65535.
			return ReadInt16();
		}

		/// <summary>
		/// Read 32-bit int as int.
		/// </summary>
		
		public int ReadIntAsLong()
		{
			return ReadInt32();
		}

		/// <summary>
		/// Always hits 16 bits for the length.  Even if the string is empty.
		/// </summary>
		
		public override string ReadString()
		{
			// The prefix is signed, so the most it can carry is 32767 bytes. A zero or negative
			// prefix returns empty and reads nothing more.
			int numBytes = ReadIntAsShort();

			if (numBytes <= 0)
			{
				return string.Empty;
			}

			byte[] b = ReadBytes(numBytes);
			// This is always UTF-8, whatever encoding was given to the constructor, to match
			// OrderedBinaryWriter.Write(string).
			return Encoding.UTF8.GetString(b, 0, numBytes);
		}

		/// <summary>
		/// Custom read of a DateTime object which is always 32+64 bits
		/// for the date and time, respectively.
		/// </summary>

		public DateTime ReadDateTime()
		{
			// The field order must match WriteDateTime: a 32-bit day number, then a 64-bit double
			// of seconds, both in the current byte order.
			int julian = ReadIntAsLong();
			double time = ReadDouble();
			Date when = new Date(julian);
			// The seconds are added to the DateTime for that day number. Example: 5400.0 adds 1 h
			// 30 min.
			return when.AsDateTime + TimeSpan.FromSeconds(time);
		}

		/// <summary>
		/// Get/set order.
		/// </summary>
		
		public ByteOrder Order
		{
			get
			{
				return order;
			}
			set
			{
				// Changing the order only affects reads made after this point.
				order = value;
			}
		}
	}
}
