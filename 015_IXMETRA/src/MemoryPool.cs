/*
 * Keeps discarded objects and arrays so they can be handed out again. MemoryPool holds single
 * objects and can run a reset delegate on each object as it comes back. MemoryPoolArray groups
 * arrays into buckets by length rounded up to a power of two, so Obtain can return an array longer
 * than requested. An item is reused only once its pool or bucket holds more than depth entries;
 * otherwise a new one is created.
 */
using System.Collections.Generic;

namespace IXMETRA
{
	public class MemoryPool<T> where T : new()
	{
		public delegate void Reseter(T t);
		
		//
		//	Variables
		//

		private int depth;
		
		private ArrayList<T>   pool;
		
		private Reseter reseter;

		//
		//	Constructor
		//

		public MemoryPool(int _depth)
		{
			Init(_depth, null);
		}

		public MemoryPool(int _depth, Reseter _reseter)
		{
			Init(_depth, _reseter);		
		}

		private void Init(int _depth, Reseter _reseter)
		{
			depth = _depth;
			
			pool = new ArrayList<T>();
			
			// Reserves room for depth entries in advance.
			pool.List.Capacity = depth;
			
			reseter = _reseter;
		}
		
		//
		//	Obtain
		//

		public T Obtain()
		{
			if (pool.Count > depth)
			{
				T t = pool.First;
				
				// Takes the oldest item first, because items are added at the end.
				pool.List.RemoveAt(0);

				return t;
			}

			if (typeof(T).IsValueType)
			{
				// For a value type, the default value is returned instead of calling the
				// constructor.
				return default(T);
			}

			return new T();
		}

		//
		//	Recover
		//

		public void Recover(T t)
		{
			if (reseter != null)
			{
				// The reset runs on the way into the pool, so items come out already reset.
				reseter(t);
			}

			pool.Add(t);
		}

	}

	public class MemoryPoolArray<T> where T : new()
	{
		private int depth;

		private Dictionary<int, ArrayList<T[]>> store;

		public MemoryPoolArray(int _depth)
		{
			depth = _depth;

			store = new Dictionary<int,ArrayList<T[]>>();
		}

		public T[] Obtain(int length)
		{
			// For example, a request for 5 uses bucket 8 and returns an 8-element array.
			int l = PowerOf2(length);

			ArrayList<T[]> collection;

			if (!store.TryGetValue(l, out collection))
			{
				collection = new ArrayList<T[]>();

				store.Add(l, collection);
			}

			T[] array;

			if (collection.Count > depth)
			{
				array = collection.First;
				
				collection.List.RemoveAt(0);
			}
			else
			{
				array = new T[l];
			}

			return array;
		}

		public void Recover(T[] array)
		{
			// The bucket is chosen by the array's actual length. An array obtained here goes back
			// to its own bucket, because its length is already a power of two.
			int l = PowerOf2(array.Length);
			
			ArrayList<T[]> collection;

			if (!store.TryGetValue(l, out collection))
			{
				collection = new ArrayList<T[]>();

				store.Add(l, collection);
			}

			collection.Add(array);
		}

		private int PowerOf2(int length)
		{
			int n = length;

			// Decrementing first keeps exact powers unchanged. For 8: 7, then all lower bits set
			// gives 7, plus 1 gives 8. For 5: 4, then 4|2 = 6, 6|1 = 7, plus 1 gives 8.
			n--;
			n = n >> 1 | n;
			n = n >> 2 | n;
			n = n >> 4 | n;
			n = n >> 8 | n;
			n = n >> 16 | n;
			n++;

			return n;
		}

	}	
}
