namespace IXMETRA.IO
{
	/// <summary>
	/// Set bytes and a read/writer and sure, it's ok to set it
	/// to readonly.  Writes are ignored.
	/// </summary>
	
	public class BytesReader : BytesStream
	{
		/// <summary>
		/// Creator.
		/// </summary>
		
		public BytesReader(Bytes bytes) : base(bytes, true)
		{
		}

		/// <summary>
		/// Readonly.
		/// </summary>
		
		public override void Write(byte[] buffer, int offset, int count)
		{
		}
	}
}
