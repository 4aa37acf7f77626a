/*
 * Frees disk space by deleting .alf files. DiskSpace holds a byte count built from binary KB, MB
 * or GB units. DiskSpaceMonitor.CleanUp deletes files in ascending name order while the drive's
 * free space is at or below that reserve.
 */
using System;
using System.IO;

namespace IXMETRA.IO
{
	public class DiskSpace
	{
		long bytes;
		
		public DiskSpace(long _bytes)
		{
			bytes = _bytes;
		}

		public long Bytes
		{
			get { return bytes; }
		}
		
		public static DiskSpace FromGB(double gb)
		{
			// For example, FromGB(1.5) gives 1610612736 bytes; any fraction of a byte is
			// truncated.
			return new DiskSpace((long)(gb * 1024.0 * 1024.0 * 1024.0));
		}

		public static DiskSpace FromMB(double mb)
		{
			return new DiskSpace((long)(mb * 1024.0 * 1024.0));
		}

		public static DiskSpace FromKB(double kb)
		{
			return new DiskSpace((long)(kb * 1024.0));
		}
	}

	public class DiskSpaceMonitor
	{
		string dir;
		DiskSpace reserveDisk;

		public DiskSpaceMonitor(string _dir, DiskSpace _reserveDisk)
		{
			dir = _dir;
			reserveDisk = _reserveDisk;
		}
		
		public void CleanUp()
		{
			long reserve = reserveDisk.Bytes;

			try
			{
				DriveInfo driveInfo = new DriveInfo(dir);
				if (driveInfo.AvailableFreeSpace > reserve)	return;

				string[] files = System.IO.Directory.GetFiles(dir,"*.alf");
				// Sort to get earliest session file first
				System.Array.Sort(files);

				// Free space is read again before each delete, so deletion stops once the reserve
				// is exceeded. Any exception ends the cleanup without an error reaching the
				// caller.
				for (int i = 0, end = files.Length; i < end; ++i)
				{
					if (driveInfo.AvailableFreeSpace <= reserve)
						File.Delete(files[i]);
				}
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Debug.Assert(false, e.Message);
				return;
			}
		}
	}
}
