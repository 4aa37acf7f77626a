/*
 * Presents an IArray<S> as an IArray<T> for any S deriving from T, passing count, indexing and
 * enumeration to the wrapped array without copying it.
 */
using System.Collections;
using System.Collections.Generic;

namespace IXMETRA
{
	public class InterfaceArray<T,S> : IArray<T> where S : T
	{
		public InterfaceArray( IArray<S> _array )
		{
			array = _array;
		}

		public int Count { get { return array.Count; } }

		public T this[int index]
		{
			get{ return array[index]; }
		}

		public IEnumerator<T> GetEnumerator()
		{
			foreach (S val in array)
			{
				yield return val;
			}
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return array.GetEnumerator();
		}

		IArray<S>	array;
	}
}
