namespace IXMETRA.IO
{
	/// <summary>
	/// A device for reading data from an ALF Reader.
	/// </summary>
	public class ALFReaderDevice : Device
	{
		private ALFReader reader;
		private int handle;

		/// <summary>
		/// Initialize the class.
		/// </summary>
		/// <param name="_reader">The reader to read data from.</param>
		/// <param name="_handle">The messages to read.</param>
		public ALFReaderDevice(ALFReader _reader, int _handle)
		{
			reader = _reader;
			handle = _handle;
			// The subscription happens in the constructor and is never removed here, so the reader
			// keeps this device alive and delivering.
			reader.ByteData[handle] += new BytesHandler(ReceiveFromReader);
		}

		#region Overrides

		/// <summary>
		/// Sends the bytes as input to the device.
		/// </summary>
		public override void SendBytes(Bytes bytes)
		{
		}

		/// <summary>
		/// This method is called continuously to keep the device functioning.
		/// See the Device class for more information
		/// </summary>
		public override void Cycle()
		{
		}

		#endregion		

		/// <summary>
		/// Get bytes from device, and re-distribute to listeners.
		/// </summary>
		/// <param name="bytes">The bytes read from the device.</param>
		public void ReceiveFromReader(Bytes bytes)
		{
			ReceiveBytes(bytes);
		}

		/// <summary>
		/// Check to see if the file is open.
		/// </summary>
		public override bool IsOpen
		{
			// This is always false, even while data is arriving from the reader.
			get { return false; }
		}
	}
}
