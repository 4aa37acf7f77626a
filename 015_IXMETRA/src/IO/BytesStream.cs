using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// Base class for any streamable stream.  Set toRead and it sure
	/// better be from and you better not try to write to it.  Toggle
	/// the flag and it goes the other way.  Or don't because why would
	/// you use this class for something besides data in memory?  They
	/// got lots of other streams for that kinda thing.
	/// </summary>

	public class BytesStream : Stream
	{
		public Bytes TheBytes;
		protected bool IsReader;
		private int position;

		/// <summary>
		/// Creator.
		/// </summary>
		
		public BytesStream(Bytes bytes, bool toRead)
		{
			TheBytes = bytes;
			IsReader = toRead;
			// A writer starts at the end, so new writes are added after any bytes already held. A
			// reader starts at zero.
			position = toRead ? 0 : TheBytes.Length;
		}

		/// <summary>
		/// True assuming reader.
		/// </summary>
		
		public override bool CanRead
		{
			get
			{
				return IsReader;
			}
		}

		/// <summary>
		/// True assuming writer.
		/// </summary>
		
		public override bool CanWrite
		{
			get
			{
				return !IsReader;
			}
		}

		/// <summary>
		/// Yes.
		/// </summary>
		
		public override bool CanSeek
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// No.
		/// </summary>
		
		public override bool CanTimeout
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Length.
		/// </summary>
		
		public override long Length
		{
			get	
			{
				return TheBytes.Length;
			}
		}

		/// <summary>
		/// Set and get position.
		/// </summary>
		
		public override long Position
		{
			get
			{
				return position;
			}
			set
			{
				Seek(value, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Flush.  Which doesn't really do anything, but it's here for the
		/// same generic object that doesn't really exist.
		/// </summary>
		
		public override void Flush()
		{
		}

		/// <summary>
		/// Read bytes.
		/// </summary>
		
		public override int Read(byte[] buffer, int offset, int count)
		{
			// The count is cut down to the bytes left, so at the end this returns 0, which Stream
			// users take as end of stream.
			int max = TheBytes.Length - position;
			int use = (max < count) ? max : count;
			byte[] data = TheBytes.Data;

			for (int i = 0; i < use; i++)
			{
				buffer[offset + i] = data[position + i];
			}

			position += use;
			return use;
		}

		/// <summary>
		/// Write bytes.
		/// </summary>

		public override void Write(byte[] buffer, int offset, int count)
		{
			int end = position + count;

			// The buffer is grown through the Length setter before copying. Data must then hold at
			// least end bytes, because the loop indexes up to it.
			if (end > TheBytes.Length)
			{
				TheBytes.Length = end;
			}

			byte[] data = TheBytes.Data;

			for (int i = 0; i < count; i++)
			{
				data[position + i] = buffer[offset + i];
			}

			position += count;
		}

		/// <summary>
		/// Treats them like seeking, which you can do.
		/// </summary>
		
		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
			case SeekOrigin.Begin:
				// Offsets are cast to int, so long values beyond int range wrap before clamping.
				position = (int) offset;
				break;
			case SeekOrigin.End:
				position = TheBytes.Length + (int) offset;
				break;
			default:
				position += (int) offset;
				break;
			}

			// Every seek, including setting Position, is clamped to 0..Length, so position never
			// passes the end. Example: Seek(10, End) on 4 bytes gives 4.
			if (position < 0)
			{
				position = 0;
			}
			else if (position > TheBytes.Length)
			{
				position = TheBytes.Length;
			}

			return position;
		}

		/// <summary>
		/// Weirdly called by BinaryWriter::Write(string) in fact
		/// to make sure there is space.
		/// </summary>

		public override void SetLength(long value)
		{
			TheBytes.Length = (int) value;
		}

		/// <summary>
		/// Okay fine.  16-bit counter now.
		/// </summary>
		
		public static int StringBytesRequired(string str)
		{
			// Two bytes of 16-bit length prefix plus one byte per char. Example: "abc" needs 2 + 3
			// = 5.
			return 2 + str.Length;
		}
	}
}
