using System;
using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// A device for reading data from a file.
	/// </summary>
	public class FileReaderDevice : Device
	{
		/// <summary>
		/// The read rate, in bytes per second.
		/// </summary>
		public int BytesPerSec;

		/// <summary>
		/// The minimum number of bytes to read before returning.
		/// </summary>
		public int MinimumRead;

		/// <summary>
		/// Initializes the FileReaderDevice class.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="bytesPerSec">The read rate, in bytes per second</param>
		/// <param name="minRead">The minimum number of bytes to read before returning.</param>
		public FileReaderDevice(string path, int bytesPerSec, int minRead)
		{
			// SetPath opens the file straight away; if it is missing or cannot be opened, the
			// device stays closed and no exception is thrown.
			SetPath(path);
			BytesPerSec = bytesPerSec;
			MinimumRead = minRead;
			// Starts the rate clock at construction, so the first Cycle may read a burst covering
			// all the time since then.
			when = new ClockTick();
		}


		#region Overrides

		/// <summary>
		/// Check to see if the file is open.
		/// </summary>
		public override bool IsOpen
		{
			get { return stream == null ? false : stream.CanRead; }
		}

		/// <summary>
		/// Close the device and release resources.
		/// </summary>
		public override void Close()
		{
			if (stream != null)
				stream.Close();
			stream = null;
			base.Close();
		}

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
			Bytes bytes = new Bytes();
			if (Receive(bytes))
				ReceiveBytes(bytes);
		}

		#endregion

		/// <summary>
		/// The current input file.
		/// </summary>
		public string Path { get { return path; } set { SetPath(value); } }

		/// <summary>
		/// Restart the file.
		/// </summary>
		public void ReStart()
		{
			if (stream != null && stream.CanSeek)
				stream.Position = 0;
		}


		#region Internal

		/// <summary>
		/// Set the input path.
		/// </summary>
		private bool SetPath(string inPath)
		{
			// 1) No change?
			if (inPath == Path)
				return false;
			// The old stream is closed before the new path is checked, so a bad path leaves the
			// device closed, and Path keeps its previous value.
			Close();

			// 2) Not Found?
			if (!File.Exists(inPath))
				return false;

			// 3) Open for read.
			try
			{
				stream = new FileStream(inPath, FileMode.Open,
						FileAccess.Read, FileShare.Read);
				path = inPath;
				return true;
			}
			catch (Exception )
			{
				stream = null;
			}
			return false;
		}

		/// <summary>
		/// Read bytes from the device, if any.
		/// </summary>
		private bool Receive(Bytes bytes)
		{
			// 1) Open?
			if (!IsOpen)
				return false;

			// 2) Read available?
			int avail = (int)(stream.Length - stream.Position);
			if (avail == 0)
				return false;

			// 3) Check clock.
			int elapsedMS = when.AgeMS;
			// This is the byte budget for the elapsed time. For example, 9600 B/s over 250 ms
			// gives 2400 bytes. The multiply is done in long before the divide, and the result is
			// capped to int range.
			int nread = (int)Math.Min((long)BytesPerSec * elapsedMS / 1000, int.MaxValue);
			// Returning early here does not advance the clock, so the budget keeps growing until
			// it reaches MinimumRead.
			if (nread < MinimumRead)
				return false;
			if (nread > avail)
				nread = avail;

			// 4) Read bytes.
			byte[] b = new byte[nread];
			int nr = stream.Read(b, 0, nread);
			if (nr != nread)
				return false;
			bytes.Add(b);
			// Bring time up to date.
			when.Tick += elapsedMS;
			return true;
		}

		private string path;
		private FileStream stream;
		private ClockTick when;

		#endregion
	}
}
