using System;
using System.IO;
using System.Text;

namespace IXMETRA.IO
{
   /// <summary>
   /// The kinds of control message (handle ALFMessage.ControlID) in an ALF log. Each control
   /// message body starts with this value as an Int16.
   /// </summary>
   public static class ALFHeader
   {
      public enum ControlType : short
      {
         /// <summary>Start time and the stream definitions.</summary>
         State = 0,
         /// <summary>Name of the file that follows this one.</summary>
         Name = 1,
         /// <summary>Offset of a stream-definition change.</summary>
         Change = 2,
         /// <summary>Record count and last write time.</summary>
         Size = 3,
         /// <summary>Writer program version.</summary>
         Version = 4,
         Start = 5,
         Live = 6,
         Logger = 7,
         Unknown = 8,
         Demo = 9,
         Ping = 10,
      }
   }

   /// <summary>
   /// One message of an ALF log: a 12-byte header (sync 0xA5 0x5A, Int16 handle, UInt32
   /// milliseconds of the day, Int32 body length, little-endian) and the body bytes.
   /// </summary>
   public class ALFMessage
   {
      /// <summary>Handle of the control messages; stream handles start at 1.</summary>
      public const int ControlID = 0;

      const byte Sync1 = 0xA5;
      const byte Sync2 = 0x5A;
      const int HeaderSize = 12;
      const int MaxLength = 16 * 1024 * 1024;

      /// <summary>What a message header holds.</summary>
      public struct HeaderInfo
      {
         public int Handle;
         public uint TimeStamp;
         public int Length;

         /// <summary>
         /// The time of the message on the day of <paramref name="startTime"/>; a time stamp
         /// more than 12 hours before the start time is taken as the next day.
         /// </summary>
         public DateTime CalcTime(DateTime startTime)
         {
            DateTime when = startTime.Date + TimeSpan.FromMilliseconds(TimeStamp);
            if (when < startTime - TimeSpan.FromHours(12))
            {
               when += TimeSpan.FromDays(1);
            }
            return when;
         }
      }

      public int Handle;
      public uint TimeStamp;
      public Bytes Data;

      public ALFMessage()
      {
         Handle = ControlID;
         TimeStamp = 0;
         Data = new Bytes();
      }

      /// <summary>Header and body as they are written to the file.</summary>
      public Bytes Encode()
      {
         int length = Data == null ? 0 : Data.Length;
         Bytes bytes = new Bytes();
         bytes.Capacity = HeaderSize + length;
         OrderedBinaryWriter writer = new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC);
         writer.Write(Sync1);
         writer.Write(Sync2);
         writer.Write((short)Handle);
         writer.Write(TimeStamp);
         writer.Write(length);
         if (length > 0)
         {
            writer.Write(Data.Data, 0, length);
         }
         writer.Flush();
         return bytes;
      }

      /// <summary>
      /// Reads the next header. On failure (end of file, no sync, bad length) the stream is put
      /// back where it was and false is returned.
      /// </summary>
      public static bool ReadHeader(Stream stream, ref HeaderInfo info)
      {
         long start = stream.Position;
         byte[] b = new byte[HeaderSize];
         if (ReadFully(stream, b, HeaderSize) != HeaderSize
             || b[0] != Sync1 || b[1] != Sync2)
         {
            stream.Position = start;
            return false;
         }
         int length = BitConverter.ToInt32(b, 8);
         if (length < 0 || length > MaxLength)
         {
            stream.Position = start;
            return false;
         }
         info.Handle = BitConverter.ToInt16(b, 2);
         info.TimeStamp = BitConverter.ToUInt32(b, 4);
         info.Length = length;
         return true;
      }

      /// <summary>Moves past the body of the message whose header was read.</summary>
      public static bool SkipBody(Stream stream, HeaderInfo info)
      {
         if (stream.Position + info.Length > stream.Length) return false;
         stream.Seek(info.Length, SeekOrigin.Current);
         return true;
      }

