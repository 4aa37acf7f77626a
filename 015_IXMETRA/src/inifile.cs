using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace IXMETRA
{
    /// A class that keeps track of our various public ini-file related things.
	public class IniFile
	{
		// Platform invocation methods to read and write to the ini file.
		[DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Auto)]
		public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
		/// <summary>
		/// CharSet.Auto picks the Unicode API entry points on Windows NT-based systems.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Auto)]
		public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        // Constructor.
		public IniFile(string _path)
		{
			path = _path;
		}

        // For writing to the ini file. The value will be stored as a string representation of the object (which we'll read back later whatever the original type).
        public virtual void WriteValue(string section, string key, string value)
		{
			// A null key or value makes the Win32 API delete the key or section rather than write
			// it.
			WritePrivateProfileString(section, key, value, this.path);
		}
        public virtual void WriteValue(string section, string key, object value)
		{
			// A null value throws a NullReferenceException before anything is written.
			WritePrivateProfileString(section, key, value.ToString(), this.path);
		}

        // For reading back data from the ini file.
        public virtual string ReadValue(string section, string key)
		{
			StringBuilder output = new StringBuilder(255);
			// The read is limited to 255 buffer characters, so longer values come back cut short.
			// A missing key gives an empty string.
			GetPrivateProfileString(section, key, "", output, 255, this.path);
			return output.ToString();
		}

		// Current path to use for our file.
		public string path;
	}

	/// Extend the IniFIle class by caching values read back from the ini file.
	/// Provide a convenient way to group a bunch of operations together and hence prevent spurious reading or writing.
	public class CachedIniFile : IniFile
	{
		/// Constructor.
		public CachedIniFile(string _path) : base(_path)
		{
		}

        /// Write a value to the file, but keep a copy in the cache as well for convenience.
        public override void WriteValue(string section, string key, string value)
		{
			// Split the section and key covertly.
			string full = section + "!!" + key;

			// Store the bits of data in our cache.
			this.cache[full] = value;

			// Write to the file.
			base.WriteValue(section, key, value);
		}

        /// Write a value to the file, but keep a copy in the cache as well for convenience.
        public override void WriteValue(string section, string key, object value)
		{
			// Split the section and key covertly.
			string full = section + "!!" + key;

			// Store the bits of data in our cache.
			this.cache[full] = value.ToString();

			// Write to the file.
			base.WriteValue(section, key, value);
		}

		/// Read a value at some point, but check if it's already known first.
		public override string ReadValue(string section, string key)
		{
			// Split the section and key covertly.
			string full = section + "!!" + key;

			// Read only if it hasn't yet been cached.
			if (this.cache.ContainsKey(full) == false)
			{
				// A missing key is cached as empty, so later changes to the file aren't seen until
				// ClearCache.
				this.cache[full] = base.ReadValue(section, key);
			}

			// Return the string.
			return this.cache[full];
		}

		/// Clear the cache.
		public void ClearCache()
		{
			this.cache.Clear();
		}

		// The cache of values already read or written.
		Dictionary<string, string> cache = new Dictionary<string, string>();
	}
}
