/*
 * Describes ALF streams and reads and writes those descriptions with BinaryReader and
 * BinaryWriter. An ALFStream records a 16-bit handle, a data type, a component type, a component
 * Index and a component name. ALFStreamSet keeps an ordered list of streams, prefixed on disk by a
 * 16-bit count, and finds entries by index or name. The static Type and Index values name the
 * known data and device kinds.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Developer = IXMETRA.Developer;

using System.Windows.Forms;

namespace IXMETRA.IO
{
	using FullStreamID = System.UInt16;

	public class ALFStream
	{
		/// <summary>
		/// Only Ident and Name are written and read, so ReadFrom leaves Description as it was,
		/// which is empty for a new Type.
		/// </summary>
		public class Type
		{
			public Int32 Ident;
			public string Name;
			public string Description;

			public Type()
			{
				Ident = 0;
				Name = string.Empty;
				Description = string.Empty;
			}

			public Type(Int32 ident, string name)
			{
				Ident = ident;
				Name = name;
				Description = string.Empty;
			}

			public Type(Int32 ident, string name, string description)
			{
				Ident = ident;
				Name = name;
				Description = description;
			}

			/// <summary>
			/// _type must be non-null. All three fields must match, using case-sensitive
			/// string.Compare.
			/// </summary>
			public bool IsTheSameAs(Type _type)
			{
				if (Ident != _type.Ident)
					return false;
				if (string.Compare(Name, _type.Name) != 0)
					return false;
				if (string.Compare(Description, _type.Description) != 0)
					return false;
				return true;
			}
			public void ReadFrom(System.IO.BinaryReader reader)
			{
				Ident = reader.ReadInt32();
				Name = reader.ReadString();
			}

			public void WriteTo(System.IO.BinaryWriter writer)
			{
				writer.Write(Ident);
				writer.Write(Name);
			}

			public void Copy(Type toCopy)
			{
				Ident = toCopy.Ident;
				Name = toCopy.Name;
				Description = toCopy.Description;
			}
		}

		/// <summary>
		/// The Glonass and GPS data and device kinds share a Name, so only Ident tells them apart.
		/// </summary>
		public static readonly ALFStream.Type IODataType = new ALFStream.Type(Developer.Stan.GenerateID(new Date(9, Month.July, 2004), 1), "IO Data");
		public static readonly ALFStream.Type IODeviceType = new ALFStream.Type(Developer.Stan.GenerateID(new Date(31, Month.July, 2004), 1), "IO Device");
		public static readonly ALFStream.Type AlmanacDataType = new ALFStream.Type(Developer.Stan.GenerateID(new Date(16, Month.November, 2004), 3), "Almanac Data");
		public static readonly ALFStream.Type GloNavDataType = new ALFStream.Type(Developer.Sean.GenerateID(new Date(6, Month.September, 2006), 1), "Glonass Ephemeris");
		public static readonly ALFStream.Type GPSNavDataType = new ALFStream.Type(Developer.Stan.GenerateID(new Date(8, Month.November, 2004), 3), "GPS Ephemeris");
		public static readonly ALFStream.Type AlmanacDeviceType = new ALFStream.Type(Developer.Stan.GenerateID(new Date(16, Month.November, 2004), 1), "Almanac");
		public static readonly ALFStream.Type GloNavDeviceType = new ALFStream.Type(Developer.Sean.GenerateID(new Date(6, Month.September, 2006), 3), "Glonass Ephemeris");
		public static readonly ALFStream.Type GPSNavDeviceType = new ALFStream.Type(Developer.Stan.GenerateID(new Date(8, Month.November, 2004), 2), "GPS Ephemeris");

		/// <summary>
		/// RTCMIOBaseIndex has four parts; the others have two.
		/// </summary>
		public static readonly Index AlmanacIndex = new Index(0, 104);
		public static readonly Index GPSNavIndex = new Index(0, 103);
		public static readonly Index GloNavIndex = new Index(0, 120);
		public static readonly Index GNSSIOBaseIndex = new Index(0, 105);
		public static readonly Index RTCMIOBaseIndex = new Index(0, 107, 100, 1);
		/// <summary>
		/// Starts at -1. It is stored as Int16, so a value such as 40000 is written as -25536.
		/// </summary>
		public Int32 Handle;
		public Type DataType;
		public Type CompType;
		public Index CompIndex;
		public string CompName;

		public ALFStream()
		{
			Handle = -1;
			DataType = new Type();
			CompType = new Type();
			CompIndex = new Index();
			CompName = string.Empty;
		}

		/// <summary>
		/// The read order must match WriteTo: handle, data type, component type, index, name.
		/// Returns false on a failed index read or any exception; fields read before the failure
		/// keep their new values.
		/// </summary>
		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			try
			{
				Handle = (Int32)reader.ReadInt16();
				DataType.ReadFrom(reader);
				CompType.ReadFrom(reader);
				if (!CompIndex.ReadFrom(reader))
					return false;
				CompName = reader.ReadString();
				return true;
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Debug.Assert(false, e.Message);
				return false;
			}
		}

		public void WriteTo(System.IO.BinaryWriter writer)
		{
			writer.Write((Int16)Handle);
			DataType.WriteTo(writer);
			CompType.WriteTo(writer);
			CompIndex.WriteTo(writer);
			writer.Write(CompName);
		}

		public override string ToString()
		{
			// The placeholders put the handle first, the index second and the name last.
			return string.Format("{0} {2} - {1}", Handle, CompName, CompIndex);
		}
	}

	public class ALFStreamSet : IArray<ALFStream>
	{
		List<ALFStream> streams;

		public ALFStreamSet()
		{
			streams = new List<ALFStream>();
		}

		public void Reset()
		{
			streams.Clear();
		}

		public void Add(ALFStream stream)
		{
			streams.Add(stream);
		}

		public int Count
		{
			get
			{
				return streams.Count;
			}
		}

		public ALFStream this[int i]
		{
			get
			{
				return streams[i];
			}
		}

		/// <summary>
		/// Returns the first match in insertion order, or null if none matches.
		/// </summary>
		public ALFStream FindFromIndex(Index index)
		{
			foreach (ALFStream stream in streams)
			{
				if (stream.CompIndex == index)
					return stream;
			}
			return null;
		}

		public ALFStream FindFromName(string name)
		{
			foreach (ALFStream stream in streams)
			{
				if (string.Compare(stream.CompName, name) == 0)
					return stream;
			}
			return null;
		}

		/// <summary>
		/// Streams are collected into a separate list and replace the set only when every entry
		/// parses; on failure the old set is kept. A zero or negative count yields an empty set.
		/// </summary>
		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			try
			{
				int count = (int)reader.ReadInt16();
				List<ALFStream> read = new List<ALFStream>();
				for (int i = 0; i < count; ++i)
				{
					ALFStream stream = new ALFStream();
					if (stream.ReadFrom(reader))
					{
						read.Add(stream);
					}
					else
					{
						return false;
					}
				}
				streams = read;
				return true;
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Debug.Assert(false, e.Message);
				return false;
			}
		}

		/// <summary>
		/// Writes the count as Int16, then each stream in list order, matching ReadFrom.
		/// </summary>
		public void WriteTo(System.IO.BinaryWriter writer)
		{
			int count = Count;
			writer.Write((Int16)count);
			for (int i = 0; i < count; ++i)
			{
				streams[i].WriteTo(writer);
			}
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("{");
			string sep = " ";
			foreach (ALFStream stream in streams)
			{
				builder.Append(sep);
				builder.Append(stream);
				sep = ", ";
			}
			builder.Append(" }");
			return builder.ToString();
		}

        #region IEnumerable<ALFStream> Members

        public IEnumerator<ALFStream> GetEnumerator()
        {
        	return (IEnumerator<ALFStream>) streams.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
        	return (System.Collections.IEnumerator) streams.GetEnumerator();
        }

        #endregion
    }
}
