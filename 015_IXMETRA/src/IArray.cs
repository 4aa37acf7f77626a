/*
 * Provides read-only array views, list wrappers and a binary serialization scheme built on
 * BinaryWriter and BinaryReader. The two super-class views adapt an IArray<S> into an IArray<T> by
 * casting each element with as: one reads through live, the other filters into a snapshot.
 * ArrayList<T> and ObservableArrayList<T> wrap a List<T>, and the second also exposes the
 * non-generic IList members. Flattenable keeps a static type-to-flattener registry, filled with
 * the primitive, string, DateTime and Guid flatteners by its static constructor. For each value it
 * prefers the value's own IFlattenable implementation before falling back to that registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IXMETRA
{
	/// <summary>
	/// This class allows the storage of a super class in an array, but each item is actually the sub class that
	/// was originally stored.
	/// 
	/// Eg, you have an ArrayList<Rectangle>, but it is being stored in an IArray<Vector2>,
	/// so out of this class would be Rectangle. The IArray constraint usually enforces writes,
	/// but I've omitted writes cause I can't think of a situation it'd be required, and why if we already have them.
	/// </summary>
	public class SuperClassArray<T,S> : IArray<T> where T : class
	{
		#region Logic

		/// <summary>
		/// Every access reads through to this array, so the view reflects later changes to it and
		/// nothing is copied.
		/// </summary>
		IArray<S> array;
		public SuperClassArray( IArray<S> _array ) { array = _array; }

		public int Count { get { return array.Count; } }
		/// <summary>
		/// Elements that are not a T, or are null, come back as null rather than throwing, so Count
		/// includes them and callers must check for null.
		/// </summary>
		public T this[int index] { get { return array[index] as T; } }

		public IEnumerator<T> GetEnumerator() { foreach( S a in array ) yield return a as T; }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

		#endregion
	}

    /// <summary>
    /// This class also allows the storage of a super class in an array, but each item is actually the sub class that
    /// was originally stored, but this list is automatically strict, and won't allow nulls.
    /// 
    /// Eg, you have an ArrayList<Rectangle>, but it is being stored in an IArray<Vector2>,
    /// so out of this class would be Rectangle. The IArray constraint usually enforces writes,
    /// but I've omitted writes cause I can't think of a situation it'd be required, and why if we already have them.
    /// </summary>
    public class StrictSuperClassArray<T, S> : IArray<T> where T : class
    {
        #region Logic

        IArray<S> array;
        /// <summary>
        /// Snapshot holding only the source elements that cast to T; Count, the indexer and
        /// enumeration all read this, not the source.
        /// </summary>
        ArrayList<T> strict;

        public StrictSuperClassArray(IArray<S> _array) { array = _array; strict = new ArrayList<T>(); Refresh(); }

        /// <summary>
        /// Rebuilds the snapshot, so changes to the source are not seen until this is called. Nulls
        /// and non-T items are dropped, which shifts indices: a source of [Rect, Circle, null,
        /// Rect] viewed as Rect gives two items, and index 1 here is index 3 there.
        /// </summary>
        public void Refresh()
        {
            strict.Clear();
            T tt;
            foreach (S item in array) { tt = item as T; if (tt != null) strict.Add(tt); }
        }

        public int Count { get { return strict.Count; } }
        public T this[int index] { get { return strict[index]; } }

        public IEnumerator<T> GetEnumerator() { return strict.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return strict.GetEnumerator(); }

        #endregion
    }

    public class ArrayList<T> : IArray<T>
    {
        #region Variables

        List<T> list;

        #endregion

        #region Logic

        public ArrayList() { list = new List<T>(); }
		/// <summary>
		/// Keeps the given list itself, so changes through either reference are seen by both; the
		/// other constructors copy into a new List.
		/// </summary>
		public ArrayList( List<T> _list ) { list = _list; }
        public ArrayList(IEnumerable<T> collection) { list = new List<T>( collection ); }
		/// <summary>
		/// Copies the element references into a new List, so the two ArrayLists change
		/// independently while sharing the items.
		/// </summary>
		public ArrayList( ArrayList<T> array ) { list = new List<T>( array.list ); }

		public ArrayList<T> Clone() { return new ArrayList<T>( this ); }

        /// <summary>
        /// The list is emptied first and then filled in the collection's enumeration order.
        /// </summary>
        public void Set( IEnumerable<T> collection ) { list.Clear(); foreach( T t in collection ) list.Add( t ); }
		public void Copy( ArrayList<T> array ) { Set( array ); }

		public List<T> List { get { return list; } }

        public int IndexOf( T item ) { return list.IndexOf( item ); }
        public void Clear() { list.Clear(); }
        /// <summary>
        /// Returns the item it was given so the call can be used inline.
        /// </summary>
        public T Add( T toAdd ) { list.Add( toAdd ); return toAdd; }
        public T Insert( int at, T toInsert ) { list.Insert( at, toInsert ); return toInsert; }

        /// <summary>
        /// With more than five items only the first three, an ellipsis and the last are shown, so
        /// seven items a..g print as { a, b, c, ... g }. Five or fewer print in full, and an empty
        /// list prints as the two braces with two spaces between them.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Capacity = 300;

            s.Append( "{ " );

            int count = list.Count;
            if( count > 5 )
            {
                s.Append( list[0].ToString() ); s.Append( ", " );
                s.Append( list[1].ToString() ); s.Append( ", " );
                s.Append( list[2].ToString() ); s.Append( ", ... " );
                s.Append( list[Count - 1].ToString() );
            }
            else
            {
                // Set after the first item, so the separator goes before every item except the
                // first.
                bool first = false;
                foreach( T t in list ) { if( first ) s.Append( ", " );  s.Append( t.ToString() ); first = true; }
            }

            s.Append( " }" );

            return s.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Both accessors index the list directly, so the list must not be empty; List&lt;T&gt;
        /// throws ArgumentOutOfRangeException otherwise.
        /// </summary>
        public T First { get { return list[ 0 ]; } set { list[ 0 ] = value; } }
		public T Last { get { return list[ list.Count - 1 ]; } set { list[ list.Count - 1 ] = value; } }
		public bool IsEmpty { get { return list.Count == 0; } }

		#endregion

		#region IArray Members

		public int Count { get { return list.Count; } }
        public T this[int index] { get { return list[index]; } }

        public IEnumerator<T> GetEnumerator() { return list.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return list.GetEnumerator(); }

		#endregion
	}

	public class ObservableArrayList<T> : IObservableArray<T> where T : class
	{
		#region Variables

		ArrayList<T> arrayList;
		bool isReadOnly;

		#endregion

		#region Logic

		public ObservableArrayList() { arrayList = new ArrayList<T>(); }

		public List<T> List { get { return arrayList.List; } }

		#endregion

		#region IList Members

		/// <summary>
		/// Values are converted with as T, so an object of another type is stored as null instead
		/// of throwing; the result is the new item's index, Count - 1 after the add.
		/// </summary>
		public int Add( object value ) { arrayList.Add( value as T); return arrayList.Count - 1; }
		public bool Contains( object value ) { return arrayList.List.Contains( value as T ); }
		public int IndexOf( object value ) { return arrayList.List.IndexOf( value as T ); }
		public void Insert( int index, object value ) { arrayList.List.Insert( index, value as T ); }
		public bool IsFixedSize { get { return false; } }
		public void Remove( object value ) { arrayList.List.Remove( value as T ); }
		public void Clear() { arrayList.Clear(); }
		public bool IsReadOnly { get { return isReadOnly; } }
		public void RemoveAt( int index ) { arrayList.List.RemoveAt( index ); }
		/// <summary>
		/// The setter uses the same as T conversion, so assigning an object of the wrong type
		/// writes null into that slot.
		/// </summary>
		object System.Collections.IList.this[ int index ] { get { return arrayList[ index ]; } set { arrayList.List[index] = value as T; } }

		#endregion

		#region ICollection Members

		public int Count { get { return arrayList.Count; } }
		/// <summary>
		/// Copies every item into the array, starting at the given index of the array.
		/// </summary>
		public void CopyTo( Array array, int index )
		{ for( int len = arrayList.Count, i = 0; i < len; i ++ ) array.SetValue( arrayList[ i ], i + index ); }

		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return null; } }

		#endregion

		#region IEnumerable Members

		System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator() { return arrayList.GetEnumerator(); }
		public System.Collections.IEnumerator GetEnumerator() { return arrayList.GetEnumerator(); }

		#endregion

		#region IArray Members

		public T this[int index] { get { return arrayList[index]; } set { arrayList.List[index] = value; } }

		#endregion
	}

	#region Flatteners

	#region Primitives

	/// <summary>
	/// Each primitive flattener follows one pattern: ItemSize is the type's fixed sizeof, WriteItem
	/// uses the matching BinaryWriter overload, and ReadItem returns false instead of throwing when
	/// the read fails, for example at end of stream, leaving item unchanged.
	/// </summary>
	public class FloatFlattener : IFlattener<float>
	{
		#region IFlattener<float> Members

		public int ItemSize( float item ) { return sizeof( float ); }
		public bool ReadItem( System.IO.BinaryReader reader, ref float item ) { try { item = reader.ReadSingle(); return true; } catch( Exception ) { return false; } }
		public void WriteItem( System.IO.BinaryWriter writer, float item ) { writer.Write( item ); }

		#endregion
	}
	public class DoubleFlattener : IFlattener<double>
	{
		#region IFlattener<double> Members

		public int ItemSize( double item ) { return sizeof( double ); }
		public bool ReadItem( System.IO.BinaryReader reader, ref double item ) { try { item = reader.ReadDouble(); return true; } catch( Exception ) { return false; } }
		public void WriteItem( System.IO.BinaryWriter writer, double item ) { writer.Write( item ); }

		#endregion
	}
	public class Int32Flattener : IFlattener<int>
	{
		#region IFlattener<int> Members

		public int ItemSize( int item ) { return sizeof( int ); }
		public bool ReadItem( System.IO.BinaryReader reader, ref int item ) { try { item = reader.ReadInt32(); return true; } catch( Exception ) { return false; } }
		public void WriteItem( System.IO.BinaryWriter writer, int item ) { writer.Write( item ); }

		#endregion
	}
	public class Int16Flattener : IFlattener<System.Int16>
	{
		#region IFlattener<short> Members

		public int ItemSize( short item ) { return sizeof( short ); }
		public bool ReadItem( System.IO.BinaryReader reader, ref short item ) { try { item = reader.ReadInt16(); return true; } catch( Exception ) { return false; } }
		public void WriteItem( System.IO.BinaryWriter writer, short item ) { writer.Write( item ); }

		#endregion
	}
    public class UInt16Flattener : IFlattener<System.UInt16>
    {
        #region IFlattener<ushort> Members

        public int ItemSize( ushort item ) { return sizeof( ushort ); }
        public bool ReadItem( System.IO.BinaryReader reader, ref ushort item ) { try { item = reader.ReadUInt16(); return true; } catch( Exception ) { return false; } }
        public void WriteItem( System.IO.BinaryWriter writer, ushort item ) { writer.Write( item ); }

        #endregion
    }
	public class UInt32Flattener : IFlattener<uint>
	{
		#region IFlattener<uint> Members

		public int ItemSize( uint item ) { return sizeof( uint ); }
		public bool ReadItem( System.IO.BinaryReader reader, ref uint item ) { try { item = reader.ReadUInt32(); return true; } catch( Exception ) { return false; } }
		public void WriteItem( System.IO.BinaryWriter writer, uint item ) { writer.Write( item ); }

		#endregion
	}
	public class Int64Flattener : IFlattener<long>
	{
		#region IFlattener<long> Members

		public int ItemSize( long item ) { return sizeof( long ); }
		public bool ReadItem( System.IO.BinaryReader reader, ref long item ) { try { item = reader.ReadInt64(); return true; } catch( Exception ) { return false; } }
		public void WriteItem( System.IO.BinaryWriter writer, long item ) { writer.Write( item ); }

		#endregion
	}
    public class UInt64Flattener : IFlattener<ulong>
    {
        #region IFlattener<ulong> Members

        public int ItemSize( ulong item ) { return sizeof( ulong ); }
        public bool ReadItem( System.IO.BinaryReader reader, ref ulong item ) { try { item = reader.ReadUInt64(); return true; } catch( Exception ) { return false; } }
        public void WriteItem( System.IO.BinaryWriter writer, ulong item ) { writer.Write( item ); }

        #endregion
    }

	/// <summary>
	/// Stores any enum as a 4-byte int.
	/// </summary>
	public class EnumFlattener<T> : IFlattener<T>
	{
		#region IFlattener<T> Members

		public int ItemSize( T item ) { return sizeof( int ); }
		public bool ReadItem( System.IO.BinaryReader reader, ref T item )
		{
			try
			{
				int x = reader.ReadInt32();

				// Enum.ToObject turns the int into a T even when it matches no named member; a
				// failure is reported as false.
				item = (T)Enum.ToObject( typeof( T ), x );

				return true;
			}
			catch( Exception )
			{
				return false;
			}
		}
		public void WriteItem( System.IO.BinaryWriter writer, T item )
		{
			// Unboxing the enum straight to int succeeds only when its underlying type is int;
			// otherwise this throws InvalidCastException, which is not caught here.
			int x = (int)Enum.ToObject( typeof( T ), item );

			writer.Write( x );
		}

		#endregion
	} 

	#endregion

	#region Others

	public class StringFlattener : IFlattener<string>
	{
		static public int BytesRequired( string str )
		{
            // The size comes from the shared IO.BytesStream helper rather than being computed
            // here.
            return IO.BytesStream.StringBytesRequired( str );
		}
		static public void WriteTo( System.IO.BinaryWriter writer, string item )
		{
            writer.Write(item);
		}
		static public bool ReadFrom( System.IO.BinaryReader reader, ref string item )
		{
            try
            {
                item = reader.ReadString();

                return true;
            }
            catch( Exception )
            {
                return false;
            }
		}

		#region IFlattener<string> Members

		public int ItemSize( string item ) { return BytesRequired( item ); }
		public bool ReadItem( BinaryReader reader, ref string item ) { return ReadFrom( reader, ref item ); }
		public void WriteItem( BinaryWriter writer, string item ) { WriteTo( writer, item ); }

		#endregion
	}

    public class DateTimeFlattener : IFlattener<System.DateTime>
    {
        public static int BytesRequired { get { return sizeof(long); } }
        public static void WriteTo( System.IO.BinaryWriter writer, System.DateTime item )
        {
            // Stored as an 8-byte UTC file time; ToFileTimeUtc throws ArgumentOutOfRangeException
            // for times before the file-time epoch, and that is not caught.
            writer.Write( item.ToFileTimeUtc() );
        }
        public static bool ReadFrom( System.IO.BinaryReader reader, ref System.DateTime item )
        {
            try
            {
                // FromFileTimeUtc yields a DateTime whose Kind is Utc; an out-of-range value
                // throws and is reported as false.
                item = System.DateTime.FromFileTimeUtc( reader.ReadInt64() );
                return true;
            }
            catch( Exception )
            {
                return false;
            }
        }

        #region IFlattener<DateTime> Members

        public int ItemSize( DateTime item ) { return BytesRequired; }
        public bool ReadItem( BinaryReader reader, ref DateTime item ) { return ReadFrom( reader, ref item ); }
        public void WriteItem( BinaryWriter writer, DateTime item ) { WriteTo( writer, item ); }

        #endregion
    }

    public class GuidFlattener : IFlattener<System.Guid>
    {
        /// <summary>
        /// A Guid is written as exactly these 16 raw bytes with no length prefix.
        /// </summary>
        public const int GuidLength = 16;

		private static GuidFlattener standard = new GuidFlattener();

		#region Properties

        public static int BytesRequired { get { return GuidLength; } }
		public static GuidFlattener Standard { get { return standard; } }

		#endregion

		#region Logic

        public static void WriteTo( System.IO.BinaryWriter writer, System.Guid item )
        {
            writer.Write( item.ToByteArray() );
        }
        public static bool ReadFrom( System.IO.BinaryReader reader, ref System.Guid item )
        {
            try
            {
                // If fewer than 16 bytes remain, ReadBytes returns a shorter array, the Guid
                // constructor throws ArgumentException, and the read reports false.
                item = new System.Guid( reader.ReadBytes( GuidLength ) );
                return true;
            }
            catch( Exception )
            {
                return false;
            }
        }

		#endregion

		#region IFlattener<System.Guid> Members

        public int ItemSize( Guid item ) { return GuidLength; }
        public bool ReadItem( BinaryReader reader, ref Guid item ) { return ReadFrom( reader, ref item ); }
		public void WriteItem( BinaryWriter writer, Guid item ) { WriteTo( writer, item ); }

		#endregion
	}

	#endregion

	#endregion

	public class Flattenable
	{
		#region Variables

        /// <summary>
        /// Maps a type to its flattener; filled by the static constructor and extended by Add and
        /// by FindFlattener for enums.
        /// </summary>
        static Dictionary<Type, IFlattenerBase> Flatteners;

		#endregion

		#region Logic

		#region ByteCount

		/// <summary>
		/// Uses the object's own BytesRequired when it implements IFlattenable, otherwise the
		/// registered flattener's ItemSize, and 0 when neither applies.
		/// </summary>
		public static int BytesRequired<T>( T t )
		{
			IFlattenable f = t as IFlattenable;
			if( f != null )  return f.BytesRequired;

			IFlattener<T> flattener = FindFlattener<T>();
			if( flattener != null ) return flattener.ItemSize( t );

			return 0;
		}

		#endregion

		#region ReadWrite

		public static bool ReadFrom<T>( System.IO.BinaryReader reader, ref T t )
		{
			// For a value type, as IFlattenable boxes a copy, so the read fills the box rather
			// than t and the result is copied back below. For a reference type f is t itself, so t
			// must be a non-null instance to take this path; a null reference falls through to the
			// registry.
			IFlattenable f = t as IFlattenable;
			if( f != null )
			{
				bool genericSuccess = f.ReadFrom( reader );
				if( genericSuccess )
				{
					Type type = typeof( T );
					if( type.IsValueType )
						t = (T)( (object)f );
				}

				// On failure t is left unchanged, since any boxed copy is discarded.
				return genericSuccess;
			}

			return ReadFromList( reader, ref t );
		}
		private static bool ReadFromList<T>( System.IO.BinaryReader reader, ref T t )
		{
			IFlattener<T> flattener = FindFlattener<T>();
			if( flattener != null )
				return flattener.ReadItem( reader, ref t );

			return false;
		}
		/// <summary>
		/// Same dispatch order as ReadFrom; returns false without writing anything when neither
		/// path applies.
		/// </summary>
		public static bool TryWriteTo<T>( System.IO.BinaryWriter writer, T t )
		{
			IFlattenable f = t as IFlattenable;
			if( f != null )
			{
				f.WriteTo( writer );
                return true;
			}

            IFlattener<T> flattener = FindFlattener<T>();
            if (flattener != null)
            {
                flattener.WriteItem(writer, t);
                return true;
            }

            return false;
		}
        public static void WriteTo<T>(System.IO.BinaryWriter writer, T t)
        {
            if (TryWriteTo(writer, t)) return;

            throw new NotSupportedException(string.Format("Flattener Cannot Write Class {0}", typeof(T).Name));
        }

		#endregion

		#region Flatteners

		#region Lists

        /// <summary>
        /// Looks up exactly typeof(T), so a flattener registered for a base type is not used for a
        /// derived one. An enum type gets an EnumFlattener registered on its first lookup, so later
        /// calls hit the dictionary; any other unregistered type returns null.
        /// </summary>
        public static IFlattener<T> FindFlattener<T>()
        { 
            IFlattenerBase found = null;

            if (Flatteners.TryGetValue(typeof(T), out found))
                return found as IFlattener<T>;

            if (typeof(T).IsEnum)
            {
                Flatteners.Add(typeof(T), new EnumFlattener<T>());
                return Flatteners[ typeof( T ) ] as IFlattener<T>;
            }

            return null; 
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for a type already registered, including the
        /// built-ins, so each type has one flattener.
        /// </summary>
        public static void Add<T>(IFlattener<T> flattener)
        {
            Flatteners.Add(typeof(T), flattener);
        }

		#endregion

		#endregion

		#endregion
		/// <summary>
		/// Runs before any Flattenable member is first used, so the built-in flatteners are
		/// registered before any lookup.
		/// </summary>
		static Flattenable()
		{
            Flatteners = new Dictionary<Type, IFlattenerBase>();
            Flatteners = new Dictionary<Type, IFlattenerBase>();

			Add( new DoubleFlattener() );
			Add( new FloatFlattener() );
			Add( new Int32Flattener() );
			Add( new Int16Flattener() );
			Add( new UInt16Flattener() );
			Add( new UInt32Flattener() );
			Add( new Int64Flattener() );
			Add( new UInt64Flattener() );
			Add( new StringFlattener() );
            Add( new DateTimeFlattener() );
			Add( new GuidFlattener() );
		}

		/// <summary>
		/// Reads through an ordered reader using ByteOrder.PC and returns what the object's
		/// ReadFrom reports.
		/// </summary>
		public static bool Decode( IFlattenable flattenable, IO.Bytes bytes )
		{
			System.IO.Stream reader = new IO.BytesReader( bytes );
			IO.OrderedBinaryReader binaryReader = new IO.OrderedBinaryReader( reader, ByteOrder.PC );

			return flattenable.ReadFrom( binaryReader );
		}
		/// <summary>
		/// Sizes the buffer from BytesRequired, then writes with the same ByteOrder that Decode
		/// reads with.
		/// </summary>
		public static IO.Bytes Encode( IFlattenable flattenable )
		{
			IO.Bytes bytes = new IO.Bytes();
			bytes.Capacity = flattenable.BytesRequired;

			System.IO.Stream writer = new IO.BytesWriter( bytes );
			IO.OrderedBinaryWriter binaryWriter = new IO.OrderedBinaryWriter( writer, ByteOrder.PC );

			flattenable.WriteTo( binaryWriter );

			return bytes;
		}
	}
}
