/*
 * Holds a growable byte buffer: a backing array whose size is the capacity and a separate count of
 * the bytes that are actually content. Every append goes through Reserve, which allocates a larger
 * array (rounded up to a power of two when the static flag is set) and copies the content across.
 * Content can come from byte, char or list data, UTF-8 strings, files, serialization, or binary
 * readers using a 16-bit or 32-bit length prefix, and goes back out the same ways. The raw array
 * is handed out and accepted through Data and GetData as the same array, so callers share the
 * storage with the instance.
 */
using System;
using System.IO;
using System.Text;                          // StringBuilder
using System.Collections;                   // IEnumerator, IEnumerable
using System.Collections.Generic;           // IEnumerator<byte>, IEnumerable<byte>
using Serializable = System.SerializableAttribute;
using System.Runtime.Serialization;

namespace IXMETRA.IO
{
    [@Serializable]
    public class Bytes : ISerializable, IEnumerable<byte>, IRegularClass<Bytes>, ICloneable, IFlattenable, IEquatable<Bytes>
    {
        /// <summary>
        /// Shared by every instance; when true, Reserve rounds each requested capacity up to the
        /// next power of two.
        /// </summary>
        public static bool CapacityInPowersOfTwo = true;

        /// <summary>
        /// Null until the first Reserve, and again after Reset or after Trim of an empty buffer;
        /// bytes past dataLength are leftovers and are not content.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Count of content bytes, always at most the array's size.
        /// </summary>
        private int dataLength;

        // notice:
        //
        // getting bytes could be considered a bad scheme.  for safety, to ensure
        // prevention of unintended modification, we could request always a copy
        // of bytes ... we'll stick with the assumption that doing things properly
        // not out of carelessness, and if needed for performance, we'll then make
        // it really raw.

        public Bytes()
        {
            dataLength = 0;
        }
        public Bytes(Bytes bytes)
        {
            dataLength = 0;
            // Add(Bytes) copies the bytes into a fresh array, so the new instance and its source
            // never share storage; Clone relies on this.
            Add(bytes);
        }
        public Bytes(byte[] bytes)
        {
            dataLength = 0;
            Add(bytes);
        }
        public Bytes(string str)
        {
            dataLength = 0;
            // The string is stored in its UTF-8 encoding.
            Add(str);
        }

        public Bytes CreateDefault()
        {
            return new Bytes();
        }
        public Bytes Clone()
        {
            return new Bytes(this);
        }
        object ICloneable.Clone() { return Clone(); }

        public bool IsTheSameAs(Bytes bytes)
        {
            // Only content is compared, so buffers with different capacities are equal when their
            // first Length bytes match, and two empty buffers are equal.
            int length = Length;

            if (length != bytes.Length)
                return false;

            for (int i = 0; i < length; ++i)
                if (this.data[i] != bytes[i])
                    return false;

            return true;
        }
        bool IEquatable<Bytes>.Equals(Bytes bytes) { return IsTheSameAs(bytes); }


        // capacity and length operations

        public bool IsValid
        {
            // True once an array exists, even if Length is zero.
            get { return data != null; }
        }
        public bool IsEmpty
        {
            get { return Length == 0; }
        }
        public void Reserve(int capacity)
        {
            // Capacity only ever grows here; smaller requests are ignored.
            if (capacity <= Capacity) return;

            if (CapacityInPowersOfTwo == true)
            {
                // Subtracting one, copying the highest set bit into every lower bit, then adding
                // one gives the next power of two, e.g. 100 → 99 (0b1100011) → 127 → 128, while an
                // exact power such as 64 stays 64.
                int pow2 = capacity;
                pow2--;
                pow2 |= pow2 >> 1;
                pow2 |= pow2 >> 2;
                pow2 |= pow2 >> 4;
                pow2 |= pow2 >> 8;
                pow2 |= pow2 >> 16;
                pow2++;

                capacity = pow2;
            }
            // Only the content bytes are carried over, so the capacity slack in the new array
            // starts as zeros.
            byte[] newData = new byte[capacity];
            for (int i = 0; i < dataLength; ++i)
                newData[i] = data[i];

            data = newData;
        }
        public void ReserveExtra(int atLeast)
        {
            Reserve(Length + atLeast);
        }
        public int Capacity
        {
            // A missing array counts as capacity zero.
            get { return IsValid ? data.Length : 0; }
            // Setting only grows the array and may round up, so reading it back can give more than
            // was set.
            set { Reserve(value); }
        }

        public int Length
        {
            get { return dataLength; }
            // Growing through the property zero-fills the new bytes.
            set { SetLength(value, true); }
        }

