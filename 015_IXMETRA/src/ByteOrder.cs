using System;

namespace IXMETRA
{
	/// <summary>
	/// Describes the byte ordering of an integer type.
	/// </summary>
	public struct ByteOrder
	{
		/// <summary>
		/// Only two orderings exist; every named instance below maps onto one of these two values.
		/// </summary>
		public enum Type
		{
			tPC = 0,
			tUnix = 1,
		}

		/// <summary>
		/// These fields are public static and not readonly, so any caller can reassign them and
		/// change what the alias means everywhere.
		/// </summary>
		public static ByteOrder PC = new ByteOrder(Type.tPC);
		public static ByteOrder Unix = new ByteOrder(Type.tUnix);

		/// <summary>
		/// PC, LittleEndian and Intel share tPC; Unix, BigEndian, Motorola and Network share tUnix.
		/// </summary>
		public static ByteOrder LittleEndian = new ByteOrder(Type.tPC);
		public static ByteOrder BigEndian = new ByteOrder(Type.tUnix);

		public static ByteOrder Intel = new ByteOrder(Type.tPC);
		public static ByteOrder Motorola = new ByteOrder(Type.tUnix);
		public static ByteOrder Network = new ByteOrder(Type.tUnix);

		/// <summary>
		/// Defaults to tPC, so on a machine whose BitConverter is big-endian the results are wrong
		/// until SetSystem is called.
		/// </summary>
		private static Type System = Type.tPC;

		/// <summary>
		/// Set the byte order of the local system.
		/// </summary>
		public static void SetSystem(Type _type)
		{
			// This is process-wide state: changing it flips IsSystemType for every existing
			// ByteOrder at once.
			System = _type;
		}


		public const int DoubleSize = 8;
		public const int FloatSize = 4;
		public const int IntSize = 4;
		/// <summary>
		/// LongSize is 4 because "long" here means a 32-bit int; the 64-bit type is called Huge.
		/// </summary>
		public const int LongSize = 4;
		public const int HugeSize = 8;
		public const int ShortSize = 2;
		public const int ByteSize = 1;

		/// <summary>
		/// Initializes the ByteOrder struct.
		/// </summary>
		public ByteOrder(Type _type)
		{
			type = _type;
		}

		/// <summary>
		/// Copy the byte order.
		/// </summary>
		public void Copy(ByteOrder bo)
		{
			type = bo.type;
		}

		/// <summary>
		/// Process a double precision value from a byte buffer.
		/// </summary>
		public double GetDouble(byte[] buffer)
		{
			return GetDouble(buffer, 0);
		}

		/// <summary>
		/// Process a floating-point value from a byte buffer.
		/// </summary>
		public float GetFloat(byte[] buffer)
		{
			return GetFloat(buffer, 0);
		}

		/// <summary>
		/// Process a long integer value from a byte buffer.
		/// </summary>
		public int GetLong(byte[] buffer)
		{
			return GetLong(buffer, 0);
		}

		/// <summary>
		/// Process an unsigned long integer value from a byte buffer.
		/// </summary>
		public uint GetULong(byte[] buffer)
		{
			return GetULong(buffer, 0);
		}

		/// <summary>
		/// Process a short integer value from a byte buffer.
		/// </summary>
		public short GetShort(byte[] buffer)
		{
			return GetShort(buffer, 0);
		}

		/// <summary>
		/// Process an unsigned short integer value from a byte buffer.
		/// </summary>
		public ushort GetUShort(byte[] buffer)
		{
			return GetUShort(buffer, 0);
		}

		/// <summary>
		/// Process a huge integer value from a byte buffer.
		/// </summary>
		public long GetHuge(byte[] buffer)
		{
			return GetHuge(buffer, 0);
		}

		#region Previous

		/// <summary>
		/// Process a double precision value from a byte buffer.
		/// </summary>
		public double GetDouble(byte[] buffer, int offset)
		{
			// When the order matches the system, BitConverter reads in place with no copy;
			// otherwise the bytes are reversed into a temporary array read from index 0.
			if (IsSystemType)
				return BitConverter.ToDouble(buffer, offset);
			return BitConverter.ToDouble(Reverse(buffer, offset, DoubleSize), 0);
		}

		/// <summary>
		/// Process a floating-point value from a byte buffer.
		/// </summary>
		public float GetFloat(byte[] buffer, int offset)
		{
			if (IsSystemType)
				return BitConverter.ToSingle(buffer, offset);
			return BitConverter.ToSingle(Reverse(buffer, offset, FloatSize), 0);
		}

		/// <summary>
		/// Process a long integer value from a byte buffer.
		/// </summary>
		public int GetLong(byte[] buffer, int offset)
		{
			if (IsSystemType)
				return BitConverter.ToInt32(buffer, offset);
			return BitConverter.ToInt32(Reverse(buffer, offset, LongSize), 0);
		}

		/// <summary>
		/// Process an unsigned long integer value from a byte buffer.
		/// </summary>
		public uint GetULong(byte[] buffer, int offset)
		{
			if (IsSystemType)
				return BitConverter.ToUInt32(buffer, offset);
			return BitConverter.ToUInt32(Reverse(buffer, offset, LongSize), 0);
		}

		/// <summary>
		/// Process a short integer value from a byte buffer.
		/// </summary>
		public short GetShort(byte[] buffer, int offset)
		{
			if (IsSystemType)
				return BitConverter.ToInt16(buffer, offset);
			return BitConverter.ToInt16(Reverse(buffer, offset, ShortSize), 0);
		}

