using System;
using System.Collections;

namespace IXMETRA
{
   /// <summary>
   /// Marker for the flatteners, so flatteners of different item types can share one table.
   /// </summary>
   public interface IFlattenerBase
   {
   }

   /// <summary>
   /// An array that can also be used as a plain IList (e.g. for data binding), with a settable
   /// typed indexer.
   /// </summary>
   public interface IObservableArray<T> : IArray<T>, IList
   {
      new int Count { get; }
      new T this[int index] { get; set; }
   }
}