        public void SetLength(int length)
        {
            SetLength(length, true);
        }
        public void SetLength(int length, bool andZero)
        {
            // When andZero is false, a longer length exposes whatever bytes were left in the array
            // by an earlier Empty or ShortenBy; shrinking only lowers the count.
            if (length > Capacity)
                Reserve(length);

            if (andZero)
                for (int i = dataLength; i < length; ++i)
                    data[i] = 0;

            dataLength = length;
        }

        public void SetByte(int index, byte _byte)
        {
            // Bounds here are those of the backing array, not Length, and a write does not change
            // Length.
            data[index] = _byte;
        }
        public byte this[int i]
        {
            get { return data[i]; }
            set { SetByte(i, value); }
        }

        public void Reset()
        {
            // Unlike Empty, this drops the array, so capacity returns to zero.
            data = null;
            dataLength = 0;
        }
        public void SetToDefault()
        {
            Reset();
        }
        public void Copy(Bytes bytes)
        {
            // Keeps the current array and only rewrites content, growing it if needed.
            this.Empty();
            this.Add(bytes);
        }

        // adding

        public void Empty()
        {
            // Keeps the array so later appends can reuse the capacity.
            dataLength = 0;
        }

        public void Add(char _char)
        {
            Reserve(dataLength + 1);
            // The cast keeps only the low 8 bits, so U+00E9 becomes 0xE9 and U+0100 becomes 0x00.
            data[dataLength] = (byte)_char;
            ++dataLength;
        }
        public void Add(byte _byte)
        {
            Reserve(dataLength + 1);
            data[dataLength] = _byte;
            ++dataLength;
        }
        /// <summary>
        /// A length of -1 means everything from start to the end of the source.
        /// </summary>
        public void Add(char[] toAdd) { Add(toAdd, 0, -1); }
        public void Add(byte[] toAdd) { Add(toAdd, 0, -1); }
        public void Add(char[] toAdd, int length) { Add(toAdd, 0, length); }
        public void Add(byte[] toAdd, int length) { Add(toAdd, 0, length); }
        public void Add(char[] toAdd, int start, int length)
        {
            if (toAdd == null)
                return;

            // A negative length takes the rest of the source from start, e.g. a 10-element array
            // with start 3 gives 7.
            if (length < 0)
                length = toAdd.Length - start;

            if (length <= 0)
                return;

            int newLength = dataLength + length;
            Reserve(newLength);
            for (int i = 0; i < length; ++i)
                data[dataLength + i] = (byte)toAdd[i + start];

            dataLength = newLength;
        }
        public void Add(byte[] toAdd, int start, int length)
        {
            if (toAdd == null)
                return;

            if (length < 0)
                length = toAdd.Length - start;

            if (length <= 0)
                return;

            int newLength = dataLength + length;
            Reserve(newLength);
            for (int i = 0; i < length; ++i)
                data[dataLength + i] = toAdd[i + start];

            dataLength = newLength;
        }

        public void Add(List<byte> toAdd)
        {
            Add(toAdd, 0, -1);
        }
        public void Add(List<byte> toAdd, int length)
        {
            Add(toAdd, 0, length);
        }
        public void Add(List<byte> toAdd, int start, int length)
        {
            if (toAdd == null)
                return;

            if (length < 0)
                length = toAdd.Count - start;

            if (length <= 0)
                return;

            int newLength = dataLength + length;
            Reserve(newLength);
            for (int i = 0; i < length; ++i)
                data[dataLength + i] = toAdd[start + i];

            dataLength = newLength;
        }

        public void Add(Bytes bytes)
        {
            // Passing Length copies only the other buffer's content; an empty source with a null
            // array returns early in the array overload.
            Add(bytes.data, bytes.Length);
        }

        public void Add(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            // Non-ASCII characters take several bytes each, so the length added can exceed
            // text.Length.
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            int length = dataLength + bytes.Length;
            Reserve(length);
            bytes.CopyTo(data, dataLength);
            dataLength = length;
        }

        // extracting

        public Bytes SubBytes(int start)
        {
            return SubBytes(start, -1);
        }
        public Bytes SubBytes(int start, int length)
        {
            // A negative or too long length is clipped to what remains, e.g. dataLength 10, start
            // 4, length 20 gives 6.
            if (length < 0 || start + length > dataLength)
                length = dataLength - start;

            Bytes subBytes = new Bytes();
            // A start at or past the end yields an empty Bytes with no array.
            if (length <= 0)
                return subBytes;

            // The result gets its own exactly sized array.
            subBytes.data = new byte[length];
            for (int i = 0; i < length; ++i)
                subBytes.data[i] = data[start + i];
            subBytes.dataLength = length;
            return subBytes;
        }

        // removing

