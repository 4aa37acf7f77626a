namespace IXMETRA
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Implements a list of regular classes
    /// </summary>
    /// <typeparam name="T">The class type</typeparam>
    public class RegularList<T> : List<T>, IRegularClass<RegularList<T>>, ICloneable, IFlattenable
        where T : IRegularClass<T>, IFlattenable
    {
        /// <summary>
        /// The factory to create the items
        /// </summary>
        IFactory<T> factory;

        /// <summary>
        /// Default constructor
        /// </summary>
        public RegularList()
        {
            factory = Factory.FindDefault<T>();
        }

        /// <summary>
        /// Constructor with a specific factory
        /// </summary>
        /// <param name="_factory">The factory</param>
        public RegularList(IFactory<T> _factory)
        {
            factory = _factory;
        }

        /// <summary>
        /// Constructor with a specific factory
        /// </summary>
        /// <param name="creator">The factory</param>
        public RegularList(Creator<T> creator)
        {
            factory = new CreatorFactory<T>(creator);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="toCopy">The list to copy</param>
        public RegularList(RegularList<T> toCopy)
        {
            // The factory is shared and the items are cloned, so the copy holds its own items.
            factory = toCopy.factory;
            Copy(toCopy);
        }

        /// <summary>
        /// Creates a default class
        /// </summary>
        /// <returns>The default class</returns>
        public RegularList<T> CreateDefault()
        {
            return new RegularList<T>();
        }

        /// <summary>
        /// Clones this class
        /// </summary>
        /// <returns>The clone</returns>
        public RegularList<T> Clone()
        {
            return new RegularList<T>(this);
        }

        /// <summary>
        /// Clones this object
        /// </summary>
        /// <returns>The clone</returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Sets this object as default
        /// </summary>
        public void SetToDefault()
        {
            Clear();
        }

        /// <summary>
        /// Copies the members of another list
        /// </summary>
        /// <param name="toCopy">The list to copy</param>
        public void Copy(RegularList<T> toCopy)
        {
            Clear();
            // Copying a list onto itself would clear it first and leave it empty.
            foreach (T member in toCopy)
            {
                Add(member.Clone());
            }
        }

        /// <summary>
        /// Copies the members of another list
        /// </summary>
        /// <param name="list">The list to copy</param>
        public void Copy(IEnumerable<T> list)
        {
            Clear();
            foreach (T member in list)
            {
                Add(member.Clone());
            }
        }

        /// <summary>
        /// Finds the number of bytes required
        /// </summary>
        public int BytesRequired
        {
            get
            {
                // Two bytes for the Int16 count prefix written by WriteTo.
                int result = 2;
                foreach (T item in this)
                {
                    result += item.BytesRequired;
                }
                return result;
            }
        }

        /// <summary>
        /// Decodes the object from bytes
        /// </summary>
        /// <param name="bytes">Bytes to decode</param>
        /// <returns>True if ok, otherwise false</returns>
        public bool Decode(IO.Bytes bytes)
        {
            Stream stream = new IO.BytesReader(bytes);
            // Decoding reads with ByteOrder.PC, as Encode writes.
            IO.OrderedBinaryReader reader = new IO.OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(reader);
        }

        /// <summary>
        /// Encodes the object to a IO.Bytes
        /// </summary>
        /// <returns>IO.Bytes containing the object</returns>
        public IO.Bytes Encode()
        {
            IO.Bytes result = new IO.Bytes();
            // Reserves the exact size up front, so writing does not grow the buffer.
            result.Capacity = BytesRequired;
            Stream stream = new IO.BytesWriter(result);
            IO.OrderedBinaryWriter writer = new IO.OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(writer);
            return result;
        }

        /// <summary>
        /// Reads the object from a BinaryReader
        /// </summary>
        /// <param name="reader">The BinaryReader to read from</param>
        /// <returns>True, if successfull</returns>
        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Items are appended to the existing contents; a negative count reads no items.
                int i = reader.ReadInt16();
                for (int j = 0; j < i; j++)
                {
                    T member = factory.Create();
                    if (!member.ReadFrom(reader))
                    {
                        // On failure the items already read stay in the list.
                        return false;
                    }
                    Add(member);
                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the object to a BinaryWriter
        /// </summary>
        /// <param name="writer">The BinaryWriter to write to</param>
        public void WriteTo(BinaryWriter writer)
        {
            int count = Count;
            // The count is cast to Int16, so a list must hold at most 32767 items to be read back
            // correctly.
            writer.Write((Int16)count);
            foreach (T member in this)
            {
                member.WriteTo(writer);
            }
        }
    }
}
