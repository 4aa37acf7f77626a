namespace IXMETRA.IO
{
	/// <summary>
	/// Set bytes and a read/writer and sure, it's ok to set it
	/// to writeonly, but what a waste.
	/// </summary>
	
	public class BytesWriter : BytesStream
	{
		/// <summary>
		/// Creator.
		/// </summary>
		
		public BytesWriter(Bytes bytes) : base(bytes, false)
		{
		}

		/// <summary>
		/// Writeonly.
		/// </summary>
		
		public override int Read(byte[] buffer, int offset, int count)
		{
			// This always reports 0 bytes, so anything reading this stream sees an immediate end
			// of stream.
			return 0;
		}
	}
}