        // remove the last bytes at the end
        public void ShortenBy(int length)
        {
            if (length <= 0)
                return;

            // The bytes stay in the array; only the count drops, clamped at zero.
            dataLength -= length;
            if (dataLength < 0)
                dataLength = 0;
        }
        // remove the first bytes at the front
        public void RemoveFront(int length)
        {
            if (length <= 0)
                return;

            // Shifts the kept bytes down, e.g. with 10 bytes and length 3, bytes 3–9 move to 0–6
            // and Length becomes 7; removing more than Length skips the loop and empties the
            // buffer.
            int remainingLength = dataLength - length;
            for (int i = 0; i < remainingLength; ++i)
                data[i] = data[length + i];

            dataLength -= length;
            if (dataLength < 0)
                dataLength = 0;
        }

        // debug print support

        public string DirectString()
        {
            // Each byte becomes the char with the same code, with no UTF-8 decoding, so text added
            // through Add(string) shows multi-byte characters as several chars.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Capacity = dataLength;

            for (int i = 0; i < dataLength; ++i)
                stringBuilder.Append((char)data[i]);

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Shows at most the first 15 bytes as space-separated hex, then a count of the rest, e.g.
        /// 20 bytes give 15 pairs and "... + 5 more Bytes".
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Capacity = 4 * dataLength;

            for (int i = 0; i < dataLength; ++i)
            {
                if (i > 0)
                    stringBuilder.Append(" ");
                if (i > 14)
                {
                    string str = string.Format("... + {0:} more Bytes", dataLength - i);
                    stringBuilder.Append(str);
                    return stringBuilder.ToString();
                }

                stringBuilder.Append(string.Format("{0:X2}", data[i]));
            }

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Same hex format as ToString but without the 15-byte limit.
        /// </summary>
        public string PrintHexBytes()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Capacity = 4 * dataLength;

            for (int i = 0; i < dataLength; ++i)
            {
                if (i > 0)
                    stringBuilder.Append(" ");

                stringBuilder.Append(string.Format("{0:X2}", data[i]));
            }

            return stringBuilder.ToString();
        }

        // external access of data

        // get one of our bytes
        public byte GetByte(int index)
        {
            return data[index];
        }
        // pass along our data raw
        public byte[] Data
        {
            // Returns the backing array itself, which can be longer than Length; the setter adopts
            // the given array as it is and makes all of it content.
            get { return data; }
            set
            {
                data = value;
                dataLength = data == null ? 0 : data.Length;
            }
        }
        public byte[] GetData()
        {
            return data;
        }

        /// <summary>
        /// Shrinks the array to exactly the content size, or drops it when empty, so Data then
        /// matches Length.
        /// </summary>
        public void Trim()
        {
            if (data == null || dataLength == data.Length)
                return;

            if (dataLength == 0)
            {
                data = null;
                return;
            }

            byte[] newData = new byte[dataLength];
            for (int i = 0; i < dataLength; ++i)
                newData[i] = data[i];

            data = newData;
        }

        // io/serialization operations

        public OrderedBinaryReader Reader
        {
            // Each access builds a new reader over this buffer.
            get { return CreateReader(); }
        }
        public OrderedBinaryWriter Writer
        {
            // Each access builds a new writer and reserves at least 100 bytes first.
            get { return CreateWriter(100); }
        }
        public OrderedBinaryWriter CreateWriter(int capacity)
        {
            // A capacity of zero or less leaves the array as it is.
            if (capacity > 0)
                this.Capacity = capacity;

            BytesWriter bytesWriter = new BytesWriter(this);
            return new OrderedBinaryWriter(bytesWriter);
        }
        public OrderedBinaryReader CreateReader()
        {
            BytesReader bytesReader = new BytesReader(this);
            return new OrderedBinaryReader(bytesReader);
        }