		/// <summary>
		/// Process an unsigned short integer value from a byte buffer.
		/// </summary>
		public ushort GetUShort(byte[] buffer, int offset)
		{
			if (IsSystemType)
				return BitConverter.ToUInt16(buffer, offset);
			return BitConverter.ToUInt16(Reverse(buffer, offset, ShortSize), 0);
		}

		/// <summary>
		/// Process a huge integer value from a byte buffer.
		/// </summary>
		public long GetHuge(byte[] buffer, int offset)
		{
			if (IsSystemType)
				return BitConverter.ToInt64(buffer, offset);
			return BitConverter.ToInt64(Reverse(buffer, offset, HugeSize), 0);
		}

		#endregion
				

		/// <summary>
		/// Process a double precision value as bytes in a buffer.
		/// </summary>
		public void SetDouble(byte[] buffer, double d)
		{
			SetDouble(buffer, 0, d);
		}

		/// <summary>
		/// Process a floating-point value as bytes in a buffer.
		/// </summary>
		public void SetFloat(byte[] buffer, float f)
		{
			SetFloat(buffer, 0, f);
		}

		/// <summary>
		/// Process a long integer value as bytes in a buffer.
		/// </summary>
		public void SetLong(byte[] buffer, int l)
		{
			SetLong(buffer, 0, l);
		}

		/// <summary>
		/// Process an unsigned long integer value as bytes in a buffer.
		/// </summary>
		public void SetULong(byte[] buffer, uint ul)
		{
			SetULong(buffer, 0, ul);
		}

		/// <summary>
		/// Process a short integer value as bytes in a buffer.
		/// </summary>
		public void SetShort(byte[] buffer, short s)
		{
			SetShort(buffer, 0, s);
		}

		/// <summary>
		/// Process an unsigned short integer value as bytes in a buffer.
		/// </summary>
		public void SetUShort(byte[] buffer, ushort us)
		{
			SetUShort(buffer, 0, us);
		}

		/// <summary>
		/// Process a huge integer value as bytes in a buffer.
		/// </summary>
		public void SetHuge(byte[] buffer, long huge)
		{
			SetHuge(buffer, 0, huge);
		}


		/// <summary>
		/// Process a double precision value as bytes in a buffer.
		/// </summary>
		public void SetDouble(byte[] buffer, int offset, double d)
		{
			byte[] a = BitConverter.GetBytes(d);
			// BitConverter.GetBytes yields system order, so the bytes are reversed only when this
			// order differs from the system.
			CopyToBuffer(buffer, offset, DoubleSize, a, !IsSystemType);
		}

		/// <summary>
		/// Process a floating-point value as bytes in a buffer.
		/// </summary>
		public void SetFloat(byte[] buffer, int offset, float f)
		{
			byte[] a = BitConverter.GetBytes(f);
			CopyToBuffer(buffer, offset, FloatSize, a, !IsSystemType);
		}

		/// <summary>
		/// Process a long integer value as bytes in a buffer.
		/// </summary>
		public void SetLong(byte[] buffer, int offset, int l)
		{
			byte[] a = BitConverter.GetBytes(l);
			CopyToBuffer(buffer, offset, LongSize, a, !IsSystemType);
		}

		/// <summary>
		/// Process an unsigned long integer value as bytes in a buffer.
		/// </summary>
		public void SetULong(byte[] buffer, int offset, uint ul)
		{
			byte[] a = BitConverter.GetBytes(ul);
			CopyToBuffer(buffer, offset, LongSize, a, !IsSystemType);
		}

		/// <summary>
		/// Process a short integer value as bytes in a buffer.
		/// </summary>
		public void SetShort(byte[] buffer, int offset, short s)
		{
			byte[] a = BitConverter.GetBytes(s);
			CopyToBuffer(buffer, offset, ShortSize, a, !IsSystemType);
		}

		/// <summary>
		/// Process an unsigned short integer value as bytes in a buffer.
		/// </summary>
		public void SetUShort(byte[] buffer, int offset, ushort us)
		{
			byte[] a = BitConverter.GetBytes(us);
			CopyToBuffer(buffer, offset, ShortSize, a, !IsSystemType);
		}

		/// <summary>
		/// Process a huge integer value as bytes in a buffer.
		/// </summary>
		public void SetHuge(byte[] buffer, int offset, long huge)
		{
			byte[] a = BitConverter.GetBytes(huge);
			CopyToBuffer(buffer, offset, HugeSize, a, !IsSystemType);
		}



		#region Internal

		/// <summary>
		/// Compares against the static System field, so the answer depends on the last SetSystem
		/// call rather than on this instance alone.
		/// </summary>
		public bool IsSystemType { get { return (type == System); } }

		/// <summary>
		/// Returns a new array holding buffer[offset..offset+length) back to front; for example
		/// bytes 01 02 03 04 become 04 03 02 01. The caller must ensure offset+length does not
		/// exceed the buffer length, or the indexer throws.
		/// </summary>
		private byte[] Reverse(byte[] buffer, int offset, int length)
		{
			byte[] a = new byte[length];
			for (int i = 0; i < length; i++)
				a[i] = buffer[offset + (length - 1 - i)];
			return a;
		}

		private void CopyToBuffer(byte[] buffer, int offset, int length, byte[] source, bool reverse)
		{
			if (reverse)
			{
				// Writes source[0] to the last slot of the window and moves backwards, so the
				// destination holds the value in reversed order without a temporary array.
				int index = offset + length - 1;
				for (int i = 0; i < length; i++)
					buffer[index-i] = source[i];
			}
			else
			{
				for (int i = 0; i < length; i++)
					buffer[offset + i] = source[i];
			}
		}

		/// <summary>
		/// A default-constructed struct has type 0, which is tPC.
		/// </summary>
		private Type type;

		#endregion
	}
}
