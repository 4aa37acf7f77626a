using System;
using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// A device for writing data to a file.
	/// </summary>
	public class FileWriterDevice : Device
	{
		/// <summary>
		/// Initializes the FileWriterDevice class.
		/// </summary>
		public FileWriterDevice(string path)
		{
			SetPath(path);
		}

		#region Overrides

		/// <summary>
		/// Check to see if the file is open.
		/// </summary>
		public override bool IsOpen
		{
			// Open simply means a stream exists, so after a failed SetPath the device reports
			// closed.
			get { return (stream != null); }
		}

		/// <summary>
		/// Close the device and release resources.
		/// </summary>
		public override void Close()
		{
			if (IsOpen)
			{
				stream.Close();
				stream = null;
			}
			base.Close();
		}

		/// <summary>
		/// Sends the bytes as input to the device (in this case, output to the file).
		/// </summary>
		public override void SendBytes(Bytes bytes)
		{
			// Throws if no file is open, because stream is null.
			stream.Write(bytes.Data, 0, bytes.Length);
		}

		/// <summary>
		/// This method is called continuously to keep the device functioning.
		/// See the Device class for more information.
		/// </summary>
		public override void Cycle()
		{
			// Nothing To Do
		}

		#endregion

		/// <summary>
		/// The current output file.
		/// </summary>
		public string Path { get { return path; } set { SetPath(value); } }


		#region Internal

		/// <summary>
		/// Set the output path.
		/// </summary>
		private bool SetPath(string inPath)
		{
			// 1) No change?
			if (inPath == Path)
				return false;
			// The current file is closed before the new path is validated, so an empty or bad path
			// leaves nothing open.
			Close();

			// 2) Ensure the target directory exists.
			if (String.IsNullOrEmpty(inPath))
				return false;
			// Missing parent directories are created so that FileMode.Create does not fail on a
			// new folder.
			string s = System.IO.Path.GetDirectoryName(inPath);
			if (!String.IsNullOrEmpty(s) && !Directory.Exists(s))
				Directory.CreateDirectory(s);

			// 3) Open for write.
			try
			{
				// FileMode.Create truncates any existing file, and FileShare.None blocks other
				// openers until Close.
				stream = new FileStream(inPath, FileMode.Create,
						FileAccess.Write, FileShare.None);
				path = inPath;
				return true;
			}
			catch (Exception )
			{
				stream = null;
			}
			return false;
		}

		private string path;
		private FileStream stream;

		#endregion
	}
}