        public bool ReadFrom(string path)
        {
            // Returns false for a missing file or for any exception while reading.
            if (!File.Exists(path))
                return false;

            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    int fileSize = (int)stream.Length;
                    // Emptying first means the Capacity setter below copies no old content into
                    // the new array.
                    this.Empty();
                    this.Capacity = fileSize;
                    // An empty file reserves nothing and may leave the array null, so the read is
                    // skipped.
                    if (fileSize > 0)
                        stream.Read(data, 0, fileSize);
                    dataLength = fileSize;
                    stream.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool WriteTo(string path)
        {
            // Missing parent directories are created; a bare file name has no directory part and
            // is written to the current directory.
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // FileMode.Create replaces any existing file; unlike ReadFrom, exceptions are not
            // caught, so true means the write finished.
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                if (dataLength > 0)
                    stream.Write(data, 0, dataLength);
                stream.Close();
            }

            return true;
        }
        public bool AppendTo(string path)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // FileMode.Append creates the file if needed and writes after its existing bytes.
            using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write))
            {
                if (dataLength > 0)
                    stream.Write(data, 0, dataLength);
                stream.Close();
            }

            return true;
        }

        public static Bytes CreateFromFile(string path)
        {
            Bytes bytes = new Bytes();
            // Null signals a missing or unreadable file.
            if (!bytes.ReadFrom(path))
                return null;
            return bytes;
        }

        // protected constructor to enable ISerializable

        void ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Only content is stored: an exactly sized array goes in as it is, otherwise a trimmed
            // copy is made.
            if (data != null && dataLength == data.Length)
                info.AddValue("data", data);
            else
            {
                byte[] dataCopy = new byte[dataLength];
                if (dataLength > 0)
                    Array.ConstrainedCopy(data, 0, dataCopy, 0, dataLength);

                info.AddValue("data", dataCopy);
            }
        }
        protected Bytes(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            data = (byte[])info.GetValue("data", typeof(byte[]));
            // After deserializing, Length equals the stored array's size and the capacity has no
            // slack.
            dataLength = data == null ? 0 : data.Length;
        }

        // IEnumerable

        public IEnumerator<byte> GetEnumerator()
        {
            // Yields only content bytes, reading the fields at each step.
            for (int i = 0; i < dataLength; ++i)
            {
                yield return data[i];
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // IO methods split from the main class

        // (short bytes prefixed by a short length)
        // (probably a bad way to specify lengths, but its ok for smaller data, which is perhaps all that would be sent)
        // (also it seems to be how bytes is described in websockets, along with fragmenting)

        // byte count

        public int BytesRequired
        {
            // A 2-byte length prefix plus the content.
            get { return 2 + dataLength; }
        }
        public static int BytesRequiredForString(string str)
        {
            // Counts one byte per character, as the char overloads store; UTF-8 text from
            // Add(string) can take more.
            return 2 + str.Length;
        }

        // encoding/decoding

        public bool Decode(Bytes bytes)
        {
            // Reads this buffer from another Bytes in its 16-bit-prefixed form with PC byte order.
            System.IO.Stream stream = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

            return ReadFrom(reader);
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            // Pre-sizing to BytesRequired covers the prefix and content in one allocation.
            bytes.Capacity = BytesRequired;

            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

            WriteTo(writer);

            return bytes;
        }

        // reading/writing

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // The prefix is a signed 16-bit value; zero or negative leaves the current content
                // unchanged and still returns true.
                int length = reader.ReadInt16();
                if (length > 0)
                {
                    Capacity = length;
                    Empty();
                    // ReadBytes returns fewer bytes at end of stream, and only what arrived is
                    // added.
                    Add(reader.ReadBytes(length));
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            // The cast writes the low 16 bits of the length.
            writer.Write((short)dataLength);
            WriteBytes(writer);
        }

        // big (non-short) byte count

        public int BigBytesRequired
        {
            // A 4-byte length prefix plus the content.
            get { return 4 + dataLength; }
        }

        public bool BigReadFrom(BinaryReader reader)
        {
            try
            {
                // Any exception, including a failed prefix read, returns false.
                int length = reader.ReadInt32();
                if (length > 0)
                {
                    Empty();
                    int remaining = length;
                    while (remaining > 0)
                    {
                        // Reading in chunks of at most 81920 bytes means a large prefix does not
                        // allocate its full size up front, e.g. 200000 reads as 81920, 81920 and
                        // 36160.
                        int request = Math.Min(remaining, 81920);
                        byte[] chunk = reader.ReadBytes(request);
                        Add(chunk);
                        // A short chunk means the stream ended; what was read is kept and the
                        // method still returns true.
                        if (chunk.Length < request)
                            break;
                        remaining -= chunk.Length;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        public void BigWriteTo(BinaryWriter writer)
        {
            // Writes the full 32-bit length, then the content.
            writer.Write(dataLength);
            WriteBytes(writer);
        }

        // non-length bytes

        public void WriteBytes(BinaryWriter writer)
        {
            // Content only, with no prefix; the caller writes any length itself.
            if (dataLength > 0)
                writer.Write(data, 0, dataLength);
        }

        // Create()

        public static Bytes CreateFrom(BinaryReader reader)
        {
            Bytes bytes = new Bytes();
            // Null signals a failed read.
            if (!bytes.ReadFrom(reader))
                return null;
            return bytes;
        }
        public static Bytes CreateFromBig(BinaryReader reader)
        {
            Bytes bytes = new Bytes();
            // Null signals a failed read.
            if (!bytes.BigReadFrom(reader))
                return null;
            return bytes;
        }
    }
}