      /// <summary>Reads the body of the message whose header was read into this message.</summary>
      public bool ReadBody(Stream stream, HeaderInfo info)
      {
         byte[] body = new byte[info.Length];
         if (ReadFully(stream, body, info.Length) != info.Length) return false;
         Handle = info.Handle;
         TimeStamp = info.TimeStamp;
         Data = new Bytes();
         Data.Add(body);
         return true;
      }

      static int ReadFully(Stream stream, byte[] buffer, int count)
      {
         int total = 0;
         while (total < count)
         {
            int n = stream.Read(buffer, total, count - total);
            if (n <= 0) break;
            total += n;
         }
         return total;
      }
   }

   /// <summary>
   /// The program that wrote a log: name, version text, type, build, internal id and build date.
   /// </summary>
   public class ALFVersion
   {
      public string Name;
      public string Version;
      public int Type;
      public int Build;
      public int InternalID;
      public Date BuildDate;

      public ALFVersion()
      {
         Name = string.Empty;
         Version = string.Empty;
         Type = 0;
         Build = 0;
         InternalID = 0;
         BuildDate = new Date();
      }

      public ALFVersion(string product, int type, string version)
      {
         Name = product ?? string.Empty;
         Version = version ?? string.Empty;
         Type = type;
         System.Version v = null;
         System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
         if (entry != null) v = entry.GetName().Version;
         Build = v == null ? 0 : v.Build;
         InternalID = 0;
         BuildDate = new Date(DateTime.Today);
      }

      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            Name = reader.ReadString();
            Version = reader.ReadString();
            Type = reader.ReadInt32();
            Build = reader.ReadInt32();
            InternalID = reader.ReadInt32();
            Date date = new Date();
            date.ReadFrom(reader);
            BuildDate = date;
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }

      public void WriteTo(BinaryWriter writer)
      {
         writer.Write(Name);
         writer.Write(Version);
         writer.Write(Type);
         writer.Write(Build);
         writer.Write(InternalID);
         BuildDate.WriteTo(writer);
      }
   }
}

namespace IXMETRA
{
   /// <summary>
   /// A component index of up to four levels, e.g. 0.107.100.1; two indexes are equal when all
   /// levels are.
   /// </summary>
   public class Index
   {
      private int[] levels;

      public Index() { levels = new int[0]; }
      public Index(int a) { levels = new int[] { a }; }
      public Index(int a, int b) { levels = new int[] { a, b }; }
      public Index(int a, int b, int c) { levels = new int[] { a, b, c }; }
      public Index(int a, int b, int c, int d) { levels = new int[] { a, b, c, d }; }

      /// <summary>The levels, outermost first (read and written by XmlSerializer).</summary>
      public int[] Levels
      {
         get { return levels; }
         set { levels = value ?? new int[0]; }
      }

      /// <summary>A byte count of levels, then each level as an Int32.</summary>
      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            int n = reader.ReadByte();
            if (n > 4) return false;
            int[] read = new int[n];
            for (int i = 0; i < n; i++) read[i] = reader.ReadInt32();
            levels = read;
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }

      public void WriteTo(BinaryWriter writer)
      {
         writer.Write((byte)levels.Length);
         foreach (int level in levels) writer.Write(level);
      }

      public override bool Equals(object obj)
      {
         Index other = obj as Index;
         if (ReferenceEquals(other, null) || other.levels.Length != levels.Length) return false;
         for (int i = 0; i < levels.Length; i++)
         {
            if (levels[i] != other.levels[i]) return false;
         }
         return true;
      }

      public override int GetHashCode()
      {
         int hash = levels.Length;
         foreach (int level in levels) hash = hash * 31 + level;
         return hash;
      }

      public static bool operator ==(Index one, Index two)
      {
         if (ReferenceEquals(one, two)) return true;
         if (ReferenceEquals(one, null)) return false;
         return one.Equals(two);
      }

      public static bool operator !=(Index one, Index two)
      {
         return !(one == two);
      }

      public override string ToString()
      {
         return Print();
      }

      public string Print()
      {
         return string.Join(".", Array.ConvertAll(levels, l => l.ToString()));
      }
   }
}
